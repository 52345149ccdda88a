using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.Client.Sync.Models;
using Xunit;

namespace GalvatraVm.Tests
{
    [Collection("Cloud managers")]
    public class S3Tests : IDisposable
    {
        readonly Cloud cloud = new Cloud();
        readonly TestDatabase db = new TestDatabase();
        readonly string patches = Utility.GetTempFolder(1);

        public void Dispose()
        {
            foreach (string patch in Directory.GetFiles(patches, "1_*.patch"))
                File.Delete(patch);
            db.Dispose();
            cloud.Dispose();
        }

        void PutObject(string key, byte[] bytes)
        {
            string file = Path.Combine(cloud.DataFolder, "s3", "bucket", key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
        }

        static byte[] Gzip(byte[] bytes)
        {
            using (MemoryStream packed = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress))
                    zip.Write(bytes, 0, bytes.Length);
                return packed.ToArray();
            }
        }

        ManagerSyncData Manager()
        {
            cloud.Configure(db, "REG-S3");
            return new ManagerSyncData { RegistrationId = "REG-S3", AppDataPath = db.Folder, AppVersion = "1.0.0", EventOnCredentialsChange = p => new[] { "user", "pw" } };
        }

        [Fact]
        public void PicturesReadyInS3AreStoredOnTheirLabel()
        {
            db.Scalar("INSERT INTO Label (LabelID, MilleniumDay, LoginTime, LoginLocationID, InstallationID, OleObjSyncState, SyncState) VALUES (4, 44, '2026-01-05 08:00:00', 'A', 7, 3, 0)");
            File.WriteAllText(Path.Combine(cloud.DataFolder, "seed.json"), "{\"Data\":[{\"TableName\":\"LabelImages\",\"Rows\":[{\"LabelID\":4,\"MilleniumDay\":44,\"SyncState\":5}]}]}");
            PutObject("7/4-44-Product.scx", new byte[] { 1, 2 });
            PutObject("7/4-44-Vehicle.scx", new byte[] { 3 });

            ManagerSyncData manager = Manager();
            List<int> stored = new List<int>();
            TaskCompletionSource<bool> both = new TaskCompletionSource<bool>();
            manager.EventImageSyncCompleted = (error, p) =>
            {
                lock (stored)
                {
                    stored.Add(error == null ? (int)p[0] : -error.Status);
                    if (stored.Count == 2) both.TrySetResult(true);
                }
            };
            manager.Start();
            Assert.True(both.Task.Wait(30000));
            manager.Stop();

            Assert.Equal(new[] { 1, 2 }, stored.ToArray());
            Assert.Equal(new byte[] { 1, 2 }, db.Scalar("SELECT VisitorPhoto FROM Label"));
            Assert.Equal(new byte[] { 3 }, db.Scalar("SELECT Signature FROM Label"));
        }

        [Fact]
        public void ANewerPatchIsDownloadedAndInstalledThroughTheManagerService()
        {
            string services = Path.Combine(cloud.DataFolder, "services");
            Directory.CreateDirectory(services);
            File.WriteAllText(Path.Combine(services, "GalvatraVmManagerService"), "");
            Environment.SetEnvironmentVariable("GALVATRAVM_SERVICES", services);
            File.WriteAllText(Path.Combine(cloud.DataFolder, "seed.json"), "{\"Data\":[{\"TableName\":\"Updater\",\"Rows\":[{\"AppId\":1,\"Type\":1,\"Version\":\"2.0.0\",\"SyncState\":1,\"ScheduleDateTime\":\"2020-01-01T00:00:00Z\"}]}]}");
            PutObject("updates/1_Manager_2.0.0.patch", new byte[] { 9, 9 });

            ManagerSyncData manager = Manager();
            TaskCompletionSource<bool> update = new TaskCompletionSource<bool>();
            manager.EventOnNewUpdate = (error, p) => update.TrySetResult(true);
            manager.Start();
            Assert.True(update.Task.Wait(60000));
            manager.Stop();
            Assert.Equal(new byte[] { 9, 9 }, File.ReadAllBytes(patches + "1_Manager_2.0.0.patch"));
            // The command follows the event on the manager's thread.
            string commands = Path.Combine(services, "GalvatraVmManagerService");
            for (int i = 0; i < 100 && new FileInfo(commands).Length == 0; i++)
                System.Threading.Thread.Sleep(100);
            Assert.StartsWith("200", File.ReadAllText(commands));

            // The patch now in the folder is newer than 1.0.0, so the next manager installs it at Start.
            ManagerSyncData next = Manager();
            TaskCompletionSource<bool> atStart = new TaskCompletionSource<bool>();
            next.EventOnNewUpdate = (error, p) => atStart.TrySetResult(true);
            next.Start();
            Assert.True(atStart.Task.Wait(10000));
            next.Stop();
        }

