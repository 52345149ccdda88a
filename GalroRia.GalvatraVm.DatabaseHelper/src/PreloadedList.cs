/*
 * Keeps the preloaded names of one category in a local SQL Server Compact database and mirrors
 * them in a sorted in-memory list. The categories are students, RFID card users (StaffUsersDB,
 * held in the RFIDUsers table) and other lists such as pre-approved visitors.
 * LoadPreloadedNamesList fills the list from a query ordered by display name. Create, update,
 * delete and clear write to the database first and then patch the list in place, keeping each
 * entry's Index equal to its position and marking the filtered view stale. New records take an ID
 * built from a per-day sequence kept in the Settings table and are written into that day's slot
 * row, or inserted when no slot exists. A sync round runs GetToSync, then SetToSync with the
 * returned records, then CompleteSyncProcess, driven by each row's SyncState and Active columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Registered for COM with a fixed GUID and no generated class interface, so COM clients reach
    /// the object only through the members of IPreloadedList. The Com* wrapper types and the
    /// Get...Object factories below give those clients instances they can fill in and pass back to
    /// the create, update and delete methods.
    /// </summary>
    [Guid("34A815B1-4E6F-4E6A-9F53-8C5455F5AFF1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PreloadedList : IPreloadedList
    {
        internal enum SQLParserParts : int
        {
            CurrentProcessingDate = 1,
            DBVersion = 2,
            LastCategoryID = 3,
            LastOtherDailySequence = 4,
            LastRFIDDailySequence = 5,
            LastStudentDailySequence = 6
        }

        /// <summary>
        /// Holds numeric positions, either of columns in a data reader (filled by
        /// getRecordFieldNameOrdinals) or of parameters in a command's Parameters collection
        /// (filled by the getSqlQueryForUpdateRecordParameters_* builders), so the value helpers
        /// can index by number. A member that a builder does not set for a category stays 0, which
        /// is a real position, so reading it addresses whatever sits first.
        /// </summary>
        internal struct SqlCEParametersOrdinals_SaveToCloud
        {
            public int Parm_CategoryID;
            public int Parm_ID;
            public int Parm_FirstName;
            public int Parm_MiddleName;
            public int Parm_LastName;
            public int Parm_Field1;
            public int Parm_Field2;
            public int Parm_Field3;
            public int Parm_Field4;
            public int Parm_Field5;
            public int Parm_Field6;
            public int Parm_Field7;
            public int Parm_Field8;
            public int Parm_SyncState;
            public int Parm_Active;
            public int Parm_SearchByEntryID;
            public int Parm_StudentID;
            public int Parm_LabelTypeID;
            public int Parm_RFCardID;
        }

        /// <summary>
        /// Parameter positions for the DELETE statement that removes a row by EntryID and
        /// SyncState, plus CategoryID for rows of the shared other-lists table; filled by
        /// getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud and read by
        /// assembleInfoForSqlCmdSetParamValues_OneParm.
        /// </summary>
        private struct SqlCEParametersOrdinals_SaveAndAddToCloud
        {
            public int Parm_SyncState;
            public int Parm_CategoryID;
            public int Parm_ID;
        }

        /// <summary>
        /// Also the wrap point for day numbers in reserveAvailablePreloadedID and
        /// getDailySequenceForDay: a day count above it is reduced by it, and the ID built from it
        /// is made negative, so every day number fits in a short. 32767 equals short.MaxValue,
        /// which also bounds the short positions kept in mPreloadedFilteredDataList.
        /// </summary>
        public const int MAX_SUPPORTED_PRELOADED_NAMES = 32767;
        public const short STUDENT_CATEGORY_ID = 1;
        public const short PRE_APPROVED_CATEGORY_ID = 2;
        /// <summary>
        /// ImportFromCvs compares against this value to decide whether the importer needs the list
        /// of active districts.
        /// </summary>
        public const short RFID_USER_CATEGORY_ID = -1;
        public const short ALL_OTHER_PRELOADED_LISTS_JUST_TO_SYNC_CATEGORY_ID = 0;

        /// <summary>
        /// Ceiling for a daily sequence. A sequence above it makes reserveAvailablePreloadedID
        /// return no ID and ask its caller to try an earlier day. The ID format gives the sequence
        /// three digits, so any value up to this ceiling fits there.
        /// </summary>
        private const int FIRST_DAY_POINTER_VAULE_ADJUSTMENT_FACTOR = 473;
        private const short ACTIVE_RECORDS_IN_USE_SCOPE_TYPE_MASK = short.MaxValue;
        /// <summary>
        /// Table names are spliced into SQL text with string.Format inside the
        /// [buildings-locations].[preloaded-data] prefix; the students table serves StudentsDB, the
        /// RFID table serves StaffUsersDB and every other category shares the third table, told
        /// apart by a CategoryID column.
        /// </summary>
        private const string PRELOADED_STUDENTS_TABLE_NAME = "PreloadedStudents";
        private const string RFID_USERS_TABLE_NAME = "RFIDUsers";
        private const string OTHER_PRELOADED_LISTS_TABLE_NAME = "OtherPreloadedLists";
        /// <summary>
        /// alreadyExists compares a matched row's category against these inclusive bounds; a match
        /// whose category lies between them is reported as outside the caller's scope, which makes
        /// create and update throw.
        /// </summary>
        private const short MIN_ID_NUMBER_FOR_VISITORS_PRELOADED_LIST = 25000;
        private const short MAX_ID_NUMBER_FOR_VISITORS_PRELOADED_LIST = 30000;

        /// <summary>
        /// Display names of the loaded category, in the order of the list query's ORDER BY FullName
        /// and kept in that order on insert by binary search. Each entry's Index is kept equal to
        /// its position, so every insert raises the Index of later entries and every removal
        /// renumbers the list. Null until the first LoadPreloadedNamesList call.
        /// </summary>
        private List<PreloadedData> mPreloadedDataList;
        /// <summary>
        /// Positions into mPreloadedDataList of the entries matching mFilter. It is rebuilt lazily
        /// by the indexer or Count whenever mFilterWasChanged is set, and not on every edit.
        /// </summary>
        private short[] mPreloadedFilteredDataList;
        /// <summary>
        /// Set from queryPreloadedListOnDB's result. Once true, a reload with the same category and
        /// the same inactive-only flag returns at once without querying.
        /// </summary>
        private bool mIsListLoaded;
        /// <summary>
        /// When true the list holds removed rows (Active = 0). Saving such a record makes it
        /// active, so saveRecordToCloud then drops it from the list instead of renaming it.
        /// </summary>
        private bool mLoadInactiveRecordsOnly;

        /// <summary>
        /// Orders entries for BinarySearch and Insert. BinarySearch needs the list sorted by this
        /// comparer, and the list arrives sorted by the SQL ORDER BY FullName, so the two orderings
        /// have to agree for inserted names to land in the right place.
        /// </summary>
        private IComparer<PreloadedData> preloadedDataComparer;

        /// <summary>
        /// Connection string, error-log settings and structure version. Set through DbProperties
        /// and dereferenced with no null check by almost every method, so it has to be assigned
        /// before any other call.
        /// </summary>
        private DBProperties mDbProperties;
        /// <summary>
        /// Category of the loaded list. Delete and clear change the in-memory list only when the
        /// record's category equals this value.
        /// </summary>
        private short mPreloadedCategoryID;
        /// <summary>
        /// Format the list was loaded with; getDisplayName reads it to rebuild the name of a saved
        /// record so it compares and sorts like the names the query produced.
        /// </summary>
        private PreloadedNameFormat mPreloadedNameFormat;
        private string mFilter;
        /// <summary>
        /// Set by every list change and every new filter text. The next read of the indexer or
        /// Count rebuilds the filtered positions and then clears the flag.
        /// </summary>
        private bool mFilterWasChanged;
        /// <summary>
        /// True while mFilter is non-empty; while false, the indexer and Count work on the whole
        /// list and the filtered positions are ignored.
        /// </summary>
        private bool mFilterIsActive;
        /// <summary>
        /// Chosen by assemblePrelodedNamesListQuery. When true, the filter is tested against each
        /// entry's Filter value, loaded from the additional column, instead of against its
        /// FullName.
        /// </summary>
        private bool mFilterScopeIsRFIDUsers;

        /// <summary>
        /// A new instance has no list and no database settings: DbProperties must be set before any
        /// database call, and LoadPreloadedNamesList must run before Count or the names export,
        /// which do not handle a missing list. The name format starts as Last_First_Middle so
        /// getDisplayName has a format even before a load.
        /// </summary>
        public PreloadedList()
        {
            mIsListLoaded = false;
            mLoadInactiveRecordsOnly = false;
            preloadedDataComparer = new PreloadedDataComparer();
            mFilter = string.Empty;
            mFilterWasChanged = false;
            mFilterIsActive = false;
            mFilterScopeIsRFIDUsers = false;
            mPreloadedNameFormat = PreloadedNameFormat.Last_First_Middle;
        }

        /// <summary>
        /// With a filter active, index counts matching entries: position 0 means the first match.
        /// Example: list [Adams, Baker, Bell] with filter "b" gives filtered positions [1, 2], so
        /// this[0] returns Baker and this[1] Bell. The filtered lookup has no range test of its
        /// own, so an index past the filtered count fails in the array access. Without a filter,
        /// index is a plain list position; with no list loaded the result is null.
        /// </summary>
        public PreloadedData this[short index]
        {
            get
            {
                if (mPreloadedDataList != null)
                {
                    if (mFilterIsActive)
                    {
                        if (mFilterWasChanged)
                        {
                            if (mFilterScopeIsRFIDUsers)
                            {
                                // Case-insensitive prefix test. A null Filter counts as empty and
                                // so matches only an empty filter, which never gets here because
                                // an empty filter switches mFilterIsActive off.
                                mPreloadedFilteredDataList = mPreloadedDataList
                                    .Select((p, position) => new { p, position })
                                    .Where(x => (x.p.Filter ?? string.Empty).StartsWith(mFilter, StringComparison.OrdinalIgnoreCase))
                                    .Select(x => (short)x.position).ToArray();
                            }
                            else
                            {
                                mPreloadedFilteredDataList = mPreloadedDataList
                                    .Select((p, position) => new { p, position })
                                    .Where(x => x.p.FullName.StartsWith(mFilter, StringComparison.OrdinalIgnoreCase))
                                    .Select(x => (short)x.position).ToArray();
                            }
                            // Cleared only after the rebuild succeeds, so an exception inside the
                            // query leaves the flag set and the next access rebuilds again.
                            mFilterWasChanged = false;
                        }

                        // The filtered slots hold list positions, rebuilt whenever the list or the
                        // filter changes.
                        return mPreloadedDataList[mPreloadedFilteredDataList[index]];
                    }
                    else if (index < mPreloadedDataList.Count)
                    {
                        return mPreloadedDataList[index];
                    }

                    // Reached for an index at or beyond Count. A negative index passes the test
                    // above and the list indexer throws ArgumentOutOfRangeException instead.
                    throw new ArgumentException("invalid 'index' as parameter to property 'this[int index]'");
                }

                return null;
            }
        }

        /// <summary>
        /// With a filter active, returns the filtered count and first rebuilds the filtered
        /// positions if they are stale, so reading Count alone brings the filter up to date. Unlike
        /// the indexer it does not check for a missing list and throws when none is loaded. The
        /// cast to short wraps above 32767 entries.
        /// </summary>
        public short Count
        {
            get
            {
                if (mFilterIsActive)
                {
                    if (mFilterWasChanged)
                    {
                        if (mFilterScopeIsRFIDUsers)
                        {
                            // Same rebuild as in the indexer. The two copies must stay identical
                            // so that this[i] exists for every i below Count.
                            mPreloadedFilteredDataList = mPreloadedDataList
                                .Select((p, position) => new { p, position })
                                .Where(x => (x.p.Filter ?? string.Empty).StartsWith(mFilter, StringComparison.OrdinalIgnoreCase))
                                .Select(x => (short)x.position).ToArray();
                        }
                        else
                        {
                            mPreloadedFilteredDataList = mPreloadedDataList
                                .Select((p, position) => new { p, position })
                                .Where(x => x.p.FullName.StartsWith(mFilter, StringComparison.OrdinalIgnoreCase))
                                .Select(x => (short)x.position).ToArray();
                        }
                        mFilterWasChanged = false;
                    }

                    return (short)mPreloadedFilteredDataList.Length;
                }
                else
                {
                    return (short)mPreloadedDataList.Count;
                }
            }
        }

        /// <summary>
        /// The getter returns the stored object only when DataStructVer is CustomDB and returns
        /// null for any other version, while the setter stores any value. The write methods in turn
        /// run only when the version is Ver1.
        /// </summary>
        public DBProperties DbProperties
        {
            get
            {
                if (mDbProperties.DataStructVer != DBProperties.DBStructVer.CustomDB)
                {
                    return null;
                }
                else
                {
                    return mDbProperties;
                }
            }
            set
            {
                mDbProperties = value;
            }
        }

        /// <summary>
        /// Setting a different value marks the filtered view stale; setting the same value changes
        /// nothing, so an unchanged filter keeps its cached positions. Null throws
        /// ArgumentNullException, and an empty string switches filtering off.
        /// </summary>
        public string Filter
        {
            get
            {
                return mFilter;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Filter");
                }
                else if (mFilter != value)
                {
                    mFilter = value;
                    mFilterWasChanged = true;
                    mFilterIsActive = (value.Length > 0);
                }
            }
        }

        /// <summary>
        /// The returned record can go to CreatePreloadedRecord, which rejects any record whose ID
        /// is not 0.
        /// </summary>
        public PreloadedRecord GetPreloadedRecordObject(short CategoryID)
        {
            return new PreloadedRecord(CategoryID);
        }

        /// <summary>
        /// Gets a new PreloadedRecord instance
        /// </summary>
        public PreloadedRecord GetPreloadedRecordObject(short CategoryID, int RecordID, byte SyncState)
        {
            // Rebuilds a record the caller already knows by ID and SyncState.
            // DeletePreloadedRecord needs both: the ID finds the row and the SyncState decides
            // between marking it removed and deleting it.
            return new PreloadedRecord(CategoryID, RecordID, SyncState);
        }

        public RFIDUser GetRFIDUserObject()
        {
            return new RFIDUser();
        }

        public ComRFIDUser GetComRFIDUserObject()
        {
            // A ComRFIDUser carries LabelTypeID, RFCardID and ScopeType beside a PreloadedRec;
            // CreateRFIDUserRecord, UpdateComRFIDUserRecord and DeletePreloadedComRFIDUserRecord
            // copy these into an RFIDUser before doing any work.
            return new ComRFIDUser();
        }

        public ComPreloadedStudent GetComPreloadedStudentObject()
        {
            return new ComPreloadedStudent();
        }

        /// <summary>
        /// Gets a new RFIDUser instance
        /// </summary>
        public RFIDUser GetRFIDUserObject(int RecordID, byte SyncState)
        {
            // Same pattern as the record overload above, for card users; the ID and SyncState
            // given here are what the delete path reads.
            return new RFIDUser(RecordID, SyncState);
        }

        public PreloadedStudent GetPreloadedStudentObject()
        {
            return new PreloadedStudent();
        }

        /// <summary>
        /// Gets a new PreloadedStudent instance
        /// </summary>
        public PreloadedStudent GetPreloadedStudentObject(int RecordID, byte SyncState)
        {
            // Student counterpart of the ID and SyncState factory above.
            return new PreloadedStudent(RecordID, SyncState);
        }

        /// <summary>
        /// Returns the Actual Preloaded Data Field name given one of the PreloadedDataField enum names
        /// </summary>
        /// <param name="DataFieldValue">A PreloadedDataField enum value</param>
        public string GetPreloadedDataFiedlName(PreloadedDataField DataFieldValue)
        {
            // The enum member name is also the column name, but for the student ID number, which
            // the tables hold as StudentID.
            return DataFieldValue == PreloadedDataField.IDNumber ? "StudentID" : DataFieldValue.ToString();
        }

        /// <summary>
        /// Adds a visitor to the pre-approved list, matched by name and by the date of birth kept
        /// in Field1. An active record with the same name and DOB is rejected. An inactive one with
        /// the same DOB is reactivated in place and put back into the loaded list. Anything else is
        /// stored as a new record, including a same-name visitor with a different DOB.
        /// </summary>
        public bool AddPreApprovedName(short PreloadedCategoryID, string FirstName, string LastName, string MiddleName, string DOB, string LocationID)
        {
            // Any other structure version ends in the ApplicationException at the end of the
            // method, before any validation.
            if (mDbProperties.DataStructVer == DBProperties.DBStructVer.Ver1)
            {
                // The order of the checks decides which exception a caller sees first. MiddleName
                // is not checked and may be null or empty.
                if (PreloadedCategoryID != PRE_APPROVED_CATEGORY_ID)
                {
                    throw new ArgumentException("invalid 'PreloadedCategoryID' value for pre approved visit");
                }
                else if (String.IsNullOrEmpty(FirstName))
                {
                    throw new ArgumentNullException("FirstName");
                }
                else if (String.IsNullOrEmpty(LastName))
                {
                    throw new ArgumentNullException("LastName");
                }
                else if (String.IsNullOrEmpty(DOB))
                {
                    throw new ArgumentNullException("DOB");
                }
                else if (String.IsNullOrEmpty(LocationID))
                {
                    throw new ArgumentNullException("LocationID");
                }

                // lets first duble check this vistor is not already in the list
                PreloadedRecord existingPreloadedRecord = fastSearchRecord(FirstName, MiddleName, LastName, PreloadedCategoryID);
                // fastSearchRecord returns only the first name match, so when several visitors
                // share the name, only that one is compared by DOB.
                if (existingPreloadedRecord != null)
                {
                    if (existingPreloadedRecord.Active)
                    {
                        if (existingPreloadedRecord.Field1 == DOB)
                        {
                            throw new ArgumentException("this visitor is already in the pre loaded list, and available for check in");
                        }
                    }
                    else if (existingPreloadedRecord.Field1 == DOB)  // reactive the record
                    {
                        // With skipBackupToCloud true, saveRecordToCloud neither reads nor sets
                        // the index and leaves the in-memory list alone, so the list is patched
                        // below instead.
                        int dummyInt = 0;
                        // The record came from the database with its ID, so the save overwrites
                        // that row and sets Active = 1. Its SyncState becomes NewRecWUpdateToCloud
                        // if it was still new, and UpdateToCloud otherwise.
                        bool saveSuccessful = saveRecordToCloud(existingPreloadedRecord, ref dummyInt, true);
                        if (saveSuccessful)
                        {
                            // A row that was inactive is not part of a list loaded with active
                            // rows, so its name is inserted at its sorted place.
                            if (mPreloadedDataList != null)
                            {
                                string name = getDisplayName(existingPreloadedRecord);
                                int index = 0;
                                int insertPosition = -1;
                                PreloadedData newPreloadedData = new PreloadedData(0, existingPreloadedRecord.ID, name);
                                // BinarySearch returns the index of an equal entry, or the bitwise
                                // complement of the first larger one. Example: names [A, C, D] and
                                // new B give ~1 = -2, so ~index is 1 and B goes between A and C; C
                                // and D then move from Index 1 and 2 to 2 and 3.
                                index = mPreloadedDataList.BinarySearch(newPreloadedData, preloadedDataComparer);
                                if (index < 0)
                                {
                                    insertPosition = ~index;
                                }
                                else
                                {
                                    insertPosition = index;
                                }
                                // The new entry takes its list position as Index before insertion,
                                // which matches the renumbering of the later entries below.
                                newPreloadedData.Index = (short)insertPosition;
                                mPreloadedDataList.Insert(insertPosition, newPreloadedData);
                                // The filtered positions now point at the wrong entries until the
                                // next rebuild.
                                mFilterWasChanged = true;
                                // Every entry after the insertion point moves one place right, so
                                // its Index goes up by one; an entry added last shifts nothing.
                                if (insertPosition < (mPreloadedDataList.Count - 1))
                                {
                                    for (int i = insertPosition + 1; i < mPreloadedDataList.Count; i++)
                                    {
                                        mPreloadedDataList[i].Index++;
                                    }
                                }
                            }
                        }
                        // Returns here so that a reactivated record is never also added as a new
                        // one.
                        return saveSuccessful;
                    }

                }

                // Reached for a name with no match, or with a match whose DOB differs from the
                // given one.
                PreloadedRecord preloadedRecord = new PreloadedRecord(PreloadedCategoryID);

                preloadedRecord.FirstName = FirstName;
                preloadedRecord.LastName = LastName;
                preloadedRecord.MiddleName = MiddleName;
                preloadedRecord.Field1 = DOB;

                int rowIndex;
                // saveAndAddPrelodedRecordToDB reserves an ID from the first letter of LocationID
                // and the daily sequence, writes the row and inserts the name into the loaded
                // list; the list position it reports is discarded here.
                return saveAndAddPrelodedRecordToDB(preloadedRecord, LocationID, out rowIndex);
            }
            else
            {
                throw new ApplicationException("This preloaded object was instance to use a custom database and is limited in the operations it allows");
            }
        }

        /// <summary>
        /// Final step of a sync round. Rows with Active &gt; 0 and removed rows (state 4) go back
        /// to SyncState 0. Returns true only if at least one row changed. Errors are logged and
        /// reported as false.
        /// </summary>
        public bool CompleteSyncProcess(short PreloadedCategoryID)
        {
            bool retVal = false;

            using (SqlCeConnection dbConnect = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                // The statement is built from the category alone, so no parameters are added.
                using (SqlCeCommand dbCommand = new SqlCeCommand(getSqlQuery_CompleteSyncProcess(PreloadedCategoryID), dbConnect))
                {
                    dbCommand.CommandType = CommandType.Text;

                    try
                    {
                        dbConnect.Open();
                        // ExecuteNonQuery returns the number of rows changed, so a category with
                        // nothing to reset returns false even though nothing failed.
                        retVal = (dbCommand.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException errorExp)
                    {
                        // Errors are only logged, never rethrown. With LogErrors off, a failure
                        // leaves no trace except the false result.
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.CompleteSyncProcess",
                                errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.CompleteSyncProcess",
                                generalExp.ToString());
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Copies the wrapper's card fields, names and Field1 to Field8 into a new RFIDUser and
        /// hands it to CreatePreloadedRecord. ID and SyncState are not taken from the wrapper, so
        /// the record keeps the RFIDUser constructor's values.
        /// </summary>
        public bool CreateRFIDUserRecord(ComRFIDUser PreloadedRecordObj,
            string LocationID, ref int newItemIndexInList, ref bool NoChangesToSaveFound)
        {
            RFIDUser preLoadedRFRecordObj = new RFIDUser();

            preLoadedRFRecordObj.LabelTypeID = PreloadedRecordObj.LabelTypeID;
            preLoadedRFRecordObj.RFCardID = PreloadedRecordObj.RFCardID;

            preLoadedRFRecordObj.Field1 = PreloadedRecordObj.PreloadedRec.Field1;
            preLoadedRFRecordObj.Field2 = PreloadedRecordObj.PreloadedRec.Field2;
            preLoadedRFRecordObj.Field3 = PreloadedRecordObj.PreloadedRec.Field3;
            preLoadedRFRecordObj.Field4 = PreloadedRecordObj.PreloadedRec.Field4;
            preLoadedRFRecordObj.Field5 = PreloadedRecordObj.PreloadedRec.Field5;
            preLoadedRFRecordObj.Field6 = PreloadedRecordObj.PreloadedRec.Field6;
            preLoadedRFRecordObj.Field7 = PreloadedRecordObj.PreloadedRec.Field7;
            preLoadedRFRecordObj.Field8 = PreloadedRecordObj.PreloadedRec.Field8;

            preLoadedRFRecordObj.FirstName = PreloadedRecordObj.PreloadedRec.FirstName;
            preLoadedRFRecordObj.MiddleName = PreloadedRecordObj.PreloadedRec.MiddleName;
            preLoadedRFRecordObj.LastName = PreloadedRecordObj.PreloadedRec.LastName;

            // The wrapper's own ScopeType is not copied; every card user created here starts at
            // OutsideScope.
            preLoadedRFRecordObj.ScopeType = (byte)SettingScopeType.OutsideScope;

            return CreatePreloadedRecord(preLoadedRFRecordObj, LocationID, ref newItemIndexInList, ref NoChangesToSaveFound);
        }

        /// <summary>
        /// Same conversion for students: StudentID plus the shared names and fields go into a new
        /// PreloadedStudent. ID and SyncState are not copied, so the PreloadedStudent defaults
        /// apply.
        /// </summary>
        public bool CreateStudentRecord(ComPreloadedStudent PreloadedRecordObj,
            string LocationID, ref int newItemIndexInList, ref bool NoChangesToSaveFound)
        {
            PreloadedStudent preloadedDataRecObj = new PreloadedStudent();

            preloadedDataRecObj.StudentID = PreloadedRecordObj.StudentID;

            preloadedDataRecObj.Field1 = PreloadedRecordObj.PreloadedRec.Field1;
            preloadedDataRecObj.Field2 = PreloadedRecordObj.PreloadedRec.Field2;
            preloadedDataRecObj.Field3 = PreloadedRecordObj.PreloadedRec.Field3;
            preloadedDataRecObj.Field4 = PreloadedRecordObj.PreloadedRec.Field4;
            preloadedDataRecObj.Field5 = PreloadedRecordObj.PreloadedRec.Field5;
            preloadedDataRecObj.Field6 = PreloadedRecordObj.PreloadedRec.Field6;
            preloadedDataRecObj.Field7 = PreloadedRecordObj.PreloadedRec.Field7;
            preloadedDataRecObj.Field8 = PreloadedRecordObj.PreloadedRec.Field8;

            preloadedDataRecObj.FirstName = PreloadedRecordObj.PreloadedRec.FirstName;
            preloadedDataRecObj.MiddleName = PreloadedRecordObj.PreloadedRec.MiddleName;
            preloadedDataRecObj.LastName = PreloadedRecordObj.PreloadedRec.LastName;

            return CreatePreloadedRecord(preloadedDataRecObj, LocationID, ref newItemIndexInList, ref NoChangesToSaveFound);
        }

        /// <summary>
        /// Creates a record or revives a matching one. alreadyExists searches for a row with the
        /// same names, plus StudentID, RFCardID or DOB when given. On a match it copies that row's
        /// ID and Active into PreloadedRecordObj. With no match a new row is written. An in-scope,
        /// active, identical match returns true with nothing written. Any other match is
        /// overwritten and set active, and its name is added to the loaded list if the row had been
        /// inactive.
        /// </summary>
        public bool CreatePreloadedRecord(PreloadedRecord PreloadedRecordObj,
            string LocationID, ref int newItemIndexInList, ref bool NoChangesToSaveFound) 
        {
            if (mDbProperties.DataStructVer == DBProperties.DBStructVer.Ver1)
            {
                // A nonzero ID marks a record that is already stored; UpdatePreloadedRecord
                // handles those.
                if (PreloadedRecordObj == null)
                {
                    throw new ArgumentNullException("PreloadedRecordObj");
                }
                else if (PreloadedRecordObj.ID != 0)
                {
                    throw new ArgumentException("Not a valid new PreloadedRecordObj");
                }

                bool exitingMatchFound;
                // alreadyExists sets NoChangesToSaveFound to false before any test, so the
                // caller's incoming value is ignored.
                if (!alreadyExists(PreloadedRecordObj, out exitingMatchFound, ref NoChangesToSaveFound))
                {
                    // No similar row exists: a new ID is reserved and the row written.
                    // newItemIndexInList receives the list position, or -1 when no list is loaded
                    // or nothing was written.
                    return saveAndAddPrelodedRecordToDB(PreloadedRecordObj, LocationID, out newItemIndexInList);
                }
                else
                {
                    // exitingMatchFound holds alreadyExists's scope result. It is false when the
                    // match is a card user with a ScopeType above OutsideScope, or lies in the
                    // 25000 to 30000 category range.
                    if (!exitingMatchFound)
                    {
                        throw new ArgumentException("The provided precord mathes the specified PreloadedCategoryID={0} but does not match its RecordScopeType={+RecordScopeType}");
                    }
                    else if(NoChangesToSaveFound)
                    {
                        // An identical active match has nothing to write, so it counts as success
                        // and newItemIndexInList is left as the caller passed it.
                        return true;
                    }
                    else
                    {
                        int dummyInt = 0;
                        // The record now carries the match's ID, so saveRecordToCloud overwrites
                        // that row and sets Active = 1; it leaves the list to this method because
                        // skipBackupToCloud is true.
                        bool saveSuccessful = saveRecordToCloud(PreloadedRecordObj, ref dummyInt, true);
                        if (saveSuccessful)
                        {
                            // Active was copied from the matched row by alreadyExists, so false
                            // here means the stored row was inactive and its name is missing from
                            // a list of active rows.
                            if (mPreloadedDataList != null && !PreloadedRecordObj.Active)
                            {
                                string name = getDisplayName(PreloadedRecordObj);
                                int index = 0;
                                PreloadedData newPreloadedData = new PreloadedData(0, PreloadedRecordObj.ID, name);
                                // Same sorted insert as in AddPreApprovedName; newItemIndexInList
                                // reports where the name went.
                                index = mPreloadedDataList.BinarySearch(newPreloadedData, preloadedDataComparer);
                                if (index < 0)
                                {
                                    newItemIndexInList = ~index;
                                }
                                else
                                {
                                    newItemIndexInList = index;
                                }
                                newPreloadedData.Index = (short)newItemIndexInList;
                                mPreloadedDataList.Insert(newItemIndexInList, newPreloadedData);
                                mFilterWasChanged = true;
                                if (newItemIndexInList < (mPreloadedDataList.Count - 1))
                                {
                                    for (int i = newItemIndexInList + 1; i < mPreloadedDataList.Count; i++)
                                    {
                                        mPreloadedDataList[i].Index++;
                                    }
                                }
                            }
                            else   // the reactivated record is already in mPreloadedDataList (or no list is loaded)
                            {
                                // -1 tells the caller that no list entry was added.
                                newItemIndexInList = -1;
                            }
                        }
                        return saveSuccessful;
                    }
                }
            }
            else
            {
                throw new ApplicationException("This preloaded object was instance to use a custom database and is limited in the operations it allows");
            }
        }

        /// <summary>
        /// The wrapper's ID, card fields, names and SyncState are copied so DeletePreloadedRecord
        /// sees the stored state. CategoryID is not copied and stays as a new RFIDUser sets it.
        /// </summary>
        public bool DeletePreloadedComRFIDUserRecord(ComRFIDUser PreloadedComRFUserObj)
        {
            RFIDUser preloadedRFRecordObj = new RFIDUser();

            copyPreloadedComRFIDUserRecordToRFIDUserRecord(PreloadedComRFUserObj, preloadedRFRecordObj);

            return DeletePreloadedRecord(preloadedRFRecordObj);
        }

        /// <summary>
        /// Student counterpart: ID, StudentID, names, fields and SyncState are copied, and
        /// CategoryID stays as a new PreloadedStudent sets it.
        /// </summary>
        public bool DeletePreloadedComStudentRecord(ComPreloadedStudent PreloadedComStudentObj)
        {
            PreloadedStudent preloadedDataRecObj = new PreloadedStudent();

            copyPreloadedComStudentRecordToPreloadedStudentRecord(PreloadedComStudentObj, preloadedDataRecObj);

            return DeletePreloadedRecord(preloadedDataRecObj);
        }

        /// <summary>
        /// Call this to delete a record obtained by either
        /// GetPreloadedRecordObject() or SearchPreloadedRecord() functions
        /// </summary>
        public bool DeletePreloadedRecord(PreloadedRecord PreloadedRecordObj)
        {
            bool retVal = false;

            // With any other structure version the method returns false without touching the
            // database.
            if (mDbProperties.DataStructVer == DBProperties.DBStructVer.Ver1)
            {
                using (SqlCeConnection dbConnect = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
                {
                    using (SqlCeCommand dbCommand = new SqlCeCommand())
                    {
                        dbCommand.Connection = dbConnect;
                        dbCommand.CommandType = CommandType.Text;

                        try
                        {
                            dbConnect.Open();
                            
                            // For records not yet in DeleteToCloud, the helper itself runs the
                            // Active = 0 update through ExecuteScalar and leaves a SyncState
                            // update in the command. For records already in DeleteToCloud it
                            // leaves a DELETE. The ExecuteNonQuery below runs whichever statement
                            // was left.
                            assembleSqlCmdDeleteWhereClause(dbCommand, PreloadedRecordObj.ID, PreloadedRecordObj.CategoryID, (SettingSyncState)PreloadedRecordObj.SyncState);

                            // retVal reflects only the statement left by the helper. For a soft
                            // delete that is the SyncState update, which changes the row whether
                            // or not it was already inactive.
                            retVal = (dbCommand.ExecuteNonQuery() > 0);

                            if (retVal)
                            {
                                if (mPreloadedDataList.Count > 0)
                                {
                                    // The list changes only when it holds the record's category; a
                                    // record of another category leaves it as it is.
                                    if (mPreloadedCategoryID == PreloadedRecordObj.CategoryID)
                                    {
                                        // Items after the removed one move up, and their Index
                                        // follows their new position.
                                        PreloadedData itemToRemove = mPreloadedDataList.Where(p => p.ID == PreloadedRecordObj.ID).FirstOrDefault();
                                        // When no entry has this ID, itemToRemove is null, Remove
                                        // does nothing and the renumbering leaves every Index as
                                        // it was.
                                        bool rv = mPreloadedDataList.Remove(itemToRemove);
                                        for (int i = 0; i < mPreloadedDataList.Count; i++)
                                            mPreloadedDataList[i].Index = (short)i;
                                        mFilterWasChanged = true;
                                        // ID 0 marks the caller's object as no longer stored,
                                        // which CreatePreloadedRecord accepts as new. It is set
                                        // only on this path; when the list is empty or holds
                                        // another category, the caller's ID is kept.
                                        PreloadedRecordObj.ID = 0;
                                    }
                                }
                            }
                        }
                        catch (SqlCeException errorExp)
                        {
                            if (mDbProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                    "PreloadedList.DeletePreloadedRecord",
                                    errorExp.ToString());
                            }
                        }
                        catch (Exception generalExp)
                        {
                            if (mDbProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                    "PreloadedList.DeletePreloadedRecord",
                                    generalExp.ToString());
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Marks every row of the category with Active &gt; 0 as deleted-to-cloud. For badge cards,
        /// a ScopeType above OutsideScope is written into Active instead of 0. The loaded list is
        /// emptied if it holds this category.
        /// </summary>
        public bool ClearPreloadedList(short CategoryID, byte ScopeType = (byte)SettingScopeType.OutsideScope)
        {
            if (mDbProperties.DataStructVer != DBProperties.DBStructVer.Ver1)
            {
                throw new ApplicationException("This preloaded object was instance to use a custom database and is limited in the operations it allows");
            }

            bool retVal = false;

            using (var dbConnect = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (var dbCommand = new SqlCeCommand())
                {
                    dbCommand.Connection = dbConnect;
                    dbCommand.CommandType = CommandType.Text;

                    // Only the category and scope shape the statement, and it is built before the
                    // connection opens.
                    assembleSqlCmdClearWhereClause(dbCommand, CategoryID, SettingSyncState.DeleteToCloud, ScopeType);

                    try
                    {
                        dbConnect.Open();
                        // Any row changed counts as success, so a category that is already empty
                        // returns false.
                        retVal = (dbCommand.ExecuteNonQuery() > 0);

                        if (retVal && mPreloadedDataList != null)
                        {
                            // Only a list of the same category is emptied; the database change
                            // stands either way.
                            if (mPreloadedDataList.Count > 0 && mPreloadedCategoryID == CategoryID)
                            {
                                mPreloadedDataList.Clear();
                                mFilterWasChanged = true;
                            }
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.ClearPreloadedList",
                                errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.ClearPreloadedList",
                                generalExp.ToString());
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The loaded record is cast to RFIDUser, so PreloadedCategoryID must name the card-user
        /// table. When the record is missing, or the database is not Ver1, GetPreloadedRecord
        /// returns null and the field reads below throw NullReferenceException.
        /// </summary>
        public ComRFIDUser GetComRFIDUserRecord(int RecordID, short PreloadedCategoryID)
        {
            RFIDUser userRecord = (RFIDUser)GetPreloadedRecord(RecordID, PreloadedCategoryID);
            ComRFIDUser comUserRecord = new ComRFIDUser();

            comUserRecord.LabelTypeID = userRecord.LabelTypeID;
            comUserRecord.RFCardID = userRecord.RFCardID;
            comUserRecord.ScopeType = userRecord.ScopeType;

            comUserRecord.PreloadedRec = userRecord;
            return comUserRecord;
        }

        /// <summary>
        /// Same as the card-user version for students. A missing record gives null, and reading
        /// StudentID from it throws NullReferenceException.
        /// </summary>
        public ComPreloadedStudent GetComPreloadedStudentRecord(int RecordID, short PreloadedCategoryID)
        {
            PreloadedStudent studentRecord = (PreloadedStudent)GetPreloadedRecord(RecordID, PreloadedCategoryID);
            ComPreloadedStudent comStudentRecord = new ComPreloadedStudent();

            comStudentRecord.StudentID = studentRecord.StudentID;

            comStudentRecord.PreloadedRec = studentRecord;
            return comStudentRecord;
        }

        /// <summary>
        /// Unlike GetPreloadedRecord, this skips the Ver1 check. A missing record or a failed query
        /// yields a VisitorName with all three names null rather than null itself.
        /// </summary>
        public VisitorName GetPreloadedVisitorName(int RecordID, short PreloadedCategoryID)
        {
            VisitorName visitorInfo = new VisitorName();
            PreloadedRecord visitorRecord = queryRecordFromPreloadedList(RecordID, PreloadedCategoryID);

            if (visitorRecord != null)
            {
                visitorInfo.FirstName = visitorRecord.FirstName;
                visitorInfo.LastName = visitorRecord.LastName;
                visitorInfo.MiddleName = visitorRecord.MiddleName;
            }
            else
            {
                visitorInfo.FirstName = null;
                visitorInfo.LastName = null;
                visitorInfo.MiddleName = null;
            }

            return visitorInfo;
        }

        /// <summary>
        /// Returns null both for a non-Ver1 database and for an ID not found or a failed query, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public PreloadedRecord GetPreloadedRecord(int RecordID, short PreloadedCategoryID)
        {
            if (mDbProperties.DataStructVer == DBProperties.DBStructVer.Ver1)
            {
                return queryRecordFromPreloadedList(RecordID, PreloadedCategoryID);
            }

            return null;
        }

        /// <summary>
        /// Returns a new instance of ComRFIDUser with matching
        /// value in PreloadedRec of this ComRFIDUser instance, when found in the
        /// list, or null otherwise
        /// </summary>
        /// <param name="RFCardID"></param>
        /// <param name="ActiveRecordsOnly"></param>
        /// <returns></returns>
        public ComRFIDUser GetComRFIDUser(string RFCardID, bool ActiveRecordsOnly = true)
        {
            // GetRFIDUser returns null both for no match and for a logged error; both reach the
            // caller as null.
            var userRecord = GetRFIDUser(RFCardID, ActiveRecordsOnly);

            if (userRecord != null)
            {
                ComRFIDUser comUserRecord = new ComRFIDUser();

                comUserRecord.LabelTypeID = userRecord.LabelTypeID;
                comUserRecord.RFCardID = userRecord.RFCardID;
                comUserRecord.ScopeType = userRecord.ScopeType;

                comUserRecord.PreloadedRec = userRecord;
                return comUserRecord;
            }

            return null;
        }

        /// <summary>
        /// Reads the first row holding the given card ID through a TOP 1 query; with
        /// ActiveRecordsOnly, rows whose Active is 0 are skipped. A null card ID is sent as DBNull,
        /// and an equality test against NULL matches no row, so null yields null.
        /// </summary>
        public RFIDUser GetRFIDUser(string RFCardID, bool ActiveRecordsOnly)
        {
            using(var dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (var dbCmd = new SqlCeCommand(getSqlQuery_GetRecordWithRFCardID(ActiveRecordsOnly), dbConn))
                {
                    dbCmd.CommandType = CommandType.Text;
                    // The parameter is bound by name to @Parm_RFCardID in the text from
                    // getSqlQuery_GetRecordWithRFCardID; its length of 25 matches the other
                    // RFCardID parameters.
                    dbCmd.Parameters.Add("Parm_RFCardID", SqlDbType.NVarChar, 25).Value = (object)RFCardID ?? DBNull.Value;

                    try
                    {
                        dbConn.Open();
                        using (SqlCeDataReader dbReader = dbCmd.ExecuteReader())
                        {
                            if (dbReader.Read())
                            {
                                // Column positions are looked up by name on the first row, which
                                // is the only row read.
                                SqlCEParametersOrdinals_SaveToCloud dbRecordFieldOrder =
                                    getRecordFieldNameOrdinals(dbReader, (short)SettingRecordType.StaffUsersDB, false);
                                // The cast holds because createRecordFromSqlReader builds an
                                // RFIDUser for StaffUsersDB.
                                return (RFIDUser)createRecordFromSqlReader(dbReader, (short)SettingRecordType.StaffUsersDB, dbRecordFieldOrder);
                            }
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                 "PreloadedList.GetRFIDUser",
                                 errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.GetRFIDUser",
                                generalExp.ToString());
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Flags the pending active rows as state 3, then reads every row in state 3 or 4 into
        /// records of the category's type. The result is an empty array, never null, when no row
        /// matches or an error occurs. The flag update is not in a transaction, so rows flagged
        /// before a failed read stay in state 3 and are picked up again next round.
        /// </summary>
        public PreloadedRecord[] GetToSync(short PreloadedCategoryID)
        {
            List<PreloadedRecord> preloadedRecordsResults = null;

            using (SqlCeConnection dbConnect = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (SqlCeCommand dbCommand =
                    new SqlCeCommand(getSqlQuery_SetRecordsToBeSync(PreloadedCategoryID), dbConnect))
                {
                    dbCommand.CommandType = CommandType.Text;

                    try
                    {
                        // The same connection and command serve both the flag update and the
                        // select that follows.
                        dbConnect.Open();
                        // The select runs even when the flag update touches no rows, so rows
                        // removed since the last round (state 4) go out on their own too.
                        if (dbCommand.ExecuteNonQuery() >= 0)
                        {
                            // The command keeps CommandType Text; only its text changes.
                            dbCommand.CommandText = getSqlQuery_SelectRecordsWhereToSyncBitSet(PreloadedCategoryID);

                            using (SqlCeDataReader dbReader = dbCommand.ExecuteReader())
                            {
                                // The first Read both detects data and positions the reader, so
                                // the first record is built before the loop.
                                if (dbReader.Read())
                                {
                                    preloadedRecordsResults = new List<PreloadedRecord>();

                                    # region create table struct field ordinals
                                    SqlCEParametersOrdinals_SaveToCloud dbRecordFieldOrder =
                                        getRecordFieldNameOrdinals(dbReader, PreloadedCategoryID, false);
                                    #endregion

                                    preloadedRecordsResults.Add(
                                        createRecordFromSqlReader(dbReader, PreloadedCategoryID, dbRecordFieldOrder));

                                    while (dbReader.Read())
                                    {
                                        preloadedRecordsResults.Add(
                                            createRecordFromSqlReader(dbReader, PreloadedCategoryID, dbRecordFieldOrder));
                                    }
                                }
                            }

                            if (preloadedRecordsResults != null)
                            {
                                return preloadedRecordsResults.ToArray();
                            }                          
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.GetToSync", 
                                errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.GetToSync", 
                                generalExp.ToString());
                        }
                    }
                }
            }

            return new PreloadedRecord[0];
        }

        /// <summary>
        /// Joins the FullName of every loaded entry with Environment.NewLine, ignoring the filter.
        /// FullName values keep the literal &lt;LF&gt; markers the list query put into them. With
        /// no list loaded, Select throws ArgumentNullException.
        /// </summary>
        public string GetPreloadedNamesSeparatedByNewLineChar()
        {
            var names = Environment.NewLine;
            return String.Join(names, mPreloadedDataList.Select(p => p.FullName));
        }

        /// <summary>
        /// Loads the display names of one category into the in-memory list. A reload with the same
        /// category and inactive flag is skipped even when format, label type or additional field
        /// differ, so changing only those has no effect while a list is loaded. CustomFormat needs
        /// CustomFormatFields and a '~'-separated CustomFormatExpression; the null check throws
        /// before the try, so it reaches the caller.
        /// </summary>
        public bool LoadPreloadedNamesList(short PreloadedCategoryID, PreloadedNameFormat FullNameFormat,
            ref int[] CustomFormatFields, string CustomFormatExpression = null, bool loadInactiveRecordsOnly = false, 
            byte RFIDLabelTypeID = (byte)SettingRFIDLabelType.NotSet,
            PreloadedDataField AdditionalFieldToLoad = PreloadedDataField.None, 
            bool FilterListByAdditionalField = false)
        {
            if (FullNameFormat == PreloadedNameFormat.CustomFormat)
            {
                if (CustomFormatFields == null || CustomFormatExpression == null)
                {
                    throw new ArgumentNullException(
                        "CustomFormatFields or/and CustomFormatExpression cannot be NULL when FullNameFormat == PreloadedNameFormat.CustomFormat");
                }
            }

            try
            {
                if (mIsListLoaded) // reset the state of the list we are reloading.
                {
                    if (mPreloadedCategoryID != PreloadedCategoryID || 
                        mLoadInactiveRecordsOnly != loadInactiveRecordsOnly)
                    {
                        // The same List object is kept; entries of the previous category or mode
                        // are dropped before the query appends new ones.
                        mPreloadedDataList.Clear();
                        mFilterWasChanged = true;
                    }
                    else
                    {
                        // Already loaded for this category and mode, so nothing is re-read;
                        // database changes made outside this instance are not picked up.
                        return true;
                    }
                }
                else
                {
                    mPreloadedDataList = new List<PreloadedData>();
                }

                // These are set before the query so that getDisplayName and the delete and clear
                // checks see the new category and format even when the query fails.
                mPreloadedCategoryID = PreloadedCategoryID;

                mLoadInactiveRecordsOnly = loadInactiveRecordsOnly;

                mPreloadedNameFormat = FullNameFormat;

                // queryPreloadedListOnDB appends rows in the query's FullName order with Index
                // counting up from 0. Building the SQL also sets mFilterScopeIsRFIDUsers.
                mIsListLoaded = queryPreloadedListOnDB(PreloadedCategoryID, FullNameFormat, CustomFormatFields,
                     CustomFormatExpression, loadInactiveRecordsOnly, RFIDLabelTypeID, AdditionalFieldToLoad, FilterListByAdditionalField);

                return mIsListLoaded;
            }
            catch (Exception errExp)
            {
                // Exceptions from building or running the query, such as a custom expression with
                // too few parts, are logged here and reported as false.
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.LoadPreloadedNamesList", 
                        errExp.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// This func parses the fields in VisitorFullName using Last/First/Middle parsing approach
        /// </summary>
        /// <param name="VisitorFullName"></param>
        /// <returns></returns>
        public VisitorName ParseVisitorName(string VisitorFullName)
        {
            return GalvatraVmLibrary.ParseVisitorName(VisitorFullName);
        }

        /// <summary>
        /// Picks one record out of the array form. TotalMatches receives the match count.
        /// ElementToGet indexes the results in the order the query returned them, and a value at or
        /// past TotalMatches, or below 0, throws IndexOutOfRangeException. No match, or a logged
        /// query error, gives null and 0.
        /// </summary>
        public PreloadedRecord SearchPreloadedRecord(short PreloadedCategoryID, string FirstName, string MiddleName, string LastName,             
            ref short TotalMatches, short ElementToGet = 0, PreloadedDataField ExtraDataField = PreloadedDataField.None, 
            string ExtraFieldValue = null)
        {
            var results = SearchPreloadedRecord(PreloadedCategoryID, FirstName, MiddleName, LastName, ExtraDataField, ExtraFieldValue);

            if (results != null)
            {
                TotalMatches = (short)results.Length;
                // The whole array is fetched even though only one element is returned.
                return results[ElementToGet];
            }
            else
            {
                TotalMatches = 0;
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty array, when nothing matches or the query fails. Each
        /// non-empty name part and the extra field must equal the stored column. When all criteria
        /// are empty, the query builder throws ArgumentNullException before the connection opens,
        /// and outside the try.
        /// </summary>
        public PreloadedRecord[] SearchPreloadedRecord(short PreloadedCategoryID, string FirstName, string MiddleName, string LastName,
            PreloadedDataField ExtraDataField = PreloadedDataField.None, string ExtraFieldValue = null)
        {
            PreloadedRecord[] preloadedRecords = null;
            
            using (SqlCeConnection dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (SqlCeCommand dbCmd = new SqlCeCommand(string.Empty, dbConn))
                {
                    // The helper adds its parameters to dbCmd while building the WHERE clause, so
                    // it must be given the same command that runs the text.
                    dbCmd.CommandText = assembleSearchPreloadedRecordQuery(dbCmd, PreloadedCategoryID, FirstName, MiddleName, LastName, ExtraDataField, ExtraFieldValue);
                    dbCmd.CommandType = CommandType.Text;

                    try
                    {
                        dbConn.Open();
                        using (SqlCeDataReader reader = dbCmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                List<PreloadedRecord> results = new List<PreloadedRecord>();
                                # region create table struct field ordinals
                                SqlCEParametersOrdinals_SaveToCloud dbRecordFieldOrder =
                                    getRecordFieldNameOrdinals(reader, PreloadedCategoryID, false);
                                #endregion

                                results.Add(
                                    createRecordFromSqlReader(reader, PreloadedCategoryID, dbRecordFieldOrder));

                                while (reader.Read())
                                {
                                    results.Add(
                                        createRecordFromSqlReader(reader,PreloadedCategoryID, dbRecordFieldOrder));
                                }

                                preloadedRecords = results.ToArray();
                            }
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.SearchPreloadedRecord",
                                errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.SearchPreloadedRecord",
                                generalExp.ToString());
                        }
                    }
                }
            }

            return preloadedRecords;
        }

        /// <summary>
        /// Applies a batch of records to the local tables in one transaction, each according to the
        /// SyncState it arrives with, and sets every passed object's SyncState to NoActionPending
        /// in memory. Any error is logged and rethrown; the transaction is then disposed without
        /// commit, so no row change from this call remains, but the SyncState values already reset
        /// on the passed objects stay reset.
        /// </summary>
        public void SetToSync(PreloadedRecord[] PreloadedRecords)
        {
            if (PreloadedRecords == null || PreloadedRecords.Length == 0)
                return;

            using (SqlCeConnection dbConnect = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                try
                {
                    dbConnect.Open();

                    bool execResult;
                    // The first record's category selects the SQL text and the parameter layouts
                    // for the whole batch, so every record passed must belong to that same
                    // category.
                    int recordsCategoryID = PreloadedRecords[0].CategoryID;

                    using (SqlCeTransaction dbTransact = dbConnect.BeginTransaction()) 
                    {
                        // Three statements share the transaction: the slot update, with an insert
                        // fallback, for records the table lacks; the DELETE by EntryID and
                        // SyncState; and the update that rewrites a row by EntryID and sets Active
                        // = 1. Their parameter collections are built once and only the values
                        // change per record.
                        using (SqlCeCommand dbIfNotFoundUpdateCmd =    // with parameter
                            new SqlCeCommand(getSqlQuery_UpdateRecord(recordsCategoryID), dbConnect, dbTransact))
                        { 

                        using (SqlCeCommand dbSetToDelCmd =
                            new SqlCeCommand(getSqlQuery_DeleteRecord(recordsCategoryID), dbConnect, dbTransact))
                        {
                        using (SqlCeCommand dbSetToActiveCmd =         // with parameters
                            new SqlCeCommand(getSqlQuery_SetRecordsToActiveInCloud(recordsCategoryID), dbConnect, dbTransact)) 
                        {
                                dbIfNotFoundUpdateCmd.CommandType = CommandType.Text;
                                dbSetToDelCmd.CommandType = CommandType.Text;
                                dbSetToActiveCmd.CommandType = CommandType.Text;

                                // Each builder adds parameters in its own order and returns those
                                // positions, so each value helper below must be given the layout
                                // built for the same command.
                                SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_UpdateRecordCmd
                                    = getSqlQueryForUpdateRecordParameters_SaveToCloud(dbIfNotFoundUpdateCmd, recordsCategoryID);

                                SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_SetRecordToActiveCmd
                                    = getSqlQueryForUpdateRecordParameters_SaveImportedRecords(dbSetToActiveCmd, recordsCategoryID);

                                SqlCEParametersOrdinals_SaveAndAddToCloud parmsOrdinal_SetRecordToDelCmd
                                    = getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud(dbSetToDelCmd, recordsCategoryID);

                                SettingSyncState recordSyncState;

                                for (int i = 0; i < PreloadedRecords.Length; i++)
                                {
                                    // The incoming state picks the action and is read before the
                                    // object is reset.
                                    recordSyncState = (SettingSyncState)PreloadedRecords[i].SyncState;
                                    // update the state of the record we are updating
                                    var preloadedRecordBeingUpdated = PreloadedRecords[i];
                                    // The statements below write the record's SyncState, so every
                                    // row written in this loop takes the reset value.
                                    preloadedRecordBeingUpdated.SyncState = (byte)SettingSyncState.NoActionPending;

                                    switch (recordSyncState)
                                    {
                                        case SettingSyncState.NewRecToCloud:
                                        case SettingSyncState.NewRecWUpdateToCloud:
                                            // A row the table already holds by EntryID is updated.
                                            assembleInfoForSqlCmdSetParamValues(dbSetToActiveCmd, preloadedRecordBeingUpdated, parmsOrdinal_SetRecordToActiveCmd, false);
                                            // A nonzero count means the row already existed
                                            // locally and has been rewritten, so no slot or insert
                                            // is needed.
                                            if (dbSetToActiveCmd.ExecuteNonQuery() > 0)
                                                break;
                                            // Otherwise the record goes through the slot update
                                            // with 0 as the search value, so it matches an
                                            // inactive row holding this EntryID, and Active
                                            // becomes true; with no such row it is inserted.
                                            assembleInfoForSqlCmdSetParamValues(dbIfNotFoundUpdateCmd,
                                                preloadedRecordBeingUpdated,
                                                0,
                                                parmsOrdinal_UpdateRecordCmd,
                                                true);

                                            updateSlotOrInsert(dbIfNotFoundUpdateCmd, preloadedRecordBeingUpdated.CategoryID, out execResult);
                                            if (execResult)
                                            {
                                                // After a successful slot write or insert, the
                                                // set-active update runs once more on the row just
                                                // written.
                                                assembleInfoForSqlCmdSetParamValues(dbSetToActiveCmd,
                                                    preloadedRecordBeingUpdated,
                                                    parmsOrdinal_SetRecordToActiveCmd,
                                                    false);

                                                dbSetToActiveCmd.ExecuteNonQuery();
                                            }
                                            break;
                                        case SettingSyncState.UpdateToCloud:
                                            assembleInfoForSqlCmdSetParamValues(dbSetToActiveCmd,
                                                preloadedRecordBeingUpdated,
                                                parmsOrdinal_SetRecordToActiveCmd,
                                                false);

                                            // Zero rows means the row is missing locally; it is
                                            // then written through the slot update or insert, with
                                            // Active true.
                                            if (dbSetToActiveCmd.ExecuteNonQuery() == 0)
                                            {
                                                assembleInfoForSqlCmdSetParamValues(dbIfNotFoundUpdateCmd,
                                                      preloadedRecordBeingUpdated,
                                                      0,
                                                      parmsOrdinal_UpdateRecordCmd,
                                                      true);

                                                updateSlotOrInsert(dbIfNotFoundUpdateCmd, preloadedRecordBeingUpdated.CategoryID, out execResult);
                                            }
                                            break;
                                        case SettingSyncState.DeleteToCloud:
                                            // The SyncState passed here is the value reset above,
                                            // so the DELETE removes the row only when its stored
                                            // SyncState equals NoActionPending.
                                            assembleInfoForSqlCmdSetParamValues_OneParm(dbSetToDelCmd,
                                                  preloadedRecordBeingUpdated.ID,
                                                  preloadedRecordBeingUpdated.CategoryID,
                                                  preloadedRecordBeingUpdated.SyncState,
                                                  parmsOrdinal_SetRecordToDelCmd);

                                            // When nothing was deleted, the record is written
                                            // through the slot update or insert with Active false,
                                            // so the row exists locally but stays inactive.
                                            if (dbSetToDelCmd.ExecuteNonQuery() == 0)
                                            {
                                                assembleInfoForSqlCmdSetParamValues(dbIfNotFoundUpdateCmd,
                                                      preloadedRecordBeingUpdated,
                                                      0,
                                                      parmsOrdinal_UpdateRecordCmd,
                                                      false);

                                                updateSlotOrInsert(dbIfNotFoundUpdateCmd, preloadedRecordBeingUpdated.CategoryID, out execResult);
                                            }
                                            break;
                                    }
                                }
                            }
                            }
                            }

                        // Reached only when every record was applied without an exception.
                        dbTransact.Commit();
                    }
                }
                catch (SqlCeException errExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.SetToSync", errExp.ToString());
                    }
                    // Rethrown so the caller learns of the failure; by then the transaction's
                    // using block has disposed it uncommitted and the batch is rolled back.
                    throw;
                }
                catch (Exception genErrExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.SetToSync", genErrExp.ToString());
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Converts the wrapper as the delete path does, ID and SyncState included, then updates.
        /// ScopeType is not copied from the wrapper, so the value a new RFIDUser holds is what
        /// saveRecordToCloud encodes into Field8.
        /// </summary>
        public bool UpdateComRFIDUserRecord(ComRFIDUser PreloadedComRFUserObj,
            ref int updatedItemIndexInList, ref bool NoChangesToSaveFound) 
        {
            RFIDUser preloadedRFRecordObj = new RFIDUser();

            copyPreloadedComRFIDUserRecordToRFIDUserRecord(PreloadedComRFUserObj, preloadedRFRecordObj);

            return UpdatePreloadedRecord(preloadedRFRecordObj, 
                ref updatedItemIndexInList, ref NoChangesToSaveFound);
        }

        /// <summary>
        /// Student counterpart: ID, StudentID, names, fields and SyncState come from the wrapper
        /// before the update runs.
        /// </summary>
        public bool UpdateComPreloadedStudent(ComPreloadedStudent PreloadedComStudentObj,
            ref int updatedItemIndexInList, ref bool NoChangesToSaveFound) 
        {
            PreloadedStudent preloadedDataRecObj = new PreloadedStudent();

            copyPreloadedComStudentRecordToPreloadedStudentRecord(PreloadedComStudentObj, preloadedDataRecObj);

            return UpdatePreloadedRecord(preloadedDataRecObj, 
                ref updatedItemIndexInList, ref NoChangesToSaveFound);
        }

        # region update helper funcs
        /// <summary>
        /// Copies everything an update or delete needs except CategoryID, which stays as a new
        /// PreloadedStudent sets it.
        /// </summary>
        private void copyPreloadedComStudentRecordToPreloadedStudentRecord(ComPreloadedStudent PreloadedComStudentObj, PreloadedStudent preloadedDataRecObj)
        {
            preloadedDataRecObj.ID = PreloadedComStudentObj.PreloadedRec.ID;
            preloadedDataRecObj.StudentID = PreloadedComStudentObj.StudentID;

            preloadedDataRecObj.Field1 = PreloadedComStudentObj.PreloadedRec.Field1;
            preloadedDataRecObj.Field2 = PreloadedComStudentObj.PreloadedRec.Field2;
            preloadedDataRecObj.Field3 = PreloadedComStudentObj.PreloadedRec.Field3;
            preloadedDataRecObj.Field4 = PreloadedComStudentObj.PreloadedRec.Field4;
            preloadedDataRecObj.Field5 = PreloadedComStudentObj.PreloadedRec.Field5;
            preloadedDataRecObj.Field6 = PreloadedComStudentObj.PreloadedRec.Field6;
            preloadedDataRecObj.Field7 = PreloadedComStudentObj.PreloadedRec.Field7;
            preloadedDataRecObj.Field8 = PreloadedComStudentObj.PreloadedRec.Field8;

            preloadedDataRecObj.FirstName = PreloadedComStudentObj.PreloadedRec.FirstName;
            preloadedDataRecObj.MiddleName = PreloadedComStudentObj.PreloadedRec.MiddleName;
            preloadedDataRecObj.LastName = PreloadedComStudentObj.PreloadedRec.LastName;

            preloadedDataRecObj.SyncState = PreloadedComStudentObj.PreloadedRec.SyncState;
        }

        /// <summary>
        /// LabelTypeID and RFCardID are read from the wrapper itself, everything else from its
        /// PreloadedRec; ScopeType and CategoryID are not copied.
        /// </summary>
        private static void copyPreloadedComRFIDUserRecordToRFIDUserRecord(ComRFIDUser PreloadedComRFUserObj, RFIDUser preloadedRFRecordObj)
        {
            preloadedRFRecordObj.ID = PreloadedComRFUserObj.PreloadedRec.ID;
            preloadedRFRecordObj.LabelTypeID = PreloadedComRFUserObj.LabelTypeID;
            preloadedRFRecordObj.RFCardID = PreloadedComRFUserObj.RFCardID;

            preloadedRFRecordObj.Field1 = PreloadedComRFUserObj.PreloadedRec.Field1;
            preloadedRFRecordObj.Field2 = PreloadedComRFUserObj.PreloadedRec.Field2;
            preloadedRFRecordObj.Field3 = PreloadedComRFUserObj.PreloadedRec.Field3;
            preloadedRFRecordObj.Field4 = PreloadedComRFUserObj.PreloadedRec.Field4;
            preloadedRFRecordObj.Field5 = PreloadedComRFUserObj.PreloadedRec.Field5;
            preloadedRFRecordObj.Field6 = PreloadedComRFUserObj.PreloadedRec.Field6;
            preloadedRFRecordObj.Field7 = PreloadedComRFUserObj.PreloadedRec.Field7;
            preloadedRFRecordObj.Field8 = PreloadedComRFUserObj.PreloadedRec.Field8;

            preloadedRFRecordObj.FirstName = PreloadedComRFUserObj.PreloadedRec.FirstName;
            preloadedRFRecordObj.MiddleName = PreloadedComRFUserObj.PreloadedRec.MiddleName;
            preloadedRFRecordObj.LastName = PreloadedComRFUserObj.PreloadedRec.LastName;

            preloadedRFRecordObj.SyncState = PreloadedComRFUserObj.PreloadedRec.SyncState;
        }
        #endregion

        /// <summary>
        /// Saves changes to a stored record. A pre-approved record passes the version test whatever
        /// the structure version, and any other category on a non-Ver1 database returns false.
        /// alreadyExists must find no match, or find this record itself first. A first match with
        /// another ID throws, and alreadyExists has then already put that record's ID and Active
        /// into PreloadedRecordObj. A match outside scope also throws.
        /// </summary>
        public bool UpdatePreloadedRecord(PreloadedRecord PreloadedRecordObj,
            ref int updatedItemIndexInList, ref bool NoChangesToSaveFound)
        {
            if (PreloadedRecordObj == null)
            {
                throw new ArgumentNullException("PreloadedRecordObj");
            }
            else if (mDbProperties.DataStructVer == DBProperties.DBStructVer.Ver1 || PreloadedRecordObj.CategoryID == PRE_APPROVED_CATEGORY_ID)
            {
                bool exitingMatchFound;
                // Returns true only when the first match has a different ID, meaning the new name
                // or identifier collides with another record.
                if (alreadyExists(PreloadedRecordObj, out exitingMatchFound, ref NoChangesToSaveFound))
                {
                    throw new ArgumentException(
                        "Precord to be updayed matches another with the same name - provided precord changes can not be saved");
                }
                else if (!exitingMatchFound)
                {
                    throw new ArgumentException(
                        "The provided precord mathes the specified PreloadedCategoryID={0} but does not match its RecordScopeType={+RecordScopeType}");
                }
                else if (NoChangesToSaveFound)
                {
                    return true; // no error, just no changes were found
                }

                // saveRecordToCloud refreshes the list entry. updatedItemIndexInList is set only
                // when the display name changed beyond letter case and the entry had to move.
                return saveRecordToCloud(PreloadedRecordObj, ref updatedItemIndexInList);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hands a statement and its parameters straight to
        /// GalvatraVmLibrary.SqlCEStoredProcedureExec with this instance's DBProperties; visible
        /// only inside the assembly. SqlCeParams is taken by ref but not reassigned here.
        /// </summary>
        internal bool _PublicSqlExec_(string SqlStmt, ref SqlCEParam[] SqlCeParams, bool used_For_Read = false, string debugContextInfo = null)
        {
            return GalvatraVmLibrary.SqlCEStoredProcedureExec(mDbProperties, SqlStmt, used_For_Read, debugContextInfo, SqlCeParams);
        }

        /// <summary>
        /// Writes the category's rows to a CSV file: an optional FileHeader row, an optional header
        /// row of custom titles or column names, then one row per record with NULLs as empty cells.
        /// For card users with NonDistrictRecordsOnly, rows whose Field8 carries a scope above
        /// OutsideScope are skipped. Returns true once the query ran, even with zero rows. Errors
        /// are logged and give false, and ErrorMessage is filled only when LogErrors is on.
        /// </summary>
        public bool ExportToCsv(string CsvFilePath, short PreloadedCategoryID, ref int TotalExportedRecords, ref string ErrorMessage,
            string CsvColumnTitles = null, bool ActiveRecordsOnly = true, bool AddColumnHeaders = true, bool NonDistrictRecordsOnly = true,
            string FileHeader = null)
        {
            if (string.IsNullOrEmpty(CsvFilePath))
            {
                throw new ArgumentNullException("CsvFilePath", "CsvFilePath can not be null");
            }

            var CsvFileInfo = new FileInfo(CsvFilePath);
            var CsvFileDir = new DirectoryInfo(CsvFileInfo.DirectoryName);
            if (!CsvFileDir.Exists)
            {
                // A missing folder is reported as ArgumentNullException with a message, not as
                // DirectoryNotFoundException.
                throw new ArgumentNullException("CsvFilePath", "SpecifiedCsvDirectoryPath does not exists");
            }

            bool dbExecutionStatus = false;
            TotalExportedRecords = 0;

            try
            {
                // The writer encloses the whole query, so rows stream to the file as they are
                // read.
                using (var csvWriter = new CsvFileWriter(CsvFilePath))
                {
                    using (SqlCeConnection dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
                    {
                        using (SqlCeCommand dbCmd
                            = new SqlCeCommand(getSqlQuery_ExportToCsv(PreloadedCategoryID, ActiveRecordsOnly, false), dbConn))
                        {
                            dbCmd.CommandType = CommandType.Text;

                            try
                            {
                                dbConn.Open();
                                using (SqlCeDataReader dbReader = dbCmd.ExecuteReader())
                                {
                                    if (dbReader.Read())
                                    {
                                        int colCount = dbReader.FieldCount;
                                        // Filtering applies to the card-user category only; other
                                        // categories export every row the query returns.
                                        bool mustFilterForRFIDAppOnly =
                                            (NonDistrictRecordsOnly && PreloadedCategoryID == (short)SettingRecordType.StaffUsersDB);

                                        // Export mode skips the EntryID, SyncState and Active
                                        // lookups; only Parm_Field8 is used below, as an index
                                        // into the row's value list, which holds the reader's
                                        // columns in the same order.
                                        var dbRecordFieldOrder = getRecordFieldNameOrdinals(dbReader, PreloadedCategoryID, true);

                                        List<string> data = new List<string>();

                                        // must output header first
                                        if (!String.IsNullOrEmpty(FileHeader))
                                        {
                                            // The file header is split on commas and empty parts
                                            // are dropped, so "A,,B" writes two cells.
                                            data = FileHeader.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                            csvWriter.WriteRow(data);
                                            data = new List<string>();
                                        }

                                        if (AddColumnHeaders)
                                        {
                                            // Custom titles replace the column names, and their
                                            // count is not checked against the number of columns.
                                            var customTitles = (!String.IsNullOrEmpty(CsvColumnTitles)) ? CsvColumnTitles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;

                                            if (customTitles != null)
                                            {
                                                data = customTitles.ToList();
                                            }
                                            else
                                            {
                                                for (int i = 0; i < colCount; i++)
                                                {
                                                    data.Add(dbReader.GetName(i));
                                                }
                                            }
                                            csvWriter.WriteRow(data);
                                            data = new List<string>();
                                        }

                                        for (int i = 0; i < colCount; i++)
                                        {
                                            data.Add((dbReader.IsDBNull(i)) ? string.Empty : dbReader[i].ToString());
                                        }

                                        // The first row is handled on its own because the Read
                                        // that detected data has already moved onto it. The filter
                                        // call also strips the numeric scope prefix from the row's
                                        // Field8 before it is written.
                                        if (mustFilterForRFIDAppOnly && filterRecordFoundInBelongsToScope(ref data, dbRecordFieldOrder.Parm_Field8))
                                        {
                                            // skip record
                                        }
                                        else
                                        {
                                            csvWriter.WriteRow(data);
                                            TotalExportedRecords++;
                                        }

                                        while (dbReader.Read())
                                        {
                                            data = new List<string>();
                                            for (int i = 0; i < colCount; i++)
                                            {
                                                data.Add((dbReader.IsDBNull(i)) ? string.Empty : dbReader[i].ToString());
                                            }

                                            // Same test as for the first row, written as one
                                            // condition: keep the row unless filtering applies and
                                            // the scope is above OutsideScope.
                                            if (!mustFilterForRFIDAppOnly || !filterRecordFoundInBelongsToScope(ref data, dbRecordFieldOrder.Parm_Field8))
                                            {
                                                csvWriter.WriteRow(data);
                                                TotalExportedRecords++;
                                            }
                                        }
                                    }
                                    // Set after the reader finishes, and also when the query
                                    // returned no rows.
                                    dbExecutionStatus = true;
                                }
                            }
                            catch (SqlCeException errorExp)
                            {
                                if (mDbProperties.LogErrors)
                                {
                                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                        "PreloadedList.ExportToCVS", errorExp.ToString());
                                    // ErrorMessage is set only when LogErrors is on; otherwise the
                                    // caller gets false and its ErrorMessage unchanged.
                                    ErrorMessage = string.Format("A general error occurred - {0}", errorExp.Message);
                                }
                            }
                            catch (Exception generalExp)
                            {
                                if (mDbProperties.LogErrors)
                                {
                                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                        "PreloadedList.ExportToCVS", generalExp.ToString());
                                    ErrorMessage = string.Format("A general error occurred - {0}", generalExp.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception genExp)
            {
                // Handles what escapes the inner block, including failures from creating or
                // disposing the CSV writer.
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.ExportToCVS", genExp.ToString());
                    ErrorMessage = string.Format("A general error occurred - {0}", genExp.Message);
                }
            }

            return dbExecutionStatus;
        }

        /// <summary>
        /// Only builds an importer agent; reading the file is left to PreloadListImporterAgent. The
        /// card-user category needs the active districts and gets null when there are none or their
        /// query failed, with ErrorMessage saying why (a query error only when LogErrors is on).
        /// Missing paths throw ArgumentNullException before anything else.
        /// </summary>
        public PreloadListImporterAgent ImportFromCvs(string CsvFilePath, short PreloadedCategoryID, ref string ErrorMessage,
            string FileHeaderToValidate = null)
        {
            if (string.IsNullOrEmpty(CsvFilePath))
            {
                throw new ArgumentNullException("CsvFilePath", "CsvFilePath can not be null");
            }

            var CsvFileInfo = new FileInfo(CsvFilePath);
            if (!CsvFileInfo.Exists)
            {
                throw new ArgumentNullException("CsvFilePath", "SpecifiedCsvfile does not exists");
            }

            // Every category except card users gets an agent with no district list.
            if (PreloadedCategoryID != RFID_USER_CATEGORY_ID)
            {
                return new PreloadListImporterAgent(CsvFilePath, PreloadedCategoryID,
                    mDbProperties.LogFileName, FileHeaderToValidate, null);
            }
            else
            {
                // queryDistrictsList never returns null, so its Length can be read directly.
                var districts = queryDistrictsList(ref ErrorMessage);
                if (districts.Length > 0)
                {
                    return new PreloadListImporterAgent(CsvFilePath, PreloadedCategoryID,
                         mDbProperties.LogFileName, FileHeaderToValidate, districts);
                }

            }

            return null;
        }

        # region private operations
        /// <summary>
        /// Writes a new record and adds its name to the loaded list. Records up to
        /// STUDENT_CATEGORY_ID are first checked for a clashing unique ID among active rows. Then,
        /// in one transaction, an ID is reserved for the day, the day's slot row is filled or a row
        /// inserted, and the transaction committed. A lock timeout makes it reserve an ID from one
        /// day further back and try again; other errors are logged and rethrown.
        /// </summary>
        private bool saveAndAddPrelodedRecordToDB(PreloadedRecord PreloadedRecordObj, string LocationID, out int newItemIndexInList) 
        {
            bool retVal = false;
            newItemIndexInList = -1;    // set it as an invalid index value

            short searchByEntryID;
            using (var dbCesqlConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                byte attemptsCount = 0;
                byte lastAttemptsCount;
                string uniqueIDTypeName;

                try
                {
                    dbCesqlConn.Open();

                    // Within the check, StaffUsersDB is tested in RFIDUsers by RFCardID and every
                    // other category in PreloadedStudents by StudentID, so a record reaching the
                    // else branch must be a PreloadedStudent or the cast throws.
                    if (PreloadedRecordObj.CategoryID <= STUDENT_CATEGORY_ID)
                    {
                        if (isDuplicateAndUniqueField(dbCesqlConn, PreloadedRecordObj, out uniqueIDTypeName))
                        {
                            throw new ArgumentException("The Visitor's Information provided already exists, as it mathes the " + uniqueIDTypeName);
                        }
                    }
                }
                catch (SqlCeException dbExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.saveAndAddPrelodedRecordToDB",
                            dbExp.ToString());
                    }
                    throw;
                }
                catch (Exception dbExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.saveAndAddPrelodedRecordToDB",
                            dbExp.ToString());
                    }
                    throw;
                }

                // The transaction starts only after the duplicate check, which ran outside it.
                using (var dbCesqlTrans = dbCesqlConn.BeginTransaction())
                {
                    // Each pass that finds the day's sequence past the ceiling raises
                    // attemptsCount, and the next pass looks one day further back; forming an ID
                    // resets it to 0 and ends the loop. Example: today's sequence is past the
                    // ceiling, so attemptsCount becomes 1; the next pass tries the day before,
                    // finds room and returns to 0.
                    do // Attempts get a empty Preloaded Record ID for this Visitor Record
                    {
                        // Records the day offset that produced the final ID, so the timeout
                        // handler below can continue one day further back.
                        lastAttemptsCount = attemptsCount;
                        PreloadedRecordObj.ID = reserveAvailablePreloadedID(dbCesqlConn, PreloadedRecordObj.CategoryID, LocationID, dbCesqlTrans, ref attemptsCount, out searchByEntryID);
                    }
                    while (attemptsCount > 0);

                    // The new state is written into the row together with the record's values.
                    PreloadedRecordObj.SyncState = (byte)SettingSyncState.NewRecToCloud;

                    using (SqlCeCommand dbCesqlCmd = new SqlCeCommand(getSqlQuery_UpdateRecord(PreloadedRecordObj.CategoryID), 
                        dbCesqlConn, dbCesqlTrans))
                    {
                        dbCesqlCmd.CommandType = CommandType.Text;

                        // Parameters are added once; the loop only rewrites their values, so a
                        // retry after a timeout reuses them with the newly reserved ID.
                        SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_UpdateRecordCmd
                            = getSqlQueryForUpdateRecordParameters_SaveToCloud(dbCesqlCmd, PreloadedRecordObj.CategoryID);

                        while (true)
                        {
                            try
                            {
                                // A closed connection is reopened before every attempt.
                                if (dbCesqlConn.State == ConnectionState.Closed)
                                {
                                    dbCesqlConn.Open();
                                }

                                // searchByEntryID is the day number that the slot rows of that day
                                // hold in Active, so the update touches only a slot of that day
                                // with this EntryID; Active then becomes true.
                                assembleInfoForSqlCmdSetParamValues(dbCesqlCmd, PreloadedRecordObj,
                                    searchByEntryID, parmsOrdinal_UpdateRecordCmd, true);

                                bool execResult;
                                updateSlotOrInsert(dbCesqlCmd, PreloadedRecordObj.CategoryID, out execResult);
                                // Nothing written: the transaction is left uncommitted and the
                                // save is reported as failed.
                                if (!execResult)
                                    return retVal;

                                // With no list loaded, newItemIndexInList stays -1.
                                if (mPreloadedDataList != null)
                                {
                                    int index = 0;
                                    PreloadedData newPreloadedData = new PreloadedData(0, PreloadedRecordObj.ID, getDisplayName(PreloadedRecordObj));
                                    index = mPreloadedDataList.BinarySearch(newPreloadedData, preloadedDataComparer);
                                    if (index < 0)
                                    {
                                        newItemIndexInList = ~index;
                                    }
                                    else
                                    {
                                        newItemIndexInList = index;
                                    }
                                    newPreloadedData.Index = (short)newItemIndexInList;
                                    mPreloadedDataList.Insert(newItemIndexInList, newPreloadedData);
                                    mFilterWasChanged = true;
                                    if (newItemIndexInList < (mPreloadedDataList.Count - 1))
                                    {
                                        for (int i = newItemIndexInList + 1; i < mPreloadedDataList.Count; i++)
                                        {
                                            mPreloadedDataList[i].Index++;
                                        }
                                    }
                                }
                                // Leaves the retry loop; reached only after a row was written.
                                break;
                            }
                            catch (SqlCeException dbExp)
                            {
                                const int timeOutErrorCode = 25016;
                                if (dbExp.NativeError == timeOutErrorCode)
                                {
                                    // lock timeout - reserve an ID from the next available day
                                    attemptsCount = lastAttemptsCount;
                                    // Example: the failed ID came from the stored day (offset 0),
                                    // so the next reservation starts at offset 1, the day before;
                                    // after a failure at offset 2 it starts at 3.
                                    attemptsCount++;
                                    do
                                    {
                                        lastAttemptsCount = attemptsCount;
                                        PreloadedRecordObj.ID = reserveAvailablePreloadedID(dbCesqlConn, PreloadedRecordObj.CategoryID, LocationID, dbCesqlTrans, ref attemptsCount, out searchByEntryID);
                                    }
                                    while (attemptsCount > 0);
                                }
                                else
                                {
                                    if (mDbProperties.LogErrors)
                                    {
                                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                            "PreloadedList.saveAndAddPrelodedRecordToDB",
                                            dbExp.ToString());
                                    }
                                    // The transaction is left uncommitted, so disposing it also
                                    // discards the sequence counter raised while reserving the ID.
                                    throw;
                                }
                            }
                            catch (Exception dbExp)
                            {
                                if (mDbProperties.LogErrors)
                                {
                                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                        "PreloadedList.saveAndAddPrelodedRecordToDB",
                                        dbExp.ToString());
                                }
                                throw;
                            }
                        }
                    }

                    // Commits the counter change and the written row together.
                    dbCesqlTrans.Commit();
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks up reader column positions by name, so SELECT column order does not matter, but
        /// every named column must be present or GetOrdinal throws. setCustomUserLogicFields true
        /// is export mode: EntryID, SyncState and Active are not looked up, and LabelTypeID or
        /// CategoryID are set to 0 instead of read.
        /// </summary>
        private SqlCEParametersOrdinals_SaveToCloud getRecordFieldNameOrdinals(SqlCeDataReader sqlCEReader, short PreloadedCategoryID, bool setCustomUserLogicFields = false)
        {
            SqlCEParametersOrdinals_SaveToCloud res;
            res = new SqlCEParametersOrdinals_SaveToCloud();

            if (!setCustomUserLogicFields)
            {
                res.Parm_ID = sqlCEReader.GetOrdinal("EntryID");
                res.Parm_SyncState = sqlCEReader.GetOrdinal("SyncState");
                res.Parm_Active = sqlCEReader.GetOrdinal("Active");
            }

            res.Parm_FirstName = sqlCEReader.GetOrdinal("FirstName");
            res.Parm_MiddleName = sqlCEReader.GetOrdinal("MiddleName");
            res.Parm_LastName = sqlCEReader.GetOrdinal("LastName");
            res.Parm_Field1 = sqlCEReader.GetOrdinal("Field1");
            res.Parm_Field2 = sqlCEReader.GetOrdinal("Field2");
            res.Parm_Field3 = sqlCEReader.GetOrdinal("Field3");
            res.Parm_Field4 = sqlCEReader.GetOrdinal("Field4");
            res.Parm_Field5 = sqlCEReader.GetOrdinal("Field5");
            res.Parm_Field6 = sqlCEReader.GetOrdinal("Field6");
            res.Parm_Field7 = sqlCEReader.GetOrdinal("Field7");
            res.Parm_Field8 = sqlCEReader.GetOrdinal("Field8");

            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StudentsDB:
                    res.Parm_StudentID = sqlCEReader.GetOrdinal("StudentID");
                    break;
                case (short)SettingRecordType.StaffUsersDB:
                    // In export mode LabelTypeID gets position 0; ExportToCsv reads only
                    // Parm_Field8 from this struct.
                    res.Parm_LabelTypeID = setCustomUserLogicFields ? 0 : sqlCEReader.GetOrdinal("LabelTypeID");
                    res.Parm_RFCardID = sqlCEReader.GetOrdinal("RFCardID");
                    break;
                default:
                    res.Parm_CategoryID = setCustomUserLogicFields ? 0 : sqlCEReader.GetOrdinal("CategoryID");
                    break;
            }

            return res;
        }

        /// <summary>
        /// Adds the parameters of the set-active update in a fixed order and records each position:
        /// names at 0 to 2, Field1 to Field8 at 3 to 10, SyncState at 11, the category's own
        /// columns from 12 and EntryID last. Parm_Active and Parm_SearchByEntryID are not added and
        /// stay 0, so this layout pairs with the four-argument value helper, which never sets them.
        /// The SQL binds parameters by name, so their order only matters for these positions.
        /// </summary>
        private SqlCEParametersOrdinals_SaveToCloud getSqlQueryForUpdateRecordParameters_SaveImportedRecords(SqlCeCommand dbUpdateCmd, int PreloadedCategoryID)
        {
            try
            {
                SqlCEParametersOrdinals_SaveToCloud sqlQParmOrder = new SqlCEParametersOrdinals_SaveToCloud();

                SqlCeParameter dbprmp;
                SqlCeParameter dbprma;

                // values indep on category
                dbprmp = dbUpdateCmd.Parameters.Add("Parm_FirstName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_FirstName = 0;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_MiddleName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_MiddleName = 1;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_LastName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_LastName = 2;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field1", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field1 = 3;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field2", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field2 = 4;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field3", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field3 = 5;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field4", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field4 = 6;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field5", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field5 = 7;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field6", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field6 = 8;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field7", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field7 = 9;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field8", SqlDbType.NVarChar, 70);
                sqlQParmOrder.Parm_Field8 = 10;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_SyncState", SqlDbType.TinyInt);
                sqlQParmOrder.Parm_SyncState = 11;

                switch (PreloadedCategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        dbprmp = dbUpdateCmd.Parameters.Add("Parm_LabelTypeID", SqlDbType.TinyInt);
                        sqlQParmOrder.Parm_LabelTypeID = 12;

                        var tt = dbUpdateCmd.Parameters.Add("Parm_RFCardID", SqlDbType.NVarChar, 25);
                        sqlQParmOrder.Parm_RFCardID = 13;
                        break;
                    case (short)SettingRecordType.StudentsDB:
                        dbprmp = dbUpdateCmd.Parameters.Add("Parm_StudentID", SqlDbType.NVarChar, 25);
                        sqlQParmOrder.Parm_StudentID = 12;
                        break;
                    default:
                        var tp = dbUpdateCmd.Parameters.Add("Parm_CategoryID", SqlDbType.SmallInt);
                        sqlQParmOrder.Parm_CategoryID = 12;
                        break;
                }

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_EntryID", SqlDbType.Int);
                // EntryID's position comes from the count: 13 for students and other lists, which
                // add one parameter at 12, and 14 for card users, which add two.
                sqlQParmOrder.Parm_ID = dbUpdateCmd.Parameters.Count - 1;

                return sqlQParmOrder;
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveImportedRecords",
                        errorExp.ToString());
                }
                throw;
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveImportedRecords",
                        generalExp.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Positions: SyncState at 0, CategoryID at 1 when the category is above StudentsDB, and
        /// EntryID last, at 2 in that case and 1 otherwise.
        /// assembleInfoForSqlCmdSetParamValues_OneParm sets CategoryID under the same test, so both
        /// must keep the same condition.
        /// </summary>
        private SqlCEParametersOrdinals_SaveAndAddToCloud getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud(SqlCeCommand dbUpdateCmd, int PreloadedCategoryID)
        {
            try
            {
                SqlCEParametersOrdinals_SaveAndAddToCloud sqlQParmOrder = new SqlCEParametersOrdinals_SaveAndAddToCloud();

                dbUpdateCmd.Parameters.Add("Parm_SyncState", SqlDbType.TinyInt);
                sqlQParmOrder.Parm_SyncState = 0;

                if (PreloadedCategoryID > (short)SettingRecordType.StudentsDB)
                {
                    dbUpdateCmd.Parameters.Add("Parm_CategoryID", SqlDbType.Int);
                    sqlQParmOrder.Parm_CategoryID = 1;
                }

                dbUpdateCmd.Parameters.Add("Parm_EntryID", SqlDbType.Int);
                sqlQParmOrder.Parm_ID = dbUpdateCmd.Parameters.Count - 1;

                return sqlQParmOrder;
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud",
                        errorExp.ToString());
                }
                throw;
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud",
                        generalExp.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Layout shared by the slot update and the fallback insert: EntryID 0, names 1 to 3,
        /// Field1 to Field8 at 4 to 11, SyncState 12, Active 13, SearchByEntryID 14 and the
        /// category's columns from 15. It pairs with the five-argument value helper, which fills
        /// Active and SearchByEntryID.
        /// </summary>
        private SqlCEParametersOrdinals_SaveToCloud getSqlQueryForUpdateRecordParameters_SaveToCloud(SqlCeCommand dbUpdateCmd, int PreloadedCategoryID)
        {
            try
            {
                SqlCEParametersOrdinals_SaveToCloud sqlQParmOrder = new SqlCEParametersOrdinals_SaveToCloud();

                SqlCeParameter dbprmp;
                SqlCeParameter dbprma;

                // values indep on category
                dbprmp = dbUpdateCmd.Parameters.Add("Parm_EntryID", SqlDbType.Int);
                sqlQParmOrder.Parm_ID = 0;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_FirstName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_FirstName = 1;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_MiddleName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_MiddleName = 2;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_LastName", SqlDbType.NVarChar, 25);
                sqlQParmOrder.Parm_LastName = 3;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field1", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field1 = 4;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field2", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field2 = 5;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field3", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field3 = 6;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field4", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field4 = 7;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field5", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field5 = 8;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field6", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field6 = 9;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field7", SqlDbType.NVarChar, 50);
                sqlQParmOrder.Parm_Field7 = 10;

                dbprma = dbUpdateCmd.Parameters.Add("Parm_Field8", SqlDbType.NVarChar, 70);
                sqlQParmOrder.Parm_Field8 = 11;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_SyncState", SqlDbType.TinyInt);
                sqlQParmOrder.Parm_SyncState = 12;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_Active", SqlDbType.Bit);
                sqlQParmOrder.Parm_Active = 13;

                dbprmp = dbUpdateCmd.Parameters.Add("Parm_SearchByEntryID", SqlDbType.SmallInt);
                sqlQParmOrder.Parm_SearchByEntryID = 14;

                switch (PreloadedCategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        dbprmp = dbUpdateCmd.Parameters.Add("Parm_LabelTypeID", SqlDbType.TinyInt);
                        sqlQParmOrder.Parm_LabelTypeID = 15;

                        var tt = dbUpdateCmd.Parameters.Add("Parm_RFCardID", SqlDbType.NVarChar, 25);
                        sqlQParmOrder.Parm_RFCardID = 16;
                        break;
                    case (short)SettingRecordType.StudentsDB:
                        dbprmp = dbUpdateCmd.Parameters.Add("Parm_StudentID", SqlDbType.NVarChar, 25);
                        sqlQParmOrder.Parm_StudentID = 15;
                        break;
                    default:
                        var tp = dbUpdateCmd.Parameters.Add("Parm_CategoryID", SqlDbType.SmallInt);
                        sqlQParmOrder.Parm_CategoryID = 15;
                        break;
                }

                return sqlQParmOrder;
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveToCloud",
                        errorExp.ToString());
                }
                throw;
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.getSqlQueryForUpdateRecordParameters_SaveToCloud",
                        generalExp.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Reserves a sequence for a day and builds the record ID from it. On attempt 0, a stored
        /// processing day before today starts a new day, and otherwise the category's counter in
        /// Settings goes up by one. Later attempts take the day NumOfAttemptsMade days before the
        /// stored one and count its slot rows. A sequence over the ceiling raises NumOfAttemptsMade
        /// and returns 0 so the caller retries; otherwise the count is reset and the ID returned.
        /// </summary>
        private int reserveAvailablePreloadedID(SqlCeConnection CesqlConn, short PreloadedCategoryID, string LocationID,
            SqlCeTransaction CesqlTrans, ref byte NumOfAttemptsMade, out short searchByEntryID)
        {
            DateTime today = DateTime.Today;
            DateTime processingDate = DateTime.MinValue;
            short dailySequence = 0;
            int availablePreloadedID = 0;
            int idSign = 1;
            searchByEntryID = 0;

            try
            {
                using (SqlCeCommand dbCesqlCmd = new SqlCeCommand(
                    "SELECT [SettingValue] FROM [buildings-locations].[system-settings].[Settings] WHERE [SettingName] = @Parm_SettingName",
                    CesqlConn, CesqlTrans))
                {
                    dbCesqlCmd.CommandType = CommandType.Text;
                    // The setting key is the enum member's name. The helpers below reuse this
                    // command and its parameter at index 0, so it must stay the first parameter.
                    dbCesqlCmd.Parameters.Add("Parm_SettingName", SqlDbType.NVarChar, 50).Value = SQLParserParts.CurrentProcessingDate.ToString();

                    object processingDateValue = dbCesqlCmd.ExecuteScalar();
                    // With no such setting dailySequence stays 0, which ends in the
                    // ApplicationException below.
                    if (processingDateValue != null)
                    {
                        // A NULL stored date reads as DateTime.MinValue, which is before today, so
                        // a first attempt then starts a new day.
                        processingDate = (processingDateValue != DBNull.Value) ? Convert.ToDateTime(processingDateValue) : DateTime.MinValue;

                        if (NumOfAttemptsMade == 0)
                        {
                            if (processingDate.Date < today)
                            {
                                dailySequence = startNewProcessingDay(today, dbCesqlCmd);
                                processingDate = today;
                            }
                            else
                            {
                                dailySequence = getNextDailySequence(PreloadedCategoryID, dbCesqlCmd);
                            }
                        }
                        else
                        {
                            // Counts back from the stored day, not from today. Example: stored day
                            // D and NumOfAttemptsMade 2 give D minus 2 days.
                            processingDate = processingDate.AddDays(-NumOfAttemptsMade);
                            dailySequence = getDailySequenceForDay(processingDate, PreloadedCategoryID, dbCesqlCmd);
                        }
                    }
                }
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.reserveAvailablePreloadedID",
                        errorExp.ToString());
                }
                throw;
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.reserveAvailablePreloadedID",
                        generalExp.ToString());
                }
                throw;
            }

            // 0 means no sequence was obtained, for example when a setting row is missing.
            if (dailySequence == 0)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.reserveAvailablePreloadedID",
                        "No daily sequence available - today: " + today.ToShortDateString() + ", processing date: " + processingDate.ToShortDateString());
                }
                throw new ApplicationException("Unable to allocate an empty record! Cannot continue processing new Visitor");
            }
            else if (dailySequence > FIRST_DAY_POINTER_VAULE_ADJUSTMENT_FACTOR)
            {
                // Up to 100 earlier days are tried; when the day 100 days back is also over the
                // ceiling, the method throws.
                if (NumOfAttemptsMade < 100)
                {
                    NumOfAttemptsMade++;
                }
                else
                {
                    throw new ApplicationException("Unable to allocate an empty record after too many attempts! Cannot continue processing new Visitor");
                }
            }
            else
            {
                // Resetting to 0 ends the caller's do-while loop.
                NumOfAttemptsMade = 0;

                // Day numbers above 32767 are reduced by it and make the ID negative. Example: day
                // 32800 gives searchByEntryID 33 and idSign -1.
                int daysSinceBaseDate = getDaysSinceBaseDate(processingDate);
                if (daysSinceBaseDate > MAX_SUPPORTED_PRELOADED_NAMES)
                {
                    searchByEntryID = (short)(daysSinceBaseDate - MAX_SUPPORTED_PRELOADED_NAMES);
                    idSign = -1;
                }
                else
                {
                    searchByEntryID = (short)daysSinceBaseDate;
                }

                // Digits are the first letter's offset from 'A', three digits of sequence and five
                // of day number. Example: LocationID "C", sequence 7 and day 4300 give "2" + "007"
                // + "04300" = 200704300; for "A" the leading 0 disappears in Convert.ToInt32. An
                // empty LocationID throws, and a first character from 'W' on, including any
                // lower-case letter, makes the number exceed int range, so Convert.ToInt32 throws
                // OverflowException.
                availablePreloadedID = Convert.ToInt32(string.Format("{0}{1:000}{2:00000}",
                    (byte)LocationID[0] - 65, dailySequence, Math.Abs(searchByEntryID))) * idSign;
            }

            return availablePreloadedID;
        }

        /// <summary>
        /// Reads the category's last sequence from Settings, writes it back raised by one and
        /// returns the new value; returns 0 when the setting row is missing. Both statements run on
        /// the caller's transaction, so a rollback restores the counter.
        /// </summary>
        private static short getNextDailySequence(short PreloadedCategoryID, SqlCeCommand dbCesqlCmd)
        {
            short nextSequence = 0;
            dbCesqlCmd.CommandText =
                "SELECT [SettingValue] FROM [buildings-locations].[system-settings].[Settings] WHERE [SettingName] = @Parm_SettingName";

            string settingName;
            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    settingName = SQLParserParts.LastRFIDDailySequence.ToString();
                    break;
                case (short)SettingRecordType.StudentsDB:
                    settingName = SQLParserParts.LastStudentDailySequence.ToString();
                    break;
                default:
                    settingName = SQLParserParts.LastOtherDailySequence.ToString();
                    break;
            }

            dbCesqlCmd.Parameters[0].Value = settingName;
            object lastSequence = dbCesqlCmd.ExecuteScalar();
            if (lastSequence != null)
            {
                short sequence = Convert.ToInt16(lastSequence);
                sequence++;

                // The new value goes into the SQL text as a literal, while the setting name stays
                // a parameter.
                dbCesqlCmd.CommandText =
                    "UPDATE [buildings-locations].[system-settings].[Settings] SET [SettingValue] = '" + sequence.ToString() + "' WHERE [SettingName] = @Parm_SettingName";
                dbCesqlCmd.ExecuteNonQuery();

                nextSequence = sequence;
            }

            return nextSequence;
        }

        /// <summary>
        /// Moves the stored processing day to today and sets all three category counters to 1, then
        /// returns 1 for the record that starts the day. Example: after a student starts the day,
        /// the next student and the first card user of that day both get 2 from
        /// getNextDailySequence. Parameter 0 still names CurrentProcessingDate for the first
        /// update, which is why that update needs no new value.
        /// </summary>
        private static short startNewProcessingDay(DateTime today, SqlCeCommand dbCesqlCmd)
        {
            dbCesqlCmd.CommandText =
                "UPDATE [buildings-locations].[system-settings].[Settings] SET [SettingValue] = '" + today.ToShortDateString() + "' WHERE [SettingName] = @Parm_SettingName";
            dbCesqlCmd.ExecuteNonQuery();

            dbCesqlCmd.CommandText =
                "UPDATE [buildings-locations].[system-settings].[Settings] SET [SettingValue] = '1' WHERE [SettingName] = @Parm_SettingName";

            dbCesqlCmd.Parameters[0].Value = SQLParserParts.LastOtherDailySequence.ToString();
            dbCesqlCmd.ExecuteNonQuery();

            dbCesqlCmd.Parameters[0].Value = SQLParserParts.LastRFIDDailySequence.ToString();
            dbCesqlCmd.ExecuteNonQuery();

            dbCesqlCmd.Parameters[0].Value = SQLParserParts.LastStudentDailySequence.ToString();
            dbCesqlCmd.ExecuteNonQuery();

            return 1;
        }

        /// <summary>
        /// No counter is kept for past days, so the sequence is the count of rows whose Active
        /// holds that day's number, plus one. Example: three rows with Active = 4300 give sequence
        /// 4. The day-number wrap matches reserveAvailablePreloadedID, so the two must stay in
        /// step.
        /// </summary>
        private static short getDailySequenceForDay(DateTime processingDate, short PreloadedCategoryID, SqlCeCommand dbCesqlCmd)
        {
            short dailySequence = 0;
            int daysSinceBaseDate = getDaysSinceBaseDate(processingDate);

            short searchByEntryID;
            if (daysSinceBaseDate > MAX_SUPPORTED_PRELOADED_NAMES)
            {
                searchByEntryID = (short)(daysSinceBaseDate - MAX_SUPPORTED_PRELOADED_NAMES);
            }
            else
            {
                searchByEntryID = (short)daysSinceBaseDate;
            }

            string tableName;
            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    tableName = PreloadedList.RFID_USERS_TABLE_NAME;
                    break;
                case (short)SettingRecordType.StudentsDB:
                    tableName = PreloadedList.PRELOADED_STUDENTS_TABLE_NAME;
                    break;
                default:
                    tableName = PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME;
                    break;
            }

            // COUNT(*) + 1 is never below 1, so a past day always yields a sequence; the caller's
            // zero check concerns only the other paths.
            dbCesqlCmd.CommandText = string.Format(
                "SELECT COUNT(*) + 1 FROM [buildings-locations].[preloaded-data].[{0}] WHERE [Active] = {1}",
                tableName, searchByEntryID);

            object sequenceValue = dbCesqlCmd.ExecuteScalar();
            if (sequenceValue != null)
            {
                dailySequence = Convert.ToInt16(sequenceValue);
            }

            return dailySequence;
        }

        /// <summary>
        /// Whole days from a fixed base date. The dates passed here carry no time of day, so the
        /// difference is already whole before Convert.ToInt32 rounds it. Earlier dates give
        /// negative numbers.
        /// </summary>
        private static int getDaysSinceBaseDate(DateTime date)
        {
            return Convert.ToInt32((date - new DateTime(2013, 10, 1)).TotalDays);
        }

        /// <summary>
        /// Overwrites a stored row by EntryID, sets it active and, unless skipBackupToCloud is
        /// true, keeps the in-memory list in step. Records up to StudentsDB first have their
        /// StudentID or RFCardID checked against other active rows, and a clash throws. When the
        /// update touches no row, the earlier SyncState is put back and false returned. When the
        /// update throws, the error is logged, false returned and the new SyncState stays on the
        /// object.
        /// </summary>
        private bool saveRecordToCloud(PreloadedRecord preloadedRecord, ref int updatedItemIndexInList, bool skipBackupToCloud = false)
        {
            bool retVal = false;

            // The state is set before assembling parameters because the helper reads SyncState
            // from the record. It is kept so it can be restored on failure. A record the cloud has
            // not had yet stays new.
            var holdIt = preloadedRecord.SyncState;
            preloadedRecord.SyncState = (byte)(holdIt == (byte)SettingSyncState.NewRecToCloud || holdIt == (byte)SettingSyncState.NewRecWUpdateToCloud
                ? SettingSyncState.NewRecWUpdateToCloud : SettingSyncState.UpdateToCloud);
            using (SqlCeConnection dbCesqlConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                try
                {
                    dbCesqlConn.Open();

                    // The duplicate check runs outside any transaction, and its errors are logged
                    // and rethrown, unlike errors from the write below.
                    if (preloadedRecord.CategoryID <= (short)SettingRecordType.StudentsDB)
                    {
                        string uniqueIDTypeName;
                        if (isDuplicateAndUniqueField(dbCesqlConn, preloadedRecord, out uniqueIDTypeName))
                        {
                            throw new ArgumentException("The Visitor's Information provided already exists, as it mathes the " + uniqueIDTypeName);
                        }
                    }
                }
                catch (SqlCeException dbExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.saveRecordToCloud",
                            dbExp.ToString());
                    }
                    throw;
                }
                catch (Exception dbExp)
                {
                    if (mDbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                            "PreloadedList.saveRecordToCloud",
                            dbExp.ToString());
                    }
                    throw;
                }

                using (SqlCeCommand dbCesqlCmd = new SqlCeCommand(getSqlQuery_SetRecordsToActiveInCloud(preloadedRecord.CategoryID), dbCesqlConn))
                {
                    dbCesqlCmd.CommandType = CommandType.Text;

                    SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_UpdateRecordCmd
                        = getSqlQueryForUpdateRecordParameters_SaveImportedRecords(dbCesqlCmd, preloadedRecord.CategoryID);

                    // checkfilterForRFIDScopeType true makes card-user records carry their
                    // ScopeType in front of Field8.
                    assembleInfoForSqlCmdSetParamValues(dbCesqlCmd, preloadedRecord, parmsOrdinal_UpdateRecordCmd, true);

                    try
                    {
                        if (dbCesqlConn.State == ConnectionState.Closed)
                        {
                            dbCesqlConn.Open();
                        }
                        // Affects no rows when no row has this EntryID; a missing row is not
                        // inserted here.
                        retVal = dbCesqlCmd.ExecuteNonQuery() > 0;

                        if (retVal && !skipBackupToCloud)   // update succeded, now lets update program's storage (the in memory list)
                        {
                            // Rows shown in inactive mode become active through this save, so they
                            // leave the list and the rest are renumbered.
                            if (mLoadInactiveRecordsOnly)
                            {
                                if (mPreloadedDataList.Count > 0)
                                {
                                    var removedCount = mPreloadedDataList.RemoveAll(p => p.ID == preloadedRecord.ID);
                                    for (int i = 0; i < mPreloadedDataList.Count; i++)
                                        mPreloadedDataList[i].Index = (short)i;
                                    mFilterWasChanged = true;
                                }
                            }
                            else
                            {
                                // A record whose ID is not in the list leaves the list unchanged.
                                var itemInListToBeUpdated = mPreloadedDataList.FirstOrDefault(p => p.ID == preloadedRecord.ID);

                                if (itemInListToBeUpdated != null)
                                {
                                    // Built in the loaded format, so it compares against, and
                                    // sorts among, the strings the list query produced.
                                    string name = getDisplayName(preloadedRecord);

                                    // A change in letter case only keeps the entry in place and
                                    // takes the new spelling; any other change moves it. Example:
                                    // "smith, ann <LF>" becoming "Smith, Ann <LF>" stays where it
                                    // is.
                                    if (String.Equals(itemInListToBeUpdated.FullName, name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        itemInListToBeUpdated.FullName = name;
                                    }
                                    else
                                    {
                                        int index = 0;
                                        // Removal shifts later items left, and their Index follows.
                                        // Those values are then raised again from the insertion
                                        // point onward.
                                        int removedCount = mPreloadedDataList.RemoveAll(p => p.ID == preloadedRecord.ID);
                                        for (int i = 0; i < mPreloadedDataList.Count; i++)
                                            mPreloadedDataList[i].Index = (short)i;
                                        PreloadedData newPreloadedData = new PreloadedData(0, preloadedRecord.ID, name);
                                        index = mPreloadedDataList.BinarySearch(newPreloadedData, preloadedDataComparer);
                                        if (index < 0)
                                        {
                                            updatedItemIndexInList = ~index;
                                        }
                                        else
                                        {
                                            updatedItemIndexInList = index;
                                        }
                                        newPreloadedData.Index = (short)updatedItemIndexInList;
                                        mPreloadedDataList.Insert(updatedItemIndexInList, newPreloadedData);
                                        mFilterWasChanged = true;
                                        if (updatedItemIndexInList < (mPreloadedDataList.Count - 1))
                                        {
                                            for (int i = updatedItemIndexInList + 1; i < mPreloadedDataList.Count; i++)
                                            {
                                                mPreloadedDataList[i].Index++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (!retVal)
                        {
                            preloadedRecord.SyncState = holdIt;
                        }
                    }
                    catch (SqlCeException dbExp)
                    {
                        // Errors from the update are logged and not rethrown; retVal stays false.
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.saveRecordToCloud",
                                dbExp.ToString());
                        }
                    }
                    catch (Exception dbExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.saveRecordToCloud",
                                dbExp.ToString());
                        }
                    }
                }
            }
            return retVal;
        }

        // set the value for edditable fields that share the same name in SqlCeCommand object parameter list
        private void assembleInfoForSqlCmdSetParamValues(SqlCeCommand sqlCeCmd, PreloadedRecord preloadedRecord, 
            short recordScopeType, SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_UpdateRecord, 
            bool wantToUpdateSyncState = true)
        {
            // Fills the slot-update layout: EntryID, all names and fields, SyncState, Active from
            // wantToUpdateSyncState and the slot day from recordScopeType. Empty strings become
            // DBNull, but FirstName is passed as it is. Field8 is written unchanged, with no scope
            // encoding. Errors are logged and swallowed, so a bad position leaves the command
            // partly filled.
            try
            {
                # region for records regardless of category
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_ID].Value = preloadedRecord.ID;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_FirstName].Value = preloadedRecord.FirstName;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_MiddleName].Value = (!String.IsNullOrEmpty(preloadedRecord.MiddleName)) ? preloadedRecord.MiddleName : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_LastName].Value = (!String.IsNullOrEmpty(preloadedRecord.LastName)) ? preloadedRecord.LastName : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field1].Value = (!String.IsNullOrEmpty(preloadedRecord.Field1)) ? preloadedRecord.Field1 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field2].Value = (!String.IsNullOrEmpty(preloadedRecord.Field2)) ? preloadedRecord.Field2 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field3].Value = (!String.IsNullOrEmpty(preloadedRecord.Field3)) ? preloadedRecord.Field3 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field4].Value = (!String.IsNullOrEmpty(preloadedRecord.Field4)) ? preloadedRecord.Field4 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field5].Value = (!String.IsNullOrEmpty(preloadedRecord.Field5)) ? preloadedRecord.Field5 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field6].Value = (!String.IsNullOrEmpty(preloadedRecord.Field6)) ? preloadedRecord.Field6 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field7].Value = (!String.IsNullOrEmpty(preloadedRecord.Field7)) ? preloadedRecord.Field7 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value = (!String.IsNullOrEmpty(preloadedRecord.Field8)) ? preloadedRecord.Field8 : DBNull.Value;
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_SyncState].Value = preloadedRecord.SyncState;
                // Parm_Active is a Bit: true makes the written row active, while false, which
                // SetToSync uses for a record it could not delete, leaves it inactive.
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Active].Value = wantToUpdateSyncState;
                // The update's WHERE compares Active with this value, so 0 targets an inactive row
                // holding the EntryID and a day number targets that day's slot.
                sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_SearchByEntryID].Value = recordScopeType;
                #endregion

                switch (preloadedRecord.CategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        // A StaffUsersDB record that is not an RFIDUser fails this cast; the catch
                        // below logs it and the card parameters keep their previous values.
                        RFIDUser rfRecord = (RFIDUser)preloadedRecord;
                        sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_LabelTypeID].Value = rfRecord.LabelTypeID;
                        sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_RFCardID].Value =
                            (!String.IsNullOrEmpty(rfRecord.RFCardID)) ? rfRecord.RFCardID : DBNull.Value;

                        break;
                    case (short)SettingRecordType.StudentsDB:
                        string studentID = ((PreloadedStudent)preloadedRecord).StudentID;
                        sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_StudentID].Value =
                            (!String.IsNullOrEmpty(studentID)) ? studentID : DBNull.Value;

                        break;
                    default:
                        // Other lists share one table, so each row stores its CategoryID.
                        sqlCeCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_CategoryID].Value = preloadedRecord.CategoryID;

                        break;
                }
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues", 
                        errorExp.ToString());
                }
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues", 
                        generalExp.ToString());
                }
            }
        }

        private void assembleInfoForSqlCmdSetParamValues(SqlCeCommand sqlQueryCmd, PreloadedRecord preloadedRecord,
            SqlCEParametersOrdinals_SaveToCloud parmsOrdinal_UpdateRecord, bool checkfilterForRFIDScopeType = true)
        {
            // Fills the set-active layout, which has no Active or slot parameters. Unlike the
            // other overload, it may encode a card user's ScopeType into Field8, and it sets
            // EntryID last.
            try
            {
                # region for records regardless of category
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_FirstName].Value = preloadedRecord.FirstName;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_MiddleName].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.MiddleName)) ? preloadedRecord.MiddleName : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_LastName].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.LastName)) ? preloadedRecord.LastName : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field1].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field1)) ? preloadedRecord.Field1 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field2].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field2)) ? preloadedRecord.Field2 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field3].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field3)) ? preloadedRecord.Field3 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field4].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field4)) ? preloadedRecord.Field4 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field5].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field5)) ? preloadedRecord.Field5 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field6].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field6)) ? preloadedRecord.Field6 : DBNull.Value;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field7].Value =
                    (!String.IsNullOrEmpty(preloadedRecord.Field7)) ? preloadedRecord.Field7 : DBNull.Value;

                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_SyncState].Value = preloadedRecord.SyncState;
                #endregion

                switch (preloadedRecord.CategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        RFIDUser rfRecord = (RFIDUser)preloadedRecord;
                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_LabelTypeID].Value = rfRecord.LabelTypeID;
                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_RFCardID].Value =
                            (!String.IsNullOrEmpty(rfRecord.RFCardID)) ? rfRecord.RFCardID : DBNull.Value;

                        if (checkfilterForRFIDScopeType)
                        {
                            // Encoding examples: scope 2 with Field8 "Gym" gives "2,#Gym"; scope 2
                            // with no Field8 gives "2"; a scope at or below OutsideScope with
                            // "Gym" gives "#Gym". createRecordFromSqlReader and
                            // filterRecordFoundInBelongsToScope reverse this.
                            if (rfRecord.ScopeType > (byte)SettingScopeType.OutsideScope)
                            {
                                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value =
                                    (String.IsNullOrEmpty(preloadedRecord.Field8)) ? rfRecord.ScopeType.ToString() : rfRecord.ScopeType.ToString() + ",#" + preloadedRecord.Field8;
                            }
                            else  
                            {
                                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value =
                                    (!String.IsNullOrEmpty(preloadedRecord.Field8)) ? "#" + preloadedRecord.Field8 : DBNull.Value;
                            }
                        }
                        else
                        {
                            // SetToSync passes false, so records applied there keep their Field8
                            // exactly as given.
                            sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value =
                                (!String.IsNullOrEmpty(preloadedRecord.Field8)) ? preloadedRecord.Field8 : DBNull.Value;
                        }

                        break;
                    case (short)SettingRecordType.StudentsDB:
                        string studentID = ((PreloadedStudent)preloadedRecord).StudentID;

                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value =
                            (!String.IsNullOrEmpty(preloadedRecord.Field8)) ? preloadedRecord.Field8 : DBNull.Value;

                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_StudentID].Value =
                            (!String.IsNullOrEmpty(studentID)) ? studentID : DBNull.Value;
                        break;
                    default:
                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_Field8].Value =
                         (!String.IsNullOrEmpty(preloadedRecord.Field8)) ? preloadedRecord.Field8 : DBNull.Value;
                        sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_CategoryID].Value = preloadedRecord.CategoryID;

                        break;
                }

                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_ID].Value = preloadedRecord.ID;
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues (wth 3 params to switch value)",
                        errorExp.ToString());
                }
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues (wth 3 params to switch value)",
                        generalExp.ToString());
                }
            }
        }

        /// <summary>
        /// Fills the DELETE layout. CategoryID is set only above StudentsDB, the same test the
        /// layout builder uses to add it, so the two stay aligned.
        /// </summary>
        private void assembleInfoForSqlCmdSetParamValues_OneParm(SqlCeCommand sqlQueryCmd, 
            int PreloadedRecordID, int PreloadedCategoryID, byte SyncState, 
            SqlCEParametersOrdinals_SaveAndAddToCloud parmsOrdinal_UpdateRecord)
        {
            try
            {
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_ID].Value = PreloadedRecordID;
                sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_SyncState].Value = SyncState;

                if (PreloadedCategoryID > (short)SettingRecordType.StudentsDB)
                {
                    sqlQueryCmd.Parameters[parmsOrdinal_UpdateRecord.Parm_CategoryID].Value = PreloadedCategoryID;
                }
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues (wth 2 params)",
                        errorExp.ToString());
                }
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.SetSqlParmsValues (wth 2 params)",
                        generalExp.ToString());
                }
            }
        }

        /// <summary>
        /// Looks for a stored row like preloadedRecord and reports three things. It returns true
        /// when the first match has a different ID, and then copies that ID and its Active into
        /// preloadedRecord. isInBelongsToScope is false when the match is a card user with a scope
        /// above OutsideScope or lies in the 25000 to 30000 category range. thisRecordHasNoChanges
        /// is true when the match is in scope, active and Equals the record. No match returns
        /// false, in scope, with changes.
        /// </summary>
        private bool alreadyExists(PreloadedRecord preloadedRecord, out bool isInBelongsToScope, ref bool thisRecordHasNoChanges)
        {
            PreloadedRecord[] preloadedRecords = querySimilarRecord(preloadedRecord);
            isInBelongsToScope = true;
            thisRecordHasNoChanges = false;

            if (preloadedRecords != null)
            {
                if (preloadedRecords.Length > 0)
                {
                    // Only the first match counts, in the order the query returned the rows; the
                    // query has no ORDER BY.
                    PreloadedRecord otherPreloadedRecord = preloadedRecords[0];
                    int exitingMatchRecordID = otherPreloadedRecord.ID;
                    short exitingMatchRecordCatID = otherPreloadedRecord.CategoryID;

                    bool hasChangedNamePart = true;

                    if (exitingMatchRecordID == preloadedRecord.ID)  // not (always) a duplicate
                    {
                        hasChangedNamePart = false;
                    }
                    else  // but we need this pointer whether it is a duplicate or when we need to update (its NOT always a duplicate when trying to save a record)
                    {
                        preloadedRecord.ID = exitingMatchRecordID;
                        preloadedRecord.Active = otherPreloadedRecord.Active;
                    }

                    // A match with a negative category is cast to RFIDUser to read its ScopeType.
                    if (exitingMatchRecordCatID < 0)
                    {
                        isInBelongsToScope = (((RFIDUser)otherPreloadedRecord).ScopeType <= (byte)SettingScopeType.OutsideScope);
                    }
                    else if (exitingMatchRecordCatID >= PreloadedList.MIN_ID_NUMBER_FOR_VISITORS_PRELOADED_LIST &&
                        exitingMatchRecordCatID <= PreloadedList.MAX_ID_NUMBER_FOR_VISITORS_PRELOADED_LIST)
                    {
                        // Example: a match in category 25500 is out of scope, so create and update
                        // throw instead of saving.
                        isInBelongsToScope = false;
                    }

                    if (isInBelongsToScope)
                    {
                        // An inactive match always counts as changed, so create rewrites it and
                        // makes it active again.
                        if (otherPreloadedRecord.Active)
                        {
                            switch (preloadedRecord.CategoryID)
                            {
                                case (short)SettingRecordType.StaffUsersDB:
                                    thisRecordHasNoChanges = ((RFIDUser)preloadedRecord).Equals(otherPreloadedRecord);
                                    break;
                                case (short)SettingRecordType.StudentsDB:
                                    thisRecordHasNoChanges = ((PreloadedStudent)preloadedRecord).Equals(otherPreloadedRecord);
                                    break;
                                default:
                                    thisRecordHasNoChanges = preloadedRecord.Equals(otherPreloadedRecord);
                                    break;
                            }
                        }
                    }

                    // false only when the match is this very record, which is what an update of an
                    // unchanged name finds.
                    return hasChangedNamePart;
                }
            }

            return false;
        }
        #endregion

        # region queries
        /// <summary>
        /// Builds the search that alreadyExists uses: the three name parts plus one identifying
        /// field when present, RFCardID for negative categories, StudentID for categories up to
        /// StudentsDB and Field1 for the pre-approved category. Empty name parts are left out of
        /// the search, and a record with neither names nor identifier makes the query builder throw
        /// ArgumentNullException.
        /// </summary>
        private PreloadedRecord[] querySimilarRecord(PreloadedRecord preloadedRecordObj)
        {
            PreloadedDataField extraDataFieldIdName = PreloadedDataField.None;
            string extraDataFieldValue = null;

            // Negative categories are cast to RFIDUser and categories up to StudentsDB to
            // PreloadedStudent; a record of another type fails the cast.
            if (preloadedRecordObj.CategoryID < 0)
            {
                extraDataFieldValue = ((RFIDUser)preloadedRecordObj).RFCardID;
                if (!String.IsNullOrEmpty(extraDataFieldValue))
                {
                    extraDataFieldIdName = PreloadedDataField.RFCardID;
                }
            }
            else if (preloadedRecordObj.CategoryID > (short)SettingRecordType.StudentsDB) // this applied to  'visitor preloaded list'
            {
                // Other categories above StudentsDB match on names alone, except the pre-approved
                // one when a DOB is present in Field1.
                if (preloadedRecordObj.CategoryID == PRE_APPROVED_CATEGORY_ID)
                {
                    if (!String.IsNullOrEmpty(preloadedRecordObj.Field1))
                    {
                        extraDataFieldIdName = PreloadedDataField.Field1;
                        extraDataFieldValue = preloadedRecordObj.Field1;
                    }
                }
            }
            else
            {
                extraDataFieldValue = ((PreloadedStudent)preloadedRecordObj).StudentID;
                if (!String.IsNullOrEmpty(extraDataFieldValue))
                {
                    extraDataFieldIdName = PreloadedDataField.IDNumber;
                }
            }

            return SearchPreloadedRecord(preloadedRecordObj.CategoryID,
                preloadedRecordObj.FirstName,
                preloadedRecordObj.MiddleName,
                preloadedRecordObj.LastName,
                extraDataFieldIdName, 
                extraDataFieldValue);
        }

        /// <summary>
        /// Name-only search returning the first match or null. A name part given empty is left out
        /// of the search, so AddPreApprovedName with an empty MiddleName matches any middle name.
        /// </summary>
        private PreloadedRecord fastSearchRecord(string FirstName, string MiddleName, 
            string LastName, short PreloadedCategoryID)
        {
            PreloadedRecord[] preloadedRecords = SearchPreloadedRecord(PreloadedCategoryID, 
                FirstName, MiddleName, LastName, PreloadedDataField.None, null);

            if (preloadedRecords != null)
            {
                return preloadedRecords[0];
            }

            return null;
        }

        /// <summary>
        /// Reads active district entries (EntryID and FirstName) into importer descriptors. Returns
        /// an empty array, never null, both for no rows and for an error; ErrorMessage tells which,
        /// the error text only when LogErrors is on.
        /// </summary>
        private PreloadListImporterAgent.DB[] queryDistrictsList(ref string ErrorMessage)
        {
            var res = new List<PreloadListImporterAgent.DB>();

            using (var dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (var dbCmd = new SqlCeCommand(getSqlQuery_SelectActiveDistricts(), dbConn))
                {
                    dbCmd.CommandType = CommandType.Text;

                    try
                    {
                        dbConn.Open();
                        using (SqlCeDataReader dbReader = dbCmd.ExecuteReader())
                        {
                            if (dbReader.Read())
                            {
                                // The query's EntryID bound limits which values reach this
                                // narrowing to byte.
                                res.Add(new PreloadListImporterAgent.DB()
                                {
                                    DBCategoryID = (byte)dbReader.GetInt32(0),
                                    DistrictName = dbReader.GetString(1)
                                });

                                while (dbReader.Read())
                                {
                                    res.Add(new PreloadListImporterAgent.DB()
                                    {
                                        DBCategoryID = (byte)dbReader.GetInt32(0),
                                        DistrictName = dbReader.GetString(1)
                                    });
                                }
                            }
                        }

                        // An empty result is reported in ErrorMessage whatever LogErrors says.
                        if (res.Count == 0)
                        {
                            ErrorMessage = "No district with active entry has been found.";
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                 "PreloadedList.queryDistrictsList",
                                 errorExp.ToString());

                            ErrorMessage = string.Format("A database error occurred - {0}", errorExp.Message);
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.queryDistrictsList",
                                generalExp.ToString());

                            ErrorMessage = string.Format("A database error occurred - {0}", generalExp.Message);
                        }
                    }
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Runs the names-list query and appends each row to mPreloadedDataList, with Index
        /// counting up from 0 in the query's FullName order. When an additional field is asked for,
        /// its value goes in as the entry's fourth constructor value. Returns true once the query
        /// ran, also for zero rows; any error is logged and gives false, and rows appended before
        /// the error stay in the list.
        /// </summary>
        private bool queryPreloadedListOnDB(short PreloadedCategoryID, 
            PreloadedNameFormat FullNameFormat, int[] customFormatFields, string custonFormatExpression,
            bool loadOnlyInactiveRecords, byte RFIDLabelTypeID, 
            PreloadedDataField AdditionalFieldToLoad, bool FilterListByAdditionalField)
        {
            bool retVal = false;
            short preloadDataListPosition = 0;

            try
            {
                using (SqlCeConnection dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
                {
                    short categoryID = PreloadedCategoryID;
                    PreloadedNameFormat format = FullNameFormat;
                    int[] customFormatField = customFormatFields;
                    string customFormat = custonFormatExpression;
                    // Active holds a positive value for active rows and 0 for removed ones.
                    string SQLbelongsToScopeOrOutsideFilter = (loadOnlyInactiveRecords)
                        ? "= 0 "
                        : "> 0";
                    string selectQuery = 
                        assemblePrelodedNamesListQuery(categoryID, format, 
                        customFormatField, customFormat, SQLbelongsToScopeOrOutsideFilter, 
                        RFIDLabelTypeID, AdditionalFieldToLoad, FilterListByAdditionalField);

                    using (SqlCeCommand dbCmd = new SqlCeCommand(selectQuery, dbConn))
                    {
                        dbCmd.CommandType = CommandType.Text;

                        try
                        {
                            dbConn.Open();

                            using (SqlCeDataReader dbReader = dbCmd.ExecuteReader())
                            {
                                if (dbReader.Read())
                                {
                                    int entryIDNameOrdial = dbReader.GetOrdinal("EntryID");
                                    int fullNameOrdinal = dbReader.GetOrdinal("FullName");
                                    // The extra column follows EntryID and FullName, so its
                                    // ordinal is at least 2, and 0 is free to mean no extra column
                                    // in the tests below.
                                    int field8NameOrdinal = AdditionalFieldToLoad == PreloadedDataField.None ? 0 : dbReader.GetOrdinal(GetPreloadedDataFiedlName(AdditionalFieldToLoad));

                                    if (field8NameOrdinal > 0)
                                    {
                                        // GetString throws on a NULL name or extra value; the
                                        // error is logged, the load reports false and the rows
                                        // read so far stay.
                                        mPreloadedDataList.Add(new PreloadedData(
                                            preloadDataListPosition,
                                            dbReader.GetInt32(entryIDNameOrdial),
                                            dbReader.GetString(fullNameOrdinal),
                                            dbReader.GetString(field8NameOrdinal)));
                                    }
                                    else
                                    {
                                        mPreloadedDataList.Add(new PreloadedData(
                                            preloadDataListPosition,
                                            dbReader.GetInt32(entryIDNameOrdial),
                                            dbReader.GetString(fullNameOrdinal)));
                                    }
                                    
                                    while (dbReader.Read())
                                    {
                                        preloadDataListPosition++;

                                        if (field8NameOrdinal > 0)
                                        {
                                            mPreloadedDataList.Add(new PreloadedData(
                                                preloadDataListPosition,
                                                dbReader.GetInt32(entryIDNameOrdial),
                                                dbReader.GetString(fullNameOrdinal),
                                                dbReader.GetString(field8NameOrdinal)));
                                        }
                                        else
                                        {
                                            mPreloadedDataList.Add(new PreloadedData(
                                                preloadDataListPosition,
                                                dbReader.GetInt32(entryIDNameOrdial),
                                                dbReader.GetString(fullNameOrdinal)));
                                        }
                                    }
                                }
                                // Reached for an empty result as well, so an empty category loads
                                // successfully.
                                retVal = true;
                            }
                        }
                        catch (SqlCeException errorExp)
                        {
                            if (mDbProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                     "PreloadedList.LoadPreloadedNamesList",
                                    errorExp.ToString());
                            }
                        }
                        catch (Exception generalExp)
                        {
                            if (mDbProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, 
                                    "PreloadedList.LoadPreloadedNamesList",
                                    generalExp.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.LoadPreloadedNamesList",
                         generalExp.ToString());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Counts active rows that share the record's unique identifier: RFCardID in RFIDUsers for
        /// StaffUsersDB, and StudentID in PreloadedStudents for every other category. Errors go
        /// straight to the caller.
        /// </summary>
        private bool isDuplicateAndUniqueField(SqlCeConnection CesqlConn, PreloadedRecord preloadedRecord, out string uniqueIDField)
        {
            bool retVal = false;

            try
            {
                using (SqlCeCommand dbCesqlCmd = new SqlCeCommand())
                {
                    dbCesqlCmd.Connection = CesqlConn;
                    dbCesqlCmd.CommandType = CommandType.Text;

                    if (preloadedRecord.CategoryID == (short)SettingRecordType.StaffUsersDB)
                    {
                        dbCesqlCmd.CommandText =
                            "SELECT COUNT(*) as baleCounter FROM [buildings-locations].[preloaded-data].[RFIDUsers] WHERE [RFCardID] = @Parm_RFCardID AND [Active] > 0";
                        dbCesqlCmd.Parameters.Add("Parm_RFCardID", SqlDbType.NVarChar, 25).Value = ((RFIDUser)preloadedRecord).RFCardID;
                        uniqueIDField = "Unique RF Card ID";
                    }
                    else
                    {
                        dbCesqlCmd.CommandText =
                            "SELECT COUNT(*) as baleCounter FROM [buildings-locations].[preloaded-data].[PreloadedStudents] WHERE [StudentID] = @Parm_StudentID AND [Active] > 0";
                        dbCesqlCmd.Parameters.Add("Parm_StudentID", SqlDbType.NVarChar, 25).Value = ((PreloadedStudent)preloadedRecord).StudentID;
                        uniqueIDField = "Unique Student ID";
                    }

                    // IDs at or below 0 are counted against all active rows; only a positive ID
                    // leaves out the record's own row.
                    if (preloadedRecord.ID > 0)  // it is possible a new valid ID is provided (the record Preloaded ID is 0 for new records)
                    {
                            dbCesqlCmd.CommandText += " AND [EntryID] <> @Parm_EntryID";
                            dbCesqlCmd.Parameters.Add("Parm_EntryID", SqlDbType.Int).Value = preloadedRecord.ID;
                    }

                    object counterResult = dbCesqlCmd.ExecuteScalar();
                    if (counterResult != null)
                    {
                        if (Convert.ToInt32(counterResult) > 0)
                        {
                            retVal = true;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a record of the category's type from the reader's current row using the given
        /// ordinals. NULL text columns become null, but FirstName, RFCardID and StudentID are read
        /// without a NULL test. For other lists CategoryID comes from the row; for the two fixed
        /// tables it is set from the argument. Errors are logged and the partly filled record is
        /// still returned, never null.
        /// </summary>
        private PreloadedRecord createRecordFromSqlReader(SqlCeDataReader sqlCEReader, 
            short PreloadedCategoryID, SqlCEParametersOrdinals_SaveToCloud dbRecordFieldOrder)
        {
            PreloadedRecord preloadedRecord = null;

            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    preloadedRecord = new RFIDUser();
                    break;
                case (short)SettingRecordType.StudentsDB:
                    preloadedRecord = new PreloadedStudent();
                    break;
                default:
                    preloadedRecord = new PreloadedRecord();
                    break;
            }

            try
            {
                preloadedRecord.ID = sqlCEReader.GetInt32(dbRecordFieldOrder.Parm_ID);
                preloadedRecord.FirstName = sqlCEReader.GetString(dbRecordFieldOrder.Parm_FirstName);
                preloadedRecord.MiddleName = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_MiddleName)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_MiddleName) : null;
                preloadedRecord.LastName = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_LastName)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_LastName) : null;
                preloadedRecord.Field1 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field1)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field1) : null;
                preloadedRecord.Field2 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field2)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field2) : null;
                preloadedRecord.Field3 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field3)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field3) : null;
                preloadedRecord.Field4 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field4)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field4) : null;
                preloadedRecord.Field5 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field5)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field5) : null;
                preloadedRecord.Field6 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field6)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field6) : null;
                preloadedRecord.Field7 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field7)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field7) : null;
                preloadedRecord.Field8 = (!sqlCEReader.IsDBNull(dbRecordFieldOrder.Parm_Field8)) ? sqlCEReader.GetString(dbRecordFieldOrder.Parm_Field8) : null;
                preloadedRecord.SyncState = sqlCEReader.GetByte(dbRecordFieldOrder.Parm_SyncState);
                preloadedRecord.Active = sqlCEReader.GetBoolean(dbRecordFieldOrder.Parm_Active);

                switch (PreloadedCategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        preloadedRecord.CategoryID = PreloadedCategoryID;

                        ((RFIDUser)preloadedRecord).LabelTypeID = sqlCEReader.GetByte(dbRecordFieldOrder.Parm_LabelTypeID);
                        ((RFIDUser)preloadedRecord).RFCardID = sqlCEReader.GetString(dbRecordFieldOrder.Parm_RFCardID);

                        //if there is more text in Field8 (comma seperated) , assume 1st figure is scopetype!
                        byte scopeType = 0;
                        // Undoes the "scope,#text" encoding. For example, "2,#Gym" gives scope 2
                        // and Field8 "Gym", and a lone "2" gives scope 2 and Field8 null. Other
                        // text stays as Field8 after its '#' marker, with scope 0.
                        if (preloadedRecord.Field8 != null)
                        {
                            // Splits at the first comma only, so commas inside the text part
                            // survive.
                            string[] i = preloadedRecord.Field8.Split(new char[] { ',' }, 2);
                            if (i.Length > 1 && byte.TryParse(i[0], out scopeType))
                            {
                                preloadedRecord.Field8 = i[1];
                            }
                            else if (byte.TryParse(i[0], out scopeType))
                            {
                                preloadedRecord.Field8 = null;
                            }
                            // Without a '#', IndexOf gives -1 and Substring(0) keeps the whole
                            // text.
                            if (preloadedRecord.Field8 != null)
                                preloadedRecord.Field8 = preloadedRecord.Field8.Substring(preloadedRecord.Field8.IndexOf('#') + 1);
                        }
                        ((RFIDUser)preloadedRecord).ScopeType = scopeType;

                        break;
                    case (short)SettingRecordType.StudentsDB:
                        preloadedRecord.CategoryID = PreloadedCategoryID;

                        ((PreloadedStudent)preloadedRecord).StudentID = sqlCEReader.GetString(dbRecordFieldOrder.Parm_StudentID);

                        break;
                    default:
                        preloadedRecord.CategoryID = sqlCEReader.GetInt16(dbRecordFieldOrder.Parm_CategoryID);

                        break;
                }
            }
            catch (SqlCeException errorExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.createRecordFromSqlReader",
                        errorExp.ToString());
                }
            }
            catch (Exception generalExp)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.createRecordFromSqlReader",
                        generalExp.ToString());
                }
            }

            return preloadedRecord;
        }

        /// <summary>
        /// Decodes a Field8 cell for one CSV row: a number before the first comma is taken as scope
        /// and removed, and a lone number empties the cell. Returns true when that scope is above
        /// OutsideScope, which makes ExportToCsv skip the row. Unlike createRecordFromSqlReader, it
        /// leaves the '#' marker in the written text.
        /// </summary>
        private bool filterRecordFoundInBelongsToScope(ref List<string> record, int field8Ordinal)
        {
            byte scopeType = (byte)SettingScopeType.OutsideScope;

            if (!String.IsNullOrEmpty(record[field8Ordinal]))
            {
                string[] i = record[field8Ordinal].Split(new char[] { ',' }, 2);
                // A failed TryParse sets scopeType to 0 through its out argument, replacing the
                // OutsideScope start value.
                if (i.Length > 1 && byte.TryParse(i[0], out scopeType))
                {
                    record[field8Ordinal] = i[1];
                }
                else if (byte.TryParse(i[0], out scopeType))
                {
                    record[field8Ordinal] = string.Empty;
                }
            }

            return (scopeType > (byte)SettingScopeType.OutsideScope);
        }

        /// <summary>
        /// Loads one row by EntryID, plus CategoryID for other lists, into a typed record; returns
        /// null when the row is absent or the query fails and is logged. The ID goes into the SQL
        /// text as a number.
        /// </summary>
        private PreloadedRecord queryRecordFromPreloadedList(int preloadedRecordID, short preloadedCategoryID)
        {
            PreloadedRecord preloadedRecord = null;

            using (SqlCeConnection dbConn = new SqlCeConnection(mDbProperties.SqlCeConnectionOpenString()))
            {
                using (SqlCeCommand dbCmd = new SqlCeCommand(getSqlQuery_SelectARecord(preloadedRecordID, preloadedCategoryID), dbConn))
                {
                    dbCmd.CommandType = CommandType.Text;

                    try
                    {
                        dbConn.Open();
                        // SingleRow lets the provider stop after the first row, which is all that
                        // is read.
                        using (SqlCeDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dbReader.Read())
                            {
                                SqlCEParametersOrdinals_SaveToCloud dbRecordFieldOrder =
                                    getRecordFieldNameOrdinals(dbReader, preloadedCategoryID, false);

                                preloadedRecord = createRecordFromSqlReader(dbReader, preloadedCategoryID, dbRecordFieldOrder);
                            }
                        }
                    }
                    catch (SqlCeException errorExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, 
                                "PreloadedList.queryRecordFromPreloadedList",
                                errorExp.ToString());
                        }
                    }
                    catch (Exception generalExp)
                    {
                        if (mDbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                                "PreloadedList.queryRecordFromPreloadedList", 
                                generalExp.ToString());
                        }
                    }
                }
            }

            return preloadedRecord;
        }

        /// <summary>
        /// For records not yet in DeleteToCloud, the statement prepared is an Active = 0 update or a
        /// SyncState update: new records keep their state, synced ones get DeleteToCloud. Otherwise
        /// it is a DELETE matched on EntryID and SyncState DeleteToCloud. The caller then executes
        /// whichever statement is in the command.
        /// </summary>
        private void assembleSqlCmdDeleteWhereClause(SqlCeCommand dbCommand, 
             int PreloadedRecordID, int PreloadedCategoryID, SettingSyncState uniqueValuesSyncState)
        {
            bool setNewSyncStateKey;

            if (uniqueValuesSyncState != SettingSyncState.DeleteToCloud)
            {
                // EntryID is bound once and reused by whichever statement is chosen below.
                dbCommand.Parameters.Add("Parm_EntryID", SqlDbType.Int).Value = PreloadedRecordID;

                switch (PreloadedCategoryID)
                {
                    case (short)SettingRecordType.StaffUsersDB:
                        dbCommand.CommandText =
                            "UPDATE [buildings-locations].[preloaded-data].[RFIDUsers] SET [Active] = 0 WHERE [EntryID] = @Parm_EntryID";
                        break;
                    case (short)SettingRecordType.StudentsDB:
                        dbCommand.CommandText =
                            "UPDATE [buildings-locations].[preloaded-data].[PreloadedStudents] SET [Active] = 0 WHERE [EntryID] = @Parm_EntryID";
                        break;
                    default:
                        dbCommand.CommandText =
                            "UPDATE [buildings-locations].[preloaded-data].[OtherPreloadedLists] SET [Active] = 0 WHERE [EntryID] = @Parm_EntryID AND [CategoryID] = @Parm_CategoryID";
                        dbCommand.Parameters.Add("Parm_CategoryID", SqlDbType.SmallInt).Value = PreloadedCategoryID;
                        break;
                }

                setNewSyncStateKey = false;
                // ExecuteScalar runs the Active = 0 update here, so the row is already inactive
                // before the caller executes anything.
                var _ecmdVal = dbCommand.ExecuteScalar();
                // Only a byte result of 0 switches to the DELETE path below; any other result,
                // null included, keeps the SyncState update.
                if (_ecmdVal != null && _ecmdVal is byte && (byte)_ecmdVal == 0)
                {
                    setNewSyncStateKey = true;
                }

                if (!setNewSyncStateKey)
                {
                    // New records keep their state and any other state becomes DeleteToCloud. For
                    // other lists, the CategoryID parameter added above is still in the command
                    // for the text below.
                    dbCommand.Parameters.Add("Parm_SyncState", SqlDbType.TinyInt).Value = (byte)(uniqueValuesSyncState == SettingSyncState.NewRecToCloud ||
                        uniqueValuesSyncState == SettingSyncState.NewRecWUpdateToCloud ? uniqueValuesSyncState : SettingSyncState.DeleteToCloud);
                    switch (PreloadedCategoryID)
                    {
                        case (short)SettingRecordType.StaffUsersDB:
                            dbCommand.CommandText =
                                "UPDATE [buildings-locations].[preloaded-data].[RFIDUsers] SET SyncState = @Parm_SyncState WHERE [EntryID] = @Parm_EntryID";
                            break;
                        case (short)SettingRecordType.StudentsDB:
                            dbCommand.CommandText =
                                "UPDATE [buildings-locations].[preloaded-data].[PreloadedStudents] SET SyncState = @Parm_SyncState WHERE [EntryID] = @Parm_EntryID";
                            break;
                        default:
                            dbCommand.CommandText =
                                "UPDATE [buildings-locations].[preloaded-data].[OtherPreloadedLists] SET SyncState = @Parm_SyncState WHERE [EntryID] = @Parm_EntryID AND [CategoryID] = @Parm_CategoryID";
                            break;
                    }
                    return;
                }

                // Clears EntryID and CategoryID so the DELETE layout can add its own parameters in
                // its own order.
                dbCommand.Parameters.Clear();
            }

            // Reached directly for records already in DeleteToCloud: the row is removed outright,
            // matched on that state.
            dbCommand.CommandText = getSqlQuery_DeleteRecord(PreloadedCategoryID);
            PreloadedList.SqlCEParametersOrdinals_SaveAndAddToCloud sqlCEParmsOrdinals =
                getSqlQueryForUpdateRecordParameters_SaveAndAddToCloud(dbCommand, PreloadedCategoryID);

            assembleInfoForSqlCmdSetParamValues_OneParm(dbCommand, PreloadedRecordID, PreloadedCategoryID,
                 (byte)SettingSyncState.DeleteToCloud, sqlCEParmsOrdinals);
        }

        /// <summary>
        /// Builds the bulk "clear" update for rows with Active &gt; 0. For badge cards with a scope
        /// above OutsideScope, that scope is written into Active.
        /// </summary>
        private void assembleSqlCmdClearWhereClause(SqlCeCommand dbCommand, short PreloadedCategoryID,
            SettingSyncState uniqueValuesSyncState, byte scopeType)
        {
            dbCommand.Parameters.Add("Parm_SyncState", SqlDbType.TinyInt).Value = (byte)uniqueValuesSyncState;
            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    // With a positive scope, the cleared rows keep a nonzero Active and still pass
                    // [Active] > 0 filters, such as GetRFIDUser's active-only lookup.
                    if (scopeType == (byte)SettingScopeType.OutsideScope)
                    {
                        dbCommand.CommandText = string.Format(
                            "UPDATE [buildings-locations].[preloaded-data].[{0}] SET [Active] = 0, SyncState = @Parm_SyncState WHERE [Active] > 0",
                            PreloadedList.RFID_USERS_TABLE_NAME,
                            scopeType);
                    }
                    else
                    {
                        dbCommand.CommandText = string.Format(
                            "UPDATE [buildings-locations].[preloaded-data].[{0}] SET [Active] = {1}, SyncState = @Parm_SyncState WHERE [Active] > 0",
                            PreloadedList.RFID_USERS_TABLE_NAME,
                            scopeType);
                    }
                    break;
                case (short)SettingRecordType.StudentsDB:
                    dbCommand.CommandText =
                        "UPDATE [buildings-locations].[preloaded-data].[PreloadedStudents] SET [Active] = 0, SyncState = @Parm_SyncState WHERE [Active] > 0" ;
                    break;
                default:
                    dbCommand.CommandText =
                        "UPDATE [buildings-locations].[preloaded-data].[OtherPreloadedLists] SET [Active] = 0, SyncState = @Parm_SyncState WHERE [Active] > 0 AND [CategoryID] = @Parm_CategoryID" ;

                    dbCommand.Parameters.Add("Parm_CategoryID", SqlDbType.SmallInt).Value = PreloadedCategoryID;
                    break;
            }
        }

        /// <summary>
        /// District entries are rows of the other-lists table whose EntryID is at or below
        /// DistrictsDB, with no CategoryID filter. queryDistrictsList reads column 0 as Int32 and
        /// column 1 as string.
        /// </summary>
        private string getSqlQuery_SelectActiveDistricts()
        {
            return string.Format(
                "SELECT [EntryID], [FirstName] FROM [buildings-locations].[preloaded-data].[{0}] WHERE [EntryID] <= {1} AND [Active] > 0",
                PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME, (int)SettingRecordType.DistrictsDB);
        }

        /// <summary>
        /// The display name of a record as the names-list SQL builds it in the loaded format, so
        /// that a record added in memory takes its sorted place.
        /// </summary>
        private string getDisplayName(PreloadedRecord record)
        {
            string middle = record.MiddleName ?? string.Empty;
            string field8 = record.Field8 ?? string.Empty;
            // Drops everything up to and including the first '#', as the SQL does with SUBSTRING
            // after CHARINDEX; a Field8 without '#' is kept whole.
            if (field8.Contains("#"))
                field8 = field8.Substring(field8.IndexOf('#') + 1);
            switch (mPreloadedNameFormat)
            {
                case PreloadedNameFormat.Last_First:
                    // Parts are joined with the literal <LF> marker, as the names query does, so
                    // list entries carry these markers too.
                    return record.LastName + "<LF>" + record.FirstName + "<LF>" + middle + "<LF>" + field8;
                case PreloadedNameFormat.First_Last:
                    return record.FirstName + " " + record.LastName + "<LF>" + field8;
                case PreloadedNameFormat.First_Middle_Last:
                    return record.FirstName + " " + middle + " " + record.LastName + "<LF>" + field8;
                // Covers Last_First_Middle and also CustomFormat. Example: LastName "Lee",
                // FirstName "Ann", no middle name and Field8 "2,#Gym" give "Lee, Ann <LF>Gym".
                default:
                    return record.LastName + ", " + record.FirstName + " " + middle + "<LF>" + field8;
            }
        }

        /// <summary>
        /// Inserts a record with the slot update's parameters, for a record whose slot the table
        /// does not hold.
        /// </summary>
        private string getSqlQuery_InsertRecord(int preloadedCategoryID)
        {
            // {0} is the table name, and {1} and {2} are the category's own columns and
            // parameters. The insert writes EntryID itself, so the reserved ID becomes the row
            // key.
            const string insert = @"INSERT INTO [buildings-locations].[preloaded-data].[{0}] 
                ([EntryID], [FirstName], [MiddleName], [LastName], [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active], {1})
                VALUES (@Parm_EntryID, @Parm_FirstName, @Parm_MiddleName, @Parm_LastName, @Parm_Field1, @Parm_Field2, @Parm_Field3, @Parm_Field4, 
                @Parm_Field5, @Parm_Field6, @Parm_Field7, @Parm_Field8, @Parm_SyncState, @Parm_Active, {2})";
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(insert, PreloadedList.RFID_USERS_TABLE_NAME, "[LabelTypeID], [RFCardID]", "@Parm_LabelTypeID, @Parm_RFCardID");
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(insert, PreloadedList.PRELOADED_STUDENTS_TABLE_NAME, "[StudentID]", "@Parm_StudentID");
                default:
                    return string.Format(insert, PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME, "[CategoryID]", "@Parm_CategoryID");
            }
        }

        /// <summary>
        /// Runs the slot update; when the table holds no slot for the record, the record is
        /// inserted with the same values. execResult tells that a row was written.
        /// </summary>
        private void updateSlotOrInsert(SqlCeCommand dbUpdateCmd, short preloadedCategoryID, out bool execResult)
        {
            // The slot update text is saved and restored after a fallback insert because the same
            // command is reused for later records.
            string slotUpdate = dbUpdateCmd.CommandText;
            GalvatraVmLibrary.ExecuteWithRetry(() => dbUpdateCmd.ExecuteNonQuery(), out execResult);
            if (!execResult)
            {
                dbUpdateCmd.CommandText = getSqlQuery_InsertRecord(preloadedCategoryID);
                GalvatraVmLibrary.ExecuteWithRetry(() => dbUpdateCmd.ExecuteNonQuery(), out execResult);
                dbUpdateCmd.CommandText = slotUpdate;
            }
        }

        private string getSqlQuery_UpdateRecord(int preloadedCategoryID)
        {
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8, 
                        [LabelTypeID] = @Parm_LabelTypeID, [RFCardID] = @Parm_RFCardID, [SyncState] = @Parm_SyncState, [Active] = @Parm_Active
		                WHERE [EntryID] = @Parm_EntryID AND [Active] = @Parm_SearchByEntryID",
                        PreloadedList.RFID_USERS_TABLE_NAME);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8, [StudentID] = @Parm_StudentID, 
                        [SyncState] = @Parm_SyncState, [Active] = @Parm_Active
		                WHERE [EntryID] = @Parm_EntryID AND Active = @Parm_SearchByEntryID",
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);

                default:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8,      
                        [CategoryID] = @Parm_CategoryID, [SyncState] = @Parm_SyncState, [Active] = @Parm_Active
		                WHERE [EntryID] = @Parm_EntryID AND Active = @Parm_SearchByEntryID",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// Marks pending rows (SyncState &gt; 0) with Active &gt; 0 as state 3, which
        /// getSqlQuery_SelectRecordsWhereToSyncBitSet then selects.
        /// </summary>
        private string getSqlQuery_SetRecordsToBeSync(short preloadedCategoryID)
        {
            // Removed rows (Active = 0) are not flagged, so the follow-up select returns them only
            // when their state is already 4.
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format("UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 3 WHERE [SyncState] > 0 AND [Active] > 0",
                        PreloadedList.RFID_USERS_TABLE_NAME);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format("UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 3 WHERE [SyncState] > 0 AND [Active] > 0",
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);
                default:
                    return string.Format("UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 3 WHERE [SyncState] > 0 AND [Active] > 0",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// The column lists differ per table; getRecordFieldNameOrdinals finds each column by name.
        /// EntryID and CategoryID go into the text as numbers.
        /// </summary>
        private string getSqlQuery_SelectARecord(int preloadedRecordId, short preloadedCategoryID)
        {
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"SELECT [EntryID], [LabelTypeID], [RFCardID], [FirstName], [MiddleName], [LastName], 
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}]
	                    WHERE EntryID = {1}", PreloadedList.RFID_USERS_TABLE_NAME, preloadedRecordId);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"SELECT [EntryID], [FirstName], [MiddleName], [LastName], 
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [StudentID], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}]
	                    WHERE EntryID = {1}", PreloadedList.PRELOADED_STUDENTS_TABLE_NAME, preloadedRecordId);
                default:
                    return String.Format(@"SELECT [EntryID], [CategoryID], [FirstName], [MiddleName], [LastName],  
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}]
	                    WHERE EntryID = {1} AND CategoryID = {2}",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME, preloadedRecordId, preloadedCategoryID);
            }
        }

        private string assembleSearchPreloadedRecordQuery(SqlCeCommand dbCmd, short PreloadedCategoryID, string FirstName,
            string MiddleName, string LastName, PreloadedDataField ExtraDataField, string ExtraFieldValue)
        {
            string whereClause = string.Empty;

            if (!String.IsNullOrEmpty(FirstName))
            {
                whereClause = "[FirstName] = @Parm_FirstName AND ";
                dbCmd.Parameters.Add("Parm_FirstName", SqlDbType.NVarChar, 25).Value = FirstName;
            }

            if (!String.IsNullOrEmpty(LastName))
            {
                whereClause += "[LastName] = @Parm_LastName AND ";
                dbCmd.Parameters.Add("Parm_LastName", SqlDbType.NVarChar, 25).Value = LastName;
            }

            if (!String.IsNullOrEmpty(MiddleName))
            {
                whereClause += "[MiddleName] = @Parm_MiddleName AND ";
                dbCmd.Parameters.Add("Parm_MiddleName", SqlDbType.NVarChar, 25).Value = MiddleName;
            }

            if (ExtraDataField != PreloadedDataField.None)
            {
                if (!String.IsNullOrEmpty(ExtraFieldValue))
                {
                    // The column name comes from GetPreloadedDataFiedlName, so an IDNumber search
                    // compares StudentID.
                    whereClause = whereClause + GetPreloadedDataFiedlName(ExtraDataField) + " = @Parm_ExtraFieldValue AND ";
                    dbCmd.Parameters.Add("Parm_ExtraFieldValue", SqlDbType.NVarChar, 50).Value = ExtraFieldValue;
                }
            }

            if (whereClause.Length == 0)
            {
                if (mDbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName,
                        "PreloadedList.assembleSearchPreloadedRecordQuery",
                        "No search criteria was provided");
                }
                throw new ArgumentNullException("FirstName, MiddleName, LastName and ExtraFieldValue");
            }

            switch (PreloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"SELECT [EntryID], [LabelTypeID], [RFCardID], [FirstName], [MiddleName], [LastName], 
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}] WHERE ", PreloadedList.RFID_USERS_TABLE_NAME)
                        + whereClause.TrimEnd(new char[] { ' ', 'A', 'N', 'D', ' ' });
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"SELECT [EntryID], [FirstName], [MiddleName], [LastName], 
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [StudentID], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}] WHERE ", PreloadedList.PRELOADED_STUDENTS_TABLE_NAME)
                        + whereClause.TrimEnd(new char[] { ' ', 'A', 'N', 'D', ' ' });
                default:
                    return string.Format(@"SELECT [EntryID], [CategoryID], [FirstName], [MiddleName], [LastName],  
                        [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                    FROM [buildings-locations].[preloaded-data].[{0}] ", PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME)
                        + string.Format("WHERE [CategoryID] = {0} AND {1}", PreloadedCategoryID,
                            whereClause.TrimEnd(new char[] { ' ', 'A', 'N', 'D', ' ' }));
            }
        }

        /// <summary>
        /// TOP 1 has no ORDER BY, so when several rows share a card ID, the database picks which
        /// one is returned.
        /// </summary>
        private string getSqlQuery_GetRecordWithRFCardID(bool ActiveRecordsOnly)
        {
            return String.Format(@"SELECT TOP 1 [EntryID], [LabelTypeID], [RFCardID], [FirstName], [MiddleName], [LastName], 
                       [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
                       FROM [buildings-locations].[preloaded-data].[{0}] WHERE [RFCardID] = @Parm_RFCardID{1}",
                        PreloadedList.RFID_USERS_TABLE_NAME, ActiveRecordsOnly ? " AND [Active] > 0" : String.Empty);
        }

        /// <summary>
        /// Returns rows flagged as 3 by getSqlQuery_SetRecordsToBeSync and removed rows (4). The column order matches
        /// getRecordFieldNameOrdinals by name, not by position.
        /// </summary>
        private string getSqlQuery_SelectRecordsWhereToSyncBitSet(short preloadedCategoryID)
        {
            // There is no Active filter here, so inactive rows in state 3 or 4 are returned as
            // well.
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"SELECT [EntryID], [LabelTypeID], [RFCardID], [FirstName], [MiddleName], [LastName],
                       [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                   FROM [buildings-locations].[preloaded-data].[{0}]
		               WHERE [SyncState] IN (3, 4)", PreloadedList.RFID_USERS_TABLE_NAME);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"SELECT [EntryID], [FirstName], [MiddleName], [LastName],
                       [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [StudentID], [SyncState], [Active]
	                   FROM [buildings-locations].[preloaded-data].[{0}]
		               WHERE [SyncState] IN (3, 4)", PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);
                default:
                    return string.Format(@"SELECT [EntryID], [CategoryID], [FirstName], [MiddleName], [LastName],
                       [Field1], [Field2], [Field3], [Field4], [Field5], [Field6], [Field7], [Field8], [SyncState], [Active]
	                   FROM [buildings-locations].[preloaded-data].[{0}]
		               WHERE [SyncState] IN (3, 4)", PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// Resets every active row and every removed row (state 4) to SyncState 0.
        /// </summary>
        private string getSqlQuery_CompleteSyncProcess(short preloadeCategoryID)
        {
            // Rows are reset by their Active value and state alone, without regard to which rows
            // this round sent.
            switch (preloadeCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(
                        "UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 0 WHERE [Active] > 0 OR [SyncState] = 4",
                        PreloadedList.RFID_USERS_TABLE_NAME);

                case (short)SettingRecordType.StudentsDB:
                    return string.Format(
                        "UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 0 WHERE [Active] > 0 OR [SyncState] = 4",
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);

                default:
                    return string.Format(
                        "UPDATE [buildings-locations].[preloaded-data].[{0}] SET [SyncState] = 0 WHERE [Active] > 0 OR [SyncState] = 4",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// The DELETE matches EntryID and SyncState, plus CategoryID for other lists; its
        /// parameters come from the SaveAndAddToCloud layout.
        /// </summary>
        private string getSqlQuery_DeleteRecord(int preloadedCategoryID)
        {
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(
                        "DELETE FROM [buildings-locations].[preloaded-data].[{0}] WHERE [EntryID] = @Parm_EntryID AND [SyncState] = @Parm_SyncState",
                        PreloadedList.RFID_USERS_TABLE_NAME);

                case (short)SettingRecordType.StudentsDB:
                    return string.Format(
                        "DELETE FROM [buildings-locations].[preloaded-data].[{0}] WHERE [EntryID] = @Parm_EntryID AND [SyncState] = @Parm_SyncState",
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);

                default:
                    return string.Format(
                        "DELETE FROM [buildings-locations].[preloaded-data].[{0}] WHERE [EntryID] = @Parm_EntryID AND [CategoryID] = @Parm_CategoryID AND [SyncState] = @Parm_SyncState",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// Rewrites the row with this EntryID and forces Active = 1 whatever Active held; no row is
        /// inserted when the ID is absent. Parameters follow the SaveImportedRecords layout.
        /// </summary>
        private string getSqlQuery_SetRecordsToActiveInCloud(int preloadedCategoryID)
        {
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8, 
                        [LabelTypeID] = @Parm_LabelTypeID, [RFCardID] = @Parm_RFCardID, [SyncState] = @Parm_SyncState, [Active] = 1
		                WHERE [EntryID] = @Parm_EntryID",
                         PreloadedList.RFID_USERS_TABLE_NAME);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8, [StudentID] = @Parm_StudentID, 
                        [SyncState] = @Parm_SyncState, [Active] = 1
		                WHERE [EntryID] = @Parm_EntryID",
                         PreloadedList.PRELOADED_STUDENTS_TABLE_NAME);
                default:
                    return string.Format(@"UPDATE [buildings-locations].[preloaded-data].[{0}] 
                        SET 
                        [FirstName] = @Parm_FirstName, [MiddleName] = @Parm_MiddleName, [LastName] = @Parm_LastName,
                        [Field1] = @Parm_Field1, [Field2] = @Parm_Field2, [Field3] = @Parm_Field3, [Field4] = @Parm_Field4, 
                        [Field5] = @Parm_Field5, [Field6] = @Parm_Field6, [Field7] = @Parm_Field7, [Field8] = @Parm_Field8,      
                        [CategoryID] = @Parm_CategoryID, [SyncState] = @Parm_SyncState, [Active] = 1
		                WHERE [EntryID] = @Parm_EntryID",
                         PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME);
            }
        }

        /// <summary>
        /// The column order here is the CSV column order. A null format argument becomes an empty
        /// string, so ActiveRecordsOnly false drops the WHERE, or the AND for other lists.
        /// moveEntryIdFieldToLast true adds EntryID once more at the end.
        /// </summary>
        private string getSqlQuery_ExportToCsv(short preloadedCategoryID, bool ActiveRecordsOnly, bool moveEntryIdFieldToLast)
        {
            switch (preloadedCategoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    return string.Format(@"SELECT EntryID, LabelTypeID, RFCardID, FirstName, MiddleName,
                                 LastName, Field1, Field2, Field3, Field4, Field5, Field6, Field7, Field8,
                                 Active, SyncState{2} FROM [buildings-locations].[preloaded-data].[{0}]{1}",
                        PreloadedList.RFID_USERS_TABLE_NAME,
                        ActiveRecordsOnly ? " WHERE [Active] > 0" : null,
                        moveEntryIdFieldToLast ? ", EntryID" : null);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(@"SELECT EntryID, FirstName, MiddleName, LastName, Field1, Field2,
                                Field3, Field4, Field5, Field6, Field7, Field8, StudentID,
                                Active, SyncState{2} FROM [buildings-locations].[preloaded-data].[{0}]{1}",
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME,
                        ActiveRecordsOnly ? " WHERE [Active] > 0" : null,
                        moveEntryIdFieldToLast ? ", EntryID" : null);
                default:
                    return string.Format(@"SELECT EntryID, FirstName, MiddleName, LastName, Field1, Field2,
                                Field3, Field4, Field5, Field6, Field7, Field8, CategoryID,
                                Active, SyncState{3} FROM [buildings-locations].[preloaded-data].[{0}]
			                    WHERE [CategoryID] = {2}{1}",
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME,
                        ActiveRecordsOnly ? " AND [Active] > 0" : null,
                        preloadedCategoryID,
                        moveEntryIdFieldToLast ? ", EntryID" : null);
            }
        }

        /// <summary>
        /// Builds the SELECT of EntryID, a computed FullName and optionally one extra column,
        /// filtered by the given Active comparison and sorted by FullName. It also sets
        /// mFilterScopeIsRFIDUsers, so the filter mode changes when the query is built, before it
        /// runs.
        /// </summary>
        private string assemblePrelodedNamesListQuery(short categoryID, PreloadedNameFormat format, 
            int[] customFormatField, string customFormat, string SQLbelongsToScopeOrOutsideFilter, 
            byte RFIDLabelTypeID, PreloadedDataField AdditionalFieldToLoad, bool FilterListByAdditionalField)
        {
            string sqlQuery = null;
            string additionalFieldColumn;

            switch (format)
            {
                case PreloadedNameFormat.Last_First:
                    // When Field8 holds '#', the text after the first '#' follows <LF>; otherwise
                    // the whole Field8, or an empty string, does. Only MiddleName and Field8 are
                    // wrapped in ISNULL, so a NULL first or last name makes the whole FullName
                    // NULL.
                    sqlQuery = "CASE WHEN [Field8] LIKE '%#%' THEN [LastName] + '<LF>' + [FirstName] + '<LF>' + ISNULL([MiddleName], '') + '<LF>' + SUBSTRING([Field8],CHARINDEX('#', [Field8])+1,LEN([Field8])-1) ELSE [LastName] + '<LF>' +  [FirstName] + '<LF>' + ISNULL([MiddleName], '') + '<LF>' + ISNULL([Field8], '') END";
                    break;
                case PreloadedNameFormat.Last_First_Middle:
                    sqlQuery = "CASE WHEN [Field8] LIKE '%#%' THEN [LastName] + ', ' + [FirstName] + ' ' + ISNULL([MiddleName], '') + '<LF>' + SUBSTRING([Field8],CHARINDEX('#', [Field8])+1,LEN([Field8])-1) ELSE [LastName] + ', ' +  [FirstName] + ' ' + ISNULL([MiddleName], '') + '<LF>' + ISNULL([Field8], '') END";
                    break;
                case PreloadedNameFormat.First_Last:
                    sqlQuery = "CASE WHEN [Field8] LIKE '%#%' THEN [FirstName]+' ' + [LastName] + '<LF>' + SUBSTRING([Field8],CHARINDEX('#', [Field8])+1,LEN([Field8])-1) ELSE [FirstName]+' '+ [LastName] + '<LF>' + ISNULL([Field8], '') END";
                    break;
                case PreloadedNameFormat.First_Middle_Last:
                    sqlQuery = "CASE WHEN [Field8] LIKE '%#%' THEN [FirstName] + ' ' + ISNULL([MiddleName], '')+' '+ [LastName] + '<LF>' + SUBSTRING([Field8],CHARINDEX('#', [Field8])+1,LEN([Field8])-1) ELSE [FirstName] + ' ' + ISNULL([MiddleName], '') +' '+ [LastName] + '<LF>' + ISNULL([Field8], '') END";
                    break;
                // PreloadedNameFormat.CustomFormat
                default:
                    // The expression is split on '~', and part i follows field i. Example: fields
                    // [LastName, FirstName] and ", ~ (guest)" give ISNULL([LastName], '') + ', ' +
                    // ISNULL([FirstName], '') + ' (guest)'. Single quotes in parts are doubled for
                    // the SQL literal. Fewer parts than fields throw IndexOutOfRangeException.
                    string[] customFormatParts = customFormat.Split('~');

                    sqlQuery = "";
                    int i = 0;
                    int stopCount = customFormatField.Length - 1;

                    // Only the last field's text omits the trailing " + ", which the next piece of
                    // the expression would otherwise need.
                    for (i = 0; i < customFormatField.Length; i++)
                    {
                        if (i < stopCount)
                        {
                            sqlQuery += string.Format("ISNULL([{1}], '') + '{0}' + ", customFormatParts[i].Replace("'", "''"), GetPreloadedDataFiedlName((PreloadedDataField)customFormatField[i]));
                        }
                        else
                        {
                            sqlQuery += string.Format("ISNULL([{1}], '') + '{0}'", customFormatParts[i].Replace("'", "''"), GetPreloadedDataFiedlName((PreloadedDataField)customFormatField[i]));
                        }
                    }
                    // A part beyond the last field is appended as a closing literal when it is not
                    // empty.
                    if (i < customFormatParts.Length)
                    {
                        if (!string.IsNullOrEmpty(customFormatParts[i]))
                        {
                            sqlQuery += string.Format(" + '{0}'", customFormatParts[i].Replace("'", "''"));
                        }
                    }

                    break;
            }

            // FilterListByAdditionalField counts only when an extra column is loaded; without one
            // the filter always tests FullName.
            if (AdditionalFieldToLoad != PreloadedDataField.None)
            {
                additionalFieldColumn = string.Format(", [{0}]", GetPreloadedDataFiedlName(AdditionalFieldToLoad));
                mFilterScopeIsRFIDUsers = FilterListByAdditionalField;
            }
            else
            {
                additionalFieldColumn = "";
                mFilterScopeIsRFIDUsers = false;
            }

            switch (categoryID)
            {
                case (short)SettingRecordType.StaffUsersDB:
                    // A label type below NotSet narrows card users to that label; NotSet and above
                    // load every label.
                    if (RFIDLabelTypeID < (byte)SettingRFIDLabelType.NotSet)
                    {
                        return string.Format(
                            "SELECT [EntryID], ({3}) AS FullName{4} FROM [buildings-locations].[preloaded-data].[{0}] WHERE [Active] {1} AND [LabelTypeID] = {2} ORDER BY FullName",
                            PreloadedList.RFID_USERS_TABLE_NAME,
                            SQLbelongsToScopeOrOutsideFilter,
                            RFIDLabelTypeID,
                            sqlQuery,
                            additionalFieldColumn);
                    }

                    return string.Format(
                        "SELECT [EntryID], ({0}) AS FullName{1} FROM [buildings-locations].[preloaded-data].[{2}] WHERE [Active] {3} ORDER BY FullName",
                        sqlQuery,
                        additionalFieldColumn,
                        PreloadedList.RFID_USERS_TABLE_NAME,
                        SQLbelongsToScopeOrOutsideFilter);
                case (short)SettingRecordType.StudentsDB:
                    return string.Format(
                        "SELECT [EntryID], ({0}) AS FullName{1} FROM [buildings-locations].[preloaded-data].[{2}] WHERE [Active] {3} ORDER BY FullName",
                        sqlQuery,
                        additionalFieldColumn,
                        PreloadedList.PRELOADED_STUDENTS_TABLE_NAME,
                        SQLbelongsToScopeOrOutsideFilter);
                default:
                    // CategoryID goes into the text as a number, and the Active comparison text
                    // comes from queryPreloadedListOnDB.
                    return string.Format(
                        "SELECT [EntryID], ({0}) AS FullName{1} FROM [buildings-locations].[preloaded-data].[{2}] WHERE [CategoryID] = {3} AND [Active] {4} ORDER BY FullName",
                        sqlQuery,
                        additionalFieldColumn,
                        PreloadedList.OTHER_PRELOADED_LISTS_TABLE_NAME,
                        categoryID,
                        SQLbelongsToScopeOrOutsideFilter);
            }
        }
        #endregion
    }
}
