/*
 * Declares the stored settings of one label type for COM callers, with get and set on each. It
 * covers the title, description, message board, auto-logout, name prefix and preload options, the
 * label's additional info entries, and the byte-backed state used to track syncing.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("47CFF1D4-01FB-44B9-B82F-5FDA7A988F67")]
    public interface ILabelSettings
    {
        byte LabelTypeID { get; set; }
        bool LabelEnabled { get; set; }
        string LabelTitle { get; set; }
        string Description { get; set; }
        bool AllowNoName { get; set; }
        string MessageBoard { get; set; }
        byte IncludeCheckinAndCheckout { get; set; }
        LabelsAdditionalInfos AdditionalInfo { get; set; }
        byte AutoLogoutType { get; set; }
        string AutoLogoutTime { get; set; }
        string NameLabelPrefix { get; set; }
        short PreloadCategoryID { get; set; }
        bool PreloadListFreeform { get; set; }

        SettingSyncState SyncState { get; set; }
      
    }
}
