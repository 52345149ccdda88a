namespace GalroRia.GalvatraVm.Client.Sync.Models
{
    public enum ETableName
    {
        Labels,
        LabelCheckouts,
        LabelSettings,
        DeviceSettings,
        AdditionalInfoAnswers,
        NoGoList,
        DistrictNoGoList,
        GlobalSettings,
        GlobalSettingsLicenceCode,
        PreloadedOtherLists,
        PreloadedListCategories,
        PreloadedStudents,
        RFIDUsers,
        Updater,
        SpecialSettings,
        LabelImages,
        LocalAction,
        // The name the COM wrapper knows the licence code's table by.
        Location = GlobalSettingsLicenceCode
    }

    /// <summary>A row's sync state, numbered as the database's SettingSyncState.</summary>
    public enum ESyncState : byte
    {
        Complete = 0,
        ToBeAdded = 1,
        ToBeUpdated = 2,
        AddedAndUpdated = 3,
        ToBeDeleted = 4,
        ImagesInS3 = 5
    }

    /// <summary>A label picture, numbered as LabelData.OleObjectTypes.</summary>
    public enum EImageType : byte
    {
        Product = 1,
        Vehicle = 2,
        Id = 4
    }

    /// <summary>The database an Access database object key names with its digit.</summary>
    public enum EAccessDbType
    {
        Setting = 1,
        List = 2,
        Label = 3
    }

    public enum EUpdaterObjectType
    {
        Manager = 1
    }
}
