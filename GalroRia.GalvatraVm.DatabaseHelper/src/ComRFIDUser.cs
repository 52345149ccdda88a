/*
 * Carries an RF card ID, a label type and a scope type together with a PreloadedRecord, exposed to
 * COM only through IComRFIDUser. Instances come from this assembly's internal constructors.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("6D6AAE84-F553-426B-8BC3-04755CB0DFEE"), ClassInterface(ClassInterfaceType.None)]
    public class ComRFIDUser : IComRFIDUser
    {
        private byte _LabelTypeID;
        private string _RFCardID;
        private byte _ScopeType;
        private PreloadedRecord _PreloadedRec;

        internal ComRFIDUser()
        {
            // The record is built with -1 as its first argument, the counterpart of the 1 used for
            // preloaded students; the second constructor also carries a record ID and sync state.
            this._PreloadedRec = new PreloadedRecord(-1);
        }

        internal ComRFIDUser(int PreloadRecordID, byte PreloadedSyncState)
        {
            this._PreloadedRec = new PreloadedRecord(-1, PreloadRecordID, PreloadedSyncState);
        }

        public byte LabelTypeID
        {
            get
            {
                return this._LabelTypeID;
            }
            set
            {
                this._LabelTypeID = value;
            }
        }

        public string RFCardID
        {
            get
            {
                return this._RFCardID;
            }
            set
            {
                this._RFCardID = value;
            }
        }

        public byte ScopeType
        {
            get
            {
                return this._ScopeType;
            }
            // Outside the assembly ScopeType is read-only, and it stays 0 until code in this
            // assembly sets it.
            internal set
            {
                this._ScopeType = value;
            }
        }

        public PreloadedRecord PreloadedRec
        {
            get
            {
                return this._PreloadedRec;
            }
            set
            {
                this._PreloadedRec = value;
            }
        }
    }
}
