using System;
using GalroRia.GalvatraVm.DatabaseHelpers;
using Xunit;

namespace GalvatraVm.Tests
{
    public class CategoriesTests : IDisposable
    {
        readonly TestDatabase db = new TestDatabase();
        readonly PreloadedCategories categories = new PreloadedCategories();

        public CategoriesTests()
        {
            categories.DbProperties = db.Properties;
            Assert.True(categories.LoadPreloadedCategories());
        }

        public void Dispose()
        {
            db.Dispose();
        }

        string[] Names()
        {
            string[] names = new string[categories.Count];
            for (short i = 0; i < names.Length; i++)
                names[i] = categories[i].CategoryName;
            return names;
        }

        [Fact]
        public void LoadSeedsTheDefaultsInNameOrder()
        {
            Assert.Equal(new[] { "IN/BREAK", "PRELOADED" }, Names());
            PreloadedCategory copy = categories.GetObjectCloneFromList(1);
            copy.CategoryName = "Changed";
            Assert.Equal("PRELOADED", categories[1].CategoryName);
            Assert.Throws<ArgumentException>(() => categories[2]);
        }

        [Fact]
        public void CreateGivesAnIDFromTheFirstLetterAndKeepsTheOrder()
        {
            int index = -1;
            Assert.True(categories.CreatePreloadedCategory("Guests", "0", ref index));
            Assert.Equal(0, index);
            Assert.Equal(6003, categories[0].CategoryID);
            Assert.True(categories.CreatePreloadedCategory("visitors", "0", ref index));
            Assert.True(categories.CreatePreloadedCategory("3rd floor", "0", ref index));
            Assert.Equal(new[] { "3rd floor", "Guests", "IN/BREAK", "PRELOADED", "visitors" }, Names());

            Assert.Throws<ArgumentNullException>(() => categories.CreatePreloadedCategory("", "0", ref index));
            Assert.Throws<ArgumentException>(() => categories.CreatePreloadedCategory(new string('x', 21), "0", ref index));
        }

        [Fact]
        public void RenameKeepsANeverSyncedCategoryNew()
        {
            int index = -1;
            categories.CreatePreloadedCategory("Guests", "0", ref index);
            PreloadedCategory guests = categories.GetObjectCloneFromList((short)index);
            guests.CategoryName = "Alumni";
            Assert.True(categories.UpdatePreloadedCategory(guests, ref index));
            Assert.Equal(0, index);
            Assert.Equal(SettingSyncState.NewRecWUpdateToCloud, categories[0].SyncState);

            PreloadedCategory inBreak = categories.GetObjectCloneFromList(1);
            db.Scalar("UPDATE PreloadCategory SET SyncState = 0");
            inBreak.SyncState = SettingSyncState.Complete;
            inBreak.CategoryName = "Breaks";
            Assert.True(categories.UpdatePreloadedCategory(inBreak, ref index));
            Assert.Equal((byte)SettingSyncState.UpdateToCloud, db.Scalar("SELECT SyncState FROM PreloadCategory WHERE CategoryName = 'Breaks'"));
        }

        [Fact]
        public void DeleteReportsIssuesAndResolvesThemOnTheSecondCall()
        {
            int index = -1;
            categories.CreatePreloadedCategory("Guests", "0", ref index);
            PreloadedCategory guests = categories[(short)index];
            db.Scalar("INSERT INTO EmployeeSwipeCategoryAssc (EntryID, CategoryID, LocationID, SyncState) VALUES (1, " + guests.CategoryID + ", 0, 0)");

            byte issues = 0;
            Assert.False(categories.DeletePreloadedCategory(guests, ref issues));
            Assert.Equal((byte)PreloadedCategories.CategoryIssueID.CategoryAssociationsFound, issues);
            Assert.True(categories.DeletePreloadedCategory(guests, ref issues, true));
            Assert.Equal(new[] { "IN/BREAK", "PRELOADED" }, Names());
            Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM PreloadCategory WHERE CategoryName = 'Guests'"));
            Assert.Equal((short)0, db.Scalar("SELECT CategoryID FROM EmployeeSwipeCategoryAssc"));
        }

        [Fact]
        public void SyncHandsOutPendingCategoriesAndStoresTheCloudOnes()
        {
            PreloadedCategory[] pending = categories.GetToSync();
            Assert.Equal(2, pending.Length);
            Assert.True(categories.CompleteSyncProcess());
            Assert.Null(categories.GetToSync());

            categories.SetToSync(new[] { categories.GetPreloadCategoryObject(7001, "Hall", (byte)SettingSyncState.NewRecToCloud), categories.GetPreloadCategoryObject(1, "IN/BREAK", (byte)SettingSyncState.DeleteToCloud) });
            PreloadedCategories reloaded = new PreloadedCategories { DbProperties = db.Properties };
            Assert.True(reloaded.LoadPreloadedCategories());
            Assert.Equal(new[] { "Hall", "PRELOADED" }, new[] { reloaded[0].CategoryName, reloaded[1].CategoryName });
        }
    }
}
