namespace RALMEDEX.DASLib.Command.TDAS
{
}
