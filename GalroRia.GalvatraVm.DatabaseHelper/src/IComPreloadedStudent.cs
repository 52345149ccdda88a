using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	/// <summary>
	/// IDispatch only, so script clients bind late by name.
	/// </summary>
	[Guid("605A0993-E127-410D-B602-850045733307")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IComPreloadedStudent
	{
		
		//
		//'Preloaded StudentID column. A unique column imported from preloaded records table but not used for information validation
		//
		string StudentID
		{
			get;
			set;
		}
	
		//
		//'Additional preloaded data for this student
		//
		PreloadedRecord PreloadedRec //V 5.2
	    {
			get;
			set;
		}
	}

}
