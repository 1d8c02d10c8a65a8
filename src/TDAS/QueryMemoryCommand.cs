/*
 * Sends "?M" to one module and turns the space-separated reply into byte counts: the first token
 * is the total, the second the free amount. Both values are parsed together on the first access of
 * either property and cached in nullable fields. The available figure is 90% of the free amount,
 * or 90% of the total when the reply has only one token.
 */
using System;

using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;



namespace RALMEDEX.DASLib.Command.TDAS
{
    class QueryMemoryCommandString : CommandString
    {

        #region overrides
        protected override string _CommandDescription
        {
            get { return "Query Memory - ?M"; }
        }

        protected override string _CommandString { get { return "?M"; } }
        public QueryMemoryCommandString()
            : base()
        {
            this.RackCommand = false;
        }
        #endregion
    }

    public class QueryMemoryCommand : CommandBase
    {
        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        UInt64? _availableRamBytes;
        UInt64? _totalRamBytes;


        public UInt64 AvailableRamBytes
        {
            get 
            {
                // If the reply has no tokens, ParseLongs leaves both fields null and .Value throws
                // InvalidOperationException.
                if (_availableRamBytes == null)
                { 
                    ParseLongs();
                }
                return _availableRamBytes.Value;
            }
        } 

        public UInt64 TotalRamBytes
        {
            get
            {
                if (_totalRamBytes == null)
                {
                    ParseLongs();
                }
                return _totalRamBytes.Value;
            }
        }

      
        /// <summary>
        /// Strips "MB" and scales by size. Values under 1024 are multiplied by 1048576, so "512MB"
        /// gives 536870912. Values under 1048576 are multiplied by 1024, so "2048" gives 2097152.
        /// Larger values are returned unchanged. double.Parse here follows the current culture.
        /// </summary>
        private double ParseDouble(string s)
        {
            s = s.Replace("MB", "");
            double v = double.Parse(s);
            if (v < 1024.0)
                v *= 1048576.0;
            else if (v < 1048576.0)
                v *= 1024.0;
            return v;
        }
        private void ParseLongs()
        {
            // RemoveEmptyEntries keeps repeated spaces from producing empty tokens, which
            // ParseDouble would fail on.
            string[] tokens = ResponseData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length >= 1)
                _totalRamBytes = Convert.ToUInt64(ParseDouble(tokens[0]));

            if (tokens.Length >= 2)
            {
                // Convert.ToUInt64 rounds to the nearest integer. A free token of "256MB" gives
                // 268435456 × 0.9 = 241591910.4, which is stored as 241591910.
                _availableRamBytes = Convert.ToUInt64(0.9 * ParseDouble(tokens[1]));
            }
            else if (tokens.Length == 1)
            {
                //FREE IS NOT IN THE RESPONSE!
                _availableRamBytes = Convert.ToUInt64(0.9 * TotalRamBytes);
            }
        }

        public QueryMemoryCommand(ICommunication sock)  : base(sock)
        {
            TDASCommandPacketBase cPacket = new TDASCommandPacketBase(new QueryMemoryCommandString());
            // Both constructors send the query to one module.
            cPacket.RackCommand = false;
            cPacket.RebuildBytes = true;
            this.baseCommand = cPacket;
        }

        public QueryMemoryCommand(ICommunication sock, int msTimeout) : base(sock,msTimeout)
        {
            TDASCommandPacketBase cPacket = new TDASCommandPacketBase(new QueryMemoryCommandString());
            cPacket.RackCommand = false;
            cPacket.RebuildBytes = true;
            this.baseCommand = cPacket;
        }
    }
}
