using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using GalroRia.GalvatraVm.HttpManagerHelper;
using Xunit;

namespace GalvatraVm.Tests
{
    [Collection("Cloud managers")]
    public class WebApiTests : IDisposable
    {
        const string User = "registration-manager-user";
        const string Password = "a-password-long-enough-to-sign";
        readonly Cloud cloud = new Cloud();
        readonly TestDatabase db = new TestDatabase();
        readonly BRIVIRIOHttpManager client = new BRIVIRIOHttpManager();

        public WebApiTests()
        {
            client.ApplicationDataPath = db.Folder;
            client.LogFileName = "web.log";
            client.RegistrationID = "REG-0123456789-AB";
            File.WriteAllText(Path.Combine(cloud.DataFolder, "installations.json"),
                "{\"42\":{\"RegistrationID\":\"REG-0123456789-AB\",\"StorageKey\":\"key\",\"StorageSecret\":\"secret\",\"DBUserName\":\"AppManager\",\"LabelsDBName\":\"Labels.sdf\",\"DBLabelsObjKey\":\"dbs/site-3.abc\",\"Info\":{\"School\":\"North\"}}}");
        }

        public void Dispose()
        {
            client.Dispose();
            db.Dispose();
            cloud.Dispose();
        }

        string Api(string route)
        {
            return cloud.Url + "api/" + route;
        }

        string LogText()
        {
            return File.ReadAllText(client.ApplicationDataPath + "web.log");
        }

        [Fact]
        public void ATokenIsHandedOutAndAFailureGivesNone()
        {
            Assert.Equal(32, client.GetRegistrationToken(Api("registration-token")).Length);
            Assert.Equal("", client.GetRegistrationToken(Api("no-such-route")));
            Assert.Equal("", client.GetRegistrationToken("http://127.0.0.1:" + Cloud.FreePort() + "/closed"));
        }

        [Fact]
        public void LicenceRequestsAreRefusedWithTheCloudsMessage()
        {
            Assert.Equal("", client.GetTrialRegitrationToken(Api("registration-token"), 42, User, Password));

            LocationInfo[] locations = null;
            client.GetLocationsInfoToReplace(Api("locations"), "CODE", 7, ref locations, User, Password);
            Assert.Contains("refuses the locations request", Assert.Single(locations).LocationName);

            TaskCompletionSource<string[]> registered = new TaskCompletionSource<string[]>();
            client.OnClientRegistrationComplete += (value, error) => registered.TrySetResult(new[] { value, error });
            client.RegisterManager(Api("database"), new RegistrationData { RegistrationID = "REG-1", RegistrationType = 1 }, new AccountRegistData(), new DBDownloadData(), User, Password);
            Assert.True(registered.Task.Wait(10000));
            Assert.Null(registered.Task.Result[0]);
            Assert.Contains("refuses the database request", registered.Task.Result[1]);

            TaskCompletionSource<ComLicenseInfo3> licences = new TaskCompletionSource<ComLicenseInfo3>();
            client.OnLicenseInfoReady += info => licences.TrySetResult(info);
            client.GetLicenseInfo(Api("license"), 3, User, Password, DateTime.UtcNow);
            Assert.True(licences.Task.Wait(10000));
            Assert.Equal(1, licences.Task.Result.Count);
            Assert.Equal(-2, licences.Task.Result[0].LicenseStatus);
            Assert.Contains("refuses the license request", licences.Task.Result[0].ErrMsg);
        }

        [Fact]
        public void TheRegisteredDatabaseIsDecryptedDownloadedAndTheLogRotated()
        {
            string file = Path.Combine(cloud.DataFolder, "s3", "bucket", "dbs", "site-3.abc");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (GZipStream zip = new GZipStream(File.Create(file), CompressionMode.Compress))
                zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
            File.WriteAllText(client.ApplicationDataPath + "web.log", "old entries");

            TaskCompletionSource<string[]> registered = new TaskCompletionSource<string[]>();
            client.OnClientRegistrationComplete += (value, error) => registered.TrySetResult(new[] { value, error });
            DBDownloadData download = new DBDownloadData { LabelsDBName = "Labels.sdf", DBUserName = "AppManager", ServiceURL = "127.0.0.1:" + cloud.Port + "/s3", BucketName = "bucket" };
            client.GetRegisteredDataBase(Api("database"), 42, download, User, Password);

            Assert.True(registered.Task.Wait(20000));
            Assert.Equal(new[] { "REG-0123456789-AB", "" }, registered.Task.Result);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(client.ApplicationDataPath + "Data\\Labels\\abc.accdb"));
            Assert.Single(Directory.GetFiles(db.Folder, "*oldLogErrors_*"));
        }

