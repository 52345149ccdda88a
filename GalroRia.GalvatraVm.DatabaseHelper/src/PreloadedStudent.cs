/*
 * A PreloadedRecord that adds a student ID and compares two students by that ID as well as by the
 * record fields checked in the base Equals.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;

    public class PreloadedStudent : PreloadedRecord, IPreloadedStudent
    {
        private string _StudentID;

        /// <summary>
        /// Passes 1 as the first base argument, the same value ComPreloadedStudent gives its
        /// record.
        /// </summary>
        internal PreloadedStudent()
            : base(1)
        {
        }

        internal PreloadedStudent(int PreloadRecordID, byte PreloadedSyncState)
            : base(1, PreloadRecordID, PreloadedSyncState)
        {
        }

        public string StudentID
        {
            get
            {
                return this._StudentID;
            }
            set
            {
                this._StudentID = value;
            }
        }

        /// <summary>
        /// Any argument that is not a PreloadedStudent, including a plain PreloadedRecord or null,
        /// is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            PreloadedStudent student = obj as PreloadedStudent;
            if (student == null)
                return false;
            // Null and empty IDs count as the same: null against "" falls through to the base
            // check, while "A" against null or "a" returns false, since string.Equals is ordinal
            // and case-sensitive.
            if (!string.IsNullOrEmpty(this.StudentID))
            {
                if (!this.StudentID.Equals(student.StudentID))
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(student.StudentID) && !student.StudentID.Equals(this.StudentID))
            {
                return false;
            }
            return base.Equals(obj);
        }
    }
}
