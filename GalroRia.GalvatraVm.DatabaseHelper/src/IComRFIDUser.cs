using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch),Guid("28043140-71F5-4E7A-86D5-497D1424E4B6")]
	public interface IComRFIDUser
	{
		
		//'PK, Label type identifier.  Also foreign key on label type table and default sort by
		
		byte LabelTypeID
		{
			get;
			set;
		}
	
		//'PK, RF card identifier
		//
		
		string RFCardID
		{
			get;
			set;
		}
	
		//
		//'Read only value to distinguish between system & custom added ID cards; returns 0 for system; Custom other-wise
		//'Marked as Read only as it is not meant to be overriden. however, internal programmming can modify it.
		//' internal access
		//
		
		byte ScopeType
		{
			get;
		}
		PreloadedRecord PreloadedRec //V 5.2
	    {
			get;
			set;
		}
	}
}
