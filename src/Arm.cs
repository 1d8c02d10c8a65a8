/*
 * Builds and parses the ARM SETUP LOAD command, which is flagged as a rack command.
 * ArmSetupLoadCommandString holds five settings and renders them as a space-separated ASCII
 * parameter string. ArmSetupLoad wraps one such object in a TDASCommandPacketBase and reaches it
 * through GetCommandStringObject(0), so every property read or write on the wrapper lands in that
 * object. Enum values are stored as their names and parsed back on read. Once a reply is stored,
 * ProcessData slices the echoed text out of the raw bytes into _responseData.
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
        /// Holds the settings for one ARM SETUP LOAD request; the defaults render as " TAPE SOLO
        /// 10000 3 0".
        /// </summary>
        class ArmSetupLoadCommandString : CommandString
        {
            /// <summary>
            /// Kept as plain text; ArmSetupLoad writes only enum names here, which its getter
            /// parses back.
            /// </summary>
            private string _armMode = "TAPE";
            public string ArmMode
            {
                get { return _armMode; }
                set { _armMode = value; }
            }

            private string _RackArmMode = "SOLO";
            public string RackArmMode
            {
                get { return _RackArmMode; }
                set { _RackArmMode = value; }
            }

            private long _sampleRate = 10000;
            public long SampleRate
            {
                get { return _sampleRate; }
                set { _sampleRate = value; }
            }

            private double _postTriggerTimeInSeconds = 3;
            public double PostTriggerTimeInSeconds
            {
                get { return _postTriggerTimeInSeconds; }
                set { _postTriggerTimeInSeconds = value; }
            }

            /// <summary>
            /// Starts at zero and is sent as the last field.
            /// </summary>
            int _postADWait;
            public int PostADWait
            {
                get { return _postADWait; }
                set { _postADWait = value; }
            }

            protected override string _CommandDescription
            {
                get { return "ARM SETUP LOAD"; }
            }    

            protected override string _CommandString
            {
                get { return "ARM SETUP LOAD"; }
            }

            /// <summary>
            /// Sends the arm mode, the rack arm mode, the rate, the post-trigger time and the
            /// post-AD wait, in that order. PostTriggerTimeInSeconds is written with a '.' decimal
            /// point whatever the culture.
            /// </summary>
            public override byte[] GetParameters()
            {
                StringBuilder sb = new StringBuilder();
                // Each value is preceded by one space, so the result starts with a space and has
                // no trailing one.
                sb.Append(" ");
                sb.Append(ArmMode);
                sb.Append(" ");
                sb.Append(RackArmMode);
                sb.Append(" ");
                sb.Append(SampleRate.ToString());
                sb.Append(" ");
                sb.Append(PostTriggerTimeInSeconds.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(PostADWait);
                return Encoding.ASCII.GetBytes(sb.ToString());
            }

            public ArmSetupLoadCommandString()
            {
                RackCommand = true;
            }
        }

        public class ArmSetupLoad : CommandBase
        {
            /// <summary>
            /// The object is fetched again from packet slot 0 on every access, and the as-cast
            /// yields null if that slot holds another type.
            /// </summary>
            ArmSetupLoadCommandString _CommandString
            {
                get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as ArmSetupLoadCommandString; }
            }
            /// <summary>
            /// Only TAPE and WAIT can be written through ArmMode, while the command string itself
            /// accepts any text.
            /// </summary>
            public enum ArmModes { TAPE, WAIT };
            public enum RackArmModes { SOLO, SYS };

            public ArmModes ArmMode
            {
                // Enum.Parse throws ArgumentException if the stored text is not a member name;
                // text written through the setter always parses.
                get { return (ArmModes)Enum.Parse(typeof(ArmModes), _CommandString.ArmMode); }
                set { _CommandString.ArmMode = value.ToString(); }
            }
            
            public RackArmModes RackArmMode
            {
                get { return (RackArmModes)Enum.Parse(typeof(RackArmModes), _CommandString.RackArmMode); }
                set { _CommandString.RackArmMode = value.ToString(); }
            }
            public long SampleRate
            {
                get { return _CommandString.SampleRate; }
                set { _CommandString.SampleRate = value; }
            }
            public double PostTriggerSeconds
            {
                get { return _CommandString.PostTriggerTimeInSeconds; }
                set { _CommandString.PostTriggerTimeInSeconds = value; }
            }
            public int PostADWait
            {
                get { return _CommandString.PostADWait; }
                set { _CommandString.PostADWait = value; }
            }

            public ArmSetupLoad(ICommunication sock)			
                : base(sock)											
            {
                // Each command gets its own command-string object, so settings are never shared
                // between instances.
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new ArmSetupLoadCommandString());
                cmd.RebuildBytes = true;
                baseCommand = cmd;
            }
            public ArmSetupLoad(ICommunication sock, int msTimeout)	
                : base(sock, msTimeout)									
            {														
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new ArmSetupLoadCommandString());
                cmd.RebuildBytes = true;
                baseCommand = cmd;									
            }

            protected override void ProcessData()
            {
                if (null == baseResponse)
                    return;

                string response = System.Text.Encoding.ASCII.GetString(baseResponse.ToBytes());

                // IndexOf finds the first echo and LastIndexOf the last CRLF, so in a multi-line
                // reply every line between them is kept.
                int start_index = response.IndexOf("ARM: SETUP LOAD");
                int end_index = response.LastIndexOf("\r\n");
                // The five characters of "ARM: " are skipped, leaving "SETUP LOAD..." plus the rest
                // of the line. A reply without that echo, such as an error line, is kept whole.
                int from = start_index < 0 ? 0 : start_index + 5;
                // For "ARM: SETUP LOAD OK\r\n", start is 0, from is 5 and the CRLF is at 18,
                // giving "SETUP LOAD OK". Math.Max keeps the length at zero when the CRLF comes
                // before from.
                _responseData = response.Substring(from, Math.Max(end_index - from, 0));
            }
        }
    }
}
