using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	/// <summary>
	/// Only IDeviceSettings is exposed to COM, so SyncStateInBatch stays hidden from COM clients.
	/// </summary>
	[Guid("1213BCDF-666B-4647-B794-943825B518D4")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DeviceSettings : IDeviceSettings
	{
	    #region "IDevice Settings Implementation"
		//'PK; maps to label type ID
		private byte _LabelTypeID;
		/// <summary>
		/// Keyed by label type, so each device has one settings row per label type.
		/// </summary>
		public byte LabelTypeID
	    {
	        get { return this._LabelTypeID; }
	        set { this._LabelTypeID = value; }
	    }
		//'Whether this device supports printing this type of label
		private bool _LabelEnabled;
		public bool LabelEnabled
	    {
	        get { return this._LabelEnabled; }
	        set { this._LabelEnabled = value; }
	    }
		//'Graphics option on this device for this type of label
		private string _GraphicOption;
		public string GraphicOption
	    {
	        get { return this._GraphicOption; }
	        set { this._GraphicOption = value; }
	    }
		//'Printing option on this device for this type of label
		private string _PrintingOption;
		public string PrintingOption
	    {
	        get { return this._PrintingOption; }
	        set { this._PrintingOption = value; }
	    }
		//'Printer name to use for printing
		private string _Printer;
		public string Printer
	    {
	        get { return this._Printer; }
	        set { this._Printer = value; }
	    }
	    //'Printing type which helps the audit log
	    private byte _PrinterPaperRoll;
	    public byte PrinterPaperRoll
	    {
	        get { return this._PrinterPaperRoll; }
	        set { this._PrinterPaperRoll = value; }
	    }
	    //'Printer paper options 
	    private byte _PrinterPaperSize;
	    public byte PrinterPaperSize
	    {
	        get { return this._PrinterPaperSize; }
	        set { this._PrinterPaperSize = value; }
	    }
		//'True or False, comes from settings DB initially and can be changed by admin only in each device
		private bool _AutoRFIDBadgePrinting;
		public bool AutoRFIDBadgePrinting
	    {
	        get { return this._AutoRFIDBadgePrinting; }
	        set { this._AutoRFIDBadgePrinting = value; }
	    }
		//'Number of copies to print
		private byte _BadgeQtyToPrint;
		/// <summary>
		/// A byte, so at most 255 copies; 0 is accepted without a check.
		/// </summary>
		public byte BadgeQtyToPrint
	    {
	        get { return this._BadgeQtyToPrint; }
	        set { this._BadgeQtyToPrint = value; }
	    }
		//'Choice for using Webcam
		private byte _WebCamMode;
		/// <summary>
		/// Mode values are plain bytes whose meaning is decided by the callers.
		/// </summary>
		public byte WebCamMode
		{
			get { return _WebCamMode; }
			set { _WebCamMode = value; }
		}
		
		//'Choice for using Scanner
		private byte _ScannerMode;
		public byte ScannerMode
		{
			get { return _ScannerMode; }
			set { _ScannerMode = value; }
		}
		
		//'Choice for using Signature pads
		private byte _SignaturePadMode;
		public byte SignaturePadMode
		{
			get { return _SignaturePadMode; }
			set { _SignaturePadMode = value; }
		}
		
	    //'Scanner Type
	    private byte _ScannerType;
	    public byte ScannerType
	    {
	        get { return this._ScannerType; }
	        set { this._ScannerType = value; }
	    }
		
		//'Choice for checking Sex offender
		private bool _CheckSxOffender;
		public bool CheckSxOffender
	    {
	        get { return this._CheckSxOffender; }
	        set { this._CheckSxOffender = value; }
	    }
		
		//'Choice for adding preapproved visitors
		private bool _AddApprovedVisitors;
		public bool AddApprovedVisitors
	    {
	        get { return this._AddApprovedVisitors; }
	        set { this._AddApprovedVisitors = value; }
	    }
		
		//'Scan USE defaults or not
		private bool _UseDefaultFrontScanSettings;
		public bool UseDefaultFrontScanSettings
		{
			get { return _UseDefaultFrontScanSettings; }
			set { _UseDefaultFrontScanSettings = value; }
		}

		private bool _UseDefaultBackScanSettings;
		public bool UseDefaultBackScanSettings
	    {
	        get { return this._UseDefaultBackScanSettings; }
	        set { this._UseDefaultBackScanSettings = value; }
	    }
		
		//RFID Check In/Out
		private byte _RFIDCheckInOutMode;
		public byte RFIDCheckInOutMode
		{
			get { return _RFIDCheckInOutMode; }
			set { _RFIDCheckInOutMode = value; }
		}
		
		//'Synchronization state (C-D Sleep/Installation)
		private byte _SyncState;
		/// <summary>
		/// The setter is public on the class but the interface exposes only the getter to COM.
		/// </summary>
		public byte SyncState
	    {
	        get { return this._SyncState; }
	        set { _SyncState = value; }
	    }
	
		//'Don't remove region
		//'DONOT REMOVE THE FOLLOWING (it's just for internal purpose)
		private byte _SyncStateInBatch;
		/// <summary>
		/// Internal setter, so only this assembly records the batch synchronization state.
		/// </summary>
		public byte SyncStateInBatch
	    {
	        get { return this._SyncStateInBatch; }
	        internal set { this._SyncStateInBatch = value; }
	    }
	   
	    #endregion
	}
}
