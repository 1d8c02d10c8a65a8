/*
 * Supplies "LEDS" as both command text and description, overriding neither GetCommandPortion,
 * RackCommand nor the parameters.
 */
using RALMEDEX.DASLib.Command;
using RALMEDEX.DASLib.Command.TDAS;
using RALMEDEX.DASLib.Communication;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class LEDSCommandString : CommandString
    {
        #region overrides

        protected override string _CommandDescription
        {
            get { return "LEDS"; }
        }

        protected override string _CommandString { get { return "LEDS"; } }
        #endregion
    }
}
