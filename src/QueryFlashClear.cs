/*
 * Sends FLASH CLEAR? to module 0 and reports the clear as done only when the sliced answer is
 * exactly "Y". ProcessData cuts the answer out of the reply, and Done calls it on first use while
 * _responseData is still null.
 */
using System;
using System.Text;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        class QueryFlashClearCommandString : CommandString
        {
            protected override string _CommandDescription
            {
                get { return "FLASH CLEAR?"; }
            }

            protected override string _CommandString
            {
                get { return "FLASH CLEAR?"; }
            }

            public QueryFlashClearCommandString()
            {
                RackCommand = false;
                ExpectsData = true;
            }
        }

        public class QueryFlashClear : CommandBase
        {
            public QueryFlashClear(ICommunication sock)
                : base(sock)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new QueryFlashClearCommandString());
                // The module is fixed at 0, and nothing in this class changes it.
                cmd.ModuleIndex = 0;
                cmd.RebuildBytes = true;
                cmd.RackCommand = false;
                baseCommand = cmd;
            }

            public QueryFlashClear(ICommunication sock, int msTimeout)
                : base(sock, msTimeout)
            {
                TDASCommandPacketBase cmd = new TDASCommandPacketBase(new QueryFlashClearCommandString());
                cmd.ModuleIndex = 0;
                cmd.RebuildBytes = true;
                cmd.RackCommand = false;
                baseCommand = cmd;
            }

            public bool Done
            {
                get
                {
                    if (null == _responseData)
                        ProcessData();

                    // The comparison is exact and case-sensitive, so "y", "Y " or any error text
                    // all count as not done.
                    return (_responseData == "Y");
                }
            }

            protected override void ProcessData()
            {
                // A response of another type leaves _responseData null, so Done returns false and
                // parses again on every read.
                TDASCommandPacketBase resp = baseResponse as TDASCommandPacketBase;
                if (null == resp)
                    return;

                string response = System.Text.Encoding.ASCII.GetString(resp.ToBytes());
                string start = "FLASH: CLEAR? ";
                int start_index = response.IndexOf(start);
                int end_index = response.LastIndexOf("\r\n");
                // The slice covers the text between "FLASH: CLEAR? " and the last CRLF. A reply
                // without the marker is kept whole, and one without a CRLF gives "".
                int from = start_index < 0 ? 0 : start_index + start.Length;
                // For "FLASH: CLEAR? Y\r\n", from is 14 and the CRLF is at 15, giving "Y".
                _responseData = response.Substring(from, Math.Max(end_index - from, 0));
            }
        }
    }
}
