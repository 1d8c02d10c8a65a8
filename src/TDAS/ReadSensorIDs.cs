/*
 * Sends "READ SENSOR ID" to one module, with RackCommand false, and collects the sensor IDs from
 * the reply. ProcessData splits the reply on single spaces, skips the first two tokens and keeps
 * every later token except "OK". IDs triggers the parse on first use.
 */
using System;
using System.Collections.Generic;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class ReadSensorIDsCommandString : CommandString
    {
        #region overrides
        protected override string _CommandDescription
        {
            get { return "Read Sensor ID"; }
        }

        protected override string _CommandString { get { return "READ SENSOR ID"; } }
        public ReadSensorIDsCommandString()
            : base()
        {
            this.RackCommand = false;
        }

        public override string GetCommandPortion()
        {
            return "READ";
        }
        #endregion
    }

    /// <summary>
    /// get the value of all readable channel config plugs
    /// </summary>
    public class ReadSensorIDs : CommandBase
    {
        List<string> _ids;
        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }


        /// <summary>
        /// Returns the list itself, not a copy. For an empty or missing reply, _ids stays null, so
        /// IDs returns null and retries parsing on each read.
        /// </summary>
        public IList<string> IDs { get { if (_ids == null) { ProcessData(); } return _ids; } }

        public ReadSensorIDs(ICommunication sock) : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new ReadSensorIDsCommandString());
            this.baseCommand = commandPacketBase;
            commandPacketBase.RebuildBytes = true;
        }
        public ReadSensorIDs(ICommunication sock, int msTimeout) : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new ReadSensorIDsCommandString());
            this.baseCommand = commandPacketBase;
            commandPacketBase.RebuildBytes = true;
        }

        #region overrides
        protected override void ProcessData()
        {
            base.ProcessData();
            if (_responseData == null || _responseData.Length < 1)
                return;

            _ids = new List<string>();
            string[] tokens = this.ResponseData.Split(' ');
            // Starting at 2 skips the first two tokens, so "A B X1 OK X2" yields X1 and X2.
            // Split(' ') keeps the empty strings left by repeated spaces, and those are added as
            // IDs.
            for (int i = 2; i < tokens.Length; i++)
            {
                // Only an exact, case-sensitive "OK" is dropped; "ok" would be kept as an ID.
                if("OK" != tokens[i])
                {
                    _ids.Add(tokens[i]);
                }
            }

        }
        #endregion
    }
}