        [Fact]
        public void AFailedDownloadIsReportedWithoutALog()
        {
            BRIVIRIOHttpManager unlogged = new BRIVIRIOHttpManager { ApplicationDataPath = db.Folder };
            TaskCompletionSource<string[]> registered = new TaskCompletionSource<string[]>();
            unlogged.OnClientRegistrationComplete += (value, error) => registered.TrySetResult(new[] { value, error });
            unlogged.GetRegisteredDataBase(Api("database"), 42, new DBDownloadData { LabelsDBName = "Labels.sdf", DBUserName = "AppManager", ServiceURL = "127.0.0.1:" + cloud.Port + "/s3", BucketName = "bucket" }, User, Password);
            Assert.True(registered.Task.Wait(20000));
            Assert.Equal("", registered.Task.Result[0]);
            Assert.False(string.IsNullOrEmpty(registered.Task.Result[1]));
        }

        [Fact]
        public void InstallationInfoIsAcceptedOnlyWithAValidIntegrityHeader()
        {
            TaskCompletionSource<ComAccountInfoData> info = new TaskCompletionSource<ComAccountInfoData>();
            client.OnGalvatraVmAppInstallationInfoReady += data => info.TrySetResult(data);
            client.GetAppInstallationInfo(Api("installation"), 42, User, Password, DateTime.UtcNow);
            Assert.True(info.Task.Wait(10000));
            Assert.Equal("North", info.Task.Result[0].Value);

            TaskCompletionSource<ComAccountInfoData> refused = new TaskCompletionSource<ComAccountInfoData>();
            BRIVIRIOHttpManager other = new BRIVIRIOHttpManager { RegistrationID = "REG-0123456789-XX" };
            other.OnGalvatraVmAppInstallationInfoReady += data => refused.TrySetResult(data);
            other.GetAppInstallationInfo(Api("installation"), 42, User, Password, DateTime.UtcNow);
            Assert.True(refused.Task.Wait(10000));
            Assert.Equal("ErrorMessage", refused.Task.Result[0].Description);

            // Without a registration ID the check fails and the client is still answered.
            TaskCompletionSource<ComAccountInfoData> unregistered = new TaskCompletionSource<ComAccountInfoData>();
            BRIVIRIOHttpManager unset = new BRIVIRIOHttpManager();
            unset.OnGalvatraVmAppInstallationInfoReady += data => unregistered.TrySetResult(data);
            unset.GetAppInstallationInfo(Api("installation"), 42, User, Password, DateTime.UtcNow);
            Assert.True(unregistered.Task.Wait(10000));
            Assert.Equal("ErrorMessage", unregistered.Task.Result[0].Description);
        }

        [Fact]
        public void HostCallsGoThroughTheStandIns()
        {
            Assert.EndsWith("B", client.GetOSFriendlyName());
            string services = Path.Combine(cloud.DataFolder, "services");
            Directory.CreateDirectory(services);
            Environment.SetEnvironmentVariable("GALVATRAVM_SERVICES", services);
            Assert.Throws<Exception>(() => client.ExecuteCommand(130));
            File.WriteAllText(Path.Combine(services, "GalvatraVm.VmUpdater"), "");
            client.ExecuteCommand(130);
            Assert.Equal("130", File.ReadAllText(Path.Combine(services, "GalvatraVm.VmUpdater")).Trim());

            client.StopWatchStart();
            Assert.True(client.StopWatchElapsedMilliSeconds >= 0);
            client.GetRegistrationToken(Api("no-such-route-either"));
            client.FlushLogErrors();
            client.CancelRequest();
            Assert.Equal(32, client.GetRegistrationToken(Api("registration-token")).Length);
        }
    }
}
