using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.Client.Sync.Models;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    [Collection("Cloud managers")]
    public class ManagerSyncTests : IDisposable
    {
        readonly Cloud cloud = new Cloud();
        readonly TestDatabase a = new TestDatabase();
        readonly TestDatabase b = new TestDatabase();

        public void Dispose()
        {
            a.Dispose();
            b.Dispose();
            cloud.Dispose();
        }

        ManagerSyncData Manager(TestDatabase db, string registrationId, params string[] credentials)
        {
            cloud.Configure(db, registrationId);
            return new ManagerSyncData { RegistrationId = registrationId, AppDataPath = db.Folder, AppVersion = "1.0.0", EventOnCredentialsChange = p => credentials };
        }

        /// <summary>Starts the manager, waits for its first EventSyncCompleted and stops it.</summary>
        static object[] SyncOnce(ManagerSyncData manager)
        {
            TaskCompletionSource<object[]> completed = new TaskCompletionSource<object[]>();
            manager.EventSyncCompleted = (error, p) => completed.TrySetResult(new object[] { error, p });
            manager.Start();
            Assert.True(completed.Task.Wait(30000), "no sync completed");
            manager.Stop();
            return completed.Task.Result;
        }

        [Fact]
        public void WhatOneInstallationUploadsReachesTheOther()
        {
            NoGoListNames noGo = new GalvatraVMSettings { DbProperties = a.Properties }.SchoolNoGoList;
            noGo.AddNoGoName("John Smith");
            noGo.SaveNoGoList();
            int index = 0;
            new PreloadedCategories { DbProperties = a.Properties }.CreatePreloadedCategory("Guests", "0", ref index);
            AddStudent(new PreloadedList { DbProperties = a.Properties }, "Ann", "Lee", "S-1");
            a.Scalar("UPDATE COTApp_GlobalSettings SET SettingsSyncState = 2, DefaultCheckOutSortBy = 3, Director = 'Pat'");

            object[] sent = SyncOnce(Manager(a, "REG-A", "user", "pw"));
            Assert.Null(sent[0]);
            Assert.Null(new GalvatraVMSettings { DbProperties = a.Properties }.SchoolNoGoList.GetToSync());

            ManagerSyncData other = Manager(b, "REG-B", "user", "pw");
            List<ETableName> applied = null;
            other.EventOnDataReceived = (error, p) => applied = (List<ETableName>)p[0];
            object[] received = SyncOnce(other);
            Assert.Null(received[0]);
            Assert.True((int)((object[])received[1])[1] >= 3);
            Assert.Contains(ETableName.NoGoList, applied);
            Assert.True(new GalvatraVMSettings { DbProperties = b.Properties }.SchoolNoGoList.SearchNoGoName("John Smith"));
            Assert.Equal(1, b.Scalar("SELECT COUNT(*) FROM PreloadCategory WHERE CategoryName = 'Guests'"));
            Assert.Equal("S-1", b.Scalar("SELECT StudentID FROM PreloadedStudents"));
            Assert.Equal((byte)3, b.Scalar("SELECT DefaultCheckOutSortBy FROM COTApp_GlobalSettings"));
        }

        static void AddStudent(PreloadedList list, string first, string last, string studentID)
        {
            ComPreloadedStudent student = list.GetComPreloadedStudentObject();
            student.PreloadedRec.FirstName = first;
            student.PreloadedRec.LastName = last;
            student.StudentID = studentID;
            int index = 0;
            bool noChanges = false;
            Assert.True(list.CreateStudentRecord(student, "B", ref index, ref noChanges));
        }

        [Fact]
        public void StudentChangesRemovalsAndClearsReachTheOtherInstallation()
        {
            PreloadedList atA = new PreloadedList { DbProperties = a.Properties };
            PreloadedList atB = new PreloadedList { DbProperties = b.Properties };
            AddStudent(atA, "Ann", "Lee", "S-100");
            AddStudent(atA, "Bob", "Ray", "S-200");
            ManagerSyncData managerA = Manager(a, "REG-A", "user", "pw");
            ManagerSyncData managerB = Manager(b, "REG-B", "user", "pw");
            Assert.Null(SyncOnce(managerA)[0]);
            Assert.Null(SyncOnce(managerB)[0]);

            ComPreloadedStudent renamed = atB.GetComPreloadedStudentRecord((int)b.Scalar("SELECT EntryID FROM PreloadedStudents WHERE StudentID = 'S-100'"), 1);
            renamed.PreloadedRec.LastName = "Li";
            int index = 0;
            bool noChanges = false;
            Assert.True(atB.UpdateComPreloadedStudent(renamed, ref index, ref noChanges));
            AddStudent(atA, "Cy", "Day", "S-300");
            Assert.Null(SyncOnce(managerB)[0]);
            Assert.Null(SyncOnce(managerA)[0]);
            Assert.Equal("Li", a.Scalar("SELECT LastName FROM PreloadedStudents WHERE StudentID = 'S-100'"));
            Assert.Null(SyncOnce(managerB)[0]);
            Assert.Equal(1, b.Scalar("SELECT COUNT(*) FROM PreloadedStudents WHERE StudentID = 'S-300' AND Active > 0"));

            Assert.True(atA.DeletePreloadedComStudentRecord(atA.GetComPreloadedStudentRecord((int)a.Scalar("SELECT EntryID FROM PreloadedStudents WHERE StudentID = 'S-200'"), 1)));
            Assert.Null(SyncOnce(managerA)[0]);
            Assert.Null(SyncOnce(managerB)[0]);
            Assert.Equal(2, b.Scalar("SELECT COUNT(*) FROM PreloadedStudents WHERE Active > 0"));

            Assert.True(atA.ClearPreloadedList(1));
            Assert.Null(SyncOnce(managerA)[0]);
            Assert.Empty(atA.GetToSync(1));
            Assert.Null(SyncOnce(managerB)[0]);
            Assert.Equal(0, b.Scalar("SELECT COUNT(*) FROM PreloadedStudents WHERE Active > 0"));
        }

        [Fact]
        public void SyncGoesOnAfterAFailureBeforeTheRequestAndAfterStopAndStart()
        {
            int calls = 0;
            ManagerSyncData manager = Manager(a, "REG-A");
            manager.EventOnCredentialsChange = p => ++calls == 1 ? throw new InvalidOperationException("no credentials yet") : new[] { "user", "pw" };
            ResponseErrorMsg reported = null;
            manager.EventOnError = (error, p) => reported = error;
            Assert.Null(SyncOnce(manager)[0]);
            Assert.Contains("no credentials yet", reported.Message);

            // Started again after a stop, it keeps syncing on its timer.
            TaskCompletionSource<bool> twice = new TaskCompletionSource<bool>();
            int completions = 0;
            manager.EventSyncCompleted = (error, p) => { if (++completions == 2) twice.TrySetResult(true); };
            manager.Start();
            Assert.True(twice.Task.Wait(30000));
            manager.Stop();
        }

        [Fact]
        public void RefusedCredentialsRaiseTheErrorAndTheFailedSync()
        {
            File.WriteAllText(Path.Combine(cloud.DataFolder, "credentials.json"), "{\"user\":\"right\"}");
            ManagerSyncData manager = Manager(a, "REG-A", "user", "wrong");
            ResponseErrorMsg reported = null;
            manager.EventOnError = (error, p) => reported = error;

            ResponseErrorMsg failed = (ResponseErrorMsg)SyncOnce(manager)[0];
            Assert.Equal(401, failed.Status);
            Assert.Equal(401, reported.Status);
        }

        [Fact]
        public void AnUnreachableServiceIsReported()
        {
            ManagerSyncData manager = Manager(a, "REG-A", "user", "pw");
            int port = Cloud.FreePort();
            new Labels { DbProperties = a.Properties }.UpdateSettingValue(Labels.SettingDescriptions.SyncVmServiceEndpoint, "http://127.0.0.1:" + port + "/sync/");

            TaskCompletionSource<bool> connection = new TaskCompletionSource<bool>();
            manager.EventOnInternetConnectionChanged = (error, p) => connection.TrySetResult((bool)p[0]);
            manager.Start();
            Assert.True(connection.Task.Wait(30000));
            manager.Stop();
            Assert.False(connection.Task.Result);
        }
    }
}
