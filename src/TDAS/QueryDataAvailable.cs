/*
 * Defines two queries. QueryAAFMax sends "?F1" to a module and reads the reply as one unsigned
 * number. QueryDataAvailable sends the rack command "R?" and reads its reply in two ways:
 * IsDownloaded checks the reply text on every read, while eventCodes splits it once into tokens
 * and, as a side effect, fills PreTriggerSamples and PostTriggerSamples. Those two counts keep
 * their previous values, zero by default, until eventCodes has been read with a "Y" or "D" reply.
 */
using System;
using System.Linq;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Communication;


namespace RALMEDEX.DASLib.Command.TDAS
{
    class DataAvailableCommandString : CommandString
    {

        #region overrides
        protected override string _CommandDescription
        {
            get { return "Retrieve data available - R?"; }
        }

        protected override string _CommandString { get { return "R?"; } }
        public DataAvailableCommandString()
            : base()
        {
            // Unlike "?F1" and "R? D", this text is marked as a rack command.
            this.RackCommand = true;
        }
        #endregion
    }

    class QueryAAFMaxCommandString : CommandString
    {
        protected override string _CommandDescription
        {
            get { return "Query AAF max - ?F1"; }
        }

        protected override string _CommandString { get { return "?F1"; } }
        public QueryAAFMaxCommandString()
            : base()
        {
            this.RackCommand = false;
        }
    }

    /// <summary>
    /// Class for querying the AAF Max filter
    /// </summary>
    public class QueryAAFMax : CommandBase
    {
        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        public QueryAAFMax(ICommunication sock) : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new QueryAAFMaxCommandString()); 
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
        public QueryAAFMax(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new QueryAAFMaxCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }

        public UInt32 AAFMax
        {
            // Parses the trimmed reply, so " 125 " gives 125. A non-numeric reply throws
            // FormatException, and a negative or too large one throws OverflowException. A reply
            // starting with "err" has already thrown InvalidOperationException inside
            // ResponseData.
            get { return UInt32.Parse(ResponseData.Trim()); }
        }
    }
    /// <summary>
    /// Class for querying the recorder for number of samples and such
    /// </summary>
    public class QueryDataAvailable : CommandBase
    {
        private int _preTriggerSamples;
        private int _postTriggerSamples;
        private string[] _eventCodes = null;
        /// <summary>
        /// Stores the absolute value, so -500 is kept as 500. An int.MinValue makes Math.Abs throw
        /// OverflowException.
        /// </summary>
        public int PreTriggerSamples {set { _preTriggerSamples = Math.Abs(value); } get { return _preTriggerSamples; } }
        public int PostTriggerSamples { get { return _postTriggerSamples; } set { _postTriggerSamples = value; }}

        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }


        public bool IsDownloaded
        {
            get
            {
                // True when the reply starts with "D" or contains "_TESTTRIG_" anywhere. Both
                // checks are case-sensitive, and a missing reply gives false.
                if (ResponseData != null && ResponseData.StartsWith("D"))
                {
                    return true;
                }
                if (ResponseData != null && ResponseData.Contains("_TESTTRIG_"))
                {
                    return true;
                }
                return false;
            }
        }

        public string[] eventCodes
        {
            get
            {
                if (_eventCodes == null)
                {
                    // Only "Y" or "D" replies are parsed. For any other reply, or none, this returns
                    // null and parsing is retried on the next read.
                    if (ResponseData != null && (ResponseData.StartsWith("Y") || ResponseData.StartsWith("D")))
                    {
                        // SmartSplit keeps a quoted code that contains spaces as one token. The
                        // reply needs at least five tokens, or reading tokens[4] throws
                        // IndexOutOfRangeException.
                        string[] tokens = SetupDASRead.SmartSplit(ResponseData);
                        string code = tokens[4];
                        if( code.StartsWith("\""))
                        {
                            // Drops the first and last characters, taking the closing quote to end
                            // the token, so a quoted A B becomes A B.
                            code = code.Substring(1, code.Length-2);
                        }
                        _eventCodes = new string[] { code };
                        // TryParse always writes its out argument, so a token that cannot be
                        // parsed resets the post-trigger count to 0.
                        int.TryParse(tokens[2], out _postTriggerSamples);
                        int preSamples;
                        // The pre-trigger count changes only on a successful parse. It goes
                        // through the setter, so a token of "-500" is stored as 500.
                        if( Int32.TryParse(tokens[1], out preSamples))
                        {
                            this.PreTriggerSamples = preSamples;
                        }
                    }
                }
                return _eventCodes;
            }
        }

        public QueryDataAvailable(ICommunication sock)  : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new DataAvailableCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
        public QueryDataAvailable(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new DataAvailableCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
    }
}
