/*
 * Reads the squib firing voltage of a module with the "TSV" command. TestSquibVoltageCommandString
 * supplies only the command word and description. TestSquibVoltage wraps it in a packet and parses
 * the single number in the reply. SquibVoltage starts as NaN, and reading it while it is still NaN
 * runs ProcessData on the stored reply. When the reply gives no number, the value stays unchanged,
 * so repeated reads keep trying.
 */
using RALMEDEX.DASLib.Communication;
using System;
using System.Globalization;
using System.Text;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// It does not override GetParameters, so any parameters come from the CommandString base.
    /// </summary>
    public class TestSquibVoltageCommandString : CommandString
    {
        protected override string _CommandDescription
        {
            get { return "Test Squib Voltage"; }
        }

        protected override string _CommandString
        {
            get { return "TSV"; }
        }
    }

    public class TestSquibVoltage : CommandBase
    {
        private TestSquibVoltageCommandString _commandString
        {
            get
            {
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as TestSquibVoltageCommandString;
            }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        /// <summary>
        /// NaN means that nothing has been parsed yet. Assigning NaN through the setter makes the
        /// next read parse the reply again.
        /// </summary>
        private Double _squibVoltage = Double.NaN;
        public Double SquibVoltage
        {
            get
            {
                // With no reply packet the value stays NaN, and the getter returns NaN.
                if (Double.IsNaN(_squibVoltage))
                {
                    ProcessData();
                }
                return _squibVoltage;
            }

            set
            {
                _squibVoltage = value;
            }
        }

        public TestSquibVoltage(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestSquibVoltageCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestSquibVoltage(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(new TestSquibVoltageCommandString());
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

                // i should be pointing to index of TSV: 
                // then end the response string at /r/n   
                // returning just the responses between these
                var i = respStr.IndexOf(baseCmd.GetCommandString(0) + ":");
                var j = respStr.LastIndexOf("\r\n");
                // For "TSV" the value starts 5 characters past the start of "TSV:": 3 for the
                // command text plus the colon and a space.
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                // Trim removes the space and padding around the number before TryParse sees it.
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex).Trim();

                // an unparsable response leaves the squib voltage unchanged; the rack writes a '.'
                // decimal point whatever the culture
                Double result;
                var isValid = Double.TryParse(ResponseData, CultureInfo.InvariantCulture, out result);
                if (isValid)
                {
                    // The value is stored through the setter. Because a parsed number is never
                    // NaN, later reads no longer call ProcessData.
                    SquibVoltage = result;
                }
            }
        }
    }
}
