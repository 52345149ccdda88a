/*
 * Pairs a student ID with a PreloadedRecord for COM callers. ClassInterfaceType.None means no
 * class interface is generated, so COM reaches the object through IComPreloadedStudent, and the
 * internal constructors mean only this assembly creates instances.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("B4CFDCC1-CB13-423D-A3D2-375640E8919B"), ClassInterface(ClassInterfaceType.None)]
    public class ComPreloadedStudent : IComPreloadedStudent
    {
        private string _StudentID;
        private PreloadedRecord _PreloadedRec;

        internal ComPreloadedStudent()
        {
            // Both constructors build the record with 1 as its first argument, where ComRFIDUser
            // uses -1.
            this._PreloadedRec = new PreloadedRecord(1);
        }

        internal ComPreloadedStudent(int PreloadRecordID, byte PreloadedSyncState)
        {
            this._PreloadedRec = new PreloadedRecord(1, PreloadRecordID, PreloadedSyncState);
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
