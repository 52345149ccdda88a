using System;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Database maintenance: verify a database, then repair or compact the one that was verified.
    /// </summary>
    [Guid("5C3E9A71-2D84-4F6B-9E10-7B2A4C8D3F56")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Tools : ITools
    {
        private DBProperties _DbProperties;

        public bool VerifyDB(DBProperties DbProperties)
        {
            _DbProperties = DbProperties;
            using (SqlCeEngine engine = new SqlCeEngine(DbProperties.GetLabelsDBConnection()))
                return engine.Verify();
        }

        public void RepairDB(DBRepairOption repairOption = DBRepairOption.RecoverAllOrFail)
        {
            using (SqlCeEngine engine = new SqlCeEngine(_DbProperties.GetLabelsDBConnection()))
                engine.Repair(null, (RepairOption)Enum.Parse(typeof(RepairOption), repairOption.ToString()));
        }

        public void CompactDB(DBProperties NewDBProperties = null)
        {
            using (SqlCeEngine engine = new SqlCeEngine(_DbProperties.GetLabelsDBConnection()))
                engine.Compact(NewDBProperties == null ? null : NewDBProperties.GetLabelsDBConnection());
        }
    }
}
