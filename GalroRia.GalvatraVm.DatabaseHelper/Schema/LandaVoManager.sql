-- The local database LandaVoManager.sdf: every table and column the libraries use, in SQL Server
-- Compact's dialect, with the rows the code needs before its first run. One statement a semicolon.

CREATE TABLE Label (
    LabelID int NOT NULL,
    MilleniumDay int NOT NULL,
    LabelTypeID tinyint NOT NULL DEFAULT 0,
    BadgeName nvarchar(50) NULL,
    FirstName nvarchar(25) NULL,
    MiddleName nvarchar(25) NULL,
    LastName nvarchar(25) NULL,
    PreloadedNameID int NOT NULL DEFAULT 0,
    LoginTime datetime NOT NULL,
    LoginLocationID nvarchar(1) NOT NULL,
    LogoutTime datetime NULL,
    LogoutLocationID nvarchar(1) NULL,
    Field1 nvarchar(50) NULL,
    Field2 nvarchar(50) NULL,
    Field3 nvarchar(50) NULL,
    Field4 nvarchar(50) NULL,
    Field5 nvarchar(50) NULL,
    Field6 nvarchar(50) NULL,
    Field7 nvarchar(50) NULL,
    Field8 nvarchar(50) NULL,
    Field9 nvarchar(50) NULL,
    Field10 nvarchar(50) NULL,
    Archived bit NOT NULL DEFAULT 0,
    NoGoListOverridedInitials nvarchar(5) NULL,
    VisitorPhoto image NULL,
    Signature image NULL,
    PhotoID image NULL,
    OleObjSyncState tinyint NOT NULL DEFAULT 0,
    SyncState tinyint NOT NULL DEFAULT 0,
    InstallationID int NULL,
    PreloadedCategoryID smallint NOT NULL DEFAULT 0,
    LoginMethod tinyint NOT NULL DEFAULT 0,
    LabelState tinyint NULL,
    PRIMARY KEY (LabelID, MilleniumDay)
);

