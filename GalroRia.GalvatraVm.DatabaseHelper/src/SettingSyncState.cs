namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Stored as a byte, so new values must stay at 255 or below.
    /// </summary>
    public enum SettingSyncState : byte
    {
        Complete = 0,
        NewRecToCloud = 1,
        UpdateToCloud = 2,
        NewRecWUpdateToCloud = 3,
        DeleteToCloud = 4,
        SyncImagesFromS3 = 5,
        AssocRecsUnsingedCategoryID = 6,
        // Names the global settings and preloaded lists use for the same states.
        NoActionPending = Complete,
        Synchronized = NewRecToCloud,
        Modified = UpdateToCloud
    }
}
