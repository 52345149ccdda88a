/*
 * Pairs the name of a person on the no-go list with a sync state in NoGoName, which COM clients
 * reach only through INoGoName. NoGoNameRecord, visible only inside the assembly, wraps one
 * NoGoName with a RecordState.
 */
using System;
using System.Data.SqlServerCe;
using GCS = GalroRia.GalvatraVm.DatabaseHelpers;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("0980661F-FA46-4E6F-A1DF-47D53CCD03BD")]
	public class NoGoName : INoGoName
	{
		private string m_PersonName;
		private SettingSyncState m_SyncState;

		public NoGoName(string personName, SettingSyncState syncSate)
		{
			this.m_PersonName = personName;
			this.m_SyncState = syncSate;
		}
		
		public string PersonName
		{
			get { return this.m_PersonName; }
			// Only code inside the assembly can rename a person, while SyncState can be set by any
			// caller.
			internal set { this.m_PersonName = value; }
		}
		
		public SettingSyncState SyncState
		{
			get { return this.m_SyncState; }
			set { this.m_SyncState = value; }
		}
	}

	class NoGoNameRecord
	{
		private GalroRia.GalvatraVm.DatabaseHelpers.NoGoName m_NoGoPerson;
		private RecordState m_RecordStatus;

		public NoGoNameRecord(GalroRia.GalvatraVm.DatabaseHelpers.NoGoName noGoPerson, RecordState recordStatus)
		{
			NoGoPerson = noGoPerson;
			RecordStatus = recordStatus;
		}

		public GalroRia.GalvatraVm.DatabaseHelpers.NoGoName NoGoPerson
		{ 
			get { return this.m_NoGoPerson; } 
			set { this.m_NoGoPerson = value; } 
		}
		
		public RecordState RecordStatus 
		{ 
			get { return this.m_RecordStatus; } 
			set { this.m_RecordStatus = value; } 
		}
	}
}
