/*
 * Command string that sends "TEST ARMST" addressed to a module, while GetCommandPortion reports
 * only "TEST".
 */
namespace RALMEDEX.DASLib.Command.TDAS
{
    class GetTOMSwitchCommandString : CommandString
    {
        protected override string _CommandDescription
        {
            get { return "Get TOM Switch - ARMST"; }
        }

        protected override string _CommandString
        {
            get { return "TEST ARMST"; }
        }

        public GetTOMSwitchCommandString()
        {
            // Makes the packet write a module address instead of the rack prefix.
            RackCommand = false;
        }

        public override string GetCommandPortion()
        {
            return "TEST";
        }
    }
}
