using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CloudStandIn;
using GalroRia.Cryptography;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.DatabaseHelpers;

namespace GalvatraVm.Tests
{
    /// <summary>The cloud stand-in on a free port of 127.0.0.1, with its own data folder.</summary>
    public sealed class Cloud : IDisposable
    {
        public Cloud()
        {
            Port = FreePort();
            DataFolder = Path.Combine(Path.GetTempPath(), "galvatravm-cloud-" + Guid.NewGuid().ToString("N"));
            Server = new CloudServer(Port, DataFolder);
        }

        /// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public int Port { get; private set; }
        public string DataFolder { get; private set; }
        public CloudServer Server { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Points a database's sync settings at this cloud, with storage credentials encrypted for the registration.</summary>
        public void Configure(TestDatabase db, string registrationId)
        {
            Labels labels = new Labels { DbProperties = db.Properties };
            labels.UpdateSettingValue(Labels.SettingDescriptions.SyncVmServiceEndpoint, Url + "sync/");
            labels.UpdateSettingValue(Labels.SettingDescriptions.SyncVmPickupUrl, "pickup");
            labels.UpdateSettingValue(Labels.SettingDescriptions.AwsObjectStorageService, "127.0.0.1:" + Port + "/s3,bucket");
            TimeSpan ts = new DateTime(2001, 1, 1) - new DateTime(1950, 1, 1);
            string password = new SHA256NETHash().GetStringHash(Convert.ToInt32(ts.TotalSeconds).ToString(), "AppManager" + "LandaVoManager.sdf");
            labels.UpdateSettingValue(Labels.SettingDescriptions.ManagerAWSCredentialShards,
                new RijndaelNetCrypto().EncryptStringWithPassword("key,secret", password, Utility.GetStringID(registrationId), true));
            db.Scalar("UPDATE COTApp_GlobalSettings SET SyncInterval = 3, OleObjSyncInterval = 3");
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
