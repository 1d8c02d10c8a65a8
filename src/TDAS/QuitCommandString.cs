/*
 * Command string for "Q" with no parameters; RackCommand keeps its default of true, so the packet
 * writes the rack prefix.
 */
namespace RALMEDEX.DASLib.Command.TDAS
{
    class QuitCommandString : CommandString
    {

        #region COMMAND STRING IMPLEMENTATIONS

        protected override string _CommandString
        {
            get { return "Q"; }
        }

        protected override string _CommandDescription
        {
            get { return "Quit Monitoring Data - Q"; }
        }
        #endregion COMMAND STRING IMPLEMENTATIONS
    }
}
