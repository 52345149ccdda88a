/*
 * Describes the basic settings object that IGlobalSettings.BasicProperties returns: mostly
 * read-write flags, text and byte codes. ReportPrinter, ReportDefaultOrder and
 * CheckOutDefaultSortBy share their names with GlobalLocalSetting keys, which are changed through
 * IGlobalSettings.UpdateLocalSetting instead.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("9AB7C38A-68CA-4F31-B2D1-2A966DBFE7C0")]
    public interface IBasicSettings
    {
        bool ActivateInternetLinks { get; set; }
        bool AutoSnap { get; set; }
        string CheckOutButtonTitle { get; set; }
        string Director { get; set; }
        string DirectorEmail { get; set; }
        string DirectorPhoneNumber { get; set; }
        bool ForceCase { get; set; }
        bool IncludeRFIDAtCheckIn { get; set; }
        bool SkipQuickCheckOut { get; set; }
        bool HideMiddleNamePlaceHolder { get; set; }
        byte MainGraphic { get; set; }
        string MainGraphicURI { get; set; }
        string NoGoListOverrideInitials { get; set; }
        string NoGoMatchMessage { get; set; }
        string ReportPrinter { get; set; } //legacy
        byte ReportDefaultOrder { get; set; }
        byte CheckOutDefaultSortBy { get; set; }
        byte NameCaptureFormat { get; set; }
        bool NotificationsEnabled { get; set; }
        /// <summary>
        /// Get-only, so callers using this interface can read the sync state but not change it.
        /// </summary>
        byte SyncState { get; }
    }
}
