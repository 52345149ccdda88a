/*
 * Holds one preloaded person record: a category, a record ID, first, middle and last names, eight
 * free-text fields, a sync state and an active flag. The constructors set category, ID and sync
 * state, whose setters are internal, while the name and field setters are public for callers to
 * fill in. Equals and GetHashCode compare the names and fields only, so two records with different
 * IDs or categories can still be equal. PreloadedStudent derives from this class, passes category
 * 1, and checks its student ID before calling this Equals.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM-visible person record shared by the preloaded categories. Keep the Guid stable.
    /// </summary>
    [Guid("16FEA6BD-90B7-461D-AB64-486C0A682090"), ClassInterface(ClassInterfaceType.None)]
    public class PreloadedRecord : IPreloadedRecord
    {
        /// <summary>
        /// Short, the same as the underlying type of PreloadedListTypes, so an enum value casts to
        /// it without loss.
        /// </summary>
        private short _CategoryID;
        private int _ID;
        private string _FirstName;
        private string _MiddleName;
        private string _LastName;
        private string _Field1;
        private string _Field2;
        private string _Field3;
        private string _Field4;
        private string _Field5;
        private string _Field6;
        private string _Field7;
        private string _Field8;
        /// <summary>
        /// Set only through the constructors or the internal setter; the shown code assigns 0 by
        /// default, 1 for a new record, or a value passed in.
        /// </summary>
        private byte _SyncState;
        /// <summary>
        /// Defaults to false, and none of the constructors sets it.
        /// </summary>
        private bool _Active;

        /// <summary>The kinds of preloaded list, by category ID: badge users, students, and the other lists.</summary>
        public enum PreloadedListTypes : short
        {
            RFIDUser = -1,
            Others = 0,
            /// <summary>
            /// PreloadedStudent passes 1 to its base constructors, matching this value.
            /// </summary>
            Student = 1
        }

        /// <summary>
        /// Leaves ID at 0, SyncState at 0 and Active false, unlike the category-only overload,
        /// which sets SyncState to 1.
        /// </summary>
        internal PreloadedRecord()
        {
            // 0 is the value of PreloadedListTypes.Others.
            this.CategoryID = 0;
        }

        /// <summary>
        /// New, unsaved record: ID 0 and SyncState 1.
        /// </summary>
        internal PreloadedRecord(short CategoryID)
        {
            this.ID = 0;
            this.CategoryID = CategoryID;
            this.SyncState = 1;
        }

        /// <summary>
        /// Stores the given ID and sync state as they are. PreloadedStudent passes its record ID
        /// and sync state here with category 1.
        /// </summary>
        internal PreloadedRecord(short CategoryID, int RecID, byte SyncState)
        {
            this.ID = RecID;
            this.CategoryID = CategoryID;
            this.SyncState = SyncState;
        }

        public short CategoryID
        {
            get
            {
                return this._CategoryID;
            }
            // Internal setter, so only code in this assembly, such as the constructors, can change
            // the category; outside callers can only read it.
            internal set
            {
                this._CategoryID = value;
            }
        }

        public int ID
        {
            get
            {
                return this._ID;
            }
            internal set
            {
                this._ID = value;
            }
        }

        /// <summary>
        /// The setter is public, and Equals and GetHashCode read the current value. Changing
        /// FirstName or LastName while the record sits in a hash-based collection leaves it filed
        /// under its old hash.
        /// </summary>
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                this._FirstName = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return this._MiddleName;
            }
            set
            {
                this._MiddleName = value;
            }
        }

        public string LastName
        {
            get
            {
                return this._LastName;
            }
            set
            {
                this._LastName = value;
            }
        }

        public string Field1
        {
            get
            {
                return this._Field1;
            }
            set
            {
                this._Field1 = value;
            }
        }

        public string Field2
        {
            get
            {
                return this._Field2;
            }
            set
            {
                this._Field2 = value;
            }
        }

        public string Field3
        {
            get
            {
                return this._Field3;
            }
            set
            {
                this._Field3 = value;
            }
        }

        public string Field4
        {
            get
            {
                return this._Field4;
            }
            set
            {
                this._Field4 = value;
            }
        }

        public string Field5
        {
            get
            {
                return this._Field5;
            }
            set
            {
                this._Field5 = value;
            }
        }

        public string Field6
        {
            get
            {
                return this._Field6;
            }
            set
            {
                this._Field6 = value;
            }
        }

        public string Field7
        {
            get
            {
                return this._Field7;
            }
            set
            {
                this._Field7 = value;
            }
        }

        public string Field8
        {
            get
            {
                return this._Field8;
            }
            set
            {
                this._Field8 = value;
            }
        }

        public byte SyncState
        {
            get
            {
                return this._SyncState;
            }
            internal set
            {
                this._SyncState = value;
            }
        }

        /// <summary>
        /// Internal, so COM clients never see whether the record is active.
        /// </summary>
        internal bool Active
        {
            get
            {
                return this._Active;
            }
            set
            {
                this._Active = value;
            }
        }

        /// <summary>
        /// Compares the names and Field1 to Field8 ordinally, and null and "" count as equal.
        /// CategoryID, ID, SyncState and Active are ignored. A null or non-PreloadedRecord argument
        /// is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as cast gives null for any type that is not a PreloadedRecord, but a
            // PreloadedStudent still passes. That is what lets PreloadedStudent hand its argument
            // to this method.
            PreloadedRecord record = obj as PreloadedRecord;
            if (record == null)
                return false;
            // Every name and field goes through the same two-branch test. If this value is
            // non-empty, it must equal the other value ordinally and case-sensitively, so "Ann"
            // against null or "ann" fails. If this value is null or "", the pair fails only when
            // the other value is non-empty: null against "" passes, but "" against "Ann" fails.
            if (!string.IsNullOrEmpty(this.FirstName))
            {
                if (!this.FirstName.Equals(record.FirstName))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.FirstName) && !record.FirstName.Equals(this.FirstName))
            {
                return false;
            }
            // LastName is tested before MiddleName. The order only changes which test returns
            // false first, not the result.
            if (!string.IsNullOrEmpty(this.LastName))
            {
                if (!this.LastName.Equals(record.LastName))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.LastName) && !record.LastName.Equals(this.LastName))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.MiddleName))
            {
                if (!this.MiddleName.Equals(record.MiddleName))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.MiddleName) && !record.MiddleName.Equals(this.MiddleName))
            {
                return false;
            }
            // Field1 through Field8 repeat the same test, and each returns false at its first
            // difference.
            if (!string.IsNullOrEmpty(this.Field1))
            {
                if (!this.Field1.Equals(record.Field1))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field1) && !record.Field1.Equals(this.Field1))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field2))
            {
                if (!this.Field2.Equals(record.Field2))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field2) && !record.Field2.Equals(this.Field2))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field3))
            {
                if (!this.Field3.Equals(record.Field3))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field3) && !record.Field3.Equals(this.Field3))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field4))
            {
                if (!this.Field4.Equals(record.Field4))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field4) && !record.Field4.Equals(this.Field4))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field5))
            {
                if (!this.Field5.Equals(record.Field5))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field5) && !record.Field5.Equals(this.Field5))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field6))
            {
                if (!this.Field6.Equals(record.Field6))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field6) && !record.Field6.Equals(this.Field6))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field7))
            {
                if (!this.Field7.Equals(record.Field7))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field7) && !record.Field7.Equals(this.Field7))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.Field8))
            {
                if (!this.Field8.Equals(record.Field8))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(record.Field8) && !record.Field8.Equals(this.Field8))
            {
                return false;
            }
            // Reached only when all eleven strings matched under the rule that null and "" are
            // equal.
            return true;
        }

        /// <summary>
        /// From the names that Equals compares, with null and "" alike, so equal records hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the two name hashes. Records that differ only in MiddleName or the fields get
            // the same hash, which is allowed because Equals still tells them apart. A null
            // FirstName and an empty one both hash as "", in line with Equals. Swapping the first
            // and last names also gives the same hash.
            return (this.FirstName ?? string.Empty).GetHashCode() ^ (this.LastName ?? string.Empty).GetHashCode();
        }
    }
}
