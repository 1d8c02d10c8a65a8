/*
 * Sends "?N" and treats the whole extracted reply text as the serial number, caching it on first
 * read. Its ResponseToString adds a "SerialNumber: ..." line only when a response packet exists.
 */
using System.Collections.Generic;

using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class SerialNumberCommandString : CommandString
    {
        #region overrides
        protected override string _CommandString{get { return "?N"; }}

        protected override string _CommandDescription
        {
            get
            {
                return "SerialNumber - ?N";
            }
        }

        #endregion
    }

    public class QuerySerialNumber: CommandBase
    {
        private string _serialNumber;

        public string SerialNumber
        {
            get
            {
                // A null reply is not cached, so each later read tries again through ResponseData,
                // which reparses while the reply text is still null.
                if (_serialNumber == null)
                {
                    _serialNumber = ResponseData;
                }
                return _serialNumber;
            }
        }
        public QuerySerialNumber(ICommunication sock) : base(sock)
        {
            this.baseCommand = new TDASCommandPacketBase(new SerialNumberCommandString());
        }
        public QuerySerialNumber(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            this.baseCommand = new TDASCommandPacketBase(new SerialNumberCommandString());
        }

        #region overrides
        public override void ResponseToString(ref List<List<string>> lines)
        {
            base.CommandToString(ref lines);
            if (baseResponse != null)
            {
                var responseList = new List<string>();
                // Reading SerialNumber here can run ProcessData and throw
                // InvalidOperationException for a reply starting with "err".
                responseList.Add(string.Format("SerialNumber: {0}", this.SerialNumber));
                lines.Add(responseList);
            }
        }
        #endregion
    }
}
