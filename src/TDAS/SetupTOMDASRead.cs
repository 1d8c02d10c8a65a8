/*
 * Reads back the setup last loaded into a TOM module, using the SDR command. The constructors wrap
 * an SDR command string in a TDASCommandPacketBase. ProcessData splits the reply with
 * SetupDASRead.SmartSplit and assigns each part by its position, following the FIELDS enum. Every
 * getter parses lazily by calling ProcessData while _responseData is null, so the first property
 * read after the command runs fills all the fields at once.
 */
using System;
using System.Globalization;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// Get the values from the last load of TOM.
    /// </summary>
    public class SetupTOMDASRead : CommandBase
    {
        #region FIELDS
        /// <summary>
        /// These hold the parsed reply; ArmMode and TriggerType reuse enums from SetupDASLoad.
        /// </summary>
        SetupDASLoad.ARMMode _armMode;
        double _actualSampleRate;
        double _outputRate;
        float _hardwareFilter;
        double _preTriggerTimeInSeconds;
        double _postTriggerTimeInSeconds;
        double _postADWaitTime;
        SetupDASLoad.TriggerTypes _triggerType;
        string _testID;
        string _testConfig;
        /// <summary>
        /// NaN marks "not yet parsed" for this field alone; the other fields use their type
        /// defaults.
        /// </summary>
        double _capacitorDischargeFrequency = double.NaN;
        #endregion FIELDS

        #region PROPERTIES
        public SetupDASLoad.ARMMode ArmMode
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _armMode;
            }
        }

        public double ActualSampleRate
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _actualSampleRate;
            }
        }

        public double OutputRate
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _outputRate;
            }
        }

        public float HardwareFilter
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _hardwareFilter;
            }
        }

        public double PreTriggerTimeInSeconds
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _preTriggerTimeInSeconds;
            }
        }

        public double PostTriggerTimeInSeconds
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _postTriggerTimeInSeconds;
            }
        }

        public double PostADWaitTime
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _postADWaitTime;
            }
        }

        public SetupDASLoad.TriggerTypes TriggerType
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _triggerType;
            }
        }

        public string TestID
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _testID;
            }
        }

        public string TestConfig
        {
            get
            {
                if (_responseData == null)
                {
                    ProcessData();
                }
                return _testConfig;
            }
        }

        public double CapacitorDischargeFrequency
        {
            get
            {
                // Checks for NaN instead of _responseData, so ProcessData runs again on each read
                // until the frequency has been parsed.
                if (double.IsNaN(_capacitorDischargeFrequency))
                {
                    ProcessData();
                }
                return _capacitorDischargeFrequency;
            }
        }

        /// <summary>
        /// Setting it puts the packet into module addressing with one digit from 0 to 9.
        /// </summary>
        public int ModuleIndex
        {
            get
            {
                return (baseCommand as TDASCommandPacketBase).ModuleIndex;
            }
            set
            {
                (baseCommand as TDASCommandPacketBase).ModuleIndex = value;
            }
        }
        #endregion PROPERTIES

        #region INTERNAL ENUMS
        /// <summary>
        /// A member's order is its position in the reply: ArmMode is part 0 and TestDescription is
        /// part 10. Reordering or inserting members shifts every index and assigns values to the
        /// wrong fields.
        /// </summary>
        enum FIELDS
        {
            ArmMode,
            SampleRate,
            OutputRate,
            HardwareAAFilter,
            PretriggerTimeInSeconds,
            PostTriggerTimeInSeconds,
            PostADWaitTime,
            TriggerType,
            CapacitorDischargeFrequency,
            TestId,
            TestDescription
        };
        #endregion INTERNAL ENUMS

        #region CONSTRUCTORS
        public SetupTOMDASRead(ICommunication sock) : base(sock)
        {
            // The command string switches RackCommand off, so the packet writes the module
            // address.
            var command = new TDASCommandPacketBase(new SetupTOMDASReadCommandString());
            // Makes ToBytes clear the command string's cached bytes on every build.
            command.RebuildBytes = true;
            base.baseCommand = command;
        }

        public SetupTOMDASRead(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            var command = new TDASCommandPacketBase(new SetupTOMDASReadCommandString());
            command.RebuildBytes = true;
            base.baseCommand = command;
        }
        #endregion CONSTRUCTORS

        protected override void ProcessData()
        {
            //setup fields
            base.ProcessData();
            // A null or empty response leaves every field as it was.
            if (_responseData == null || _responseData.Length < 1)
            {
                return;
            }

            // The reply must split into at least eleven parts; with fewer, the loop throws an
            // index exception at the first missing position.
            string[] parts = SetupDASRead.SmartSplit(ResponseData);

            // Enum.GetValues returns the members in value order, so the parts are read from 0
            // through 10.
            foreach (FIELDS f in Enum.GetValues(typeof(FIELDS)))
            {
                string s = parts[(int)f];
                switch (f)
                {
                    case FIELDS.ArmMode:
                        // Example: "tape" or "TAPE" gives TAPE; any other text, including an empty
                        // part, gives WAIT.
                        if (s.ToUpper() == "TAPE")
                        {
                            _armMode = SetupDASLoad.ARMMode.TAPE;
                        }
                        else
                        {
                            _armMode = SetupDASLoad.ARMMode.WAIT;
                        }
                        break;
                    case FIELDS.HardwareAAFilter:
                        // The rack writes a '.' decimal point whatever the culture.
                        _hardwareFilter = float.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.OutputRate:
                        // Every numeric field is parsed with the invariant culture. Text that is
                        // not a number throws FormatException and leaves the later fields unset.
                        _outputRate = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PostADWaitTime:
                        _postADWaitTime = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PostTriggerTimeInSeconds:
                        _postTriggerTimeInSeconds = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PretriggerTimeInSeconds:
                        _preTriggerTimeInSeconds = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.SampleRate:
                        _actualSampleRate = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.TestDescription:
                        // Quotes are removed anywhere in the text, not only at the ends: "\"Crash
                        // A\"" becomes Crash A.
                        _testConfig = s.Replace("\"", "");
                        break;
                    case FIELDS.TestId:
                        // The test id loses its quotes in the same way.
                        _testID = s.Replace("\"", "");
                        break;
                    case FIELDS.TriggerType:
                        // Compared in upper case: "hw" gives HW and "Bus" gives BUS.
                        if (s.ToUpper() == "HW")
                        {
                            _triggerType = SetupDASLoad.TriggerTypes.HW;
                        }
                        else if (s.ToUpper() == "BUS")
                        {
                            _triggerType = SetupDASLoad.TriggerTypes.BUS;
                        }
                        else
                        {
                            // Any other text, including an empty part, gives LV.
                            _triggerType = SetupDASLoad.TriggerTypes.LV;
                        }
                        break;
                    case FIELDS.CapacitorDischargeFrequency:
                        // Once this is assigned, the CapacitorDischargeFrequency getter stops
                        // calling ProcessData.
                        _capacitorDischargeFrequency = double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new NotSupportedException($"Unknown SDL parameter {f}");
                }
            }
        }
    }
}
