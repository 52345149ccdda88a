using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>The location's global settings that sync with the cloud, one row of COTApp_GlobalSettings.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class BasicSettings : IBasicSettings
    {
        public bool ActivateInternetLinks { get; set; }
        public bool AutoSnap { get; set; }
        public string CheckOutButtonTitle { get; set; }
        public string Director { get; set; }
        public string DirectorEmail { get; set; }
        public string DirectorPhoneNumber { get; set; }
        public bool ForceCase { get; set; }
        public bool IncludeRFIDAtCheckIn { get; set; }
        public bool SkipQuickCheckOut { get; set; }
        public bool HideMiddleNamePlaceHolder { get; set; }
        public byte MainGraphic { get; set; }
        public string MainGraphicURI { get; set; }
        public string NoGoListOverrideInitials { get; set; }
        public string NoGoMatchMessage { get; set; }
        public string ReportPrinter { get; set; }
        public byte ReportDefaultOrder { get; set; }
        public byte CheckOutDefaultSortBy { get; set; }
        public byte NameCaptureFormat { get; set; }
        public bool NotificationsEnabled { get; set; }
        public byte SyncState { get; internal set; }
        public short SyncInterval { get; set; }
        public short OleObjSyncInterval { get; set; }
    }
}
