using System;
using GalroRia.GalvatraVm.DatabaseHelpers;

namespace GalroRia.GalvatraVm.Client.Sync.Models
{
    /// <summary>Marks a row model that travels in a sync table.</summary>
    public interface IRow
    {
    }

    public class LocalAction : IRow
    {
        public string Code { get; set; }
        public string Action { get; set; }
    }

    public class Label : IRow
    {
        public bool Archived { get; set; }
        public string BadgeName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
        public string Field8 { get; set; }
        public string Field9 { get; set; }
        public string Field10 { get; set; }
        public string LoginLocationID { get; set; }
        public string LogoutLocationID { get; set; }
        public string NoGoListOverridedInitials { get; set; }
        public int LabelID { get; set; }
        public int MilleniumDay { get; set; }
        public int PreloadedNameID { get; set; }
        public int InstallationID { get; set; }
        public int LabelTypeID { get; set; }
        public int OleObjSyncState { get; set; }
        public int SyncState { get; set; }
        public int PreloadedCategoryID { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime? LogoutTime { get; set; }
        public byte LoginMethod { get; set; }
        public byte LabelState { get; set; }
    }

    public class LabelCheckOut : IRow
    {
        public int LabelID { get; set; }
        public int MilleniumDay { get; set; }
        public int SyncState { get; set; }
        public string LogoutLocationID { get; set; }
        public DateTime? LogoutTime { get; set; }
        public byte LabelState { get; set; }
    }

    public class LabelSettings : IRow
    {
        public bool AllowNoName { get; set; }
        public bool LabelEnabled { get; set; }
        public bool PreloadListFreeform { get; set; }
        public string AutoLogoutTime { get; set; }
        public string Description { get; set; }
        public string LabelTitle { get; set; }
        public string MessageBoard { get; set; }
        public string NameLabelPrefix { get; set; }
        public int AutoLogoutType { get; set; }
        public int IncludeCheckinAndCheckout { get; set; }
        public int LabelTypeID { get; set; }
        public int PreloadCategoryID { get; set; }
        public SettingSyncState SyncState { get; set; }
        public string Info1Title { get; set; }
        public bool Info1DisplayAtCheckout { get; set; }
        public bool Info1Displayed { get; set; }
        public bool Info1Freeform { get; set; }
        public bool Info1Printed { get; set; }
        public bool Info1Required { get; set; }
        public string Info2Title { get; set; }
        public bool Info2DisplayAtCheckout { get; set; }
        public bool Info2Displayed { get; set; }
        public bool Info2Freeform { get; set; }
        public bool Info2Printed { get; set; }
        public bool Info2Required { get; set; }
        public string Info3Title { get; set; }
        public bool Info3DisplayAtCheckout { get; set; }
        public bool Info3Displayed { get; set; }
        public bool Info3Freeform { get; set; }
        public bool Info3Printed { get; set; }
        public bool Info3Required { get; set; }
        public string Info4Title { get; set; }
        public bool Info4DisplayAtCheckout { get; set; }
        public bool Info4Displayed { get; set; }
        public bool Info4Freeform { get; set; }
        public bool Info4Printed { get; set; }
        public bool Info4Required { get; set; }
    }

    public class DeviceSettings : IRow
    {
        public bool AddApprovedVisitors { get; set; }
        public bool AutoRFIDBadgePrinting { get; set; }
        public bool CheckSxOffender { get; set; }
        public bool UseDefaultBackScanSettings { get; set; }
        public bool UseDefaultFrontScanSettings { get; set; }
        public bool LabelEnabled { get; set; }
        public string GraphicOption { get; set; }
        public string Printer { get; set; }
        public string PrintingOption { get; set; }
        public int BadgeQtyToPrint { get; set; }
        public int LabelTypeID { get; set; }
        public int PrinterPaperRoll { get; set; }
        public int PrinterPaperSize { get; set; }
        public int RFIDCheckInOutMode { get; set; }
        public int ScannerMode { get; set; }
        public int SignaturePadMode { get; set; }
        public int WebCamMode { get; set; }
        public int SyncState { get; set; }
        public byte ScannerType { get; set; }
    }

    public class AdditionalInfoAnswers : IRow
    {
        public string AnswerText { get; set; }
        public SettingSyncState SyncState { get; set; }
        public int LabelTypeID { get; set; }
        public int InfoNumber { get; set; }
    }

    public class NoGoList : IRow
    {
        public string FullName { get; set; }
        public SettingSyncState SyncState { get; set; }
    }

    public class DistrictNoGoList : IRow
    {
        public string FullName { get; set; }
        public int SyncState { get; set; }
    }

    public class GlobalSettingsLicenseCode : IRow
    {
        /// <summary>A code starting "INVALID:" tells that the licence is not valid.</summary>
        public string LicenseCode { get; set; }
    }

    public class OtherPreloadedList : IRow
    {
        public int ID { get; set; }
        public int PreloadedCategoryID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
        public string Field8 { get; set; }
        public ESyncState SyncState { get; set; }
    }

    public class PreloadedListCategory : IRow
    {
        public int PreloadedCategoryID { get; set; }
        public string PreloadedCategoryName { get; set; }
        public SettingSyncState SyncState { get; set; }
    }

    public class PreloadedStudent : OtherPreloadedList
    {
        public string IDNumber { get; set; }
    }

    public class RFIDUser : OtherPreloadedList
    {
        public int LabelTypeID { get; set; }
        public string RFCardID { get; set; }
    }

    public class Updater : IRow
    {
        public int AppId { get; set; }
        public EUpdaterObjectType Type { get; set; }
        public string Version { get; set; }
        public ESyncState SyncState { get; set; }
        /// <summary>UTC time from which the update may be installed.</summary>
        public DateTime ScheduleDateTime { get; set; }
        public int NotificationType { get; set; }
    }

    public class SpecialSettings : IRow
    {
        public string OrganizationName { get; set; }
    }

    public class LabelImage : IRow
    {
        public int LabelID { get; set; }
        public int MilleniumDay { get; set; }
        public int SyncState { get; set; }
    }
}
