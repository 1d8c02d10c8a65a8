/*
 * Command string "SS" with no parameters; it encodes as four bytes, the two letters plus CR LF,
 * and RackCommand keeps its default of true.
 */
using System;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class SingleSampleCommandString : CommandString
    {
        #region COMMAND STRING IMPLEMENTATIONS
        protected override string _CommandString
        {
            get { return "SS"; }
        }

        protected override string _CommandDescription
        {
            get { return "Single Sample - SS"; }
        }
        #endregion COMMAND STRING IMPLEMENTATIONS
    }
}
