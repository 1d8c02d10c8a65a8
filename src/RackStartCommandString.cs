/*
 * Defines the parameterless START command text, flagged as a rack command when constructed, with
 * the same string used as its description.
 */
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command
{
    namespace TDAS
    {
        class RackStartCommandString : CommandString
        {
            protected override string _CommandDescription
            {
                get { return "START"; }
            }
            protected override string _CommandString
            {
                get { return "START"; }
            }
            public RackStartCommandString()
            {
                RackCommand = true; //Start All Modules
            }
        }
    }
}
