/*
 * Plain mutable record of one label's logout: the label, a day number, the logout time and
 * location, and label and sync state bytes. It has no COM attributes, checks nothing, and keeps
 * every value as given.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;

    public class LabelCheckOut
    {
        private int _LabelID;
        /// <summary>
        /// Kept as a separate int and never derived from LogoutTime here, so the two can disagree
        /// if set inconsistently.
        /// </summary>
        private int _MilleniumDay;
        /// <summary>
        /// Until assigned, LogoutTime is DateTime.MinValue, the numbers and states are 0, and
        /// LogoutLocationID is null.
        /// </summary>
        private DateTime _LogoutTime;
        private string _LogoutLocationID;
        private byte _LabelState;
        private byte _SyncState;

        public LabelCheckOut()
        {
        }

        public int LabelID
        {
            get
            {
                return this._LabelID;
            }
            set
            {
                this._LabelID = value;
            }
        }

        public int MilleniumDay
        {
            get
            {
                return this._MilleniumDay;
            }
            set
            {
                this._MilleniumDay = value;
            }
        }

        public DateTime LogoutTime
        {
            get
            {
                return this._LogoutTime;
            }
            set
            {
                this._LogoutTime = value;
            }
        }

        public string LogoutLocationID
        {
            get
            {
                return this._LogoutLocationID;
            }
            set
            {
                this._LogoutLocationID = value;
            }
        }

        public byte LabelState
        {
            get
            {
                return this._LabelState;
            }
            set
            {
                this._LabelState = value;
            }
        }

        public byte SyncState
        {
            get
            {
                return this._SyncState;
            }
            set
            {
                this._SyncState = value;
            }
        }
    }
}
