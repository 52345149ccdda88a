using System;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	//
	//' Label pictures info (synchronization)
	//
	public class LabelPictureIdentifiers
	{
	    //
	    //' Unit record identifier (checkin record)
	    //
	    private int _LabelID;
	    /// <summary>
	    /// Identifies the label record whose pictures these are; paired with MilleniumDay and
	    /// InstallationID to locate the row.
	    /// </summary>
	    public int LabelID
	    {
	        get { return this._LabelID; }
	        set { this._LabelID = value; }
	    }
	
	    //
	    //' Millenium days
	    //
	    int _MilleniumDay;
	    public int MilleniumDay
	    {
	        get { return this._MilleniumDay; }
	        set { this._MilleniumDay = value; }
	    }
	
	    //'
	    //' Installation ID
	    //'
	    int _InstallationID;
	    public int InstallationID
	    {
	        get { return this._InstallationID; }
	        set { this._InstallationID = value; }
	    }
	
	    //'
	    //' Ole obj Synchronization state (7=Comm Error\6=Deleted\5=HSS Syncd\4=CD Syncd\3=Updated\2=Pending)
	    //'
	    private byte _OleObjSyncState;
	    /// <summary>
	    /// Stored as a raw byte, so any value outside the listed states passes through unchecked.
	    /// </summary>
	    public byte OleObjSyncState
	    {
	        get { return this._OleObjSyncState; }
	        set { this._OleObjSyncState = value; }
	    }
	
	    //
	    //' The login time
	    //
	    private DateTime _LoginTime;
	    public DateTime LoginTime
	    {
	        get { return this._LoginTime; }
	        set { this._LoginTime = value; }
	    }
	}
}
