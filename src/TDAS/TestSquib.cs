/*
 * Measures the resistance of one squib with the "TS" command. TestSquibCommandString adds the
 * channel number to the request. TestSquib wraps it in a packet and parses the numeric reply into
 * ResistanceOhms. The resistance starts as NaN, which marks it as not yet parsed. Reading the
 * property while it is NaN runs ProcessData on whatever reply the base class has stored, so the
 * value appears on the first read after the exchange.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Globalization;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    public class TestSquibCommandString : CommandString
    {
        private int _channelIndex;

        public int ChannelIndex
        {
            get { return _channelIndex; }
            set { _channelIndex = value; }
        }

        #region COMMAND STRING IMPLEMENTATIONS

        protected override string _CommandDescription
        {
            get { return "Test Squib "; }
        }

        protected override string _CommandString
        {
            get { return "TS"; }
        }

        #endregion COMMAND STRING IMPLEMENTATIONS

        public TestSquibCommandString()
            : base()
        {
        }

        public override byte[] GetParameters()
        {
            // For ChannelIndex 5 this is " 5". The index is sent as given, with no check on its
            // range.
            String parameters = String.Format(" {0}", ChannelIndex);
            return Encoding.ASCII.GetBytes(parameters);
        }
    }

    public class TestSquib : CommandBase
    {
        private TestSquibCommandString _commandString
        {
            get
            {
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as TestSquibCommandString;
            }
        }

        public int ChannelIndex
        {
            get { return _commandString.ChannelIndex; }
            set { _commandString.ChannelIndex = value; }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        /// <summary>
        /// NaN means that no value has been parsed yet, and the getter uses it as that signal.
        /// </summary>
        private Double _resistanceOhms = Double.NaN;
        public Double ResistanceOhms
        {
            get
            {
                // With no reply packet, ProcessData changes nothing and the getter returns NaN.
                // Every later read tries to parse again.
                if (Double.IsNaN(_resistanceOhms))
                {
                    ProcessData();
                }
                return _resistanceOhms;
            }

            set
            {
                // Setting NaN makes the next read parse the reply again.
                _resistanceOhms = value;
            }
        }

        public TestSquib(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestSquibCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestSquib(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestSquibCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        protected override void ProcessData()
        {
            var baseResp = this.baseResponse as TDASCommandPacketBase;
            if (baseResp != null)
            {
                var respStr = Encoding.ASCII.GetString(baseResp.ToBytes());
                var baseCmd = this.baseCommand as TDASCommandPacketBase;

                // This takes the first colon anywhere in the reply, so a colon earlier in the text
                // would move the slice.
                var i = respStr.IndexOf(":");
                var j = respStr.LastIndexOf("\r\n");
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                // Trim drops the padding around the number, so a reply such as " 2.31 " still
                // parses.
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex).Trim();

                Double result;
                // A reply that does not parse as a number leaves the resistance at its previous
                // value, NaN when nothing has been parsed yet. The rack writes a '.' decimal point.
                if (Double.TryParse(ResponseData, CultureInfo.InvariantCulture, out result))
                {
                    _resistanceOhms = result;
                }
            }
        }
    }
}
