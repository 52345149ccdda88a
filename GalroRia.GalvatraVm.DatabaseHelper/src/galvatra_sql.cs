namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The SQL of the preloaded-list categories (table PreloadCategory) and their counter in
    /// Settings. A prefix that ends in an open quote or a bare "= " is completed by its caller.
    /// </summary>
    internal static class galvatra_sql
    {
        internal const string tblCategory = "PreloadCategory";
        internal const string catTableCategoryIDCol = "CategoryID";
        internal const string catTableCategoryNameCol = "CategoryName";
        internal const string catTableSyncStatefCol = "SyncState";
        internal const string catTableInactiveRecCol = "InactiveRec";

        // Delete
        internal const string getEmpSwipeCategoryCount = "SELECT COUNT(*) FROM EmployeeSwipeCategory WHERE CategoryID = ";
        internal const string categoryIsDeletable = "SELECT Deletable FROM EmployeeSwipeCategory WHERE CategoryID = ";
        internal const string getEmpSwipeCatAssociationCount = "SELECT COUNT(*) FROM EmployeeSwipeCategoryAssc WHERE CategoryID = ";
        internal const string updatePreloadCatEmpSwipeAssocCategory = "UPDATE EmployeeSwipeCategoryAssc SET CategoryID = 0, SyncState = @SyncState WHERE CategoryID = @OldCategoryID AND LocationID = @LocationID";
        internal const string deleteCategoryNameParam = "@CategoryName";
        internal const string deleteCategory = "DELETE FROM PreloadCategory WHERE CategoryID = @CategoryID AND CategoryName = @CategoryName AND SyncState = @SyncState";
        internal const string markCategoryDeleted = "UPDATE PreloadCategory SET SyncState = @SyncState, InactiveRec = 1 WHERE CategoryID = @CategoryID AND CategoryName = @CategoryName";

        // Sync
        internal const string checkTbPreloadCategoryIfAnySyncRecs = "UPDATE PreloadCategory SET InSyncBatch = 1 WHERE SyncState BETWEEN 1 AND 4";
        internal const string getTbPreloadCategorySetToSyncRecords = "SELECT CategoryID, CategoryName, SyncState FROM PreloadCategory WHERE InSyncBatch = 1";
        internal const string PreloadedCategorySyncCleanup = "UPDATE PreloadCategory SET InactiveRec = CASE WHEN SyncState = 4 THEN 1 ELSE InactiveRec END, SyncState = 0, InSyncBatch = 0 WHERE InSyncBatch = 1";
        internal const string insertCategoryRecord = "INSERT INTO PreloadCategory (CategoryID, CategoryName, SyncState, InactiveRec, SortOrder, InSyncBatch) VALUES (@CategoryID, @CategoryName, @SyncState, 1 - @excludeFromSync, @CategoryID, 0)";
        internal const string setSwipeCategorySortOrders = "UPDATE PreloadCategory SET CategoryName = @CategoryName, SyncState = @SyncState, SortOrder = @CategoryID WHERE CategoryID = @CategoryID";
        internal const string updateCategorySyncField = "UPDATE PreloadCategory SET CategoryName = @CategoryName, SyncState = @SyncState, InactiveRec = 1 WHERE CategoryID = @CategoryID";

        // Create
        internal const string getDbVarLastPreloadCategory = "SELECT SettingValue FROM Settings WHERE SettingName = @VarName";
        internal const string updateDbVarLastPreloadCategory = "UPDATE Settings SET SettingValue = '";
        internal const string updateDbVarLastPrelLocationClause = "' WHERE SettingName = @VarName";
        internal const string cattableRankIfCategoryExists = "SELECT CategoryID, InactiveRec FROM PreloadCategory WHERE CategoryName = '";
        internal const string insertOrUpdateCategoryByRank = "UPDATE PreloadCategory SET SyncState = @SyncState WHERE CategoryID = @CategoryID";
        internal const string insertCategoryWithRank = "INSERT INTO PreloadCategory (CategoryID, CategoryName, SyncState, InactiveRec, SortOrder, InSyncBatch) VALUES (@CategoryID, @CategoryName, @SyncState, 0, @CategoryID, 0)";

        // Load, in name order as PreloadedCategorySortAscending keeps the list
        internal const string selCategoryRecs = "SELECT CategoryID, CategoryName, SyncState FROM ";
        internal const string wcConcatActiveClause = " WHERE InactiveRec = 0";
        internal const string wcInactiveClause = " WHERE InactiveRec = 1 OR SyncState = 4";
        internal const string selCatIDMainSortClausePart = " ORDER BY CategoryName";
        internal const string insertLocalDefaultPreloadedCategories = "INSERT INTO PreloadCategory (CategoryID, CategoryName, SyncState, InactiveRec, SortOrder, InSyncBatch) VALUES (1, 'IN/BREAK', 1, 0, 1, 0)";
        internal const string insertLocalPreloadedLocationKey = "INSERT INTO PreloadCategory (CategoryID, CategoryName, SyncState, InactiveRec, SortOrder, InSyncBatch) VALUES (2, 'PRELOADED', 1, 0, 2, 0)";

        // Update
        internal const string getInactiveCategoryRecord = "SELECT CategoryID, InactiveRec FROM PreloadCategory WHERE CategoryName = @CategoryName";
        internal const string updateCategoryByName = "UPDATE PreloadCategory SET CategoryName = @CategoryName, SyncState = @SyncState WHERE CategoryID = @CategoryID";
    }
}
