/*
 * Declares the COM-visible operations on label records. They add and update check-outs, with or
 * without a record state, add labels and signatures, read and write named settings, split a full
 * name into a VisitorName, search and delete check-in records, and count pictures pending sync.
 * The database connection is handed in through DbProperties, which has only a setter, so callers
 * can assign it but never read it back here.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("B579258C-AB66-4C5C-892A-15B6B98BBDB6")]
    public interface ILabels
    {
        DBProperties DbProperties { set; }

        /// <summary>
        /// ErrorMessage is passed by ref, so the implementation can write a message into the
        /// caller's own variable next to the bool result.
        /// </summary>
        bool AddLabel(LabelData LabelRecord, string EncryptKey, ref string ErrorMessage);
        bool AddLabelCheckOut(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, ref string ErrorMessage);
        bool AddLabelCheckOutWithState(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState, ref string ErrorMessage);
        bool AddLabelSignature(int LabelID, int MilleniumDay, string SignatureString);
        /// <summary>
        /// DefaultValue is optional and is null when the caller leaves it out.
        /// </summary>
        string GetSettingValue(Labels.SettingDescriptions SettingDescription, string DefaultValue = null);
        VisitorName ParseVisitorName(string VisitorFullName);
        bool UpdateLabelCheckOut(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID);
        bool UpdateLabelCheckOutWithState(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState);
        bool UpdateSettingValue(Labels.SettingDescriptions SettingDescription, string NewValue);
        LabelPicturesStatistics GetTotalAvailableLabelPicturesPendingForSync(bool PicsPendingForUpload);

        /// <summary>
        /// The found record comes back through the ref LabelCheckInData argument, and DatabaseName
        /// defaults to null.
        /// </summary>
        bool SearchCheckInRecord(
            string SearchBy, 
            string ValueToSearch, 
            DateTime LogoutTime, 
            ref LabelCheckInData CheckInRecorData, 
            string DatabaseName = null);

        /// <summary>
        /// ExpectedSyncState is a required argument even though EvaluateSyncState defaults to
        /// false.
        /// </summary>
        bool DeleteCheckInRecord(
            int LabelID, 
            int MilleniumDay, 
            string DatabaseName, 
            SettingSyncState ExpectedSyncState, 
            ref string ErrorMessage, 
            bool EvaluateSyncState = false);

        int GetPreviousDayOtherLocationCheckOutsCount();

        string GetCheckInMethodString(LabelData.CheckInMethod MethodUsedToCompleteCheckIn);
    }
}
