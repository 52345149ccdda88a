/*
 * Names four explicit no-go list levels, numbered 0 to 3.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public enum NoGoListMode
    {
        ReadyToSyncOnly = 0,
        SchoolLevelOnly = 1,
        SchoolAndDistrict = 2,
        DistrictLevelOnly = 3
    }
}
