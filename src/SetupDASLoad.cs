/*
 * Builds the per-module SETUP DAS LOAD request, which carries the whole acquisition and trigger
 * setup in fourteen space-separated fields, and reads back its reply. SetupDASLoadCommandString
 * holds the values, checks the filter rate and trigger sample count when they are set, quotes text
 * fields that contain spaces, and renders everything in a fixed order. SetupDASLoad wraps one
 * instance in a TDASCommandPacketBase and forwards each property to it, turning enum values into
 * their names and back. Once a reply is stored, ProcessData slices its text, and IsErrored and
 * GetErrorString run that parse lazily before looking for "ERR".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        /// <summary>
        /// Every numeric field starts at zero except a sample rate of 10000, a PostADWaitTime of
        /// 1.0, trigger channel 1 and one trigger sample. TestId and TestConfig start null.
        /// </summary>
        class SetupDASLoadCommandString : CommandString
        {
            private long _outputRate = 0;
            private int _hardwareAAFilter = 0;
            private double _preTriggerTimeInSeconds = 0.0;
            private double _postTriggerTimeInSeconds = 0.0;
            private int _triggerLevelADC = 0;
            private string _testId;
            private string _testConfig;
            private bool _bIsDummyArm; //SED4072 - TPS mode

            private string _armMode = "TAPE";
            public string ArmMode
            {
                get { return _armMode; }
                set { _armMode = value; }
            }

            private long _sampleRate = 10000;
            public long SampleRate
            {
                get { return _sampleRate; }
                set { _sampleRate = value; }
            }

            public long OutputRate
            {
                get { return _outputRate; }
                set { _outputRate = value; }
            }

            /// <summary>
            /// Upper bound of the accepted filter rate, checked by the HardwareAAFilter setter.
            /// </summary>
            private readonly int MaxAAFilterRateHz = 4300;
            public int HardwareAAFilter
            {
                get { return _hardwareAAFilter; }
                set 
                {
                    // Zero, or 250 through 4300 inclusive, is accepted. A value such as 100 or
                    // 5000 throws NotSupportedException and leaves the old value in place.
                    if (value == 0 || (value >= 250 && MaxAAFilterRateHz >= value))
                        _hardwareAAFilter = value;
                    else
                        throw new NotSupportedException("Invalid AAFilter rate for TDAS Pro - " + value.ToString());
                }
            }

            public double PreTriggerTimeInSeconds
            {
                get { return _preTriggerTimeInSeconds; }
                // Stored as an absolute value, so -0.5 becomes 0.5; the post-trigger time gets no
                // such treatment.
                set { _preTriggerTimeInSeconds = Math.Abs(value); }
            }

            public double PostTriggerTimeInSeconds
            {
                get { return _postTriggerTimeInSeconds; }
                set { _postTriggerTimeInSeconds = value; }
            }

            private double _postADWaitTime = 1.0;
            public double PostADWaitTime
            {
                get { return _postADWaitTime; }
                set { _postADWaitTime = value; }
            }

            /// <summary>
            /// Kept as the enum name, "HW" here and "GT" for the mode, so the wrapper's getters can
            /// parse it back.
            /// </summary>
            private string _triggerType = SetupDASLoad.TriggerTypes.HW.ToString();

            public string TriggerType
            {
                get { return _triggerType; }
                set { _triggerType = value; }
            }

            private int _triggerChannel = 1;
            public int TriggerChannel
            {
                get { return _triggerChannel; }
                set { _triggerChannel = value; }
            }

            private string _triggerMode = SetupDASLoad.TriggerModes.GT.ToString();
            public string TriggerMode
            {
                get { return _triggerMode; }
                set { _triggerMode = value; }
            }

            public int TriggerLevelADC
            {
                get { return _triggerLevelADC; }
                set { _triggerLevelADC = value; }
            }

            private int _numberOfSamplesMeetingTrigger = 1;
            public int NumberOfTriggerSamples
            {
                get { return _numberOfSamplesMeetingTrigger; }
                set 
                {
                    // Accepts 1 to 1000 inclusive; 0 or 1001 throws and leaves the previous count.
                    if (value >= 1 && value <= 1000)
                        _numberOfSamplesMeetingTrigger = value;
                    else
                        throw new NotSupportedException("Invalid number of trigger samples for TDAS Pro " + value.ToString());
                }
            }

            public string TestId
            {
                get { return _testId; }
                set
                {
                    string quoteTestID = value;
                    // A value with a space and no leading quote is wrapped in quotes, so "run 7"
                    // becomes a 7-character quoted string. A null value throws at this check.
                    if ((quoteTestID.Contains(' ')) && (!quoteTestID.StartsWith("\"")))
                    {
                        quoteTestID = string.Format("\"{0}\"", quoteTestID);
                    }
                    // The limit applies after quoting, so 239 characters containing a space become
                    // 241 and throw, while 240 characters without a space pass.
                    if (quoteTestID.Length > 240)
                    {
                        throw new OverflowException("too many characters in test id, must be < 240");
                    }
                    _testId = quoteTestID;
                }
            }

            public string TestConfig
            {
                get { return _testConfig; }
                set
                {
                    string quoteTestConfig = value;
                    // The text is cut before it is quoted, to 238 characters where the two quotes
                    // added below will make it 240.
                    int limit = (quoteTestConfig.Contains(' ') && !quoteTestConfig.StartsWith("\"")) ? 238 : 240;
                    // Unlike TestId, overlong text is cut rather than rejected: 300 characters
                    // containing a space keep 238 and reach 240 after quoting.
                    if (quoteTestConfig.Length > limit)
                    {
                        // TRAC #36808 - Limit the user text field to 240 characters,
                        // which prevents problems with exceeding what can be written
                        // in the header/footer.
                        quoteTestConfig = quoteTestConfig.Substring(0, limit);
                    }
                    // Quoting happens after the cut, so the added quotes are never trimmed off.
                    if ((quoteTestConfig.Contains(' ')) && (!quoteTestConfig.StartsWith("\"")))
                    {
                        quoteTestConfig = string.Format("\"{0}\"", quoteTestConfig);
                    }
                    if (quoteTestConfig.Length > 240)
                    {
                        throw new OverflowException("too many characters in test id, must be < 240");
                    }
                    _testConfig = quoteTestConfig;
                }
            }

            protected override string _CommandDescription
            {
                get { return "SetupDASLoad - SDL"; }
            }

            protected override string _CommandString
            {
                get { return "SETUP DAS LOAD"; }
            }

            /// <summary>
            /// Changes only the rendered sample rate; SampleRate itself keeps its stored value.
            /// </summary>
            public bool IsDummyArm
            {
                get { return _bIsDummyArm; }
                set { _bIsDummyArm = value; }
            }

            public override byte[] GetParameters()
            {
                // With the defaults and no test text this gives " TAPE 10000 0 0 0 0 1 HW 1 GT 0 1
                // ". It ends in two spaces because appending a null string adds nothing.
                StringBuilder sb = new StringBuilder();
                sb.Append(" ");
                sb.Append(ArmMode);
                sb.Append(" ");
                // In dummy-arm mode the sample rate is sent negated, so 10000 goes out as -10000.
                if (IsDummyArm) //SED4072 - TPS mode
                {
                    sb.Append((-1 * SampleRate).ToString());
                }
                else
                {
                    sb.Append(SampleRate.ToString());
                }
                sb.Append(" ");
                sb.Append(OutputRate.ToString());
                sb.Append(" ");
                sb.Append(HardwareAAFilter);
                sb.Append(" ");
                // The doubles are written with a '.' decimal point whatever the culture.
                sb.Append(PreTriggerTimeInSeconds.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(PostTriggerTimeInSeconds.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(PostADWaitTime.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(TriggerType);
                sb.Append(" ");
                sb.Append(TriggerChannel.ToString());
                sb.Append(" ");
                sb.Append(TriggerMode);
                sb.Append(" ");
                sb.Append(TriggerLevelADC.ToString());
                sb.Append(" ");
                sb.Append(NumberOfTriggerSamples.ToString());
                sb.Append(" ");
                // The text fields go out as stored, including any quotes their setters added.
                sb.Append(TestId);
                sb.Append(" ");
                sb.Append(TestConfig);
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }

        public partial class SetupDASLoad : CommandBase
        {
            /// <summary>
            /// DIAGW is a valid mode here, though ArmSetupLoad's ArmModes has no such member.
            /// </summary>
            public enum ARMMode { WAIT, TAPE, DIAGW } //SED-1036 - added 'DIAGW'
            public enum TriggerModes { GT, LT };
            public enum TriggerTypes { HW, LV, BUS };

            /// <summary>
            /// Held on the packet, not in the command string, so it is not part of the parameter
            /// text.
            /// </summary>
            public int ModuleIndex
            {
                get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; }
                set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
            }

            public ARMMode ArmMode
            {
                // The setters here store only enum names, so text written through them always
                // parses; any other text makes Enum.Parse throw ArgumentException.
                get { return (ARMMode)Enum.Parse(typeof(ARMMode), _CommandString.ArmMode); }
                set { _CommandString.ArmMode = value.ToString(); }
            }
            public long SampleRate
            {
                get { return _CommandString.SampleRate; }
                set { _CommandString.SampleRate = value; }
            }
            //SED4027 - added 'dummy arm' for TPS mode
            public bool IsDummyArm
            {
                get { return _CommandString.IsDummyArm; }
                set { _CommandString.IsDummyArm = value; }
            }
            public long OutputRate
            {
                get { return _CommandString.OutputRate; }
                set { _CommandString.OutputRate = value; }
            }
            /// <summary>
            /// Range errors from the command string surface here as NotSupportedException when the
            /// value is assigned.
            /// </summary>
            public int HardwareAAFilter
            {
                get { return _CommandString.HardwareAAFilter; }
                set { _CommandString.HardwareAAFilter = value; }
            }
            public double PreTriggerSeconds
            {
                get { return _CommandString.PreTriggerTimeInSeconds; }
                set { _CommandString.PreTriggerTimeInSeconds = value; }
            }
            public double PostTriggerSeconds
            {
                get { return _CommandString.PostTriggerTimeInSeconds; }
                set { _CommandString.PostTriggerTimeInSeconds = value; }
            }
            public double PostADWaitTime
            {
                get { return _CommandString.PostADWaitTime; }
                set { _CommandString.PostADWaitTime = value; }
            }
            public TriggerTypes TriggerType
            {
                get { return (TriggerTypes)Enum.Parse(typeof(TriggerTypes), _CommandString.TriggerType); }
                set { _CommandString.TriggerType = value.ToString(); }
            }
            public int TriggerChannel
            {
                get { return _CommandString.TriggerChannel; }
                set { _CommandString.TriggerChannel = value; }
            }
            public TriggerModes TriggerMode
            {
                get { return (TriggerModes)Enum.Parse(typeof(TriggerModes), _CommandString.TriggerMode); }
                set { _CommandString.TriggerMode = value.ToString(); }
            }
            public int TriggerLevelADC
            {
                get { return _CommandString.TriggerLevelADC; }
                set { _CommandString.TriggerLevelADC = value; }
            }
            public int NumberOfTriggerSamples
            {
                get { return _CommandString.NumberOfTriggerSamples; }
                set { _CommandString.NumberOfTriggerSamples = value; }
            }
            /// <summary>
            /// Assigning null throws from the command string's space check.
            /// </summary>
            public string TestId
            {
                get { return _CommandString.TestId; }
                set { _CommandString.TestId = value; }
            }
            public string TestConfig
            {
                get { return _CommandString.TestConfig; }
                set { _CommandString.TestConfig = value; }
            }
            /// <summary>
            /// The object is fetched from packet slot 0 on every access, and it is null if that
            /// slot holds another type.
            /// </summary>
            SetupDASLoadCommandString _CommandString
            {
                get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as SetupDASLoadCommandString; }
            }

            public SetupDASLoad(ICommunication sock)
                : base(sock)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new SetupDASLoadCommandString());
                cmd.RebuildBytes = true;
                baseCommand = cmd;
            }
            public SetupDASLoad(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {

                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new SetupDASLoadCommandString());
                cmd.RebuildBytes = true;
                baseCommand = cmd;
            }

            protected override void ProcessData()
            {
                // With no reply stored, the method returns and _responseData keeps its earlier
                // value.
                if (null == baseResponse)
                    return;

                string response = System.Text.Encoding.ASCII.GetString(baseResponse.ToBytes());

                // The offset skips seven characters past the start of "SETUP: DAS LOAD". A reply
                // without that marker, such as an error line, is kept whole.
                int start_index = response.IndexOf("SETUP: DAS LOAD");
                int end_index = response.LastIndexOf("\r\n");
                // For "SETUP: DAS LOAD OK\r\n", from is 7 and the CRLF is at 18, giving "DAS LOAD
                // OK".
                int from = start_index < 0 ? 0 : start_index + 7;
                _responseData = response.Substring(from, Math.Max(end_index - from, 0));
            }

            public bool IsErrored()
            {
                // Parses on first use. With no stored response _responseData stays null, and the
                // result is false.
                if (null == _responseData)
                    ProcessData();

                // Any occurrence of "ERR" in the slice counts, wherever it falls.
                if (_responseData != null && _responseData.Contains("ERR"))
                    return true;

                return false;
            }

            public string GetErrorString()
            {
                if (null == _responseData)
                    ProcessData();

                // For the response text "DAS LOAD ERR 12 BAD" the index is 9 and the method
                // returns "12 BAD". A response without "ERR", or no response at all, gives "".
                int startindex = (ResponseData == null) ? -1 : ResponseData.IndexOf("ERR");
                // This returns the text four characters after the start of "ERR", which skips
                // "ERR" plus one separator; a reply that ends with "ERR" gives "".
                if (startindex >= 0)
                    return ResponseData.Substring(Math.Min(startindex + 4, ResponseData.Length));

                return "";
            }
        }
    }
}
