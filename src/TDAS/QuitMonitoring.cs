/*
 * Sends the "Q" command wrapped in a TDASCommandPacketBase with the rack prefix. It leaves
 * RebuildBytes off, because these bytes never change.
 */
using RALMEDEX.DASLib.Communication;
namespace RALMEDEX.DASLib.Command.TDAS
{
    public class QuitMonitoring : CommandBase
    {

        #region CONSTRUCTORS
        public QuitMonitoring(ICommunication sock) : base(sock)
        {
            base.baseCommand = new TDASCommandPacketBase(new QuitCommandString());
        }

        public QuitMonitoring(ICommunication sock, int msTimeout)
            : base(sock, msTimeout)
        {
            base.baseCommand = new TDASCommandPacketBase(new QuitCommandString());
        }
        #endregion CONSTRUCTORS
    }

}
