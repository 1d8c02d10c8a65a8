/*
 * Sends "SDR" to one module and reads back the settings as a space-separated reply whose tokens
 * come in the fixed order of FIELDS. ProcessData walks that enum and the token array in step and
 * converts each token into the matching typed field. It uses SetupDASLoad's enums for arm mode,
 * trigger type and trigger mode. Every public getter runs ProcessData while the reply text is
 * still null, so the first getter parses all the fields at once. SmartSplit is also used by
 * QueryDataAvailable to split its reply.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class SetupDASReadCommandString : CommandString
    {
        #region overrides
        protected override string _CommandDescription
        {
            get { return "SETUP DAS READ - SDR"; }
        }

        protected override string _CommandString { get { return "SDR"; } }

        public SetupDASReadCommandString()
            : base()
        {
            this.RackCommand = false;
        }

        #endregion
    }

    public class SetupDASRead : CommandBase
    {
        /// <summary>
        /// Declaration order is the wire order: ProcessData reads token i for the i-th member.
        /// Inserting or reordering members shifts every later field onto the wrong token. The type
        /// notes below describe the token each member expects.
        /// </summary>
        enum FIELDS
        {
            /// <summary>
            /// string field value
            /// </summary>
            ArmMode,

            /// <summary>
            /// double field value
            /// </summary>
            SampleRate,

            /// <summary>
            /// double field value
            /// </summary>
            OutputRate,

            /// <summary>
            /// float field value
            /// </summary>
            HardwareAAFilter,

            /// <summary>
            /// double field value
            /// </summary>
            PretriggerTimeInSeconds,

            /// <summary>
            /// double field value
            /// </summary>
            PostTriggerTimeInSeconds,

            /// <summary>
            /// double field value
            /// </summary>
            PostADWaitTime,

            /// <summary>
            /// string field value
            /// </summary>
            TriggerType,

            /// <summary>
            /// int field value
            /// </summary>
            TriggerChannel,

            /// <summary>
            /// string field value
            /// </summary>
            TriggerMode,

            /// <summary>
            /// int field value
            /// </summary>
            TriggerLevelADC,

            /// <summary>
            /// int field value
            /// </summary>
            NumberOfTriggerSamples,

            /// <summary>
            /// string field value
            /// </summary>
            TestId,

            /// <summary>
            /// string field value
            /// </summary>
            TestDescription
        }

        /// <summary>
        /// These fields hold zero, null or the enum's zero value until ProcessData runs. The last
        /// reply field, TestDescription, lands in _testConfig.
        /// </summary>
        SetupDASLoad.ARMMode _armMode;
        double _actualSampleRate;
        double _outputRate;
        float _hardwareFilter;
        double _preTriggerTimeInSeconds;
        double _postTriggerTimeInSeconds;
        double _postADWaitTime;
        SetupDASLoad.TriggerTypes _triggerType;
        int _triggerChannel;
        SetupDASLoad.TriggerModes _triggerMode;
        int _triggerLevelADC;
        int _numberOfTriggerSamples;
        string _testID;
        string _testConfig;

        #region properties

        /// <summary>
        /// These getters check _responseData, not their own field, so once the base parse has set
        /// the reply text they never parse again. If ProcessData threw partway through, for example
        /// on a bad number, later reads return the fields parsed so far and defaults for the rest.
        /// </summary>
        public SetupDASLoad.ARMMode ArmMode { get { if (_responseData == null) { ProcessData(); } return _armMode; } }
        public double ActualSampleRate { get { if (_responseData == null) { ProcessData(); } return _actualSampleRate; } }
        public double OutputRate { get { if (_responseData == null) { ProcessData(); } return _outputRate; } }
        public float HardwareFilter { get { if (_responseData == null) { ProcessData(); } return _hardwareFilter; } }
        public double PreTriggerTimeInSeconds { get { if (_responseData == null) { ProcessData(); } return _preTriggerTimeInSeconds; } }
        public double PostTriggerTimeInSeconds { get { if (_responseData == null) { ProcessData(); } return _postTriggerTimeInSeconds; } }
        public double PostADWaitTime { get { if (_responseData == null) { ProcessData(); } return _postADWaitTime; } }
        public SetupDASLoad.TriggerTypes TriggerType { get { if (_responseData == null) { ProcessData(); } return _triggerType; } }
        public int TriggerChannel { get { if (_responseData == null) { ProcessData(); } return _triggerChannel; } }
        public SetupDASLoad.TriggerModes TriggerMode { get { if (_responseData == null) { ProcessData(); } return _triggerMode; } }
        public int TriggerLevelADC { get { if (_responseData == null) { ProcessData(); } return _triggerLevelADC; } }
        public int NumberOfTriggerSamples { get { if (_responseData == null) { ProcessData(); } return _numberOfTriggerSamples; } }
        public string TestID { get { if (_responseData == null) { ProcessData(); } return _testID; } }
        public string TestConfig { get { if (_responseData == null) { ProcessData(); } return _testConfig; } }

        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        #endregion

        #region constructors
        public SetupDASRead(ICommunication sock): base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDASReadCommandString()); 
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
        public SetupDASRead(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new SetupDASReadCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
        #endregion

        #region helper methods

        /// <summary>
        /// Splits on spaces but keeps a double-quoted run, quotes included, as one token, so A "B
        /// C" D gives A, "B C" and D. Repeated or leading spaces yield empty tokens. An unclosed
        /// quote yields an empty token, and the quote itself is dropped.
        /// </summary>
        public static string[] SmartSplit(string data)
        {
            List<string> splitData = new List<string>();
            while (data.Length > 0)
            { 
                int quote = data.IndexOf('\"');
                int space = data.IndexOf(' ');
                int terminator = -1;
                // The quote branch is taken only when a quote comes before the first space, or
                // when no space is left.
                if( quote >= 0 && (quote < space || space < 0))
                {
                    // starting with a quote. Find the terminating quote
                    terminator = data.IndexOf('\"', quote + 1) + 1;
                }
                else
                {

                    terminator = space;
                }

                if (terminator < 0)
                {
                    // The last token runs to the end of the input.
                    terminator = data.Length;
                }
                splitData.Add(data.Substring(0, terminator));
                // Skipping terminator + 1 drops the one separator after the token. When that
                // separator is the last character, or the token ran to the end, nothing is left. A
                // character right after a closing quote is dropped as if it were the separator.
                if (terminator < data.Length - 1)
                { 
                    data = data.Substring(terminator + 1);
                }
                else
                {
                    data = "";
                }

            }
            return splitData.ToArray();

        }
            #endregion

            #region overrides
        protected override void ProcessData()
        {
 	        base.ProcessData();
            // base.ProcessData returns without setting the reply text when no TDAS response packet
            // exists, and that case is reported here as SystemException.
            if (_responseData == null)
                throw new SystemException("Empty response received");

            string[] tokens = SmartSplit(this.ResponseData);
            // Enum.GetValues returns the members sorted by value, which here is their declaration
            // order.
            Array arr = Enum.GetValues(typeof(FIELDS));
            int i = 0;
            foreach( FIELDS field in arr)
            {
                // A reply with fewer than 14 tokens throws IndexOutOfRangeException at the first
                // missing one. Extra tokens are ignored.
                string currentToken = tokens[i];
                switch(field)
                {
                    case FIELDS.ArmMode:
                        // The match is case-insensitive, and any text other than TAPE, even a
                        // misspelling, becomes WAIT.
                        if (currentToken.ToUpper() == "TAPE")
                        {
                            _armMode = SetupDASLoad.ARMMode.TAPE;
                        }
                        else
                        {
                            _armMode = SetupDASLoad.ARMMode.WAIT;
                        }
                        break;
                    case FIELDS.HardwareAAFilter:
                        // InvariantCulture makes '.' the decimal point whatever the machine's
                        // culture, so "12.5" parses as 12.5 everywhere.
                        _hardwareFilter = float.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.NumberOfTriggerSamples:
                        // int.Parse takes no culture argument and throws FormatException on a
                        // non-integer such as "10.0".
                        _numberOfTriggerSamples = int.Parse(currentToken);
                        break;
                    case FIELDS.OutputRate:
                        _outputRate = double.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PostADWaitTime:
                        _postADWaitTime = double.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PostTriggerTimeInSeconds:
                        _postTriggerTimeInSeconds = double.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.PretriggerTimeInSeconds:
                        _preTriggerTimeInSeconds = double.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.SampleRate:
                        _actualSampleRate = double.Parse(currentToken, CultureInfo.InvariantCulture);
                        break;
                    case FIELDS.TestDescription:
                        // Removes every quote character, not just the outer pair, so a quoted A B
                        // becomes A B.
                        _testConfig = currentToken.Replace("\"", "");
                        break;
                    case FIELDS.TestId:
                        _testID = currentToken.Replace("\"", "");
                        break;
                    case FIELDS.TriggerChannel:
                        _triggerChannel = int.Parse(currentToken);
                        break;
                    case FIELDS.TriggerLevelADC:
                        _triggerLevelADC = int.Parse(currentToken);
                        break;
                    case FIELDS.TriggerMode:
                        // Anything but GT, in any case, is read as LT.
                        if (currentToken.ToUpper() == "GT")
                        {
                            _triggerMode = SetupDASLoad.TriggerModes.GT;
                        }
                        else
                        {
                            _triggerMode = SetupDASLoad.TriggerModes.LT;
                        }
                        break;
                    case FIELDS.TriggerType:
                        // Anything but HW, in any case, is read as LV.
                        if (currentToken.ToUpper() == "HW")
                        {
                            _triggerType = SetupDASLoad.TriggerTypes.HW;
                        }
                        else
                        {
                            _triggerType = SetupDASLoad.TriggerTypes.LV;
                        }
                        break;
                    default:
                        // Every FIELDS member has a case above, so this line is reached only if a
                        // member is added without one.
                        throw new NotSupportedException("Unknown SDL parameter " + arr.ToString());
                }

                // The token index and the enum member advance together, one token per field.
                ++i;


            }
        }
        #endregion
    }
}
