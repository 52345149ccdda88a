using GalroRia.GalvatraVm.Client.Sync.Models;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>The global settings row as it travels; intervals are in tenths of a second.</summary>
    public class GlobalSettings : IRow
    {
        public bool ActivateInternetLinks { get; set; }
        public bool AutoSnap { get; set; }
        public bool ForceCase { get; set; }
        public bool IncludeRFIDAtCheckIn { get; set; }
        public bool SkipQuickCheckOut { get; set; }
        public bool HideMiddleNamePlaceHolder { get; set; }
        public bool NotificationsEnabled { get; set; }
        public string CheckOutButtonTitle { get; set; }
        public string Director { get; set; }
        public string DirectorEmail { get; set; }
        public string DirectorPhoneNumber { get; set; }
        public string MainGraphicURI { get; set; }
        public string NoGoListOverrideInitials { get; set; }
        public string NoGoMatchMessage { get; set; }
        public string ReportPrinter { get; set; }
        public int MainGraphic { get; set; }
        public int ReportDefaultOrder { get; set; }
        public int CheckOutDefaultSortBy { get; set; }
        public short SyncInterval { get; set; }
        public short OleObjSyncInterval { get; set; }
        /// <summary>The name capture format; none means Exact.</summary>
        public int? DefaultScanner { get; set; }
        public ESyncState SyncState { get; set; }
    }
}
