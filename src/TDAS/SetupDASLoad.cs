using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// These setters write into the single SDL command string, and the packet is rebuilt before
    /// sending. The enums are sent under their member names.
    /// </summary>
    public class SetupDASLoad : CommandBase
    {
        public enum TriggerModes
        {
            GT = 0,
            LT = 1
        }

        public enum TriggerTypes
        {
            HW = 0,
            LV = 1
            
        }

        public enum ARMMode
        {
            TAPE,
            WAIT
        }

        /// <summary>
        /// Index 0 is the only command-string object in the packet.
        /// </summary>
        private SetupDASLoadCommandString _Command { get { return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as SetupDASLoadCommandString; } }

        public ARMMode ArmMode { set { _Command.ArmMode = value.ToString(); } }
        public double SampleRate { set { _Command.SampleRate = value; } }
        public uint HardwareAAFilter { set { _Command.HardwareAAFilter = value; } }
        public uint AAFFilter_Frequency { set { _Command.AAFFilterFrequency = value; } }
        public double PreTriggerSeconds { set { _Command.PreTriggerTimeInSeconds = value; } }
        public double PostTriggerSeconds { set { _Command.PostTriggerTimeInSeconds = value; } }
        public double PostADWaitSeconds { set { _Command.PostADWaitTime= value; } }
        public TriggerTypes TriggerType { set { _Command.TriggerType = value.ToString(); } }
        public int TriggerChannel { set { _Command.TriggerChannel = value; } }
        public TriggerModes TriggerMode { set { _Command.TriggerMode = value.ToString(); } }
        public ushort TriggerLevelADC { set { _Command.TriggerLevelADC = value; } }
        /// <summary>
        /// TestID at most 8 characters; quoting a value with a space uses 2 of those.
        /// </summary>
        public uint TriggerSamples { set { _Command.TriggerSamples = value; } }
        /// <summary>
        /// Must be 8 characters or less.  If space will be quoted so an '8' character with space is only 7 characters long
        /// </summary>
        public string TestID { set { _Command.TestID = value; } }
        public string TestConfig { set { _Command.TestConfig = value; } }

        public int ModuleIndex { get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        public SetupDASLoad(ICommunication sock) : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDASLoadCommandString());
            this.baseCommand = commandPacketBase;
            // RebuildBytes is set so that values set after construction reach the wire.
            commandPacketBase.RebuildBytes = true;
        }

        public SetupDASLoad(ICommunication sock, int msTimeout) : base(sock,msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDASLoadCommandString());
            this.baseCommand = commandPacketBase;
            commandPacketBase.RebuildBytes = true;
        }
    }
}
