using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// These setters write into the single SDL command string, and the packet is rebuilt before
    /// sending. They add other names for settings of src/SetupDASLoad.cs.
    /// </summary>
    public partial class SetupDASLoad : CommandBase
    {
        public uint AAFFilter_Frequency { set { _CommandString.HardwareAAFilter = (int)value; } }
        public double PostADWaitSeconds { set { _CommandString.PostADWaitTime= value; } }
        /// <summary>
        /// 1 to 1000 samples.
        /// </summary>
        public uint TriggerSamples { set { _CommandString.NumberOfTriggerSamples = (int)value; } }
        /// <summary>
        /// At most 240 characters. A value with a space is quoted, and the two quotes count.
        /// </summary>
        public string TestID { set { _CommandString.TestId = value; } }
    }
}
