/*
 * Builds the "R? D" command, marked as not a rack command, and a command object that carries it in
 * a TDAS packet flagged with RebuildBytes. GetCommandPortion returns "R?", the same text that the
 * rack-wide data-available query sends as its full command.
 */
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class ClearDataAvailableCommandString : CommandString
    {
        #region overrides
        protected override string _CommandDescription
        {
            get { return "Clear data available - R? D"; }
        }

        protected override string _CommandString { get { return "R? D"; } }

        public override string GetCommandPortion()
        {
            return "R?";
        }

        public ClearDataAvailableCommandString()
            : base()
        {
            this.RackCommand = false;
        }
        #endregion
    }

    public class ClearDataAvailable : CommandBase
    {
        /// <summary>
        /// Reads and writes the index kept on the packet built in the constructor, so the command
        /// holds no value of its own. The as-cast gives a NullReferenceException if baseCommand is
        /// not a TDASCommandPacketBase.
        /// </summary>
        public int ModuleIndex { get { return (baseCommand as TDASCommandPacketBase).ModuleIndex; } set { (baseCommand as TDASCommandPacketBase).ModuleIndex = value; } }

        public ClearDataAvailable(ICommunication sock)
            : base(sock)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new ClearDataAvailableCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }
        public ClearDataAvailable(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            TDASCommandPacketBase commandPacketBase = new TDASCommandPacketBase(new ClearDataAvailableCommandString());
            commandPacketBase.RebuildBytes = true;
            this.baseCommand = commandPacketBase;
        }

    }
}
