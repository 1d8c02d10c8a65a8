/*
 * Reads the resistance of every squib on a module at once with the "TSA" command and returns them
 * as an array in reply order. TestSquibArrayCommandString adds no parameters of its own.
 * TestSquibArray wraps it in a packet, and ProcessData splits the reply text on spaces. The array
 * is null until it is first parsed, and reading ResistanceOhms while it is null runs ProcessData
 * on the stored reply.
 */
using System;
using System.Globalization;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    /// <summary>
    /// It does not override GetParameters, so the request parameters are whatever the CommandString
    /// base produces.
    /// </summary>
    internal class TestSquibArrayCommandString : CommandString
    {
        #region COMMAND STRING IMPLEMENTATIONS

        protected override string _CommandDescription
        {
            get { return "TSA"; }
        }

        protected override string _CommandString
        {
            get { return "TSA"; }
        }

        #endregion
    }

    public class TestSquibArray : CommandBase
    {
        /// <summary>
        /// It stays null until a reply is parsed or a caller sets it.
        /// </summary>
        private double[] _resistanceOhms;

        private TestSquibArrayCommandString _commandString
        {
            get
            {
                return (this.baseCommand as TDASCommandPacketBase).GetCommandStringObject(0) as TestSquibArrayCommandString;
            }
        }

        public int ModuleIndex
        {
            get { return (this.baseCommand as TDASCommandPacketBase).ModuleIndex; }
            set { (this.baseCommand as TDASCommandPacketBase).ModuleIndex = value; }
        }

        public double[] ResistanceOhms
        {
            get
            {
                // With no reply packet ProcessData does nothing, so the getter can still return
                // null. Callers should check for null before indexing.
                if (_resistanceOhms == null)
                {
                    ProcessData();
                }

                return _resistanceOhms;
            }

            set { _resistanceOhms = value; }
        }

        public TestSquibArray(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new TestSquibArrayCommandString());
            this.baseCommand = command;
            command.RebuildBytes = true;
        }

        public TestSquibArray(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase command = new TDASCommandPacketBase(
                new TestSquibArrayCommandString());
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

                // i should be pointing to index of TSA: 
                // then end the response string at /r/n   
                // returning just the responses between these
                var i = respStr.IndexOf(baseCmd.GetCommandString(0) + ":");
                var j = respStr.LastIndexOf("\r\n");
                // This skips the command text, the colon and one space, so for "TSA: " the values
                // start five characters after the marker.
                var promptIndex = baseCmd.GetCommandString(0).Length + 2;
                _responseData = respStr.Substring(i + promptIndex, (j - i) - promptIndex).Trim();

                // An empty reply still splits into one empty entry, so it yields an array holding
                // a single NaN and never an empty array. Double spaces add NaN entries as well.
                var resistanceList = ResponseData.Split(' ');
                _resistanceOhms = new double[resistanceList.Length];
                for (var x = 0; x < resistanceList.Length; x++)
                {
                    double result;
                    // An entry that does not parse becomes NaN, which keeps the array positions
                    // aligned with the reply order. The rack writes a '.' decimal point.
                    bool success = Double.TryParse(resistanceList[x], CultureInfo.InvariantCulture, out result);
                    if (success)
                    {
                        _resistanceOhms[x] = result;
                    }
                    else
                    {
                        _resistanceOhms[x] = Double.NaN;
                    }
                }
            }
        }
    }
}
