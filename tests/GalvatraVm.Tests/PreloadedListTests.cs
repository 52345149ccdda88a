using System;
using System.IO;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class PreloadedListTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly PreloadedList list = new PreloadedList();

        public PreloadedListTests()
        {
            list.DbProperties = db.Properties;
        }

        public void Dispose()
        {
            db.Dispose();
        }

        ComPreloadedStudent AddStudent(string first, string last, string studentID, string middle = null)
        {
            ComPreloadedStudent student = list.GetComPreloadedStudentObject();
            student.PreloadedRec.FirstName = first;
            student.PreloadedRec.MiddleName = middle;
            student.PreloadedRec.LastName = last;
            student.StudentID = studentID;
            int index = -1;
            bool noChanges = false;
            Assert.True(list.CreateStudentRecord(student, "B", ref index, ref noChanges));
            return student;
        }

        bool Load(short category, PreloadedNameFormat format = PreloadedNameFormat.Last_First_Middle)
        {
            int[] custom = null;
            return list.LoadPreloadedNamesList(category, format, ref custom);
        }

        [Fact]
        public void StudentsAreAddedLoadedAndReadBack()
        {
            AddStudent("Ann", "Lee", "S-1");
            AddStudent("Bob", "Adams", "S-2", "Q");

            Assert.True(Load(1));
            Assert.Equal(2, list.Count);
            Assert.Equal("Adams, Bob Q<LF>", list[0].FullName);
            Assert.Equal("Lee, Ann <LF>", list[1].FullName);
            Assert.Equal("S-1", list.GetComPreloadedStudentRecord(list[1].ID, 1).StudentID);
            Assert.Equal("Lee", list.GetPreloadedVisitorName(list[1].ID, 1).LastName);
        }

        [Fact]
        public void ANameAddedToALoadedListTakesItsSortedPlace()
        {
            AddStudent("Ann", "Lee", "S-1");
            Assert.True(Load(1, PreloadedNameFormat.First_Last));
            list.Filter = "Z";
            Assert.Equal(0, list.Count);
            AddStudent("Zed", "Adams", "S-3");
            Assert.Equal("Zed Adams<LF>", list[0].FullName);
            list.Filter = "";
            Assert.Equal("Ann Lee<LF>\r\nZed Adams<LF>".Replace("\r\n", Environment.NewLine), list.GetPreloadedNamesSeparatedByNewLineChar());
        }

        [Fact]
        public void DuplicateStudentIsNotAddedTwice()
        {
            AddStudent("Ann", "Lee", "S-1");
            ComPreloadedStudent again = list.GetComPreloadedStudentObject();
            again.PreloadedRec.FirstName = "Ann";
            again.PreloadedRec.LastName = "Lee";
            again.StudentID = "S-1";
            int index = -1;
            bool noChanges = false;
            Assert.True(list.CreateStudentRecord(again, "B", ref index, ref noChanges));
            Assert.True(noChanges);
            Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM PreloadedStudents"));
            Assert.False(again.PreloadedRec.Equals(null));
            Assert.False(again.PreloadedRec.Equals("Ann Lee"));
        }

        [Fact]
        public void BadgeUsersAreFoundByCard()
        {
            ComRFIDUser user = list.GetComRFIDUserObject();
            user.PreloadedRec.FirstName = "Cy";
            user.PreloadedRec.LastName = "Staff";
            user.RFCardID = "CARD-9";
            user.LabelTypeID = 2;
            int index = -1;
            bool noChanges = false;
            Assert.True(list.CreateRFIDUserRecord(user, "B", ref index, ref noChanges));

            ComRFIDUser found = list.GetComRFIDUser("CARD-9");
            Assert.Equal("Cy", found.PreloadedRec.FirstName);
            Assert.Equal(2, found.LabelTypeID);
            Assert.Equal("Staff", list.GetComRFIDUserRecord(found.PreloadedRec.ID, -1).PreloadedRec.LastName);
            Assert.Null(list.GetComRFIDUser("CARD-0"));

            // Badge users import with the districts the database holds.
            db.Scalar("INSERT INTO OtherPreloadedLists (EntryID, CategoryID, FirstName) VALUES (3, 3, 'North')");
            string csv = db.Folder + "cards.csv";
            int exported = 0;
            string err = null;
            Assert.True(list.ExportToCsv(csv, -1, ref exported, ref err));
            using (PreloadListImporterAgent agent = list.ImportFromCvs(csv, -1, ref err))
            {
                bool end = false;
                Assert.Equal("CARD-9", agent.NextComRFIDRecord(ref end).RFCardID);
            }
        }

        [Fact]
        public void PreApprovedNamesAndOtherListsAreKeptApart()
        {
            Assert.True(list.AddPreApprovedName(2, "Dee", "Visitor", null, "2001-05-04", "B"));
            PreloadedRecord other = list.GetPreloadedRecordObject(5);
            other.FirstName = "Eve";
            other.LastName = "Guest";
            int index = -1;
            bool noChanges = false;
            Assert.True(list.CreatePreloadedRecord(other, "B", ref index, ref noChanges));

            Assert.True(Load(2));
            Assert.Equal(1, list.Count);
            Assert.Equal("Eve", list.GetPreloadedRecord(other.ID, 5).FirstName);
            Assert.True(list.ClearPreloadedList(5));
            Assert.True(Load(2));
            Assert.Equal(1, list.Count);
        }

        [Fact]
        public void SearchFindsByNameAndExtraField()
        {
            AddStudent("Ann", "Lee", "S-1");
            AddStudent("Ann", "Lee", "S-2");
            short total = 0;
            PreloadedRecord hit = list.SearchPreloadedRecord(1, "ann", null, "lee", ref total);
            Assert.Equal(2, total);
            hit = list.SearchPreloadedRecord(1, "Ann", null, "Lee", ref total, 0, PreloadedDataField.IDNumber, "S-2");
            Assert.Equal(1, total);
            Assert.Equal("S-2", ((ComPreloadedStudent)null ?? list.GetComPreloadedStudentRecord(hit.ID, 1)).StudentID);
        }

        [Fact]
        public void UpdateAndDeleteChangeTheStoredRecord()
        {
            AddStudent("Ann", "Lee", "S-1");
            AddStudent("Bob", "Moss", "S-2");
            AddStudent("Cy", "Nash", "S-3");
            Assert.True(Load(1));
            ComPreloadedStudent ann = list.GetComPreloadedStudentRecord(list[0].ID, 1);
            ann.PreloadedRec.LastName = "Zu";
            int index = -1;
            bool noChanges = false;
            Assert.True(list.UpdateComPreloadedStudent(ann, ref index, ref noChanges));
            Assert.Equal("Zu", db.Scalar("SELECT LastName FROM PreloadedStudents WHERE StudentID = 'S-1'"));
            Assert.Equal(new short[] { 0, 1, 2 }, new[] { list[0].Index, list[1].Index, list[2].Index });

            Assert.True(list.DeletePreloadedComStudentRecord(list.GetComPreloadedStudentRecord(list[0].ID, 1)));
            Assert.Equal(2, list.Count);
            Assert.Equal(new short[] { 0, 1 }, new[] { list[0].Index, list[1].Index });
        }

        [Fact]
        public void RemovedAndClearedNamesShowInTheInactiveView()
        {
            AddStudent("Ann", "Lee", "S-1");
            AddStudent("Bob", "Ray", "S-2");
            Assert.True(Load(1));
            Assert.True(list.DeletePreloadedComStudentRecord(list.GetComPreloadedStudentRecord(list[0].ID, 1)));
            Assert.True(list.ClearPreloadedList(1));
            int[] custom = null;
            Assert.True(list.LoadPreloadedNamesList(1, PreloadedNameFormat.Last_First_Middle, ref custom, null, true));
            Assert.Equal(2, list.Count);
        }

        [Fact]
        public void BadgeUserNoteKeepsItsTextOverUpdates()
        {
            ComRFIDUser user = list.GetComRFIDUserObject();
            user.PreloadedRec.FirstName = "Cy";
            user.PreloadedRec.LastName = "Staff";
            user.PreloadedRec.Field8 = "Gym, hall";
            user.RFCardID = "CARD-9";
            int index = -1;
            bool noChanges = false;
            Assert.True(list.CreateRFIDUserRecord(user, "B", ref index, ref noChanges));
            for (int i = 0; i < 2; i++)
            {
                ComRFIDUser stored = list.GetComRFIDUser("CARD-9");
                Assert.Equal("Gym, hall", stored.PreloadedRec.Field8);
                stored.PreloadedRec.FirstName += "y";
                Assert.True(list.UpdateComRFIDUserRecord(stored, ref index, ref noChanges));
            }
            Assert.True(Load(-1, PreloadedNameFormat.First_Last));
            Assert.Equal("Cyyy Staff<LF>Gym, hall", list[0].FullName);
        }

        [Fact]
        public void ExportedListImportsBack()
        {
            AddStudent("Ann", "Lee", "S-1", "Q");
            AddStudent("Bob", "Adams", "S-2");
            string csv = db.Folder + "students.csv";
            int exported = 0;
            string err = null;
            Assert.True(list.ExportToCsv(csv, 1, ref exported, ref err, null, true, true, true, "STUDENTS,V1"));
            Assert.Equal(2, exported);

            using (PreloadListImporterAgent agent = list.ImportFromCvs(csv, 1, ref err, "STUDENTS,V1"))
            {
                bool end = false;
                ComPreloadedStudent first = agent.NextComPreloadStudentRecord(ref end);
                Assert.False(end);
                Assert.Equal(0, first.PreloadedRec.ID);
                Assert.Equal("S-1", first.StudentID);
                Assert.Equal("Q", first.PreloadedRec.MiddleName);
                agent.NextComPreloadStudentRecord(ref end);
                Assert.True(end);
            }
            Assert.Throws<InvalidDataException>(() => list.ImportFromCvs(csv, 1, ref err, "OTHER"));
        }

        [Fact]
        public void ListExportedWithTitlesImportsIntoANewDatabase()
        {
            AddStudent("Ann", "Lee", "S-1");
            string csv = db.Folder + "students.csv";
            int exported = 0;
            string err = null;
            Assert.True(list.ExportToCsv(csv, 1, ref exported, ref err, "ID,First,Middle,Last"));

            using (TestDatabase other = new TestDatabase())
            {
                PreloadedList target = new PreloadedList { DbProperties = other.Properties };
                using (PreloadListImporterAgent agent = target.ImportFromCvs(csv, 1, ref err))
                {
                    bool end = false;
                    while (!end)
                    {
                        ComPreloadedStudent student = agent.NextComPreloadStudentRecord(ref end);
                        int index = -1;
                        bool noChanges = false;
                        Assert.True(target.CreateStudentRecord(student, "B", ref index, ref noChanges));
                    }
                }
                Assert.Equal("Ann Lee S-1", other.Scalar("SELECT FirstName || ' ' || LastName || ' ' || StudentID FROM PreloadedStudents"));
                Assert.Equal(1, other.Scalar("SELECT COUNT(*) FROM PreloadedStudents"));
            }
        }

        [Fact]
        public void SyncSendsNewRecordsAndStoresTheCloudOnes()
        {
            AddStudent("Ann", "Lee", "S-1");
            PreloadedRecord[] pending = list.GetToSync(1);
            Assert.Equal("Ann", Assert.Single(pending).FirstName);
            Assert.True(list.CompleteSyncProcess(1));
            Assert.Empty(list.GetToSync(1));

            PreloadedRecord cloud = list.GetPreloadedRecordObject(7, 4242, (byte)SettingSyncState.NewRecToCloud);
            cloud.FirstName = "Fay";
            cloud.LastName = "Cloud";
            PreloadedRecord gone = list.GetPreloadedRecordObject(8, 4243, (byte)SettingSyncState.NewRecToCloud);
            gone.FirstName = "Gus";
            list.SetToSync(new[] { cloud, gone });
            Assert.Equal("Fay", list.GetPreloadedRecord(4242, 7).FirstName);

            // One batch holds several other lists: each record is deleted in its own list.
            PreloadedRecord update = list.GetPreloadedRecordObject(7, 4242, (byte)SettingSyncState.UpdateToCloud);
            update.FirstName = "Fay";
            list.SetToSync(new[] { update, list.GetPreloadedRecordObject(8, 4243, (byte)SettingSyncState.DeleteToCloud) });
            Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM OtherPreloadedLists WHERE CategoryID = 8"));
        }
    }
}
