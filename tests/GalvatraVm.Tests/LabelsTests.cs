using System;
using System.IO;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class LabelsTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly Labels labels = new Labels();
        readonly DateTime now = DateTime.Today.AddHours(9);

        public LabelsTests()
        {
            db.Properties.PlatForm = DBProperties.DeviceOS.WinCE;
            labels.DbProperties = db.Properties;
        }

        public void Dispose()
        {
            db.Dispose();
        }

        LabelData CheckIn(string first = "Ann", string last = "Lee")
        {
            LabelData label = new LabelData { FirstName = first, LastName = last, LoginTime = now, LogoutTime = now, LoginLocationID = "B", InstallationID = 7 };
            string err = "unset";
            Assert.True(labels.AddLabel(label, "secret", ref err), err);
            Assert.Null(err);
            return label;
        }

        [Fact]
        public void AddLabelStoresTheCheckInAndFillsItsKeys()
        {
            LabelData label = new LabelData { FirstName = "Ann", LastName = "Lee", LoginTime = now, LogoutTime = now, LoginLocationID = "B", AvailablePictures = true };
            File.WriteAllBytes(db.Folder + label.VisitorPhotoFileName, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(db.Folder + label.PhotoIDFileName, new byte[] { 4, 5, 6 });
            string err = null;

            Assert.True(labels.AddLabel(label, "secret", ref err), err);

            Assert.Equal(657600166, label.LabelID);
            Assert.Equal("AL001B", label.PrintedLabelID);
            Assert.Equal((int)(now - new DateTime(2011, 1, 1)).TotalSeconds, label.MilleniumDay);
            Assert.Equal((byte)5, label.OleObjSyncState);
            Assert.Equal(3L, Convert.ToInt64(db.Scalar("SELECT LENGTH(VisitorPhoto) FROM Label")));
            Assert.NotEqual(new byte[] { 4, 5, 6 }, (byte[])db.Scalar("SELECT PhotoID FROM Label"));

            File.Delete(db.Folder + label.PhotoIDFileName);
            LabelData photoOnly = new LabelData { FirstName = "Bob", LastName = "Ray", LoginTime = now, LogoutTime = now, LoginLocationID = "B", AvailablePictures = true };
            Assert.True(labels.AddLabel(photoOnly, "secret", ref err), err);
            Assert.Equal((byte)1, photoOnly.OleObjSyncState);
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM Label WHERE OleObjSyncState = 1 AND PhotoID IS NULL AND VisitorPhoto IS NOT NULL"));

            File.Delete(db.Folder + label.VisitorPhotoFileName);
            LabelData noPictures = new LabelData { FirstName = "Cy", LastName = "Ray", LoginTime = now, LogoutTime = now, LoginLocationID = "B", AvailablePictures = true };
            Assert.True(labels.AddLabel(noPictures, "secret", ref err), err);
            Assert.Equal((byte)0, noPictures.OleObjSyncState);
        }

        [Fact]
        public void DailySequenceCountsUpAndRestartsOnANewDay()
        {
            Assert.EndsWith("001B", CheckIn().PrintedLabelID);
            Assert.EndsWith("002B", CheckIn("Bob").PrintedLabelID);
            labels.UpdateSettingValue(Labels.SettingDescriptions.CurrentCheckInDate, now.AddDays(-1).ToShortDateString());
            Assert.EndsWith("001B", CheckIn("Cy").PrintedLabelID);
            Assert.Equal("1", labels.GetSettingValue(Labels.SettingDescriptions.LastLabelDailySequence));
        }

        [Fact]
        public void AddLabelOnTheManagerIsRefused()
        {
            db.Properties.PlatForm = DBProperties.DeviceOS.Windows;
            string err = null;
            Assert.Throws<InvalidOperationException>(() => labels.AddLabel(new LabelData(), "secret", ref err));
        }

        [Fact]
        public void CheckOutAddsALogRowWithItsState()
        {
            LabelData label = CheckIn();
            string err = null;
            Assert.True(labels.AddLabelCheckOut(label.LabelID, label.MilleniumDay, now.AddHours(1), "C", ref err));
            Assert.True(labels.AddLabelCheckOutWithState(label.LabelID, label.MilleniumDay, now.AddHours(2), "C", LabelData.LabelRecordState.Autologout, ref err));

            LabelCheckOut[] checkOuts = labels.GetLabelCheckOutsToSync();
            Assert.Equal(new byte[] { 3, 4 }, Array.ConvertAll(checkOuts, c => c.LabelState));
            Assert.All(checkOuts, c => Assert.Equal("C", c.LogoutLocationID));
        }

        [Fact]
        public void UpdateCheckOutWritesTheStateOnTheLabel()
        {
            LabelData label = CheckIn();
            Assert.True(labels.UpdateLabelCheckOut(label.LabelID, label.MilleniumDay, now.AddHours(1), "C"));
            Assert.Equal((byte)3, db.Scalar("SELECT LabelState FROM Label"));
            // Without MilleniumDay the label is found by its ID and the day of its logout time.
            Assert.True(labels.UpdateLabelCheckOutWithState(label.LabelID, 0, now.AddHours(2), "D", LabelData.LabelRecordState.CheckOut));
            Assert.Equal((byte)2, db.Scalar("SELECT LabelState FROM Label"));
            Assert.Equal("D", db.Scalar("SELECT LogoutLocationID FROM Label"));
            Assert.False(labels.UpdateLabelCheckOutWithState(label.LabelID, 0, now.AddDays(1), "D", LabelData.LabelRecordState.CheckOut));
        }

        [Fact]
        public void SignatureIsStoredFromHex()
        {
            LabelData label = CheckIn();
            Assert.True(labels.AddLabelSignature(label.LabelID, label.MilleniumDay, "0AFF"));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, db.Scalar("SELECT Signature FROM Label"));
            Assert.False(labels.AddLabelSignature(label.LabelID, label.MilleniumDay, ""));
        }

        [Fact]
        public void SearchFindsTodaysCheckInByColumn()
        {
            LabelData label = CheckIn();
            LabelCheckInData found = new LabelCheckInData();
            Assert.True(labels.SearchCheckInRecord("LastName", "lee", now, ref found));
            Assert.Equal(label.LabelID, found.LabelID);
            Assert.Equal(0, found.LabelIDCounter);

            Assert.True(labels.SearchCheckInRecord("LabelID", label.LabelID.ToString(), now, ref found));
            Assert.Equal(1, found.LabelIDCounter);
            Assert.False(labels.SearchCheckInRecord("LastName", "Lee", now.AddDays(-1), ref found));
        }

        [Fact]
        public void DeleteHonoursTheExpectedSyncState()
        {
            LabelData label = CheckIn();
            string err = null;
            Assert.False(labels.DeleteCheckInRecord(label.LabelID, label.MilleniumDay, null, SettingSyncState.UpdateToCloud, ref err, true));
            Assert.True(labels.DeleteCheckInRecord(label.LabelID, label.MilleniumDay, null, SettingSyncState.Complete, ref err, true));
            label = CheckIn();
            Assert.True(labels.DeleteCheckInRecord(label.LabelID, label.MilleniumDay, null, SettingSyncState.UpdateToCloud, ref err));
            Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM Label"));
        }

        [Fact]
        public void EverySettingUpdatesOnANewDatabaseAndDefaultsWhenAbsent()
        {
            Assert.True(labels.UpdateSettingValue(Labels.SettingDescriptions.AppVersion, "2.0"));
            Assert.Equal("2.0", labels.GetSettingValue(Labels.SettingDescriptions.AppVersion));
            db.Scalar("DELETE FROM Setting WHERE Description = 'SyncURI'");
            Assert.Equal("none", labels.GetSettingValue(Labels.SettingDescriptions.SyncURI, "none"));
        }

        [Fact]
        public void ParseVisitorNameSplitsBothOrders()
        {
            VisitorName name = labels.ParseVisitorName("Dr. John Quincy Adams Jr");
            Assert.Equal(new[] { "Dr.", "John", "Quincy", "Adams", "Jr" }, new[] { name.Prefix, name.FirstName, name.MiddleName, name.LastName, name.Suffix });
            name = labels.ParseVisitorName("Van Buren, Martin");
            Assert.Equal(new[] { "", "Martin", "", "Van Buren", "" }, new[] { name.Prefix, name.FirstName, name.MiddleName, name.LastName, name.Suffix });
        }

        [Fact]
        public void CountsPicturesPendingAndOtherLocationCheckOuts()
        {
            db.Scalar("INSERT INTO Label (LabelID, MilleniumDay, LoginTime, LoginLocationID, LogoutTime, LogoutLocationID, OleObjSyncState, SyncState) VALUES (1, 1, '2020-01-01', 'A', '" + now.AddDays(-2).ToString("yyyy-MM-dd 10:00:00") + "', 'B', 7, 5)");
            db.Scalar("INSERT INTO Label (LabelID, MilleniumDay, LoginTime, LoginLocationID, OleObjSyncState, SyncState) VALUES (2, 1, '2020-01-01', 'A', 4, 0)");

            LabelPicturesStatistics pending = labels.GetTotalAvailableLabelPicturesPendingForSync(true);
            Assert.Equal(2, pending.GetPictureCount(LabelData.OleObjectTypes.PhotoID));
            Assert.Equal(4, pending.TotalPicturesCount);
            Assert.Equal(3, labels.GetTotalAvailableLabelPicturesPendingForSync(false).TotalPicturesCount);
            Assert.Equal(0, labels.GetPreviousDayOtherLocationCheckOutsCount());
            Assert.Equal("RFCardID", labels.GetCheckInMethodString(LabelData.CheckInMethod.RFCardID));

            db.Scalar("UPDATE Label SET SyncState = 1 WHERE LabelID = 1");
            Assert.Equal(1, labels.GetPreviousDayOtherLocationCheckOutsCount());
        }

        [Fact]
        public void DeviceSendsNewLabelsOnceAndCompletesTheSync()
        {
            CheckIn();
            db.Scalar("UPDATE Label SET Archived = 1");
            LabelData sent = Assert.Single(labels.GetLabelsToSync());
            Assert.Equal("Ann", sent.FirstName);
            Assert.True(sent.Archived);
            Assert.Null(labels.GetLabelsToSync());

            db.Scalar("UPDATE Label SET PhotoID = X'01'");
            Assert.True(labels.CompleteSync());
            Assert.Equal(DBNull.Value, db.Scalar("SELECT PhotoID FROM Label"));
            Assert.Equal((byte)2, db.Scalar("SELECT SyncState FROM Label"));
        }

        [Fact]
        public void ManagerStoresLabelsAndCheckOutsFromTheCloud()
        {
            db.Properties.PlatForm = DBProperties.DeviceOS.Windows;
            LabelData cloud = new LabelData { LabelID = 9, MilleniumDay = 99, FirstName = "Cy", LoginTime = now, LoginLocationID = "A", Archived = true, SyncState = 5, OleObjSyncState = 3 };
            LabelPicturesStatistics stats = labels.GetLabelPicturesStatisticsObject();

            labels.SetLabelsToSync(new[] { cloud, cloud }, stats);
            labels.SetLabelCheckoutsToSync(new[] { new LabelCheckOut { LabelID = 9, MilleniumDay = 99, LogoutTime = now.AddHours(3), LogoutLocationID = "Z", LabelState = 3 } });

            Assert.Equal(2, stats.TotalPicturesCount);
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM Label WHERE Archived = 1 AND SyncState = 5"));
            Assert.Equal("Z", db.Scalar("SELECT LogoutLocationID FROM Label"));
        }

        [Fact]
        public void ManagerFillsPicturesTheCloudHasReady()
        {
            db.Properties.PlatForm = DBProperties.DeviceOS.Windows;
            db.Scalar("INSERT INTO Label (LabelID, MilleniumDay, LoginTime, LoginLocationID, InstallationID, OleObjSyncState, SyncState) VALUES (4, 44, '2020-01-01', 'A', 7, 3, 0)");
            LabelPicturesStatistics stats = new LabelPicturesStatistics();
            labels.SetLabelsWithPicsReadyToSyncFromS3(new[] { new LabelWithPicturesReadyToSyncFromS3 { LabelID = 4, MilleniumDay = 44 } }, stats);
            Assert.Equal(2, stats.TotalPicturesCount);

            LabelPictureIdentifiers ids = labels.GetNextAvailableLabelIDsWithPicturesToSyncFrom();
            Assert.Equal(4, ids.LabelID);
            Assert.True(labels.SetLabelPictureBytesToSync(ids, new byte[] { 8 }, LabelData.OleObjectTypes.Signature));
            Assert.False(labels.SetLabelPictureBytesToSync(ids, new byte[] { 8 }, LabelData.OleObjectTypes.PhotoID));
            Assert.True(labels.SetLabelPictureBytesToSync(ids, new byte[] { 9 }, LabelData.OleObjectTypes.VisitorPhoto));
            Assert.Null(labels.GetNextAvailableLabelIDsWithPicturesToSyncFrom());
            Assert.Equal(new byte[] { 8 }, db.Scalar("SELECT Signature FROM Label"));
        }

        [Fact]
        public void DeviceUploadsPicturesOfLabelsTheCloudAsksFor()
        {
            LabelData label = CheckIn();
            db.Scalar("UPDATE Label SET OleObjSyncState = 5, VisitorPhoto = X'0102', PhotoID = X'03'");
            labels.SetLabelsWithPicsReadyToSyncFromS3(new[] { new LabelWithPicturesReadyToSyncFromS3 { LabelID = label.LabelID, MilleniumDay = label.MilleniumDay } });
            Assert.Equal(5, Assert.Single(labels.GetLabelsWithPicturesReadyToSyncFromS3()).SyncState);

            LabelPictures pictures = labels.GetNextAvailableLabelPicturesToSyncWith();
            Assert.Equal(new byte[] { 1, 2 }, pictures.VisitorPhoto);
            Assert.Null(pictures.Signature);
            Assert.True(labels.UpdateLabelOleObjSyncState(label.LabelID, label.MilleniumDay, LabelData.OleObjectTypes.VisitorPhoto));
            Assert.Equal((byte)4, db.Scalar("SELECT OleObjSyncState FROM Label"));
        }
    }
}