        [Fact]
        public void AccessDatabasesAreUnpackedIntoTheirFolders()
        {
            PutObject("dbs/site-3.abc123", Gzip(new byte[] { 5, 6, 7 }));
            PutObject("dbs/site-7.zzz", Gzip(new byte[] { 8 }));
            ManagerSyncData manager = new ManagerSyncData { AppDataPath = db.Folder };
            List<ResponseErrorMsg> completed = new List<ResponseErrorMsg>();
            ResponseErrorMsg reported = null;
            manager.EventAccessDbSyncCompleted = (error, p) => completed.Add(error);
            manager.EventOnError = (error, p) => reported = error;

            manager.DownloadAccessDbs(new[] { "dbs/site-3.abc123", "dbs/site-1.missing", "dbs/site-7.zzz" }, "key", "secret", "127.0.0.1:" + cloud.Port + "/s3", "bucket");

            Assert.Equal(new byte[] { 5, 6, 7 }, File.ReadAllBytes(db.Folder + "Data\\Labels\\abc123.accdb"));
            Assert.Equal(new byte[] { 8 }, File.ReadAllBytes(db.Folder + "Data\\7\\zzz.accdb"));
            Assert.False(File.Exists(db.Folder + "Data\\Settings\\missing.accdb"));
            Assert.Equal(3, completed.Count);
            Assert.NotNull(completed[1]);
            Assert.Same(completed[1], reported);

            File.WriteAllBytes(db.Folder + "Data\\Labels\\abc123.accdb", new byte[] { 0 });
            manager.DownloadAccessDbs(new[] { "dbs/site-3.abc123" }, "key", "secret", "127.0.0.1:" + cloud.Port + "/s3", "bucket");
            Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(db.Folder + "Data\\Labels\\abc123.accdb"));
        }

        [Fact]
        public void AccessDbSyncReadsObjectsAndFallsBackToHttp()
        {
            PutObject("dbs/site-2.list", Gzip(new byte[] { 4, 2 }));
            AccessDbSync sync = new AccessDbSync { BucketName = "bucket", S3Config = new AmazonS3Config { ServiceURL = "127.0.0.1:" + cloud.Port + "/s3", CommunicationProtocol = Protocol.HTTPS } };
            sync.Download("dbs/site-2.list", db.Folder + "list.accdb");
            Assert.Equal(new byte[] { 4, 2 }, File.ReadAllBytes(db.Folder + "list.accdb"));
            Assert.Equal(Protocol.HTTP, sync.S3Config.CommunicationProtocol);

            AccessDbObject listDb = new AccessDbObject { ObjectKey = "dbs/site-2.list" };
            Assert.True(sync.FileExist(listDb));
            Assert.False(sync.FileExist(new AccessDbObject { ObjectKey = "dbs/none" }));
            using (GetObjectResponse response = sync.Download(listDb))
            using (GZipStream unpacked = new GZipStream(response.ResponseStream, CompressionMode.Decompress))
                Assert.Equal(4, unpacked.ReadByte());
            Assert.Throws<AmazonS3Exception>(() => sync.Download("dbs/none", db.Folder + "none.accdb"));
        }
    }
}
