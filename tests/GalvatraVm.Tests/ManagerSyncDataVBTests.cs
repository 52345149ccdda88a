using System;
using System.IO;
using System.Threading.Tasks;
using GalroRia.GalvatraVm.DatabaseHelpers;
using GalroRia.GalvatraVm.HttpManagerHelper;
using Xunit;

namespace GalvatraVm.Tests
{
    [Collection("Cloud managers")]
    public class ManagerSyncDataVBTests : IDisposable
    {
        readonly Cloud cloud = new Cloud();
        // The wrapper appends "\" to AppDataPath, so the database is the file the manager then names.
        readonly TestDatabase db = new TestDatabase("\\LandaVoManager.sdf");

        public void Dispose()
        {
            db.Dispose();
            cloud.Dispose();
        }

        ManagerSyncDataVB Wrapper(string credentials)
        {
            cloud.Configure(db, "REG-VB");
            ManagerSyncDataVB wrapper = new ManagerSyncDataVB { AppDataPath = db.Folder };
            wrapper.LogFileName = "sync.log";
            wrapper.RegistrationId = "REG-VB";
            wrapper.AppVersion = "1.0.0";
            wrapper.EnableTLS12Support = true;
            wrapper.OnNewCredentialsRequest += (ref string answer, int rows) => answer = credentials;
            return wrapper;
        }

        static T Await<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(30000), "the event was not raised");
            return source.Task.Result;
        }

        [Fact]
        public void TheClientRunsASyncThroughTheWrapperAndGetsItsEvents()
        {
            db.Scalar("INSERT INTO Label (LabelID, MilleniumDay, LoginTime, LoginLocationID, InstallationID, OleObjSyncState, SyncState) VALUES (4, 44, '2026-01-05 08:00:00', 'A', 7, 1, 0)");
            File.WriteAllText(Path.Combine(cloud.DataFolder, "seed.json"), "{\"Data\":[{\"TableName\":\"LabelImages\",\"Rows\":[{\"LabelID\":4,\"MilleniumDay\":44,\"SyncState\":5}]},"
                + "{\"TableName\":\"GlobalSettingsLicenceCode\",\"Rows\":[{\"LicenseCode\":\"INVALID:expired\"}]}]}");
            string picture = Path.Combine(cloud.DataFolder, "s3", "bucket", "7", "4-44-Product.scx");
            Directory.CreateDirectory(Path.GetDirectoryName(picture));
            File.WriteAllBytes(picture, new byte[] { 6 });

            ManagerSyncDataVB wrapper = Wrapper("user,pw");
            wrapper.AddLocalAction("RESTART", "now");
            TaskCompletionSource<object[]> synced = new TaskCompletionSource<object[]>(), forced = new TaskCompletionSource<object[]>();
            TaskCompletionSource<string> licence = new TaskCompletionSource<string>(), image = new TaskCompletionSource<string>();
            TaskCompletionSource<bool> stopped = new TaskCompletionSource<bool>();
            wrapper.OnSyncComplete += (hasError, pictures, time, rows) => { if (!synced.TrySetResult(new object[] { hasError, time, rows })) forced.TrySetResult(new object[] { hasError }); };
            wrapper.OnLicenseCodeChanged += (hasError, code) => licence.TrySetResult(hasError + " " + code);
            wrapper.OnImageSyncCompleted += (hasError, type) => image.TrySetResult(hasError + " " + type);
            wrapper.OnSyncStop += (hasError, p) => stopped.TrySetResult(hasError);

            wrapper.Start();
            object[] completed = Await(synced);
            Assert.Equal(false, completed[0]);
            Assert.False(string.IsNullOrEmpty((string)completed[1]));
            Assert.Equal(2, completed[2]);
            Assert.Equal("True INVALID:expired", Await(licence));
            Assert.Equal("False 1", Await(image));

            wrapper.ForceStart();
            Assert.Equal(false, Await(forced)[0]);
            wrapper.Stop();
            Assert.False(Await(stopped));
            wrapper.FlushLogErrors();
            Assert.Equal(new byte[] { 6 }, db.Scalar("SELECT VisitorPhoto FROM Label"));
        }

        [Fact]
        public void EventsTheClientDidNotSinkDoNotBreakTheSync()
        {
            File.WriteAllText(Path.Combine(cloud.DataFolder, "seed.json"), "{\"Data\":[{\"TableName\":\"GlobalSettingsLicenceCode\",\"Rows\":[{\"LicenseCode\":\"ABC\"}]}]}");
            ManagerSyncDataVB wrapper = Wrapper("user,pw");
            TaskCompletionSource<bool> synced = new TaskCompletionSource<bool>();
            string error = null;
            wrapper.OnSyncComplete += (hasError, pictures, time, rows) => synced.TrySetResult(hasError);
            wrapper.OnSyncError += message => error = message;
            wrapper.Start();
            Assert.False(Await(synced));
            wrapper.Stop();
            Assert.Null(error);
        }

        [Fact]
        public void FailuresAndALostServiceReachTheClient()
        {
            File.WriteAllText(Path.Combine(cloud.DataFolder, "credentials.json"), "{\"user\":\"right\"}");
            ManagerSyncDataVB wrapper = Wrapper("user,wrong");
            TaskCompletionSource<string> error = new TaskCompletionSource<string>();
            TaskCompletionSource<bool> failed = new TaskCompletionSource<bool>();
            wrapper.OnSyncError += message => error.TrySetResult(message);
            wrapper.OnSyncComplete += (hasError, pictures, time, rows) => failed.TrySetResult(hasError);
            wrapper.Start();
            Assert.Contains("not valid", Await(error));
            Assert.True(Await(failed));
            wrapper.Stop();

            int port = Cloud.FreePort();
            new Labels { DbProperties = db.Properties }.UpdateSettingValue(Labels.SettingDescriptions.SyncVmServiceEndpoint, "http://127.0.0.1:" + port + "/sync/");
            ManagerSyncDataVB lost = new ManagerSyncDataVB { AppDataPath = db.Folder, RegistrationId = "REG-VB", AppVersion = "1.0.0" };
            lost.OnNewCredentialsRequest += (ref string answer, int rows) => answer = "user,right";
            TaskCompletionSource<bool> connection = new TaskCompletionSource<bool>();
            lost.OnInternetConnectionChanged += (lostConnection, p) => connection.TrySetResult(lostConnection);
            lost.Start();
            Assert.True(Await(connection));
            lost.Stop();
        }
    }
}
