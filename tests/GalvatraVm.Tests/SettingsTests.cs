using System;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class SettingsTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly GalvatraVMSettings settings = new GalvatraVMSettings();

        public SettingsTests()
        {
            db.Properties.InstallationIDString = "5A17";
            db.Properties.LocationType = DBProperties.DBLocation.galvatraVM_Central;
            settings.DbProperties = db.Properties;
            settings.UpdateInstallationInfo("STATION-1,8,CODE-9");
        }

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void InstallationSetupStoresTheCodeAndCreatesTheRows()
        {
            Assert.Equal("CODE-9", settings.GlobalSettings.GetSetting("LicenseCode"));
            Assert.Equal(8, db.Scalar("SELECT COUNT(*) FROM LabelsSettings"));
            Assert.Equal(8, db.Scalar("SELECT COUNT(*) FROM src_tbl_device_settings WHERE InstallartionPSC = " + 0x5A17));
            Assert.Equal(8, settings.labelsSettings.SupportedLabels);
            Assert.Equal(8, settings.devicesSettings.SupportedLabels);

            settings.UpdateInstallationInfo("STATION-1,10,CODE-9");
            Assert.Equal(10, db.Scalar("SELECT COUNT(*) FROM LabelsSettings"));
        }

        [Fact]
        public void GlobalSettingsSaveAndMarkForSync()
        {
            GlobalSettings global = settings.GlobalSettings;
            global.BasicProperties.Director = "Pat";
            Assert.True(global.UpdateSettings());

            BasicSettings toSync = new GalvatraVMSettings { DbProperties = db.Properties }.GlobalSettings.GetSettingsToSync();
            Assert.Equal("Pat", toSync.Director);
            Assert.Null(global.GetSettingsToSync());
            Assert.Equal("", global.OrganizationName);
        }

        [Fact]
        public void LocalSettingsAndSpecialSettingsAreWritten()
        {
            GlobalSettings global = settings.GlobalSettings;
            global.UpdateLocalSetting(GlobalLocalSetting.CheckOutDefaultSortBy, (byte)3);
            Assert.Equal((byte)3, global.GetSetting("DefaultCheckOutSortBy"));
            Assert.Null(global.GetSetting("No such column"));

            Assert.True(global.SetSpecialSettingsToSync(new SpecialSettings { OrganizationName = "North School" }));
            Assert.Equal("North School", global.GetSetting("OrganizationName"));
        }

        [Fact]
        public void BadgeTypeSettingsAndAnswersAreSaved()
        {
            LabelsSettings labels = settings.labelsSettings;
            Assert.Equal(8, labels.GetLabelTitles().Length);
            labels[2].LabelTitle = "Contractor";
            labels[2].AdditionalInfo[1].InfoAnswers.UpdateAnswers("Blue\nRed");
            Assert.True(labels.SaveLabelSettings(2));

            LabelsSettings reloaded = new GalvatraVMSettings { DbProperties = db.Properties }.labelsSettings;
            Assert.Equal("Contractor", reloaded[2].LabelTitle);
            Assert.Equal("Blue\nRed", reloaded[2].AdditionalInfo[1].InfoAnswers.GetAnswersSeparatedByNewLineChar());

            reloaded[2].AdditionalInfo[1].InfoAnswers.UpdateAnswers("Red");
            Assert.True(reloaded.SaveLabelSettings(2, true));
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM LabelAddlInfoAnswers"));
            Assert.Equal("Red", Assert.Single(reloaded.GetAdditionalInfoAnswersToSync()).AddlInfAnswer.AnswerText);
        }

        [Fact]
        public void AnswersReceivedBySyncAreStoredOnce()
        {
            LabelsSettings labels = settings.labelsSettings;
            for (int sync = 0; sync < 3; sync++)
            {
                if (sync == 2)
                    labels = new GalvatraVMSettings { DbProperties = db.Properties }.labelsSettings;
                labels.SetAdditionalInfoAnswersToSync(new[] { new LabelInfoAnswer(new AddlInfoAnswer("Blue", SettingSyncState.NewRecToCloud), 2, 1) });
            }
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM LabelAddlInfoAnswers"));
            Assert.Equal("Blue", labels[2].AdditionalInfo[1].InfoAnswers.GetAnswersSeparatedByNewLineChar());
        }

        [Fact]
        public void DeviceSettingsAreSavedForThisStation()
        {
            DevicesSettings devices = settings.devicesSettings;
            devices[1].Printer = "Front desk";
            Assert.True(devices.SaveDeviceSettings(1));

            DevicesSettings reloaded = new GalvatraVMSettings { DbProperties = db.Properties }.devicesSettings;
            Assert.Equal("Front desk", reloaded[1].Printer);
            Assert.Throws<ArgumentException>(() => reloaded[8]);
        }

        [Fact]
        public void DeviceSettingsSyncMarksSavedRowsAndTakesTheCloudRows()
        {
            DevicesSettings devices = settings.devicesSettings;
            Assert.Equal("Default", devices[1].GraphicOption);
            Assert.True(devices.SaveDeviceSettings(1));
            string station = " FROM src_tbl_device_settings WHERE InstallartionPSC = " + 0x5A17 + " AND LabelTypeID = ";
            Assert.Equal((byte)2, db.Scalar("SELECT SyncState" + station + "1"));

            devices.GetSettingsToSync();
            Assert.Equal((byte)1, db.Scalar("SELECT SyncStateInBatch" + station + "1"));
            settings.CompleteSync();
            Assert.Equal(0, db.Scalar("SELECT SyncState + SyncStateInBatch" + station + "1"));

            DeviceSettings cloud = devices[3];
            cloud.Printer = "Cloud printer";
            devices.SetSettingsToSync(new[] { cloud });
            Assert.Equal("Cloud printer", db.Scalar("SELECT Printer" + station + "3"));
            Assert.Equal(DBNull.Value, db.Scalar("SELECT Printer FROM src_tbl_device_settings WHERE InstallartionPSC = 0 AND LabelTypeID = 3"));
        }

        [Fact]
        public void NoGoListsAreEditedSavedAndSearched()
        {
            NoGoListNames school = settings.SchoolNoGoList;
            school.SetFromLocalApp("John Smith\nJane Roe");
            Assert.True(school.ChangesPendingForSaving);
            Assert.True(school.SaveNoGoList());
            settings.DistrictNoGoList.AddNoGoName("Max Doe");
            Assert.True(settings.DistrictNoGoList.SaveNoGoList());

            NoGoListNames reloaded = new GalvatraVMSettings { DbProperties = db.Properties }.SchoolNoGoList;
            Assert.Equal(2, reloaded.Count);
            Assert.True(reloaded.SearchNoGoName("john smith"));
            Assert.Equal(new[] { "Jane Roe" }, reloaded.CompareWithList("Max Doe\nJane Roe"));
            Assert.True(settings.DistrictNoGoList.SearchNoGoName("Max Doe"));

            school.SetFromLocalApp("Jane Roe");
            Assert.True(school.SaveNoGoList());
            Assert.Equal("Jane Roe", school.GetNogoListSeparatedByNewLineChar());
            Assert.Equal("Jane Roe", school[0].PersonName);
        }

        [Fact]
        public void SyncSideHandsOutPendingRowsAndStoresTheCloudRows()
        {
            settings.SchoolNoGoList.AddNoGoName("John Smith");
            settings.SchoolNoGoList.SaveNoGoList();
            Assert.Single(settings.SchoolNoGoList.GetToSync());
            db.Scalar("UPDATE LabelsSettings SET SyncState = 3 WHERE LabelTypeID = 1");
            Assert.Equal(1, Assert.Single(settings.labelsSettings.GetSettingsToSync()).LabelTypeID);

            settings.CompleteSync();
            Assert.Null(settings.SchoolNoGoList.GetToSync());
            Assert.Null(settings.labelsSettings.GetSettingsToSync());

            settings.SchoolNoGoList.SetToSync(new[] { new NoGoName("John Smith", SettingSyncState.DeleteToCloud), new NoGoName("Ann Cloud", SettingSyncState.NewRecToCloud) });
            Assert.Equal("Ann Cloud", settings.SchoolNoGoList.GetNogoListSeparatedByNewLineChar());

            LabelSettings cloud = settings.labelsSettings[0];
            cloud.LabelTitle = "From cloud";
            settings.labelsSettings.SetSettingsToSync(new[] { cloud });
            Assert.Equal("From cloud", db.Scalar("SELECT LabelTitle FROM LabelsSettings WHERE LabelTypeID = 0"));
            Assert.False(settings.RefreshLicenseInfo());
        }
    }
}
