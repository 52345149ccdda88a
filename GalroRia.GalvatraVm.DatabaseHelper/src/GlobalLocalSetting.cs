/*
 * Keys for IGlobalSettings.UpdateLocalSetting; values start at 1, not 0.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	public enum GlobalLocalSetting
	{
		CheckOutDefaultSortBy = 1,
		ReportPrinter = 2,
		ReportDefaultOrder = 3,
		InstallationID = 4,
		LicenseCode = 5
	}
}
