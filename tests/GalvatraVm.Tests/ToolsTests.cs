using System;
using System.Data.SqlServerCe;
using System.IO;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class ToolsTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly Tools tools = new Tools();

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void ASoundDatabaseVerifiesAndCompactsInPlaceOrIntoANewFile()
        {
            Assert.True(tools.VerifyDB(db.Properties));
            tools.CompactDB();
            DBProperties copy = new DBProperties { DBName = db.Folder + "Copy.sdf", DBAccessKey = "key" };
            tools.CompactDB(copy);
            Assert.True(tools.VerifyDB(copy));
            Assert.Equal("0", new Labels { DbProperties = copy }.GetSettingValue(Labels.SettingDescriptions.LastLabelDailySequence));
        }

        [Fact]
        public void MaintenanceOfAMissingDatabaseFailsAndCreatesNothing()
        {
            DBProperties missing = new DBProperties { DBName = db.Folder + "Missing.sdf", DBAccessKey = "key" };
            Assert.Equal(25046, Assert.Throws<SqlCeException>(() => tools.VerifyDB(missing)).NativeError);
            Assert.Throws<SqlCeException>(() => tools.RepairDB());
            Assert.Throws<SqlCeException>(() => tools.CompactDB());
            Assert.False(File.Exists(missing.DBName));
        }

        [Fact]
        public void ADamagedDatabaseIsReportedAndRepaired()
        {
            byte[] file = File.ReadAllBytes(db.Properties.DBName);
            for (int i = file.Length - 8192; i < file.Length - 4096; i++)
                file[i] = 0xA5;
            File.WriteAllBytes(db.Properties.DBName, file);

            Assert.False(tools.VerifyDB(db.Properties));
            Assert.Throws<SqlCeException>(() => tools.RepairDB());
            tools.RepairDB(DBRepairOption.DeleteCorruptedRows);
            Assert.True(tools.VerifyDB(db.Properties));
        }
    }
}
