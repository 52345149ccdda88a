/*
 * Repair choices; DeleteCorruptedRows is 0, so it is the default value.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	public enum DBRepairOption
	{
		DeleteCorruptedRows = 0,
		RecoverAllPossibleRows = 1,
		RecoverAllOrFail = 2
	}
}
