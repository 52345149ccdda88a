namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>A label whose pictures the cloud has ready in S3, with its label sync state.</summary>
    public class LabelWithPicturesReadyToSyncFromS3
    {
        public int LabelID { get; set; }
        public int MilleniumDay { get; set; }
        public byte SyncState { get; set; }
    }
}
