/*
 * Declares database maintenance for COM callers: verifying against given properties, repairing
 * with an option that defaults to RecoverAllOrFail, and compacting, optionally into new
 * properties.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("2FBE8387-4392-485A-B227-A644B14211E6")]
    public interface ITools
    {
        bool VerifyDB(DBProperties DbProperties);
        void RepairDB(DBRepairOption repairOption = DBRepairOption.RecoverAllOrFail);
        void CompactDB(DBProperties NewDBProperties = null);
    }
}
