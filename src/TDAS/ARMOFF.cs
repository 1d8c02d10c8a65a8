/*
 * Defines the "ARM OFF" command text and a command that wraps it in a TDAS packet on the given
 * connection, using either the 30-second default timeout or one the caller passes. Its
 * GetCommandPortion returns only "ARM", the first word of the command string.
 */
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class ARMOFFCommandString : CommandString
    {
        #region overrides

        protected override string _CommandDescription
        {
            get { return "ARM OFF"; }
        }

        protected override string _CommandString { get { return "ARM OFF"; } }

        public override string GetCommandPortion()
        {
            return "ARM";
        }
        #endregion
    }

    public class ARMOFF : CommandBase
    {


        public ARMOFF(ICommunication sock): base(sock)
        {
            this.baseCommand = new TDASCommandPacketBase(new ARMOFFCommandString());
        }

        public ARMOFF(ICommunication sock, int msTimeOut) : base(sock, msTimeOut)
        {
            this.baseCommand = new TDASCommandPacketBase(new ARMOFFCommandString());
        }

    }
}
