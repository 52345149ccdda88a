using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	/// <summary>
	/// ClassInterfaceType.None exposes only ILabelData to COM, so members absent from that
	/// interface stay invisible to COM callers.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("058E84D1-0836-4245-AAF2-F74E468ABDA7")]
	public class LabelData : ILabelData
	{
		//'PK, Unit record identification number
		private int _LabelID;
		public int LabelID
		{
			get { return this._LabelID; }
			set { this._LabelID = value; }
		}
		//'Millenium days; count of days starting 9/26/2000; for greying out the Unit button
		private int _MilleniumDay;
		public int MilleniumDay
		{
			get { return this._MilleniumDay; }
			set { this._MilleniumDay = value; }
		}
		
		//'Label type ID
		private byte _LabelTypeID;
		public byte LabelTypeID
		{
			get { return this._LabelTypeID; }
			set { this._LabelTypeID = value; }
		}
	
		// Badge Name
		private string _BadgeName;
		public string BadgeName
		{
			get { return this._BadgeName; }
			set { this._BadgeName = value; }
		}
		//'Student/visitor First Name
		private string _FirstName;
		public string FirstName
		{
			get { return this._FirstName; }
			set { this._FirstName = value; }
		}
		//'Student/visitor Middle Name - OPTIONAL
		private string _MiddleName;
		public string MiddleName
		{
			get { return this._MiddleName; }
			set { this._MiddleName = value; }
		}
		//'Student/visitor Last Name
		private string _LastName;
		public string LastName
		{
			get { return this._LastName; }
			set { this._LastName = value; }
		}
		
		//'Foreign key on preloaded student table; ensures visitor information entered matches preloaded info
		private int _PreloadedNameID;
		public int PreloadedNameID
	    {
	        get { return this._PreloadedNameID; }
	        set { this._PreloadedNameID = value; }
	    }
		//'Foreign key on preloaded category table; to be used for visitors only
		private short _PreloadedCategoryID;
		public short PreloadedCategoryID
	    {
	        get { return this._PreloadedCategoryID; }
	        set { this._PreloadedCategoryID = value; }
	    }
		//'Installation identifier
		private int _InstallationID;
		public int InstallationID
	    {
	        get { return this._InstallationID; }
	        set { this._InstallationID = value; }
	    }
		//'Login Time stamp
		private DateTime _LoginTime;
		public DateTime LoginTime
	    {
	        get { return this._LoginTime; }
	        set { this._LoginTime = value; }
	    }
		//'Location identifier; kiosk or school name... should be used as a group-by category in reports
		private string _LoginLocationID;
		public string LoginLocationID
	    {
	        get { return this._LoginLocationID; }
	        set { this._LoginLocationID = value; }
	    }
		//'Logout Time stamp; this is the same as time logged in for a default label, and is allowed to be null
		private DateTime _LogoutTime;
		public DateTime LogoutTime
	    {
	        get { return this._LogoutTime; }
	        set { this._LogoutTime = value; }
	    }
		//'Location identifier; school name... should be used as a group-by category in reports
		private string _LogoutLocationID;
		public string LogoutLocationID
	    {
	        get { return this._LogoutLocationID; }
	        set { this._LogoutLocationID = value; }
	    }
		//'10 additional user defined fields!!
		private string _Field1;
		public string Field1
	    {
	        get { return this._Field1; }
	        set { this._Field1 = value; }
	    }
		private string _Field2;
		public string Field2
	    {
	        get { return this._Field2; }
	        set { this._Field2 = value; }
	    }
		private string _Field3;
		public string Field3
	    {
	        get { return this._Field3; }
	        set { this._Field3 = value; }
	    }
		private string _Field4;
		public string Field4
	    {
	        get { return this._Field4; }
	        set { this._Field4 = value; }
	    }
		private string _Field5;
		public string Field5
	    {
	        get { return this._Field5; }
	        set { this._Field5 = value; }
	    }
		private string _Field6;
		public string Field6
	    {
	        get { return this._Field6; }
	        set { this._Field6 = value; }
	    }
		private string _Field7;
		public string Field7
	    {
	        get { return this._Field7; }
	        set { this._Field7 = value; }
	    }
		private string _Field8;
		public string Field8
	    {
	        get { return this._Field8; }
	        set { this._Field8 = value; }
	    }
		private string _Field9;
		public string Field9
	    {
	        get { return this._Field9; }
	        set { this._Field9 = value; }
	    }
		private string _Field10;
		public string Field10
	    {
	        get { return this._Field10; }
	        set { this._Field10 = value; }
	    }
		
		/// <summary>
		/// May hold IDs from other sources, so callers must not assume a particular format.
		/// </summary>
		private string _PrintedLabelID;
		//'Printed label identification number and primary sort column.
		public string PrintedLabelID
	    {
			//Do not claim it's a CCSSVM ID, it might be a Weapon Sweep student ID
	        get { return this._PrintedLabelID; }
	        set { this._PrintedLabelID = value; }
	    }
		//'Archived flag.  It's initial value must be false.
		private bool _Archived;
		public bool Archived
	    {
	        get { return this._Archived; }
	        set { this._Archived = value; }
	    }
		//'Overriding initials used when a new student or visitor does not exist in the No-Go List
		private string _NoGoListOverridedInitials;
		public string NoGoListOverridedInitials
	    {
	        get { return this._NoGoListOverridedInitials; }
	        set { this._NoGoListOverridedInitials = value; }
	    }
	
		/// <summary>
		/// Values are persisted as bytes in LoginMethod; renumbering existing members would misread
		/// stored rows.
		/// </summary>
		public enum CheckInMethod : byte
		{
			None = 0,
			Normal = 1,
			RFCardID = 2,
			SocOpticalRun = 3,
			SocFeedRun = 4,
			SecureCheck = 5,
			OffSiteHours = 6,
			PreApprovedVisitor = 7,
			PreloadedVisitor = 8,
			PreloadedRFIDUser = 9,
			Imported = 10,
			SocNoID = 11, //V5: This also has more to do with CD's purpose.  It has nothing to do with soc edit (checkin)
			SocOpticalRunEdited = 12,
			SocFeedRunEdited = 13,
			NameInputOnlyOpticalRun = 14,
			NameInputOnlyOpticalRunEdited = 15
		}
	    private byte _LoginMethod;
	    /// <summary>
	    /// Kept as a byte rather than CheckInMethod so COM clients can pass plain numbers; no range
	    /// check is made.
	    /// </summary>
	    public byte LoginMethod
	    {
	        get { return _LoginMethod; }
	        set { _LoginMethod = value; }
	    }
	
		/// <summary>
		/// No zero member, so a default byte of 0 matches no state; the parameterless constructor
		/// sets CheckIn explicitly.
		/// </summary>
		public enum LabelRecordState : byte
		{
			CheckIn = 1,
			CheckOut = 2,
			CheckInOut = 3,

			Autologout = 4,
			AutoLogoutNextDay = 5
		}
	    private byte _LabelState;
	    public byte LabelState
	    {
	        get { return _LabelState; }
	        set { _LabelState = value; }
	    }
		
		/// <summary>
		/// Values are powers of two, so they can be combined as flags; 3 means photo plus
		/// signature.
		/// </summary>
		/// <summary>
		/// Where a label stands in its sync with the cloud; stored in SyncState beside
		/// SettingSyncState.SyncImagesFromS3 (5), which marks pictures ready in S3.
		/// </summary>
		public enum LabelStateForSync : byte
		{
			LabelUploadComplete = 0,
			ReadyForCheckOutUpload = 1,
			CheckOutUploadComplete = 2,
			ReadyForUpload = 3
		}

		/// <summary>Where a label's pictures stand in their sync with S3.</summary>
		public enum LabelPicSyncState : byte
		{
			ToBeUploadedToS3 = 1,
			ToBeSyncedWithS3 = 2,
			InProgress = 3
		}

		public enum OleObjectTypes : byte
		{
			VisitorPhoto = 1,
			Signature = 2,
			PhotoID = 4
		}
	
		public LabelData()
		{
			// DateTime.MinValue stands for "not logged out yet", since DateTime cannot be null.
			LogoutTime = DateTime.MinValue;
			LogoutLocationID = null;
			PreloadedNameID = 0;
			PreloadedCategoryID = 0;
			
			Field1 = null;
			Field2 = null;
			Field3 = null;
			Field4 = null;
			Field5 = null;
			Field6 = null;
			Field7 = null;
			Field8 = null;
			Field9 = null;
			Field10 = null;
			Archived = false;
			NoGoListOverridedInitials = null;
			LoginMethod = (byte)CheckInMethod.None;
			// A new label starts as checked in.
			LabelState = (byte)LabelRecordState.CheckIn;
			AvailablePictures = false;
			
			SignatureString = null;
		}

		/// <summary>
		/// Used for imported labels; unlike the default constructor it leaves LabelState at 0 and
		/// Field1-10 at their default null values, and the argument value is ignored.
		/// </summary>
		public LabelData(bool ImportingLabel)
		{
			LogoutTime = DateTime.MinValue;
			LogoutLocationID = null;
			PreloadedNameID = 0;
			PreloadedCategoryID = 0;
			Archived = false;
			LoginMethod = (byte)CheckInMethod.Imported;
			AvailablePictures = false;
			SignatureString = null;
		}
		
		/// <summary>
		/// Fixed file names; every label shares them, so they are not unique per record.
		/// </summary>
		internal const string _VisitorPhotoFileName = "Label.jpg";
		public string VisitorPhotoFileName
		{
		    get { return _VisitorPhotoFileName; }
		}

		internal const string _PhotoIDFileName = "Label_ID.jpg";
		public string PhotoIDFileName
		{
		    get { return _PhotoIDFileName; }
		}
	
		//Yes/No field
		private bool _AvailablePictures;
		public bool AvailablePictures
	    {
	        get { return this._AvailablePictures; }
	        set { this._AvailablePictures = value; }
	    }
		//'Synchronization state (C-D Sleep/Installation)
		//Byte value (1 or 'absent or False' indicates the last update operation (insert or update) was successful
		//ANything different from this value indicates the last operation was failed.
		private byte _SyncState;
		/// <summary>
		/// 1 (or absent) marks the last insert or update as successful; any other value marks a
		/// failure.
		/// </summary>
		public byte SyncState
	    {
	        get { return this._SyncState; }
	        set { this._SyncState = value; }
	    }
		//'Synchronization state (for Pictures)
		private byte _OleObjSyncState;
		public byte OleObjSyncState
		{
			get { return _OleObjSyncState; }
			set { this._OleObjSyncState = value; }
		}
		
		//To Store Signature backup until capturing to a pictures object is complete (Write only)
		private string _SignatureString;
		/// <summary>
		/// Set-only to COM; only code in this assembly can read the signature back.
		/// </summary>
		public string SignatureString
	    {
	        set { this._SignatureString = value; }
			internal get { return this._SignatureString; }
	    }
	}
}