CREATE TABLE LabelLog (
    LabelID int NOT NULL,
    MilleniumDay int NOT NULL,
    LogoutTime datetime NOT NULL,
    LogoutLocationID nvarchar(1) NULL,
    LabelState tinyint NULL,
    SyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE Setting (
    Description nvarchar(50) NOT NULL PRIMARY KEY,
    [Value] nvarchar(255) NULL
);

CREATE TABLE Settings (
    SettingName nvarchar(50) NOT NULL PRIMARY KEY,
    SettingValue nvarchar(255) NULL
);

CREATE TABLE ApplicationInfo (
    ApplicationDBVersion int NOT NULL
);

CREATE TABLE LabelsSettings (
    LabelTypeID tinyint NOT NULL,
    LicenseID int NOT NULL,
    LabelEnabled bit NOT NULL DEFAULT 0,
    LabelTitle nvarchar(50) NULL,
    Description nvarchar(120) NULL,
    AllowNoName bit NOT NULL DEFAULT 0,
    MessageBoard nvarchar(200) NULL,
    IncludeCheckinAndCheckout tinyint NOT NULL DEFAULT 0,
    IncludeInfo1Displayed bit NOT NULL DEFAULT 0,
    IncludeInfo1DisplyAtCheckout bit NOT NULL DEFAULT 0,
    IncludeInfo1Freeform bit NOT NULL DEFAULT 0,
    IncludeInfo1Printed bit NOT NULL DEFAULT 0,
    IncludeInfo1Required bit NOT NULL DEFAULT 0,
    IncludeInfo1Title nvarchar(50) NULL,
    IncludeInfo2Displayed bit NOT NULL DEFAULT 0,
    IncludeInfo2DisplyAtCheckout bit NOT NULL DEFAULT 0,
    IncludeInfo2Freeform bit NOT NULL DEFAULT 0,
    IncludeInfo2Printed bit NOT NULL DEFAULT 0,
    IncludeInfo2Required bit NOT NULL DEFAULT 0,
    IncludeInfo2Title nvarchar(50) NULL,
    IncludeInfo3Displayed bit NOT NULL DEFAULT 0,
    IncludeInfo3DisplyAtCheckout bit NOT NULL DEFAULT 0,
    IncludeInfo3Freeform bit NOT NULL DEFAULT 0,
    IncludeInfo3Printed bit NOT NULL DEFAULT 0,
    IncludeInfo3Required bit NOT NULL DEFAULT 0,
    IncludeInfo3Title nvarchar(50) NULL,
    IncludeInfo4Displayed bit NOT NULL DEFAULT 0,
    IncludeInfo4DisplyAtCheckout bit NOT NULL DEFAULT 0,
    IncludeInfo4Freeform bit NOT NULL DEFAULT 0,
    IncludeInfo4Printed bit NOT NULL DEFAULT 0,
    IncludeInfo4Required bit NOT NULL DEFAULT 0,
    IncludeInfo4Title nvarchar(50) NULL,
    AutoLogoutType tinyint NOT NULL DEFAULT 0,
    AutoLogoutTime nvarchar(10) NULL,
    NameLabelPrefix nvarchar(40) NULL,
    PreloadCategoryID smallint NULL,
    PreloadListFreeform bit NOT NULL DEFAULT 0,
    SyncState tinyint NOT NULL DEFAULT 0,
    PRIMARY KEY (LabelTypeID, LicenseID)
);

CREATE TABLE LabelsAdditionalInfo (
    LabelTypeID tinyint NOT NULL,
    InfoNumber tinyint NOT NULL,
    InfoAnswerRequired bit NOT NULL DEFAULT 0,
    InfoSyncState tinyint NOT NULL DEFAULT 0,
    PRIMARY KEY (LabelTypeID, InfoNumber)
);

CREATE TABLE LabelAddlInfoAnswers (
    InfoAnswerID int IDENTITY(1,1) PRIMARY KEY,
    LabelNumber tinyint NULL,
    LabelTypeID tinyint NOT NULL,
    InfoNumber tinyint NOT NULL,
    InfoAnswer nvarchar(40) NOT NULL,
    AnswerSyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE COTApp_GlobalSettings (
    ID int NULL,
    IntradutyLocationID int NOT NULL PRIMARY KEY,
    LocalDatabaseID int NULL,
    OrganizationName nvarchar(70) NULL,
    CreationReference nvarchar(100) NULL,
    LocationID tinyint NOT NULL DEFAULT 0,
    CheckOutButtonTitle nvarchar(50) NULL,
    Director nvarchar(50) NULL,
    DirectorPhoneNumber nvarchar(15) NULL,
    DirectorEmail nvarchar(120) NULL,
    MainGraphicHTML nvarchar(120) NULL,
    ReportPrinter nvarchar(60) NULL,
    NoGoListOverrideInitials nvarchar(50) NULL,
    NoGoMatchMessage nvarchar(120) NULL,
    ForceCase bit NOT NULL DEFAULT 0,
    ActivateInternetLinks bit NOT NULL DEFAULT 0,
    AutoSnap bit NOT NULL DEFAULT 0,
    IncludeRFIDAtCheckIn bit NOT NULL DEFAULT 0,
    SkipQuickCheckOut bit NOT NULL DEFAULT 0,
    HideMiddleNamePlaceHolder bit NOT NULL DEFAULT 0,
    NotificationsEnabled bit NULL,
    MainGraphic tinyint NOT NULL DEFAULT 0,
    ReportDefaultOrder tinyint NOT NULL DEFAULT 0,
    DefaultCheckOutSortBy tinyint NOT NULL DEFAULT 0,
    NameCaptureFormat tinyint NOT NULL DEFAULT 0,
    SettingsSyncState tinyint NOT NULL DEFAULT 0,
    OleObjSyncState tinyint NOT NULL DEFAULT 0,
    SyncInterval smallint NOT NULL DEFAULT 600,
    OleObjSyncInterval smallint NOT NULL DEFAULT 600,
    InstallationID nvarchar(100) NULL,
    LicenseCode nvarchar(100) NULL,
    LastSyncMasterSchoolSubmitId int NOT NULL DEFAULT 0
);

CREATE TABLE src_tbl_location_table (
    LocationID int NOT NULL PRIMARY KEY,
    Abbreviation nvarchar(10) NULL
);

CREATE TABLE src_tbl_device_settings (
    LocationID int NOT NULL,
    WorkStationID int NOT NULL,
    InstallartionPSC int NOT NULL,
    LabelTypeID tinyint NOT NULL,
    GraphicOption nvarchar(50) NULL,
    PrintingOption nvarchar(25) NULL,
    Printer nvarchar(60) NULL,
    PrinterPaperRoll tinyint NOT NULL DEFAULT 0,
    PrinterPaperSize tinyint NOT NULL DEFAULT 0,
    AutoRFIDBadgePrinting bit NOT NULL DEFAULT 0,
    BadgeQtyToPrint tinyint NOT NULL DEFAULT 1,
    WebCamMode tinyint NOT NULL DEFAULT 0,
    ScannerMode tinyint NOT NULL DEFAULT 0,
    SignaturePadMode tinyint NOT NULL DEFAULT 0,
    ScannerType tinyint NOT NULL DEFAULT 0,
    CheckSxOffender bit NOT NULL DEFAULT 0,
    AddApprovedVisitors bit NOT NULL DEFAULT 0,
    UseDefaultFrontScanSettings bit NOT NULL DEFAULT 0,
    UseDefaultBackScanSettings bit NOT NULL DEFAULT 0,
    RFIDCheckInOutMode tinyint NOT NULL DEFAULT 0,
    SyncState tinyint NOT NULL DEFAULT 0,
    SyncStateInBatch tinyint NOT NULL DEFAULT 0,
    LabelEnabled bit NOT NULL DEFAULT 0,
    PRIMARY KEY (LocationID, InstallartionPSC, LabelTypeID)
);

CREATE TABLE PreloadCategory (
    CategoryID smallint NOT NULL PRIMARY KEY,
    CategoryName nvarchar(20) NOT NULL,
    SyncState tinyint NOT NULL DEFAULT 0,
    InactiveRec bit NOT NULL DEFAULT 0,
    SortOrder smallint NULL,
    InSyncBatch bit NOT NULL DEFAULT 0
);

CREATE TABLE EmployeeSwipeCategory (
    CategoryID smallint NOT NULL PRIMARY KEY,
    Deletable tinyint NOT NULL DEFAULT 0
);

CREATE TABLE EmployeeSwipeCategoryAssc (
    EntryID int NOT NULL,
    CategoryID smallint NOT NULL,
    LocationID int NOT NULL,
    SyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE RFIDUsers (
    EntryID int NOT NULL PRIMARY KEY,
    LabelTypeID tinyint NOT NULL DEFAULT 0,
    RFCardID nvarchar(25) NULL,
    FirstName nvarchar(25) NOT NULL,
    MiddleName nvarchar(25) NULL,
    LastName nvarchar(25) NULL,
    Field1 nvarchar(50) NULL,
    Field2 nvarchar(50) NULL,
    Field3 nvarchar(50) NULL,
    Field4 nvarchar(50) NULL,
    Field5 nvarchar(50) NULL,
    Field6 nvarchar(50) NULL,
    Field7 nvarchar(50) NULL,
    Field8 nvarchar(70) NULL,
    Active smallint NOT NULL DEFAULT 1,
    SyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE PreloadedStudents (
    EntryID int NOT NULL PRIMARY KEY,
    FirstName nvarchar(25) NOT NULL,
    MiddleName nvarchar(25) NULL,
    LastName nvarchar(25) NULL,
    Field1 nvarchar(50) NULL,
    Field2 nvarchar(50) NULL,
    Field3 nvarchar(50) NULL,
    Field4 nvarchar(50) NULL,
    Field5 nvarchar(50) NULL,
    Field6 nvarchar(50) NULL,
    Field7 nvarchar(50) NULL,
    Field8 nvarchar(70) NULL,
    StudentID nvarchar(25) NULL,
    Active smallint NOT NULL DEFAULT 1,
    SyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE OtherPreloadedLists (
    EntryID int NOT NULL,
    CategoryID smallint NOT NULL,
    FirstName nvarchar(25) NOT NULL,
    MiddleName nvarchar(25) NULL,
    LastName nvarchar(25) NULL,
    Field1 nvarchar(50) NULL,
    Field2 nvarchar(50) NULL,
    Field3 nvarchar(50) NULL,
    Field4 nvarchar(50) NULL,
    Field5 nvarchar(50) NULL,
    Field6 nvarchar(50) NULL,
    Field7 nvarchar(50) NULL,
    Field8 nvarchar(70) NULL,
    Active smallint NOT NULL DEFAULT 1,
    SyncState tinyint NOT NULL DEFAULT 0,
    PRIMARY KEY (EntryID, CategoryID)
);

CREATE TABLE NoGoList (
    FullName nvarchar(100) NOT NULL PRIMARY KEY,
    SyncState tinyint NOT NULL DEFAULT 0
);

CREATE TABLE DistrictNoGoList (
    FullName nvarchar(100) NOT NULL PRIMARY KEY,
    SyncState tinyint NOT NULL DEFAULT 0
);

INSERT INTO src_tbl_location_table (LocationID, Abbreviation) VALUES (0, 'A');
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 0, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 1, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 2, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 3, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 4, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 5, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 6, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 7, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 8, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 9, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 10, 'Default', 'Default', 1);
INSERT INTO src_tbl_device_settings (LocationID, WorkStationID, InstallartionPSC, LabelTypeID, GraphicOption, PrintingOption, LabelEnabled) VALUES (0, 0, 0, 11, 'Default', 'Default', 1);
INSERT INTO ApplicationInfo (ApplicationDBVersion) VALUES (1);
INSERT INTO COTApp_GlobalSettings (IntradutyLocationID, OrganizationName) VALUES (0, '');
INSERT INTO Setting (Description, [Value]) VALUES ('CurrentCheckInDate', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastLabelDailySequence', '0');
INSERT INTO Setting (Description, [Value]) VALUES ('SyncVmServiceEndpoint', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('SyncVmPickupUrl', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('AwsObjectStorageService', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('ManagerAWSCredentialShards', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastSyncDateTime', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('TwoDBarcodeURI', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('DBVersion', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastSyncRequestDate', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('Password', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('SyncURI', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('ImageSyncURI', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('DailyCommentServ', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastSignature', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('Device1', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('Device2', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('Device3', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('Device4', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('AppLocationsURI', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('PrimaryServiceURI', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('ImportOptions', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('PredatorCheckUri', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('AppVersion', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('SecureCheckLic', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('DefaultDLState', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastActivityCeasingTimeStamp', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('LastOtherLocationCheckoutCount', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('PrevDayOtherLocationCheckoutCount', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('AcctNumber', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('NotificationUri', NULL);
INSERT INTO Setting (Description, [Value]) VALUES ('AcctAuthenticationUri', NULL);
INSERT INTO Settings (SettingName, SettingValue) VALUES ('CurrentProcessingDate', NULL);
INSERT INTO Settings (SettingName, SettingValue) VALUES ('DBVersion', '1');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('LastCategoryID', '2');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('LastOtherDailySequence', '0');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('LastRFIDDailySequence', '0');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('LastStudentDailySequence', '0');
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (0, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (0, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (0, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (0, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (1, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (1, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (1, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (1, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (2, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (2, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (2, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (2, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (3, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (3, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (3, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (3, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (4, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (4, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (4, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (4, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (5, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (5, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (5, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (5, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (6, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (6, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (6, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (6, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (7, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (7, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (7, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (7, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (8, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (8, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (8, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (8, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (9, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (9, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (9, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (9, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (10, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (10, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (10, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (10, 3, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (11, 0, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (11, 1, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (11, 2, 0, 0);
INSERT INTO LabelsAdditionalInfo (LabelTypeID, InfoNumber, InfoAnswerRequired, InfoSyncState) VALUES (11, 3, 0, 0);
