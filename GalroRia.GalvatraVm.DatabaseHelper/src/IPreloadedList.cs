/*
 * Late-bound COM interface over a list of preloaded names. It loads one category's names into a
 * short-indexed list in a chosen name format. It also creates, reads, updates, deletes, searches,
 * clears, exports and imports records in three shapes: plain records, RFID users and students. The
 * connection is supplied through DbProperties, which has only a setter, while Filter can be read
 * and set.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("65B8E640-FBF2-4F7B-8066-D787FB4DFB3F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPreloadedList
    {
        /// <summary>
        /// Entries are read-only PreloadedData items, and Count gives how many the indexer exposes.
        /// </summary>
        PreloadedData this[short index] { get; }
        short Count { get; }
        DBProperties DbProperties { set; }
        string Filter { get; set; }

        /// <summary>
        /// The names and the date of birth all arrive as strings, and the category is chosen by its
        /// short ID.
        /// </summary>
        bool AddPreApprovedName(short PreloadedCategoryID, string FirstName, string LastName, string MiddleName, string DOB, string LocationID);
        /// <summary>
        /// ScopeType is optional and defaults to 0.
        /// </summary>
        bool ClearPreloadedList(short CategoryID, byte ScopeType = 0);
        bool DeletePreloadedRecord(PreloadedRecord PreloadedRecordObj);
        bool DeletePreloadedComRFIDUserRecord(ComRFIDUser PreloadedComRFUserObj);
        bool DeletePreloadedComStudentRecord(ComPreloadedStudent PreloadedComStudentObj);
        /// <summary>
        /// ActiveRecordsOnly defaults to true.
        /// </summary>
        ComRFIDUser GetComRFIDUser(string RFCardID, bool ActiveRecordsOnly = true);
        /// <summary>
        /// Takes no arguments, unlike GetComRFIDUserRecord, which looks a record up by record ID
        /// and category.
        /// </summary>
        ComRFIDUser GetComRFIDUserObject();
        ComRFIDUser GetComRFIDUserRecord(int RecordID, short PreloadedCategoryID);
        ComPreloadedStudent GetComPreloadedStudentRecord(int RecordID, short PreloadedCategoryID);
        ComPreloadedStudent GetComPreloadedStudentObject();
        string GetPreloadedNamesSeparatedByNewLineChar();
        PreloadedRecord GetPreloadedRecord(int RecordID, short PreloadedCategoryID);
        PreloadedRecord GetPreloadedRecordObject(short CategoryID);
        VisitorName GetPreloadedVisitorName(int RecordID, short PreloadedCategoryID);

        /// <summary>
        /// FullNameFormat picks one of the PreloadedNameFormat layouts. CustomFormatFields is
        /// passed by ref, so the caller must pass an assigned array variable that the call may
        /// replace. CustomFormatExpression defaults to null, RFIDLabelTypeID to 255,
        /// AdditionalFieldToLoad to PreloadedDataField.None and FilterListByAdditionalField to
        /// false.
        /// </summary>
        bool LoadPreloadedNamesList(
            short PreloadedCategoryID, 
            PreloadedNameFormat FullNameFormat, 
            ref int[] CustomFormatFields, 
            string CustomFormatExpression = null, 
            bool loadInactiveRecordsOnly = false, 
            byte RFIDLabelTypeID = 255, 
            PreloadedDataField AdditionalFieldToLoad = PreloadedDataField.None, 
            bool FilterListByAdditionalField = false);

        /// <summary>
        /// The three Create methods share one shape: the object to save, a LocationID, and two ref
        /// outputs, which are the new item's index in the list and a no-changes flag.
        /// </summary>
        bool CreateRFIDUserRecord(
            ComRFIDUser PreloadedRecordObj, 
            string LocationID, 
            ref int newItemIndexInList, 
            ref bool NoChangesToSaveFound);

        bool CreateStudentRecord(
            ComPreloadedStudent PreloadedRecordObj, 
            string LocationID, 
            ref int newItemIndexInList, 
            ref bool NoChangesToSaveFound);

        bool CreatePreloadedRecord(
            PreloadedRecord PreloadedRecordObj, 
            string LocationID, 
            ref int newItemIndexInList, 
            ref bool NoChangesToSaveFound);

        /// <summary>
        /// TotalMatches comes back through ref. ElementToGet defaults to 0, ExtraDataField to None
        /// and ExtraFieldValue to null.
        /// </summary>
        PreloadedRecord SearchPreloadedRecord(
            short PreloadedCategoryID, 
            string FirstName, 
            string MiddleName, 
            string LastName, 
            ref short TotalMatches, 
            short ElementToGet = 0, 
            PreloadedDataField ExtraDataField = PreloadedDataField.None, 
            string ExtraFieldValue = null);

        /// <summary>
        /// The Update methods mirror the Create methods without a LocationID, and they report the
        /// updated item's index instead of a new one.
        /// </summary>
        bool UpdateComPreloadedStudent(
            ComPreloadedStudent PreloadedComStudentObj, 
            ref int updatedItemIndexInList, 
            ref bool NoChangesToSaveFound);

        bool UpdatePreloadedRecord(
            PreloadedRecord PreloadedRecordObj, 
            ref int updatedItemIndexInList, 
            ref bool NoChangesToSaveFound);

        bool UpdateComRFIDUserRecord(
            ComRFIDUser PreloadedComRFUserObj, 
            ref int updatedItemIndexInList, 
            ref bool NoChangesToSaveFound);

        /// <summary>
        /// ActiveRecordsOnly, AddColumnHeaders and NonDistrictRecordsOnly default to true, while
        /// CsvColumnTitles and FileHeader default to null. The exported count and any message come
        /// back through ref.
        /// </summary>
        bool ExportToCsv(
            string CsvFilePath, 
            short PreloadedCategoryID, 
            ref int TotalExportedRecords, 
            ref string ErrorMessage, 
            string CsvColumnTitles = null, 
            bool ActiveRecordsOnly = true, 
            bool AddColumnHeaders = true, 
            bool NonDistrictRecordsOnly = true, 
            string FileHeader = null);

        /// <summary>
        /// Returns a PreloadListImporterAgent rather than a count, and IPreloadListImporterAgent
        /// reads rows one at a time with an endOfFile flag.
        /// </summary>
        PreloadListImporterAgent ImportFromCvs(
            string CsvFilePath, 
            short PreloadedCategoryID, 
            ref string ErrorMessage, 
            string FileHeaderToValidate = null);
    }
}
