/*
 * Holds two rack-wide commands. ARM takes a single state word; FLASH CLEAR takes a rate, a
 * recording time, a channel count and one more integer. Each has a command-string class that
 * stores the values and renders them as a space-prefixed ASCII list. Each also has a CommandBase
 * wrapper that builds a TDASCommandPacketBase around a fresh instance with ReplyWait set to 0 and
 * reaches the settings through GetCommandStringObject(0) on each access. RackFlashClear slices its
 * reply in ProcessData, while RackArm overrides no ProcessData.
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
        /// Builds the rack ARM request, whose only parameter is a state word, so an unchanged
        /// command sends " NOW".
        /// </summary>
        class RackArmCommandString : CommandString
        {
            private string _armState = "NOW";
            public string ArmState
            {
                get { return _armState; }
                set { _armState = value; }
            }
            protected override string _CommandDescription
            {
                get { return "ARM (Rack)"; }
            }
            protected override string _CommandString
            {
                get { return "ARM"; }
            }

            public RackArmCommandString()
            {
                RackCommand = true;
            }
            public override byte[] GetParameters()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" ");
                sb.Append(ArmState);
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }

        /// <summary>
        /// The defaults render as " 10000 10 32 0", because invariant formatting drops the zero
        /// fraction of 10000.0 and 10.0.
        /// </summary>
        class RackFlashClearCommandString : CommandString
        {
            private double _recordingTime = 10.0;
            public double RecordingTime
            {
                get { return _recordingTime; }
                set { _recordingTime = value; }
            }

            private double _sampleRate = 10000.0;
            public double SampleRate
            {
                get { return _sampleRate; }
                set { _sampleRate = value; }
            }

            private int _numChannels = 32;
            public int NumberOfChannels
            {
                get { return _numChannels; }
                set { _numChannels = value; }
            }

            /// <summary>
            /// Sent last. RackFlashClear exposes neither this nor NumberOfChannels, so through the
            /// wrapper they stay at 0 and 32.
            /// </summary>
            private int _lastParameter = 0;
            public int LastParameter
            {
                get { return _lastParameter; }
                set { _lastParameter = value; }
            }

            protected override string _CommandDescription
            {
                get { return "Flash Clear (Rack)"; }
            }
            protected override string _CommandString
            {
                get { return "FLASH CLEAR"; }
            }

            public RackFlashClearCommandString()
            {
                RackCommand = true;
            }
            public override byte[] GetParameters()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" ");
                // The order is rate, then recording time, then channels, then the last parameter.
                // This differs from the order of the property declarations. The doubles are
                // written with a '.' decimal point whatever the culture.
                sb.Append(SampleRate.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(RecordingTime.ToString(CultureInfo.InvariantCulture));
                sb.Append(" ");
                sb.Append(NumberOfChannels.ToString());
                sb.Append(" ");
                sb.Append(LastParameter.ToString());
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
        }

        /// <summary>
        /// Exposes only the rate and the recording time, both as doubles, while the channel count
        /// and last parameter keep their defaults.
        /// </summary>
        public class RackFlashClear : CommandBase
        {
            RackFlashClearCommandString _CommandString
            {
                get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as RackFlashClearCommandString; }
            }
            public double SampleRate
            {
                get { return _CommandString.SampleRate; }
                set { _CommandString.SampleRate = value; }
            }
            public double RecordingTime
            {
                get { return _CommandString.RecordingTime; }
                set { _CommandString.RecordingTime = value; }
            }

            public RackFlashClear(ICommunication sock)
                : base(sock)
            {
                // Each command builds its own command-string object, so settings are never shared
                // between instances.
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new RackFlashClearCommandString());
                cmd.RebuildBytes = true;
                cmd.ReplyWait = 0;
                baseCommand = cmd;
            }

            public RackFlashClear(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new RackFlashClearCommandString());
                cmd.RebuildBytes = true;
                cmd.ReplyWait = 0;
                baseCommand = cmd;
            }

            protected override void ProcessData()
            {
                TDASCommandPacketBase resp = baseResponse as TDASCommandPacketBase;
                if (null == resp)
                    return;

                string response = System.Text.Encoding.ASCII.GetString(resp.ToBytes());
                string start = "FLASH: ";
                int start_index = response.IndexOf(start);
                int end_index = response.LastIndexOf("\r\n");
                // Two characters beyond "FLASH: " are skipped as well. A reply without the marker
                // is kept whole; one without a CRLF, or shorter than the skip, gives "".
                int extra_size = start.Length + 2;
                // Math.Min keeps the start inside the string, so Substring can't run past its end.
                // For "FLASH: ABCD\r\n", from is 9 and the CRLF is at 11, giving "CD".
                int from = start_index < 0 ? 0 : Math.Min(start_index + extra_size, response.Length);
                _responseData = response.Substring(from, Math.Max(end_index - from, 0));
            }
        }

        public class RackArm : CommandBase
        {
            RackArmCommandString _CommandString
            {
                get { return (baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as RackArmCommandString; }
            }

            /// <summary>
            /// Only these three names can be written through ArmState. The getter throws
            /// ArgumentException if the stored text is not one of them.
            /// </summary>
            public enum ArmStates { NOW, OFF, RF}
            public RackArm.ArmStates ArmState
            {
                get { return (RackArm.ArmStates)Enum.Parse(typeof(RackArm.ArmStates), _CommandString.ArmState); }
                set { _CommandString.ArmState = value.ToString(); }
            }

            public RackArm(ICommunication sock)
                : base(sock)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new RackArmCommandString());
                cmd.RebuildBytes = true;
                cmd.ReplyWait = 0; //Who knows how fast the trigger will occur
                baseCommand = cmd;
            }

            public RackArm(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new RackArmCommandString());
                cmd.RebuildBytes = true;
                cmd.ReplyWait = 0; //Who knows how fast the trigger will occur
                baseCommand = cmd;
            }
        }
    }
}
