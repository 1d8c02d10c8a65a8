/*
 * Command string for "SDR" with no parameters; the constructor switches RackCommand off, so the
 * command is addressed to a module.
 */
namespace RALMEDEX.DASLib.Command.TDAS
{
    class SetupTOMDASReadCommandString : CommandString
    {
        #region COMMAND STRING IMPLEMENTATIONS
        protected override string _CommandDescription
        {
            get { return "SETUP DAS READ - SDR (TOM)"; }
        }

        /// <summary>
        /// GetBytes turns this into five bytes: the three letters plus CR LF.
        /// </summary>
        protected override string _CommandString
        {
            get { return "SDR"; }
        }
        #endregion COMMAND STRING IMPLEMENTATIONS

        #region CONSTRUCTORS
        public SetupTOMDASReadCommandString()
            : base()
        {
            RackCommand = false;
        }
        #endregion CONSTRUCTORS
    }
}
