using System;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public class RFIDUser : PreloadedRecord, IRFIDUser
    {
        //'PK, Label type identifier.  Also foreign key on label type table and default sort by
        private byte _LabelTypeID;
        public byte LabelTypeID
        {
            get { return this._LabelTypeID; }
            set { this._LabelTypeID = value; }
        }
        //'PK, RF card identifier
        private string _RFCardID;
        public string RFCardID
        {
            get { return this._RFCardID; }
            set { this._RFCardID = value; }
        }

        private byte _ScopeType;
        public byte ScopeType
        {
            get { return this._ScopeType; }
            internal set { this._ScopeType = value; }
        }

        /// <summary>
        /// Passes -1 to the base as a short, used as the "not yet assigned" identifier for new
        /// users.
        /// </summary>
        internal RFIDUser()
        :base(-1)
        { }

        internal RFIDUser(int SiteID, byte UserType):base(-1, SiteID, UserType)
        { }

        public override bool Equals(object obj)
        {
            // Null or anything that is not an RFIDUser is not equal.
            RFIDUser O = obj as RFIDUser;
            if (O == null)
                return false;
            // Card IDs compare ordinally and case-sensitively; null and empty are treated as the
            // same "no card" value.
            if(!string.IsNullOrEmpty(this.RFCardID))
            {
                if(!this.RFCardID.Equals(O.RFCardID)) //RH Value may be empty
                    return false;
            }
            else if (!string.IsNullOrEmpty(O.RFCardID)) //LH is empty but RH is not
            {
                if(!O.RFCardID.Equals(this.RFCardID))
                    return false;
            }

            //else -> both are ''
            if (this.LabelTypeID != O.LabelTypeID)
                return false;

            // Remaining fields are compared by the PreloadedRecord base, whose GetHashCode
            // serves equal users too.
            return base.Equals(O);
        }

    }
}
