using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("19235264-1943-4357-9595-FA6DFEEC5CAF")]
    public interface ILabelData
    {
        //// <summary>
        /// Unique record identifier column
        /// </summary>        
        int LabelID { get; }
        //// <summary>
        /// Days passed since 'September 27, 2000
        /// </summary>        
        int MilleniumDay { get; }
        //// <summary>
        /// Label Type identifier foreign key column
        /// </summary>        
        byte LabelTypeID { get; set; }
        //// <summary>
        /// Badge name field
        /// </summary>        
        string BadgeName { get; set; }
        ////  Student/visitor's first name field
        string FirstName { get; set; }
        ////  Student/visitor's middle name field
        string MiddleName { get; set; }
        ////  Student/visitor's last name field
        string LastName { get; set; }

        //
        //'Foreign key on preloaded student table
        //
        
        int PreloadedNameID { get; set; }
        //
        //'Foreign key on preloaded category table; to be used for visitors only
        //
        
        short PreloadedCategoryID { get; set; }
        //
        //'Installation identifier
        //
        
        int InstallationID { get; set; }
        //
        //'Login Time stamp
        //
        
        DateTime LoginTime { get; set; }
        //
        //'Location identifier; kiosk or school name... should be used as a group-by category in reports
        //
        
        string LoginLocationID { get; set; }
        //
        //'Logout Time stamp; this is the same as time logged in for a default label, and is allowed to be null
        //
        
        DateTime LogoutTime { get; set; }
        //
        //'Location identifier; school name... should be used as a group-by category in reports
        //
        string LogoutLocationID { get; set; }
        //
        //'10 additional user defined fields!!
        //
        string Field1 { get; set; }

        string Field2 { get; set; }

        string Field3 { get; set; }

        string Field4 { get; set; }

        string Field5 { get; set; }

        string Field6 { get; set; }

        string Field7 { get; set; }

        string Field8 { get; set; }

        string Field9 { get; set; }

        string Field10 { get; set; }

        //
        //'Archived flag.  It's initial value must be false. Read-only property.
        //
        bool Archived { get; }

        //
        //'Overriding initials used when a new student or visitor does not exist in the No-Go List
        //
        string NoGoListOverridedInitials { get; set; }
        /// <summary>
        /// Holds a CheckInMethod value as a byte so COM clients need no enum type.
        /// </summary>
        byte LoginMethod { get; set; }
        /// <summary>
        /// Holds a LabelRecordState value; 0 means no state.
        /// </summary>
        byte LabelState { get; set; }

        //
        //'Printed label identification number and primary sort column.  Read-only property.
        //
        string PrintedLabelID { get; }

        //
        //'Synchronization state (C-D Sleep/Installation)
        //Byte value (1 or 'absent or False' indicates the last update operation (insert or update) was successful
        //ANything different from this value indicates the last operation was failed.
        //
        byte SyncState
        {
            get;
        }
        
        /// <summary>
        /// Write only property to only pass to underlying managed code
        /// </summary>
        /// <param name="value"></param>
        bool AvailablePictures
        {
            set;
        }
        

        //'Synchronization state (for Pictures)
        byte OleObjSyncState { get; }

        //'To Store Signature backup until capturing to a pictures object is complete
        string SignatureString { set; }
        /// <summary>
        /// Constant names shared by every label.
        /// </summary>
        string VisitorPhotoFileName { get; }
        string PhotoIDFileName { get; }
    }
}
