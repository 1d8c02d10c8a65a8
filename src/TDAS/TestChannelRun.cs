/*
 * TestChannelRun sends a TEST CHANNEL RUN request built by a TestChannelRunCommandString and fails
 * when the reply reports an error. ChannelIndex passes through to the command string, and
 * ModuleIndex and RackCommand pass through to the packet. ProcessData takes the reply text after
 * the echoed command up to the last CRLF, stores it as the response data, and throws a
 * CommandException if that text contains "ERR".
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestChannelRun : CommandBase
    {
        private TestChannelRunCommandString _commandString
        {
            get
            {
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as TestChannelRunCommandString;
            }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        /// <summary>
        /// The value is applied to the packet and its command string.
        /// </summary>
        public Boolean RackCommand
        {
            // The getter reads only the packet's flag. A value set directly on the command string
            // from elsewhere would not show up here.
            get { return (this.baseCommand as TDASCommandPacketBase).RackCommand; }
            set
            {
                (this.baseCommand as TDASCommandPacketBase).RackCommand = value;
                _commandString.RackCommand = value;
            }
        }

        /// <summary>
        /// A negative value requests every channel, because the command string sends "ALL" in its
        /// place.
        /// </summary>
        public int ChannelIndex
        {
            get { return _commandString.ChannelIndex; }
            set { _commandString.ChannelIndex = value; }
        }

        public TestChannelRun(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new TestChannelRunCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestChannelRun(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new TestChannelRunCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        protected override void ProcessData()
        {
            var baseResp = this.baseResponse as TDASCommandPacketBase;
            if (baseResp != null)
            {
                var respStr = System.Text.Encoding.ASCII.GetString(baseResp.ToBytes());
                var baseCmd = this.baseCommand as TDASCommandPacketBase;

                var i = respStr.IndexOf("TEST: CHANNEL RUN");
                var j = respStr.LastIndexOf("\r\n");
                // The slice uses the same offsets as TestChannelRead: it skips the command-string
                // length plus two past the marker and stops before the last CRLF.
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex);
                // The match is case-sensitive, so only an upper-case "ERR" anywhere in the reply
                // fails the command.
                if (ResponseData.IndexOf("ERR") >= 0)
                {
                    throw new CommandException(CommandErrorReason.FailedValidation, ResponseData);
                }
            }
        }
    }
}
