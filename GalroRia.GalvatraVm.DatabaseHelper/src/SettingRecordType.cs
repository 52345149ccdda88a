namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The preloaded list a record belongs to: badge users are below zero, students one, other
    /// lists above. Districts are the entries of OtherPreloadedLists up to DistrictsDB.
    /// </summary>
    public enum SettingRecordType : short
    {
        StaffUsersDB = -1,
        StudentsDB = 1,
        DistrictsDB = 16
    }

    /// <summary>A badge card's scope: outside any district, or the district's DBCategoryID above zero.</summary>
    public enum SettingScopeType : byte
    {
        OutsideScope = 0
    }

    /// <summary>The badge type a card prints; NotSet applies no badge-type filter.</summary>
    public enum SettingRFIDLabelType : byte
    {
        NotSet = 255
    }

    /// <summary>The state of a local record against the database.</summary>
    public enum RecordState : byte
    {
        Unchanged,
        Added,
        Deleted
    }

    /// <summary>The sources that preloaded categories and lists write to the log under.</summary>
    public enum EventLogType
    {
        PreLoadCategoryDataAccert,
        PreLoadCategoryDeleteAccert,
        PreLoadCategoryDeleteErrorAccert,
        PreLoadCategoryGetToSyncAccert,
        PreLoadCategoryDataThreadAccert,
        CategoryNamesTableDataAccert,
        PreLoadCategoryCreateAccert,
        PreloadListDataAccert,
        PreLoadCategoryUpdateAccert
    }
}
