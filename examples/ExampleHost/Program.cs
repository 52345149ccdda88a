using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using GalroRia.Cryptography;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.DatabaseHelpers;
using GalroRia.GalvatraVm.HttpManagerHelper;

namespace ExampleHost
{
    /// <summary>
    /// Does the host's part: makes the database, checks a visitor in and out, adds a student, runs
    /// one sync through the COM wrapper and asks the web API for a registration token.
    /// Usage: ExampleHost &lt;data folder&gt; &lt;cloud address, e.g. http://127.0.0.1:5080/&gt;
    /// </summary>
    public static class Program
    {
        const string RegistrationId = "EXAMPLE-REG-0001";

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: ExampleHost <data folder> <cloud address>");
                Environment.Exit(2);
            }
            string folder = Path.GetFullPath(args[0]).TrimEnd('/') + "/";
            string cloud = args[1].TrimEnd('/') + "/";
            Directory.CreateDirectory(folder);

            // The sync wrapper appends "\" to its data folder, so the database is the file it names.
            DBProperties database = new DBProperties { DBName = folder + "\\LandaVoManager.sdf", DBAccessKey = "DB_ACCESS_KEY_PLACEHOLDER", LogFileName = folder + "example.log" };
            if (!File.Exists(database.DBName))
            {
                CreateDatabase(database);
                Console.WriteLine("Database created from the schema: " + database.DBName);
            }
            PointAtCloud(database, cloud);

            // The check-in runs as on the device.
            database.PlatForm = DBProperties.DeviceOS.WinCE;
            Labels labels = new Labels { DbProperties = database };
            LabelData visitor = new LabelData { FirstName = "Ann", LastName = "Lee", LoginTime = DateTime.Now, LogoutTime = DateTime.Now, LoginLocationID = "B" };
            string error = null;
            bool checkedIn = labels.AddLabel(visitor, "example-key", ref error);
            Console.WriteLine("Check-in: " + (checkedIn ? "label " + visitor.PrintedLabelID + " (ID " + visitor.LabelID + ")" : "failed, " + error));
            Console.WriteLine("Check-out: " + labels.UpdateLabelCheckOut(visitor.LabelID, visitor.MilleniumDay, DateTime.Now, "B"));
            database.PlatForm = DBProperties.DeviceOS.Windows;

            PreloadedList students = new PreloadedList { DbProperties = database };
            ComPreloadedStudent student = students.GetComPreloadedStudentObject();
            student.PreloadedRec.FirstName = "Bob";
            student.PreloadedRec.LastName = "Adams";
            student.StudentID = "S-" + DateTime.Now.Ticks % 100000;
            int index = 0;
            bool unchanged = false;
            Console.WriteLine("Student added: " + students.CreateStudentRecord(student, "B", ref index, ref unchanged) + " (" + student.StudentID + ")");

            ManagerSyncDataVB sync = new ManagerSyncDataVB { AppDataPath = folder, RegistrationId = RegistrationId, AppVersion = "1.0.0" };
            ManualResetEvent done = new ManualResetEvent(false);
            sync.OnNewCredentialsRequest += (ref string credentials, int rowsToSend) => credentials = "example,example";
            sync.OnSyncComplete += (hasError, pictures, time, rows) =>
            {
                Console.WriteLine(hasError ? "Sync: failed" : "Sync: completed at " + time + ", " + rows + " rows received");
                done.Set();
            };
            sync.OnSyncError += message => Console.WriteLine("Sync error: " + message);
            sync.Start();
            if (!done.WaitOne(TimeSpan.FromSeconds(60)))
                Console.WriteLine("Sync: no answer within 60 seconds");
            sync.Stop();

            using (BRIVIRIOHttpManager web = new BRIVIRIOHttpManager())
                Console.WriteLine("Registration token: " + web.GetRegistrationToken(cloud + "api/registration-token"));
        }

        /// <summary>Creates the database file and runs the shipped schema, one statement at a time.</summary>
        static void CreateDatabase(DBProperties database)
        {
            new SqlCeEngine(database.GetLabelsDBConnection()).CreateDatabase();
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LandaVoManager.sql"));
            using (SqlCeConnection cn = new SqlCeConnection(database.GetLabelsDBConnection()))
            {
                cn.Open();
                foreach (string statement in Regex.Split(Regex.Replace(schema, "--.*", ""), @";\s*\n"))
                    if (statement.Trim().Length > 0)
                        new SqlCeCommand(statement, cn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Points the sync settings at the cloud stand-in, with storage credentials encrypted for
        /// this registration as the registration stores them, and syncs every 2 seconds.
        /// </summary>
        static void PointAtCloud(DBProperties database, string cloud)
        {
            Labels labels = new Labels { DbProperties = database };
            Uri address = new Uri(cloud);
            labels.UpdateSettingValue(Labels.SettingDescriptions.SyncVmServiceEndpoint, cloud + "sync/");
            labels.UpdateSettingValue(Labels.SettingDescriptions.SyncVmPickupUrl, "pickup");
            labels.UpdateSettingValue(Labels.SettingDescriptions.AwsObjectStorageService, address.Authority + "/s3,bucket");
            TimeSpan ts = new DateTime(2001, 1, 1) - new DateTime(1950, 1, 1);
            string password = new SHA256NETHash().GetStringHash(Convert.ToInt32(ts.TotalSeconds).ToString(), "AppManager" + "LandaVoManager.sdf");
            labels.UpdateSettingValue(Labels.SettingDescriptions.ManagerAWSCredentialShards,
                new RijndaelNetCrypto().EncryptStringWithPassword("example-key,example-secret", password, Utility.GetStringID(RegistrationId), true));
            using (SqlCeConnection cn = new SqlCeConnection(database.GetLabelsDBConnection()))
            {
                cn.Open();
                new SqlCeCommand("UPDATE COTApp_GlobalSettings SET SyncInterval = 20, OleObjSyncInterval = 20", cn).ExecuteNonQuery();
            }
        }
    }
}
