/*
 * Stores and syncs visitor check-in labels in a SQL Server Compact database, and exposes these
 * operations to COM clients. On the WinCE device, AddLabel takes the next daily sequence from the
 * Setting table and derives a numeric label ID and a printed ID from the visitor's names and
 * location. It then reads pending photos from disk and inserts the row. Check-outs go to LabelLog,
 * sync calls hand out pending labels, check-outs and pictures, and CompleteSync resets picture
 * states afterwards. On Windows the class returns label identifiers with pending pictures and
 * stores downloaded image bytes one column at a time. Batch methods that apply cloud data run in
 * one transaction and rethrow, while most other methods log and return false, null or an empty
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using System.Data;
using System.Runtime.InteropServices;
using System.Data.Common;
using GalroRia.Cryptography;
using GalroRia.GalvatraVm.DatabaseHelpers;
using System.IO;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// COM-visible with a fixed GUID, and ClassInterface None means COM clients reach it only
    /// through ILabels. Changing the GUID or the interface breaks existing registrations.
    /// </summary>
    [GuidAttribute("55B48690-EFAC-4254-94F2-CC5A482C0283")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Labels : ILabels
    {
        /// <summary>
        /// Must be set through DbProperties before any other member is called. Almost every method
        /// reads it first, so a missing value ends in a NullReferenceException.
        /// </summary>
        DBProperties mDbProperties;

        /// <summary>
        /// Write-only: there is no getter, so callers cannot read the properties back. Assigning a
        /// new object switches the connection, platform and log settings for every later call on
        /// this instance, because each method reads the field afresh.
        /// </summary>
        public DBProperties DbProperties
        {
            set { mDbProperties = value; }
        }

        /// <summary>
        /// Returns the same statement AddLabel executes, with all 33 columns including
        /// VisitorPhoto, Signature and PhotoID. A caller that runs it on its own command must bind
        /// a value for each of those parameter names.
        /// </summary>
        public String QueryStringToInsertLabel
        {
            get
            {
                return GetQueryStringToInsertLabel();
            }
        }

        /// <summary>
        /// Inserts a new check-in on WinCE only; other platforms get an exception, not a false
        /// result. The ID is allocated on the same open connection before the insert parameters are
        /// built.
        /// </summary>
        public bool AddLabel(LabelData LabelRecord, string EncryptKey, ref string ErrorMessage)
        {
            if (mDbProperties.PlatForm != DBProperties.DeviceOS.WinCE)
                throw new InvalidOperationException("This Method is Compatible with WinCE architecture");

            // Starts false so that any exception caught below returns false; only an insert that
            // reports a positive row count turns it true.
            bool flgRes = false;
            try
            {
                // One connection serves both the ID allocation in GetLabelIDToSet and the insert,
                // so the Setting reads and updates run on the same open connection as the new row.
                // The using blocks close it on every exit, including the early return.
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(GetQueryStringToInsertLabel(), Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Opened before GetLabelIDToSet because that method runs its Setting
                        // queries on this connection and never opens it itself.
                        Cn.Open();
                        string printedLabelID = null;
                        int dayMilleniumSince2011 = 0;
                        // LabelRecord is changed in place: ID, printed ID, sync state, Archived
                        // and seconds value. The caller sees these changes even if the insert
                        // later fails.
                        LabelRecord.LabelID = GetLabelIDToSet(Cn, LabelRecord, out printedLabelID, out dayMilleniumSince2011);
                        // GetLabelIDToSet returns 0 whenever no daily sequence could be allocated,
                        // so this test is the only guard between a failed allocation and an insert
                        // with ID 0.
                        if (LabelRecord.LabelID > 0)
                        {
                            LabelRecord.PrintedLabelID = printedLabelID;
                            // The row is inserted already marked LabelUploadComplete, because
                            // AssignParameterValuesToAddLabel binds LabelRecord.SyncState as it
                            // stands at this point.
                            LabelRecord.SyncState = (byte)LabelData.LabelStateForSync.LabelUploadComplete;
                            LabelRecord.Archived = false;
                            // Receives the seconds-since-2011 value computed from LoginTime, the
                            // same number GetLabelID formats when a label has no name at all.
                            LabelRecord.MilleniumDay = dayMilleniumSince2011;
                        }
                        else
                        {
                            // ErrorMessage is left unchanged on this path, so callers must not
                            // rely on it to explain a false result here.
                            return false;
                        }

                        // LabelID and MilleniumDay must already be set. The PhotoID encryption
                        // salt includes both, so reordering these steps changes how images are
                        // encrypted.
                        AssignParameterValuesToAddLabel(cmd, LabelRecord, EncryptKey);

                        // Success means ExecuteNonQuery reported at least one inserted row; a key
                        // or constraint violation raises instead and lands in the SqlCeException
                        // handler below.
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                        ErrorMessage = null;
                    }
                }
            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());

                // Only the short message goes back to the caller; the full exception text, with
                // stack trace, is written to the log when LogErrors is on.
                ErrorMessage = sqlDbEx.Message;
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());

                // Non-database failures get the same treatment: logged, message returned, result
                // false. One example is an OverflowException from Convert.ToInt32 in GetLabelID
                // when the joined digits exceed Int32.MaxValue.
                ErrorMessage = ex.Message;
            }
            return flgRes;
        }

        /// <summary>
        /// Shortcut that records the check-out with LabelState CheckInOut; the platform check and
        /// all error handling live in AddLabelCheckOutWithState.
        /// </summary>
        public bool AddLabelCheckOut(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, ref string ErrorMessage)
        {
            return AddLabelCheckOutWithState(LabelID, MilleniumDay, LogoutTime, LogoutLocationID, LabelData.LabelRecordState.CheckInOut, ref ErrorMessage);
        }

        /// <summary>
        /// Records a check-out as a new LabelLog row rather than updating Label. The row is marked
        /// ReadyForCheckOutUpload. Other platforms get false with no message.
        /// </summary>
        public bool AddLabelCheckOutWithState(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState, ref string ErrorMessage)
        {
            bool flgRes = false;
            if (mDbProperties.PlatForm != DBProperties.DeviceOS.WinCE)
                return flgRes;

            // The LabelCheckOut instance only carries values to AddCheckoutParameters; it is
            // neither returned nor kept after the insert.
            LabelCheckOut objtmp = new LabelCheckOut();
            objtmp.LabelID = LabelID;
            objtmp.LogoutLocationID = LogoutLocationID;
            objtmp.LogoutTime = LogoutTime;
            objtmp.MilleniumDay = MilleniumDay;
            objtmp.LabelState = (byte)LabelState;
            // Every new LabelLog row starts as ReadyForCheckOutUpload, the state
            // GetLabelCheckOutsToSync counts when it looks for check-outs to send.
            objtmp.SyncState = (byte)LabelData.LabelStateForSync.ReadyForCheckOutUpload;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                // Appends a row to LabelLog and leaves the Label row's LogoutTime as it was.
                // SetLabelCheckoutsToSync and UpdateLabelCheckOutWithState are the methods here
                // that write the logout onto Label itself.
                using (SqlCeCommand cmd = new SqlCeCommand(InsertCheckOutQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    // Parameters are bound before Open and outside the try block; their names must
                    // match those in InsertCheckOutQry.
                    AddCheckoutParameters(cmd, objtmp);
                    try
                    {
                        Cn.Open();
                        // Success needs at least one inserted row; a duplicate key or other SQL CE
                        // error is caught below, and its message is returned through ErrorMessage.
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                        ErrorMessage = null;
                    }
                    catch (SqlCeException ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Insertion of checkout for label with id: " + LabelID + ", MilleniumDay: " + MilleniumDay + ", LogInTime: " + LogoutTime + ", LogInTerminal: " + LogoutLocationID + "and labelstate: " + LabelState + " failed", ex.ToString());

                        ErrorMessage = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Insertion of checkout for label with id: " + LabelID + ", MilleniumDay: " + MilleniumDay + ", LogInTime: " + LogoutTime + ", LogInTerminal: " + LogoutLocationID + "and labelstate: " + LabelState + " failed", ex.ToString());

                        ErrorMessage = ex.Message;
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// Writes the signature, given as a hex string, onto an existing label. Null or empty input
        /// returns false without touching the database.
        /// </summary>
        public bool AddLabelSignature(int LabelID, int MilleniumDay, string SignatureString)
        {
            bool flgRes = false;
            if (mDbProperties.PlatForm != DBProperties.DeviceOS.WinCE)
                return flgRes;

            if (string.IsNullOrEmpty(SignatureString))
                return false;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                // The statement is an UPDATE, so a signature for a LabelID and MilleniumDay pair
                // with no row changes nothing and returns false instead of creating a label.
                using (SqlCeCommand cmdInsertSignature = new SqlCeCommand(InsertorUpdateLblSgnQry, Cn))
                {
                    cmdInsertSignature.CommandType = CommandType.Text;
                    // The hex text is decoded while the parameters are bound, before Open and
                    // outside the try block below.
                    AddSignatureInsertParameters(cmdInsertSignature, LabelID, MilleniumDay, SignatureString);

                    try
                    {
                        Cn.Open();
                        // No error text is returned: a false result may mean no matching row or a
                        // logged database error, and the caller cannot tell which.
                        flgRes = (cmdInsertSignature.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Insertion of Signature for Label Failed", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Insertion of Signature for Label Failed", ex.ToString());
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// First pass of CompleteSync. Rows still InProgress that hold a signature lose the
        /// signature bytes and move to ToBeSyncedWithS3; rows without a signature are left for the
        /// photo pass.
        /// </summary>
        private bool UpdateSavedSignatureStateToSyncNextTime()
        {
            bool flgRes = false;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(UpdatePreviousIterationSgnQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("PrevState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.ToBeSyncedWithS3;
                    cmd.Parameters.Add("OldState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.InProgress;
                    cmd.Parameters.Add("NewState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.ToBeUploadedToS3;

                    try
                    {
                        Cn.Open();
                        // True when at least one row changed; false covers both an empty match and
                        // a logged error.
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Update of previous iteration Signatures failed", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Update of previous iteration Signatures failed", ex.ToString());
                    }
                }
            }

            return flgRes;
        }

        /// <summary>
        /// Photo counterpart of the signature pass: InProgress rows that still hold PhotoID bytes
        /// lose them and take SyncState 2, written as a literal here rather than an enum member.
        /// </summary>
        private bool UpdateSavedPictureStateToSyncNextTime()
        {
            bool flgRes = false;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(UpdatePreviousIterationPhotoQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("PrevState", SqlDbType.TinyInt).Value = (byte)2;
                    cmd.Parameters.Add("OldState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.InProgress;

                    try
                    {
                        Cn.Open();
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Update of previous iteration Photos failed", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Update of previous iteration Photos failed", ex.ToString());
                    }
                }
            }

            return flgRes;
        }

        /// <summary>
        /// Runs the three end-of-sync updates in order: signatures, photos, then picture states.
        /// Each opens its own connection, so one failing does not stop the next.
        /// </summary>
        public bool CompleteSync()
        {
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
            {
                // The signature pass runs first, so a row holding both a signature and a photo
                // leaves InProgress there. The photo pass then no longer matches that row, and its
                // PhotoID bytes are kept.
                bool flgRes1 = UpdateSavedSignatureStateToSyncNextTime();
                bool flgRes2 = UpdateSavedPictureStateToSyncNextTime();
                bool flgRes3 = UpdateLabelsOleObjSyncState();
                // Any pass that changed a row makes the result true, so false means every pass
                // matched nothing or failed, with no way to tell these apart.
                return flgRes1 || flgRes2 || flgRes3;
            }
            return false;
        }

        /// <summary>
        /// Binds ToBeUploadedToS3 as the new picture state. No label or SyncState filter is
        /// applied, so the change covers rows from every day.
        /// </summary>
        private bool UpdateLabelsOleObjSyncState()
        {
            bool flgRes = false;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(UpdateLabelOleObjState, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("OleObjState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.ToBeUploadedToS3;

                    try
                    {
                        Cn.Open();
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    }
                }
            }

            return flgRes;
        }

        /// <summary>
        /// Returns an empty array, never null, when nothing is pending, on another platform, or on
        /// error.
        /// </summary>
        public LabelCheckOut[] GetLabelCheckOutsToSync()
        {
            // Remains null until a row is read, which is how an empty result falls through to the
            // empty array at the end.
            List<LabelCheckOut> objLstCheckOut = null;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(CountLabelCheckOutsQry, Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // ReadyForCheckOutUpload is the state AddLabelCheckOutWithState writes, so
                        // this counts check-outs recorded locally and not yet marked otherwise.
                        cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelStateForSync.ReadyForCheckOutUpload;

                        try
                        {
                            Cn.Open();
                            // Rows are read only when the first command reports a positive count.
                            // The SyncState parameter stays attached when the command text is
                            // switched.
                            if (cmd.ExecuteNonQuery() > 0)
                            {
                                cmd.CommandText = GetLabelCheckOutQry;
                                using (SqlCeDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        // Ordinals are resolved once, on the first row, and reused
                                        // for every following row.
                                        CheckOutLabelTableColumnIndexes objIndexes = new CheckOutLabelTableColumnIndexes();
                                        objIndexes.LabelIDIndex = dr.GetOrdinal("LabelID");
                                        objIndexes.MilleniumDayIndex = dr.GetOrdinal("MilleniumDay");
                                        objIndexes.LogoutTimeIndex = dr.GetOrdinal("LogoutTime");
                                        objIndexes.LogoutLocationIDIndex = dr.GetOrdinal("LogoutLocationID");
                                        objIndexes.LabelStateIndex = dr.GetOrdinal("LabelState");
                                        objIndexes.SyncStateIndex = dr.GetOrdinal("SyncState");
                                        objLstCheckOut = new List<LabelCheckOut>();
                                        // ReturnCheckOutObject has no catch, so a NULL LogoutTime
                                        // or LogoutLocationID throws out of this loop. The
                                        // handlers below log it, and the rows already read are
                                        // dropped in favor of the empty array.
                                        objLstCheckOut.Add(ReturnCheckOutObject(dr, objIndexes));

                                        while (dr.Read())
                                        {
                                            objLstCheckOut.Add(ReturnCheckOutObject(dr, objIndexes));
                                        }
                                    }
                                }

                                if (objLstCheckOut != null)
                                    return objLstCheckOut.ToArray();
                            }
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Query for checkoouts to be synced failed", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Query for checkoouts to be synced failed", ex.ToString());
                        }
                    }
                }
            }

            // Reached on every path that returned no rows: another platform, a zero count, no rows
            // read, or a caught exception.
            return new LabelCheckOut[0];
        }

        /// <summary>
        /// Builds the numeric label ID from two name-derived bytes, the daily sequence and the
        /// location byte. With both names present each name gives one part. For "Ann" and "Lee"
        /// these are 65 and 76. With only one name, the second part is the location byte.
        /// </summary>
        public int GetLabelID(string FirstName, string LastName, short DailyLabelID, byte LocationID, int MilleniumDay)
        {
            byte result1, result2;
            if (!string.IsNullOrEmpty(FirstName))
            {
                // Upper-casing lets lower-case letters pass the at-most-90 test in
                // GetLabelIDPartOnAlphabet. "ann" gives 65, while the unconverted text would fall
                // back to the location byte, because every lower-case letter is above 90. ToUpper
                // uses the current culture.
                string FName = FirstName.ToUpper();
                if (!string.IsNullOrEmpty(LastName))
                {
                    string LName = LastName.ToUpper();
                    result1 = GetLabelIDPartOnAlphabet(LocationID, FName);
                    result2 = GetLabelIDPartOnAlphabet(LocationID, LName);
                }
                else
                {
                    result1 = GetLabelIDPartOnAlphabet(LocationID, FName);
                    // With only a first name, the location byte fills the second part. For "Ann",
                    // location "B" (66) and sequence 12 the parts are 65, 66, 012 and 66, giving
                    // 656601266.
                    result2 = LocationID;
                }
            }
            else if (!string.IsNullOrEmpty(LastName))
            {
                string LName = LastName.ToUpper();
                // A last name alone goes into the first part, so "Lee" with no first name starts
                // the ID with 76, followed by the location byte.
                result1 = GetLabelIDPartOnAlphabet(LocationID, LName);
                result2 = LocationID;
            }
            else
            {
                // With no name at all, the first part comes from the digits of MilleniumDay. A
                // digit always passes the at-most-90 test, so the fallback 89 applies only if that
                // string is empty.
                result1 = GetLabelIDPartOnAlphabet(89, MilleniumDay.ToString(CultureInfo));
                result2 = LocationID;
            }

            // Convert.ToInt32 throws if the formatted text is not an integer or exceeds
            // Int32.MaxValue. That exception is caught only by callers such as AddLabel.
            return Convert.ToInt32(string.Format(LabelIDMask, result1, result2, DailyLabelID, LocationID));

        }

        /// <summary>
        /// Returns the connection string only when DBName matches the access key and the platform
        /// is WinCE; otherwise it returns null.
        /// </summary>
        public string GetLabelsDBType(string DBName)
        {
            // Compared with ordinal, case-sensitive string equality, so "labels" and "Labels" are
            // different keys.
            if (DBName == mDbProperties.DBAccessKey)
            {
                if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
                    return mDbProperties.GetLabelsDBConnection();
            }
            return null;
        }

        /// <summary>
        /// Counts pending pictures per type. Each combined state counts once toward every type it
        /// contains. A row in state 7, for example, adds one each to photo ID, signature and
        /// visitor photo.
        /// </summary>
        public LabelPicturesStatistics GetTotalAvailableLabelPicturesPendingForSync(bool PicsPendingForUpload)
        {
            // Created before any query, so a caught error still returns an object. Its counts stay
            // at their construction defaults, because SetPicturesCount runs only after all seven
            // queries succeed.
            LabelPicturesStatistics objStatistics = new LabelPicturesStatistics();
            // When PicsPendingForUpload is false, the sync-state clause is appended, limiting the
            // count to rows in state 5.
            string countQry = GetPicsCountForSyncQryBase + (PicsPendingForUpload ? "" : PicsCountSyncStateClause + 5.ToString());

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                // The initial command text is replaced on every CountPicturesWithState call. Only
                // the open connection and the command object are shared.
                using (SqlCeCommand cmd = new SqlCeCommand(string.Format(countQry, 4), Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        Cn.Open();
                        // States 4, 2 and 1 each hold one picture type: photo ID, signature and
                        // visitor photo. The combined states 6, 5, 3 and 7 below add their count
                        // to each type they contain. With 2 rows in state 4 and 1 in state 6,
                        // photoIDCount ends at 3 and signatureCount gains 1.
                        int photoIDCount = CountPicturesWithState(cmd, countQry, 4);
                        int signatureCount = CountPicturesWithState(cmd, countQry, 2);
                        int visitorPhotoCount = CountPicturesWithState(cmd, countQry, 1);

                        int counter = CountPicturesWithState(cmd, countQry, 6);
                        photoIDCount += counter;
                        signatureCount += counter;

                        counter = CountPicturesWithState(cmd, countQry, 5);
                        photoIDCount += counter;
                        visitorPhotoCount += counter;

                        counter = CountPicturesWithState(cmd, countQry, 3);
                        signatureCount += counter;
                        visitorPhotoCount += counter;

                        counter = CountPicturesWithState(cmd, countQry, 7);
                        photoIDCount += counter;
                        signatureCount += counter;
                        visitorPhotoCount += counter;

                        objStatistics.SetPicturesCount(photoIDCount, LabelData.OleObjectTypes.PhotoID);
                        objStatistics.SetPicturesCount(signatureCount, LabelData.OleObjectTypes.Signature);
                        objStatistics.SetPicturesCount(visitorPhotoCount, LabelData.OleObjectTypes.VisitorPhoto);
                        // The total is the sum of per-type counts, not of rows. A row with three
                        // pictures contributes 3.
                        objStatistics.TotalPicturesCount = photoIDCount + signatureCount + visitorPhotoCount;
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    }
                }
            }

            return objStatistics;
        }

        /// <summary>
        /// Returns a new statistics object for callers that pass one into SetLabelsToSync or
        /// SetLabelsWithPicsReadyToSyncFromS3 to receive their counts.
        /// </summary>
        public LabelPicturesStatistics GetLabelPicturesStatisticsObject()
        {
            return new LabelPicturesStatistics();
        }

        /// <summary>
        /// Returns the next label whose pictures are due for upload, or null if there is none or
        /// the query fails. Only images whose bit is set in OleObjSyncState are read; the others
        /// stay null even when the column holds data.
        /// </summary>
        public LabelPictures GetNextAvailableLabelPicturesToSyncWith()
        {
            // Null is returned alike for another platform, for no pending label and for a caught
            // error.
            LabelPictures objLabPics = null;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    // The query picks the oldest LoginTime among rows in SyncState 5 that have any
                    // picture bit set. Repeated calls therefore keep returning the same label
                    // until its bits are cleared, for example by UpdateLabelOleObjSyncState.
                    using (SqlCeCommand cmd = new SqlCeCommand(GetNextLabelPicturesToSyncQry, Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        try
                        {
                            Cn.Open();
                            using (SqlCeDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    // Ordinals are looked up before any value is read; a missing
                                    // column makes GetOrdinal throw, which the handlers turn into
                                    // a null result.
                                    int visitorPhotoIndex = dr.GetOrdinal("VisitorPhoto");
                                    int signatureIndex = dr.GetOrdinal("Signature");
                                    int photoIDIndex = dr.GetOrdinal("PhotoID");
                                    objLabPics = new LabelPictures();
                                    // Identifiers go through Convert on the boxed value, so a NULL
                                    // InstallationID or LoginTime throws and the whole call
                                    // returns null.
                                    objLabPics.LabelPicIdentifiers.LabelID = Convert.ToInt32(dr["LabelID"]);
                                    objLabPics.LabelPicIdentifiers.MilleniumDay = Convert.ToInt32(dr["MilleniumDay"]);
                                    objLabPics.LabelPicIdentifiers.InstallationID = Convert.ToInt32(dr["InstallationID"]);
                                    objLabPics.LabelPicIdentifiers.OleObjSyncState = Convert.ToByte(dr["OleObjSyncState"]);
                                    objLabPics.LabelPicIdentifiers.LoginTime = Convert.ToDateTime(dr["LoginTime"]);

                                    byte oleObjState = objLabPics.LabelPicIdentifiers.OleObjSyncState;
                                    // With only the visitor photo and photo ID bits set, Signature
                                    // stays null even if the row still holds signature bytes.
                                    objLabPics.VisitorPhoto = ((oleObjState & (byte)LabelData.OleObjectTypes.VisitorPhoto) > 0) ? ReadImageBytes(dr, visitorPhotoIndex) : null;
                                    objLabPics.Signature = ((oleObjState & (byte)LabelData.OleObjectTypes.Signature) > 0) ? ReadImageBytes(dr, signatureIndex) : null;
                                    objLabPics.PhotoID = ((oleObjState & (byte)LabelData.OleObjectTypes.PhotoID) > 0) ? ReadImageBytes(dr, photoIDIndex) : null;
                                }
                            }
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
            }
            return objLabPics;
        }

        /// <summary>
        /// This is the Windows-side counterpart: it returns identifiers only, with no image bytes,
        /// for labels in sync state 5.
        /// </summary>
        public LabelPictureIdentifiers GetNextAvailableLabelIDsWithPicturesToSyncFrom()
        {
            // Stays null unless the platform is Windows and a row is found; a caught error also
            // returns null.
            LabelPictureIdentifiers objIdentifiers = null;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.Windows)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(GetNextLabelIDsWithPicturesQry, Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // The byte cast gives AddWithValue a byte to infer the parameter type
                        // from, where the other methods declare TinyInt explicitly.
                        cmd.Parameters.AddWithValue("SyncState", (byte)5);
                        try
                        {
                            Cn.Open();
                            using (SqlCeDataReader dr = cmd.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    objIdentifiers = new LabelPictureIdentifiers();
                                    // No image columns are selected. Pictures for this label are
                                    // written back through SetLabelPictureBytesToSync, whose
                                    // update clears one picture bit at a time.
                                    objIdentifiers.LabelID = Convert.ToInt32(dr["LabelID"]);
                                    objIdentifiers.MilleniumDay = Convert.ToInt32(dr["MilleniumDay"]);
                                    objIdentifiers.InstallationID = Convert.ToInt32(dr["InstallationID"]);
                                    objIdentifiers.OleObjSyncState = Convert.ToByte(dr["OleObjSyncState"]);
                                    objIdentifiers.LoginTime = Convert.ToDateTime(dr["LoginTime"]);
                                }
                            }
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
            }
            return objIdentifiers;
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing is found or on error, so callers
        /// must check for null.
        /// </summary>
        public LabelWithPicturesReadyToSyncFromS3[] GetLabelsWithPicturesReadyToSyncFromS3()
        {
            List<LabelWithPicturesReadyToSyncFromS3> objLstLabels = null;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(CountLabelsWithPicsReadyToSyncQry, Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // State 5 is both the value written and the filter, so the count UPDATE
                        // changes no data, and its row count is the number of matching labels.
                        cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)5;
                        try
                        {
                            Cn.Open();
                            if (cmd.ExecuteNonQuery() > 0)
                            {
                                // The SyncState parameter stays attached and now serves as the
                                // filter of the SELECT.
                                cmd.CommandText = GetLabelsWithPicsReadyToSyncQry;
                                using (SqlCeDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        LabelWithPicturesReadyToSyncFromS3 objLabel = new LabelWithPicturesReadyToSyncFromS3();
                                        objLstLabels = new List<LabelWithPicturesReadyToSyncFromS3>();
                                        // Columns are read by position, 0 and 1, matching the
                                        // SELECT list of GetLabelsWithPicsReadyToSyncQry;
                                        // reordering that list breaks these reads.
                                        objLabel.LabelID = dr.GetInt32(0);
                                        objLabel.MilleniumDay = dr.GetInt32(1);
                                        // SyncState is set from the filter value instead of being
                                        // read, since every returned row matched state 5.
                                        objLabel.SyncState = 5;
                                        objLstLabels.Add(objLabel);

                                        while (dr.Read())
                                        {
                                            objLabel = new LabelWithPicturesReadyToSyncFromS3();
                                            objLabel.LabelID = dr.GetInt32(0);
                                            objLabel.MilleniumDay = dr.GetInt32(1);
                                            objLabel.SyncState = 5;
                                            objLstLabels.Add(objLabel);
                                        }
                                    }
                                }

                                if (objLstLabels != null)
                                    return objLstLabels.ToArray();
                            }
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is nothing to send, on another platform, or on error.
        /// </summary>
        public LabelData[] GetLabelsToSync()
        {
            List<LabelData> objLstLabels = null;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(CountLabelsToSyncQry, Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // PrevState is an upper bound and OldState the marker. The UPDATE below
                        // moves every row with SyncState under ToBeSyncedWithS3 to InProgress, and
                        // the SELECT then returns all InProgress rows.
                        cmd.Parameters.Add("PrevState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.ToBeSyncedWithS3;
                        cmd.Parameters.Add("OldState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.InProgress;
                        cmd.Parameters.Add("NewState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelPicSyncState.ToBeUploadedToS3;
                        try
                        {
                            Cn.Open();
                            // Unlike the other count steps, this UPDATE changes data, so labels
                            // stay marked InProgress even if the read that follows fails.
                            // CompleteSync's signature and photo passes later act on InProgress
                            // rows.
                            if (cmd.ExecuteNonQuery() > 0)
                            {
                                cmd.CommandText = GetLabelsToSyncQry;
                                using (SqlCeDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        // Ordinals are resolved once on the first row;
                                        // ReturnLabelObject then reads every row through this
                                        // struct.
                                        LabelTableColumnIndexes objIndexes = new LabelTableColumnIndexes();
                                        objIndexes.LabelIDIndex = dr.GetOrdinal("LabelID");
                                        objIndexes.MilleniumDayIndex = dr.GetOrdinal("MilleniumDay");
                                        objIndexes.LabelTypeIDIndex = dr.GetOrdinal("LabelTypeID");
                                        objIndexes.BadgeNameIndex = dr.GetOrdinal("BadgeName");
                                        objIndexes.FirstNameIndex = dr.GetOrdinal("FirstName");
                                        objIndexes.MiddleNameIndex = dr.GetOrdinal("MiddleName");
                                        objIndexes.LastNameIndex = dr.GetOrdinal("LastName");
                                        objIndexes.PreloadedNameIDIndex = dr.GetOrdinal("PreloadedNameID");
                                        objIndexes.LoginTimeIndex = dr.GetOrdinal("LoginTime");
                                        objIndexes.LoginLocationIDIndex = dr.GetOrdinal("LoginLocationID");
                                        objIndexes.LogoutTimeIndex = dr.GetOrdinal("LogoutTime");
                                        objIndexes.LogoutLocationIDIndex = dr.GetOrdinal("LogoutLocationID");
                                        objIndexes.Field1Index = dr.GetOrdinal("Field1");
                                        objIndexes.Field2Index = dr.GetOrdinal("Field2");
                                        objIndexes.Field3Index = dr.GetOrdinal("Field3");
                                        objIndexes.Field4Index = dr.GetOrdinal("Field4");
                                        objIndexes.Field5Index = dr.GetOrdinal("Field5");
                                        objIndexes.Field6Index = dr.GetOrdinal("Field6");
                                        objIndexes.Field7Index = dr.GetOrdinal("Field7");
                                        objIndexes.Field8Index = dr.GetOrdinal("Field8");
                                        objIndexes.Field9Index = dr.GetOrdinal("Field9");
                                        objIndexes.Field10Index = dr.GetOrdinal("Field10");
                                        objIndexes.ArchivedIndex = dr.GetOrdinal("Archived");
                                        objIndexes.NoGoListOverridedInitialsIndex = dr.GetOrdinal("NoGoListOverridedInitials");
                                        objIndexes.SyncStateIndex = dr.GetOrdinal("SyncState");
                                        objIndexes.OleObjSyncStateIndex = dr.GetOrdinal("OleObjSyncState");
                                        objIndexes.InstallationIDIndex = dr.GetOrdinal("InstallationID");
                                        objIndexes.PreloadedCategoryIDIndex = dr.GetOrdinal("PreloadedCategoryID");
                                        objIndexes.LoginMethodIndex = dr.GetOrdinal("LoginMethod");
                                        objIndexes.LabelStateIndex = dr.GetOrdinal("LabelState");
                                        objLstLabels = new List<LabelData>();
                                        objLstLabels.Add(ReturnLabelObject(dr, objIndexes));

                                        while (dr.Read())
                                        {
                                            objLstLabels.Add(ReturnLabelObject(dr, objIndexes));
                                        }
                                    }
                                }

                                if (objLstLabels != null)
                                    return objLstLabels.ToArray();
                            }
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
            }
            // Null covers another platform, a zero count and a caught error, so callers cannot use
            // null alone to tell "nothing to send" from a failure.
            return null;
        }

        /// <summary>
        /// One-argument form: it passes null as the default, so a missing setting or a failed query
        /// gives null.
        /// </summary>
        public string GetSettingValue(SettingDescriptions SettingDescription)
        {
            return GetSettingValue(SettingDescription, null, mDbProperties.GetLabelsDBConnection(), mDbProperties.LogErrors, mDbProperties.LogFileName);
        }

        /// <summary>
        /// Both public forms take the connection string and log settings from mDbProperties at call
        /// time and delegate to the static overload.
        /// </summary>
        public string GetSettingValue(SettingDescriptions SettingDescription, string DefaultValue = null)
        {
            return GetSettingValue(SettingDescription, DefaultValue, mDbProperties.GetLabelsDBConnection(), mDbProperties.LogErrors, mDbProperties.LogFileName);
        }

        /// <summary>
        /// Steps back one day at a time, up to three days, and stops at the first day with a
        /// non-zero count. It returns 0 if all three are empty or on error.
        /// </summary>
        public int GetPreviousDayOtherLocationCheckOutsCount()
        {
            int checkOutCount = 0;
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand XCmd = new SqlCeCommand(GetPrevDayLocationCheckOutQry, Cn))
                {
                    XCmd.CommandType = CommandType.Text;
                    // Midnight today. With DaysSince 1 the bounds become yesterday 00:00:00 and
                    // yesterday 23:59:59.
                    DateTime currdate = DateTime.Now.Date;
                    try
                    {
                        // Both parameters are added once and only reassigned on each pass of the
                        // loop.
                        SqlCeParameter param = XCmd.Parameters.Add("LogoutTime", SqlDbType.DateTime);
                        SqlCeParameter dayEnd = XCmd.Parameters.Add("DayEnd", SqlDbType.DateTime);
                        Cn.Open();
                        int DaysSince = 1;
                        // Checks yesterday, then two and three days back. With yesterday at 0 and
                        // two days back at 5, the result is 5 and the third day is never queried.
                        while (DaysSince < 4)
                        {
                            param.Value = currdate.AddDays(-DaysSince);
                            dayEnd.Value = currdate.AddDays(-DaysSince).AddSeconds(ElevenFiftyNineSecsSubtractor);
                            object objResult = XCmd.ExecuteScalar();
                            if (objResult != null)
                            {
                                // Only an Int32 scalar is taken. Any other result leaves the
                                // previous count, which can only be 0 here, and the loop moves to
                                // the next day.
                                if (objResult is Int32)
                                {
                                    checkOutCount = (int)objResult;
                                    if (checkOutCount > 0)
                                        break;
                                }
                            }
                            DaysSince++;
                        }
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: GetPreviousDayOtherLocationCheckOutsCount", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: GetPreviousDayOtherLocationCheckOutsCount", ex.ToString());
                    }
                }
            }
            // On error the count reached so far is returned, which is 0, since any positive value
            // would already have ended the loop.
            return checkOutCount;
        }

        /// <summary>
        /// Passes straight through to the library parser, with no database access.
        /// </summary>
        public VisitorName ParseVisitorName(string VisitorFullName)
        {
            return GalvatraVmLibrary.ParseVisitorName(VisitorFullName);
        }

        public string GetCheckInMethodString(LabelData.CheckInMethod MethodUsedToCompleteCheckIn)
        {
            // Returns the enum member name; a value with no defined member comes back as its
            // number in text, as Enum.ToString does.
            return MethodUsedToCompleteCheckIn.ToString();
        }

        /// <summary>
        /// Windows only. Stores one downloaded image into the column named by PictureType, so the
        /// enum member names must match the Label column names.
        /// </summary>
        public bool SetLabelPictureBytesToSync(LabelPictureIdentifiers LabelPicIdentifier, byte[] PictureBytes, LabelData.OleObjectTypes PictureType)
        {
            bool flgRes = false;
            if (mDbProperties.PlatForm == DBProperties.DeviceOS.Windows)
            {
                using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
                {
                    // The update writes the target column and subtracts the picture's bit from
                    // OleObjSyncState. It matches only while that bit is still set, so storing the
                    // same picture twice returns false the second time.
                    using (SqlCeCommand cmd = new SqlCeCommand(GetUpdatePictureQuery(PictureType), Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // PictureType supplies the bit value for OleObjSyncState, so its numeric
                        // value must be the bit that belongs to that column.
                        AddPictureBytesParams(cmd, LabelPicIdentifier, PictureBytes, PictureType);
                        try
                        {
                            Cn.Open();
                            flgRes = (cmd.ExecuteNonQuery() > 0);
                        }
                        catch (SqlCeException sqlDbEx)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// Marks each given label as state 5 in one transaction. Any failed row rolls back the
        /// whole batch and the exception is rethrown.
        /// </summary>
        public void SetLabelsWithPicsReadyToSyncFromS3(LabelWithPicturesReadyToSyncFromS3[] labelsWithPics, LabelPicturesStatistics PicsStatisticsObj = null)
        {
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                try
                {
                    Cn.Open();
                    using (SqlCeTransaction trans = Cn.BeginTransaction())
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand(SetLabelsWithPicsReadyToSyncQry, Cn, trans))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)5;
                            cmd.Parameters.Add("LabelID", SqlDbType.Int);
                            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int);
                            // A null array throws here, inside the transaction. It fails like a
                            // bad row: nothing is committed and the exception is rethrown.
                            foreach (LabelWithPicturesReadyToSyncFromS3 objLabel in labelsWithPics)
                            {
                                // Parameters are indexed by position, so the order of the Add
                                // calls above must not change.
                                cmd.Parameters[1].Value = objLabel.LabelID;
                                cmd.Parameters[2].Value = objLabel.MilleniumDay;
                                // The affected count is ignored: a label with no local row is
                                // skipped without failing the batch.
                                cmd.ExecuteNonQuery();
                            }
                        }
                        trans.Commit();
                    }

                    // Statistics are gathered after the commit. A failure here is logged per row
                    // or per batch and does not undo the committed state changes.
                    if (PicsStatisticsObj != null)
                    {
                        try
                        {
                            int photoIDCount = 0;
                            int signatureCount = 0;
                            int visitorPhotoCount = 0;
                            // Runs on the same connection after the commit, one scalar query per
                            // label, outside any transaction.
                            using (SqlCeCommand cmd = new SqlCeCommand(GetLabelOleObjSyncStateQry, Cn))
                            {
                                cmd.CommandType = CommandType.Text;
                                // Requiring SyncState 5 means only labels just set above, or
                                // already in that state, contribute to the counts.
                                cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)5;
                                cmd.Parameters.Add("LabelID", SqlDbType.Int);
                                cmd.Parameters.Add("MilleniumDay", SqlDbType.Int);
                                foreach (LabelWithPicturesReadyToSyncFromS3 objLabel in labelsWithPics)
                                {
                                    cmd.Parameters[1].Value = objLabel.LabelID;
                                    cmd.Parameters[2].Value = objLabel.MilleniumDay;
                                    try
                                    {
                                        // ExecuteScalar gives null when no row matches, so a label
                                        // missing from the table adds nothing to any count.
                                        object objTmp = cmd.ExecuteScalar();
                                        if (objTmp != null)
                                        {
                                            byte oleObjState = Convert.ToByte(objTmp);
                                            // A state with several bits set counts once toward
                                            // each of those types, so one label can raise all
                                            // three counts.
                                            if ((oleObjState & (byte)LabelData.OleObjectTypes.VisitorPhoto) > 0)
                                                visitorPhotoCount++;
                                            if ((oleObjState & (byte)LabelData.OleObjectTypes.PhotoID) > 0)
                                                photoIDCount++;
                                            if ((oleObjState & (byte)LabelData.OleObjectTypes.Signature) > 0)
                                                signatureCount++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (mDbProperties.LogErrors)
                                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                                    }
                                }

                                // Only non-zero counts are written, so an earlier count for a type
                                // is kept when this batch has none of it. The total is always
                                // overwritten.
                                if (visitorPhotoCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(visitorPhotoCount, LabelData.OleObjectTypes.VisitorPhoto);
                                if (photoIDCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(photoIDCount, LabelData.OleObjectTypes.PhotoID);
                                if (signatureCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(signatureCount, LabelData.OleObjectTypes.Signature);
                                PicsStatisticsObj.TotalPicturesCount = visitorPhotoCount + photoIDCount + signatureCount;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (mDbProperties.LogErrors)
                                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        }
                    }
                }
                catch (SqlCeException sqlDbEx)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// A null or empty array returns at once without opening the database.
        /// </summary>
        public void SetLabelsToSync(LabelData[] LabelsFromCloud, LabelPicturesStatistics PicsStatisticsObj = null)
        {
            if (LabelsFromCloud == null || LabelsFromCloud.Length == 0)
                return;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                try
                {
                    int photoIDCount = 0;
                    int signatureCount = 0;
                    int visitorPhotoCount = 0;
                    // Statistics are gathered only when the caller passed an object; otherwise the
                    // bit tests below are skipped.
                    bool collectStatistics = PicsStatisticsObj != null;
                    Cn.Open();
                    using (SqlCeTransaction trans = Cn.BeginTransaction())
                    {
                        using (SqlCeCommand cmdLabel = new SqlCeCommand(InsertImportedLabelQry, Cn, trans))
                        {
                            cmdLabel.CommandType = CommandType.Text;
                            // The false flag leaves out the image parameters, matching
                            // InsertImportedLabelQry, which has no image columns.
                            AddParametersToInsertLabels(cmdLabel, false);
                            foreach (LabelData labelData in LabelsFromCloud)
                            {
                                // With false, SetParameterValuesToInsertLabel rewrites SyncState:
                                // labels past CheckOutUploadComplete are stored as 5, and all
                                // others as ReadyForUpload. The statistics below still test the
                                // incoming SyncState.
                                SetParameterValuesToInsertLabel(cmdLabel, labelData, false, null);
                                bool failed;
                                // TryExecute absorbs a failure on a single row, so one bad label
                                // neither aborts the loop nor rolls back the transaction. Failed
                                // rows are left out of the statistics.
                                GalvatraVmLibrary.TryExecute(() => cmdLabel.ExecuteNonQuery(), out failed);
                                if (collectStatistics && !failed)
                                {
                                    // Only labels past CheckOutUploadComplete count toward the
                                    // picture statistics.
                                    if (labelData.SyncState > (byte)LabelData.LabelStateForSync.CheckOutUploadComplete)
                                    {
                                        byte oleObjState = labelData.OleObjSyncState;
                                        if ((oleObjState & (byte)LabelData.OleObjectTypes.VisitorPhoto) > 0)
                                            visitorPhotoCount++;
                                        if ((oleObjState & (byte)LabelData.OleObjectTypes.PhotoID) > 0)
                                            photoIDCount++;
                                        if ((oleObjState & (byte)LabelData.OleObjectTypes.Signature) > 0)
                                            signatureCount++;
                                    }
                                }
                            }
                            trans.Commit();

                            if (collectStatistics)
                            {
                                // As in SetLabelsWithPicsReadyToSyncFromS3, a zero count leaves
                                // the object's earlier value for that type, while the total is
                                // always replaced.
                                if (visitorPhotoCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(visitorPhotoCount, LabelData.OleObjectTypes.VisitorPhoto);
                                if (photoIDCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(photoIDCount, LabelData.OleObjectTypes.PhotoID);
                                if (signatureCount > 0)
                                    PicsStatisticsObj.SetPicturesCount(signatureCount, LabelData.OleObjectTypes.Signature);
                                PicsStatisticsObj.TotalPicturesCount = visitorPhotoCount + photoIDCount + signatureCount;
                            }
                        }
                    }
                }
                catch (SqlCeException sqlDbEx)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies cloud check-outs in one transaction. Any failure rolls back all of them and
        /// rethrows. A null array throws before the transaction starts.
        /// </summary>
        public void SetLabelCheckoutsToSync(LabelCheckOut[] LabelCheckOutsFromCloud)
        {
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                try
                {
                    // Opened inside the try, so a failure to open is logged and rethrown like any
                    // other error.
                    Cn.Open();
                    using (SqlCeTransaction trans = Cn.BeginTransaction())
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand(SetLabelCheckOutsToSyncQry, Cn, trans))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Values are assigned by index 0 to 4 below, so this Add order is what
                            // ties each value to its name.
                            cmd.Parameters.Add("LogoutTime", SqlDbType.DateTime);
                            // The location is limited to one character, matching the
                            // single-character location IDs used elsewhere.
                            cmd.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1);
                            cmd.Parameters.Add("LabelID", SqlDbType.Int);
                            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int);
                            cmd.Parameters.Add("LabelState", SqlDbType.TinyInt);
                            foreach (LabelCheckOut objCheckOut in LabelCheckOutsFromCloud)
                            {
                                // Unlike the local check-out updates, this statement leaves
                                // SyncState unchanged. It matches the label by ID and day, whether
                                // or not it already has a logout.
                                cmd.Parameters[0].Value = objCheckOut.LogoutTime;
                                cmd.Parameters[1].Value = objCheckOut.LogoutLocationID;
                                cmd.Parameters[2].Value = objCheckOut.LabelID;
                                cmd.Parameters[3].Value = objCheckOut.MilleniumDay;
                                cmd.Parameters[4].Value = objCheckOut.LabelState;
                                // The affected count is ignored: a check-out for a label not
                                // stored locally changes nothing and does not fail the batch.
                                cmd.ExecuteNonQuery();
                            }
                        }
                        trans.Commit();
                    }
                }
                catch (SqlCeException sqlDbEx)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    if (mDbProperties.LogErrors)
                        GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Convenience overload that uses the CheckInOut state.
        /// </summary>
        public bool UpdateLabelCheckOut(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID)
        {
            return UpdateLabelCheckOutWithState(LabelID, MilleniumDay, LogoutTime, LogoutLocationID, LabelData.LabelRecordState.CheckInOut);
        }

        /// <summary>
        /// Has no platform check. A positive MilleniumDay always writes ReadyForCheckOutUpload. The
        /// fallback path writes ReadyForCheckOutUpload on WinCE and ReadyForUpload elsewhere.
        /// </summary>
        public bool UpdateLabelCheckOutWithState(int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState)
        {
            bool flgRes = false;
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = Cn;
                    // A positive seconds value identifies the label directly, by ID, day and
                    // state. Otherwise the label is found by ID and a logout time within
                    // LogoutTime's calendar day.
                    if (MilleniumDay > 0)
                    {
                        cmd.CommandText = UpdateCheckOutForEpidexRedirectedLabelsQry;
                        AddCheckoutUpdateParameters(cmd, LabelID, MilleniumDay, LogoutTime, LogoutLocationID, LabelState);
                    }
                    else
                    {
                        // Example: a LogoutTime of 14:30 matches a row whose stored LogoutTime
                        // lies between 00:00:00 and 23:59:59 that day. A row with a NULL
                        // LogoutTime never satisfies BETWEEN, so this path only updates labels
                        // already logged out on that day.
                        cmd.CommandText = UpdateCheckOutForLabelIDQry;
                        AddCheckoutUpdateParameters(cmd, LabelID, LogoutTime, LogoutLocationID, LabelState);
                    }
                    try
                    {
                        Cn.Open();
                        // True when at least one row matched; several rows sharing the LabelID on
                        // that day would all be updated.
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// WinCE only. Clears one uploaded picture's bit through UpdateLabelOleObjSyncStateQry,
        /// which also requires SyncState 5. A false result means either no listed state pair
        /// matched or a logged error.
        /// </summary>
        public bool UpdateLabelOleObjSyncState(int LabelID, int MilleniumDay, LabelData.OleObjectTypes PictureType)
        {
            bool flgRes = false;
            if (mDbProperties.PlatForm != DBProperties.DeviceOS.WinCE)
                return flgRes;

            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(UpdateLabelOleObjSyncStateQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    AddLabelOleObjSyncStateParams(cmd, LabelID, MilleniumDay, PictureType);
                    try
                    {
                        Cn.Open();
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// An empty or null value is stored as NULL. The key is the enum member name, passed
        /// through a parameter named SyncState.
        /// </summary>
        public bool UpdateSettingValue(SettingDescriptions SettingDescription, String NewValue)
        {
            // Only updates an existing Setting row; a key with no row is not created, and the call
            // returns false.
            bool flgRes = false;
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(UpdateSettingValQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("value", SqlDbType.NVarChar, 255).Value = (!string.IsNullOrEmpty(NewValue)) ? NewValue : DBNull.Value;
                    // ToString gives the member name, such as "LastSyncDateTime", which is the
                    // Description key in Setting.
                    cmd.Parameters.Add("SyncState", SqlDbType.NVarChar, 50).Value = SettingDescription.ToString();
                    try
                    {
                        Cn.Open();
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                    }
                }
            }
            return flgRes;
        }

        public void WriteToLog(string ErrDescription, string ErrorMsg)
        {
            // Uses the same log file and LogErrors switch as this class's own handlers, so with
            // logging off the call does nothing.
            if (mDbProperties.LogErrors)
                GalvatraVmLibrary.LogError(mDbProperties.LogFileName, ErrDescription, ErrorMsg);
        }

        /// <summary>
        /// Resets the output record first, so a false result always leaves zeros, LoginTime as
        /// DateTime.MaxValue, and ErrMsg set only on an exception.
        /// </summary>
        public bool SearchCheckInRecord(string SearchBy, string ValueToSearch, DateTime LogoutTime, ref LabelCheckInData CheckInRecorData, string DatabaseName = null)
        {
            bool flgRes = false;
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection(DatabaseName)))
            {
                using (SqlCeCommand cmd = new SqlCeCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = Cn;

                    try
                    {
                        Cn.Open();
                        CheckInRecorData.LabelID = 0;
                        CheckInRecorData.MilleniumDay = 0;
                        CheckInRecorData.LoginTime = DateTime.MaxValue;
                        CheckInRecorData.LabelIDCounter = 0;
                        CheckInRecorData.ErrMsg = null;

                        // For a LabelID search the matches are counted first. The count is
                        // returned in LabelIDCounter even when the dated search finds nothing.
                        if (SearchBy == "LabelID")
                        {
                            cmd.CommandText = @"SELECT COUNT(*) FROM Label WHERE LabelID = @SearchValue";
                            // Convert.ToInt32 throws on non-numeric text. The exception is caught
                            // below and reported through ErrMsg.
                            cmd.Parameters.Add("SearchValue", SqlDbType.Int).Value = Convert.ToInt32(ValueToSearch);
                            object objTmp = cmd.ExecuteScalar();
                            // A non-int scalar returns false, with LabelIDCounter still 0 and
                            // ErrMsg still null.
                            if (objTmp == null || !(objTmp is int))
                                return false;
                            CheckInRecorData.LabelIDCounter = (int)objTmp;
                            if (CheckInRecorData.LabelIDCounter == 0)
                                return false;
                            // Clearing lets the dated query add SearchValue again, together with
                            // the two date bounds, without a duplicate name.
                            cmd.Parameters.Clear();
                        }
                        // SearchBy becomes a bracketed column name. Doubling "]" keeps the value
                        // inside the brackets, but the column must still exist.
                        cmd.CommandText = string.Format(LabelSearchQry, SearchBy.Replace("]", "]]"));
                        // LabelID is bound as Int again. Every other column is bound as NVarChar,
                        // with a null search value sent as DBNull.
                        if (SearchBy == "LabelID")
                            cmd.Parameters.Add("SearchValue", SqlDbType.Int).Value = Convert.ToInt32(ValueToSearch);
                        else
                            cmd.Parameters.Add("SearchValue", SqlDbType.NVarChar).Value = (ValueToSearch != null) ? ValueToSearch : DBNull.Value;
                        // Whatever the hour of LogoutTime, CurrDate1 is that day's midnight and
                        // CurrDate2 its 23:59:59. Only labels logged out that day match, and rows
                        // with a NULL LogoutTime never do.
                        cmd.Parameters.Add("CurrDate1", SqlDbType.DateTime).Value = LogoutTime.Date;
                        cmd.Parameters.Add("CurrDate2", SqlDbType.DateTime).Value = LogoutTime.Date.AddSeconds(ElevenFiftyNineSecsSubtractor);
                        // Only the first row is read. With the descending order this is the
                        // highest LabelID logged out that day.
                        using (SqlCeDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dr.Read())
                            {
                                CheckInRecorData.LabelID = Convert.ToInt32(dr["LabelID"]);
                                CheckInRecorData.MilleniumDay = Convert.ToInt32(dr["MilleniumDay"]);
                                // LoginTime goes through Convert.ToDateTime, so a NULL value
                                // throws and is reported through ErrMsg with flgRes still false.
                                // LabelID and MilleniumDay have already been filled in by then.
                                CheckInRecorData.LoginTime = Convert.ToDateTime(dr["LoginTime"]);
                                flgRes = true;
                            }
                        }

                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        CheckInRecorData.ErrMsg = sqlDbEx.Message;
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        CheckInRecorData.ErrMsg = ex.Message;
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// WinCE only. With EvaluateSyncState the row is deleted only if it still has the expected
        /// sync state, so a record already sent is kept.
        /// </summary>
        public bool DeleteCheckInRecord(int LabelID, int MilleniumDay, string DatabaseName, SettingSyncState ExpectedSyncState, ref string ErrorMessage, bool EvaluateSyncState = false)
        {
            bool flgRes = false;
            if (mDbProperties.PlatForm != DBProperties.DeviceOS.WinCE)
                return flgRes;
            using (SqlCeConnection Cn = new SqlCeConnection(mDbProperties.GetLabelsDBConnection(DatabaseName)))
            {
                using (SqlCeCommand cmd = new SqlCeCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = Cn;

                    try
                    {
                        Cn.Open();
                        // Both keys are bound before the query is chosen; the sync-state variant
                        // adds a third parameter named state.
                        cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelID;
                        cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = MilleniumDay;
                        if (EvaluateSyncState)
                        {
                            cmd.CommandText = deleteCheckInRecordWithSyncStatusQry;
                            // ExpectedSyncState is cast to byte and compared with the row's
                            // SyncState column.
                            cmd.Parameters.Add("state", SqlDbType.TinyInt).Value = (byte)ExpectedSyncState;
                        }
                        else
                            cmd.CommandText = deleteCheckInRecordQry;

                        // False with ErrorMessage null means no row matched. This includes a row
                        // whose SyncState differed from the expected one.
                        flgRes = (cmd.ExecuteNonQuery() > 0);
                        ErrorMessage = null;
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
                        ErrorMessage = sqlDbEx.Message;
                    }
                    catch (Exception ex)
                    {
                        if (mDbProperties.LogErrors)
                            GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
                        ErrorMessage = ex.Message;
                    }
                }
            }
            return flgRes;
        }

        /// <summary>
        /// Parameter order and names must match both InsertImportedLabelQry and
        /// SetParameterValuesToInsertLabel. Image parameters are added only when importing.
        /// </summary>
        public void AddParametersToInsertLabels(SqlCeCommand cmdLabel, bool ImportingLabels = false)
        {
            try
            {

                // Each Add creates the parameter with its type and size but no value.
                // SetParameterValuesToInsertLabel fills the values per row, so one command can be
                // reused for a whole batch.
                cmdLabel.Parameters.Add("LabelID", SqlDbType.Int);
                cmdLabel.Parameters.Add("MilleniumDay", SqlDbType.Int);
                cmdLabel.Parameters.Add("LabelTypeID", SqlDbType.TinyInt);
                cmdLabel.Parameters.Add("BadgeName", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("FirstName", SqlDbType.NVarChar, 25);
                cmdLabel.Parameters.Add("MiddleName", SqlDbType.NVarChar, 25);
                cmdLabel.Parameters.Add("LastName", SqlDbType.NVarChar, 25);
                cmdLabel.Parameters.Add("PreloadedNameID", SqlDbType.Int);
                cmdLabel.Parameters.Add("LoginTime", SqlDbType.DateTime);
                // Location IDs are one character wide, as in the check-out parameters.
                cmdLabel.Parameters.Add("LoginLocationID", SqlDbType.NVarChar, 1);
                cmdLabel.Parameters.Add("LogoutTime", SqlDbType.DateTime);
                cmdLabel.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1);
                cmdLabel.Parameters.Add("Field1", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field2", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field3", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field4", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field5", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field6", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field7", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field8", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field9", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Field10", SqlDbType.NVarChar, 50);
                cmdLabel.Parameters.Add("Archived", SqlDbType.Bit);
                cmdLabel.Parameters.Add("NoGoListOverridedInitials", SqlDbType.NVarChar, 5);
                cmdLabel.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt);
                // SyncState is declared here with the other columns; its value depends on the
                // ImportingLabels flag in SetParameterValuesToInsertLabel.
                cmdLabel.Parameters.Add("SyncState", SqlDbType.TinyInt);
                cmdLabel.Parameters.Add("InstallationID", SqlDbType.Int);
                cmdLabel.Parameters.Add("PreloadedCategoryID", SqlDbType.SmallInt);
                cmdLabel.Parameters.Add("LoginMethod", SqlDbType.TinyInt);
                cmdLabel.Parameters.Add("LabelState", SqlDbType.TinyInt);
                if (ImportingLabels)
                {
                    cmdLabel.Parameters.Add("VisitorPhoto", SqlDbType.Image);
                    cmdLabel.Parameters.Add("Signature", SqlDbType.Image);
                    cmdLabel.Parameters.Add("PhotoID", SqlDbType.Image);
                }
            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
            }
        }

        /// <summary>
        /// Expects the parameters created by AddParametersToInsertLabels with the same
        /// ImportingLabels flag. Image parameters exist only for imports, and setting them
        /// otherwise throws; that exception is logged and swallowed.
        /// </summary>
        public void SetParameterValuesToInsertLabel(SqlCeCommand cmdLabel, LabelData labelData, bool ImportingLabels = false, LabelPictures importedLabelPictures = null)
        {
            try
            {
                // Parameters are looked up by name here, so this method depends only on the names,
                // not on the order they were added in.
                cmdLabel.Parameters["LabelID"].Value = labelData.LabelID;
                cmdLabel.Parameters["MilleniumDay"].Value = labelData.MilleniumDay;
                cmdLabel.Parameters["LabelTypeID"].Value = labelData.LabelTypeID;
                // Empty strings, like nulls, are stored as NULL. ReturnLabelObject reads NULL back
                // as null, so an empty name comes back as null rather than an empty string.
                cmdLabel.Parameters["BadgeName"].Value = (!string.IsNullOrEmpty(labelData.BadgeName)) ? labelData.BadgeName : DBNull.Value;
                cmdLabel.Parameters["FirstName"].Value = (!string.IsNullOrEmpty(labelData.FirstName)) ? labelData.FirstName : DBNull.Value;
                cmdLabel.Parameters["MiddleName"].Value = (!string.IsNullOrEmpty(labelData.MiddleName)) ? labelData.MiddleName : DBNull.Value;
                cmdLabel.Parameters["LastName"].Value = (!string.IsNullOrEmpty(labelData.LastName)) ? labelData.LastName : DBNull.Value;
                cmdLabel.Parameters["PreloadedNameID"].Value = labelData.PreloadedNameID;
                cmdLabel.Parameters["LoginTime"].Value = labelData.LoginTime;
                // LoginLocationID is passed as is, while AssignParameterValuesToAddLabel forces it
                // through Convert.ToChar.
                cmdLabel.Parameters["LoginLocationID"].Value = labelData.LoginLocationID;
                // DateTime.MinValue marks "not checked out" and is stored as NULL.
                // ReturnLabelObject maps NULL back to MinValue.
                cmdLabel.Parameters["LogoutTime"].Value = labelData.LogoutTime > DateTime.MinValue ? labelData.LogoutTime : DBNull.Value;
                cmdLabel.Parameters["LogoutLocationID"].Value = (!string.IsNullOrEmpty(labelData.LogoutLocationID)) ? labelData.LogoutLocationID : DBNull.Value;
                cmdLabel.Parameters["Field1"].Value = (!string.IsNullOrEmpty(labelData.Field1)) ? labelData.Field1 : DBNull.Value;
                cmdLabel.Parameters["Field2"].Value = (!string.IsNullOrEmpty(labelData.Field2)) ? labelData.Field2 : DBNull.Value;
                cmdLabel.Parameters["Field3"].Value = (!string.IsNullOrEmpty(labelData.Field3)) ? labelData.Field3 : DBNull.Value;
                cmdLabel.Parameters["Field4"].Value = (!string.IsNullOrEmpty(labelData.Field4)) ? labelData.Field4 : DBNull.Value;
                cmdLabel.Parameters["Field5"].Value = (!string.IsNullOrEmpty(labelData.Field5)) ? labelData.Field5 : DBNull.Value;
                cmdLabel.Parameters["Field6"].Value = (!string.IsNullOrEmpty(labelData.Field6)) ? labelData.Field6 : DBNull.Value;
                cmdLabel.Parameters["Field7"].Value = (!string.IsNullOrEmpty(labelData.Field7)) ? labelData.Field7 : DBNull.Value;
                cmdLabel.Parameters["Field8"].Value = (!string.IsNullOrEmpty(labelData.Field8)) ? labelData.Field8 : DBNull.Value;
                cmdLabel.Parameters["Field9"].Value = (!string.IsNullOrEmpty(labelData.Field9)) ? labelData.Field9 : DBNull.Value;
                cmdLabel.Parameters["Field10"].Value = (!string.IsNullOrEmpty(labelData.Field10)) ? labelData.Field10 : DBNull.Value;
                cmdLabel.Parameters["Archived"].Value = labelData.Archived;
                cmdLabel.Parameters["NoGoListOverridedInitials"].Value = (!string.IsNullOrEmpty(labelData.NoGoListOverridedInitials)) ? labelData.NoGoListOverridedInitials : DBNull.Value;
                cmdLabel.Parameters["OleObjSyncState"].Value = labelData.OleObjSyncState;
                cmdLabel.Parameters["InstallationID"].Value = labelData.InstallationID;
                cmdLabel.Parameters["PreloadedCategoryID"].Value = labelData.PreloadedCategoryID;
                cmdLabel.Parameters["LoginMethod"].Value = labelData.LoginMethod;
                cmdLabel.Parameters["LabelState"].Value = labelData.LabelState;
                // Imports keep the incoming SyncState. Otherwise a label with SyncState above
                // CheckOutUploadComplete is stored as 5, and one at or below it becomes
                // ReadyForUpload.
                if (ImportingLabels)
                {
                    cmdLabel.Parameters["SyncState"].Value = labelData.SyncState;
                    if (importedLabelPictures != null)
                    {
                        // A missing picture is stored as NULL rather than as an empty byte array.
                        cmdLabel.Parameters["VisitorPhoto"].Value = importedLabelPictures.VisitorPhoto == null ? DBNull.Value : importedLabelPictures.VisitorPhoto;
                        cmdLabel.Parameters["Signature"].Value = importedLabelPictures.Signature == null ? DBNull.Value : importedLabelPictures.Signature;
                        cmdLabel.Parameters["PhotoID"].Value = importedLabelPictures.PhotoID == null ? DBNull.Value : importedLabelPictures.PhotoID;
                    }
                    else
                    {
                        cmdLabel.Parameters["VisitorPhoto"].Value = DBNull.Value;
                        cmdLabel.Parameters["Signature"].Value = DBNull.Value;
                        cmdLabel.Parameters["PhotoID"].Value = DBNull.Value;
                    }
                }
                else
                    cmdLabel.Parameters["SyncState"].Value = labelData.SyncState > (byte)LabelData.LabelStateForSync.CheckOutUploadComplete ? (byte)5 : (byte)LabelData.LabelStateForSync.ReadyForUpload;

            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: AssignParameterValuesToInsertLabel ", sqlDbEx.ToString());
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: AssignParameterValuesToInsertLabel ", ex.ToString());
            }
        }

        /// <summary>
        /// The library call takes its arguments in a different order: CheckFirstForExistence, then
        /// DatabaseName, then Prms last.
        /// </summary>
        internal bool TryExecuteSelectQryWithParams(string QryToExecute, ref SqlCEParam[] Prms, bool CheckFirstForExistence = false, string DatabaseName = null)
        {
            return GalvatraVmLibrary.SqlCEStoredProcedureExec(mDbProperties, QryToExecute, CheckFirstForExistence, DatabaseName, Prms);
        }

        /// <summary>
        /// Returns DefaultValue when the row is missing or the query fails. A NULL column becomes
        /// an empty string, not the default.
        /// </summary>
        internal static string GetSettingValue(SettingDescriptions SettingDescription, string DefaultValue, string ConnString, bool LogErrors, string LogFileName)
        {
            // Starts as DefaultValue, which is returned unchanged unless ExecuteScalar finds a
            // row.
            string strValue = DefaultValue;
            using (SqlCeConnection Cn = new SqlCeConnection(ConnString))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(GetSettingValueQry, Cn))
                {
                    cmd.CommandType = CommandType.Text;
                    // The key is bound under the parameter name SyncState because
                    // GetSettingValueQry refers to @SyncState.
                    cmd.Parameters.Add("SyncState", SqlDbType.NVarChar, 50).Value = SettingDescription.ToString();
                    try
                    {
                        Cn.Open();
                        object objTmp = cmd.ExecuteScalar();
                        if (objTmp != null)
                            strValue = objTmp.ToString();
                    }
                    catch (SqlCeException sqlDbEx)
                    {
                        if (LogErrors)
                            GalvatraVmLibrary.LogError(LogFileName, "Error in GetSettingValue", sqlDbEx.ToString());
                    }
                    catch (Exception ex)
                    {
                        if (LogErrors)
                            GalvatraVmLibrary.LogError(LogFileName, "Error in GetSettingValue", ex.ToString());
                    }

                }
            }

            return strValue;
        }

        /// <summary>
        /// Values are bound by name for InsertorUpdateLblSgnQry. The hex decoding runs here, so an
        /// invalid string fails before the command is opened.
        /// </summary>
        private void AddSignatureInsertParameters(SqlCeCommand cmd, int LabelID, int MilleniumDay, string SignatureString)
        {
            cmd.Parameters.Add("Signature", SqlDbType.Image).Value = HexEncoding.GetBytes(SignatureString);
            // The sync state is set to the signature bit value, as the shown query expects.
            cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)LabelData.OleObjectTypes.Signature;
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelID;
            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = MilleniumDay;
        }

        /// <summary>
        /// Binds one LabelLog row; the names match InsertCheckOutQry.
        /// </summary>
        private void AddCheckoutParameters(SqlCeCommand cmd, LabelCheckOut objtmp)
        {
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = objtmp.LabelID;
            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = objtmp.MilleniumDay;
            cmd.Parameters.Add("LogoutTime", SqlDbType.DateTime).Value = objtmp.LogoutTime;
            cmd.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1).Value = objtmp.LogoutLocationID;
            cmd.Parameters.Add("LabelState", SqlDbType.TinyInt).Value = objtmp.LabelState;
            // SyncState is bound as Int here, while other commands bind it as TinyInt.
            cmd.Parameters.Add("SyncState", SqlDbType.Int).Value = objtmp.SyncState;
        }

        /// <summary>
        /// Builds every insert parameter in one pass. The Signature parameter is always NULL here;
        /// signatures are attached later by AddLabelSignature.
        /// </summary>
        private void AssignParameterValuesToAddLabel(SqlCeCommand cmd, LabelData LabelRecord, string EncryptKey)
        {
            try
            {
                // Parameters are added together with their values in one pass, so this method
                // expects a fresh command; AddLabel creates a new command for each insert.
                cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelRecord.LabelID;
                cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = LabelRecord.MilleniumDay;
                cmd.Parameters.Add("LabelTypeID", SqlDbType.TinyInt).Value = LabelRecord.LabelTypeID;
                cmd.Parameters.Add("BadgeName", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.BadgeName)) ? LabelRecord.BadgeName : DBNull.Value;
                cmd.Parameters.Add("FirstName", SqlDbType.NVarChar, 25).Value = (!string.IsNullOrEmpty(LabelRecord.FirstName)) ? LabelRecord.FirstName : DBNull.Value;
                cmd.Parameters.Add("MiddleName", SqlDbType.NVarChar, 25).Value = (!string.IsNullOrEmpty(LabelRecord.MiddleName)) ? LabelRecord.MiddleName : DBNull.Value;
                cmd.Parameters.Add("LastName", SqlDbType.NVarChar, 25).Value = (!string.IsNullOrEmpty(LabelRecord.LastName)) ? LabelRecord.LastName : DBNull.Value;
                cmd.Parameters.Add("PreloadedNameID", SqlDbType.Int).Value = LabelRecord.PreloadedNameID;
                cmd.Parameters.Add("LoginTime", SqlDbType.DateTime).Value = LabelRecord.LoginTime;
                // Convert.ToChar on a string requires exactly one character; any other length
                // throws, and the exception is logged here. The command then runs with whatever
                // parameters were added before the failure.
                cmd.Parameters.Add("LoginLocationID", SqlDbType.NVarChar, 1).Value = Convert.ToChar(LabelRecord.LoginLocationID).ToString();
                // A LogoutTime of MinValue becomes NULL, so a new label starts with no check-out.
                cmd.Parameters.Add("LogoutTime", SqlDbType.DateTime).Value = LabelRecord.LogoutTime > DateTime.MinValue ? LabelRecord.LogoutTime : DBNull.Value;
                cmd.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1).Value = (!string.IsNullOrEmpty(LabelRecord.LogoutLocationID)) ? LabelRecord.LogoutLocationID : DBNull.Value;
                cmd.Parameters.Add("Field1", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field1)) ? LabelRecord.Field1 : DBNull.Value;
                cmd.Parameters.Add("Field2", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field2)) ? LabelRecord.Field2 : DBNull.Value;
                cmd.Parameters.Add("Field3", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field3)) ? LabelRecord.Field3 : DBNull.Value;
                cmd.Parameters.Add("Field4", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field4)) ? LabelRecord.Field4 : DBNull.Value;
                cmd.Parameters.Add("Field5", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field5)) ? LabelRecord.Field5 : DBNull.Value;
                cmd.Parameters.Add("Field6", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field6)) ? LabelRecord.Field6 : DBNull.Value;
                cmd.Parameters.Add("Field7", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field7)) ? LabelRecord.Field7 : DBNull.Value;
                cmd.Parameters.Add("Field8", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field8)) ? LabelRecord.Field8 : DBNull.Value;
                cmd.Parameters.Add("Field9", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field9)) ? LabelRecord.Field9 : DBNull.Value;
                cmd.Parameters.Add("Field10", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(LabelRecord.Field10)) ? LabelRecord.Field10 : DBNull.Value;
                cmd.Parameters.Add("Archived", SqlDbType.Bit).Value = LabelRecord.Archived;
                cmd.Parameters.Add("NoGoListOverridedInitials", SqlDbType.NVarChar, 5).Value = (!string.IsNullOrEmpty(LabelRecord.NoGoListOverridedInitials)) ? LabelRecord.NoGoListOverridedInitials : DBNull.Value;
                // When pictures are flagged, SetLabelPictures reads them from disk under DBPath. A
                // null result, meaning no files or a read error, is swapped for an empty
                // LabelPictures so the binds below store NULLs.
                if (LabelRecord.AvailablePictures)
                {
                    byte OleObjStateForSync;
                    // The salt passed as UniqueString is first name + last name + label ID +
                    // seconds value. A decrypting side must build the same string, in the same
                    // order, to read PhotoID.
                    LabelPictures objLabPics = SetLabelPictures(mDbProperties.DBPath, EncryptKey, LabelRecord.FirstName + LabelRecord.LastName + LabelRecord.LabelID.ToString() + LabelRecord.MilleniumDay.ToString(), out OleObjStateForSync) ?? new LabelPictures();
                    // The computed picture state is also written back to LabelRecord, so the
                    // caller sees which pictures were stored.
                    LabelRecord.OleObjSyncState = OleObjStateForSync;
                    cmd.Parameters.Add("VisitorPhoto", SqlDbType.Image).Value = (objLabPics.VisitorPhoto != null) ? objLabPics.VisitorPhoto : DBNull.Value;
                    cmd.Parameters.Add("Signature", SqlDbType.Image).Value = DBNull.Value;
                    cmd.Parameters.Add("PhotoID", SqlDbType.Image).Value = (objLabPics.PhotoID != null) ? objLabPics.PhotoID : DBNull.Value;
                    cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = OleObjStateForSync;
                }
                else
                {
                    cmd.Parameters.Add("VisitorPhoto", SqlDbType.Image).Value = DBNull.Value;
                    cmd.Parameters.Add("Signature", SqlDbType.Image).Value = DBNull.Value;
                    cmd.Parameters.Add("PhotoID", SqlDbType.Image).Value = DBNull.Value;
                    // A zero picture state keeps the row out of every picture query here, since
                    // those require OleObjSyncState above 0 or equal to a state from 1 to 7.
                    cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = 0;
                }
                // When called from AddLabel, SyncState has already been set to
                // LabelUploadComplete, so that is the value bound.
                cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = LabelRecord.SyncState;
                cmd.Parameters.Add("InstallationID", SqlDbType.Int).Value = LabelRecord.InstallationID;
                cmd.Parameters.Add("PreloadedCategoryID", SqlDbType.SmallInt).Value = LabelRecord.PreloadedCategoryID;
                cmd.Parameters.Add("LoginMethod", SqlDbType.TinyInt).Value = LabelRecord.LoginMethod;
                cmd.Parameters.Add("LabelState", SqlDbType.TinyInt).Value = LabelRecord.LabelState;
            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: AssignParameterValuesToInsertLabel ", sqlDbEx.ToString());
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: AssignParameterValuesToInsertLabel ", ex.ToString());
            }
        }
        private void AddCheckoutUpdateParameters(SqlCeCommand cmd, int LabelID, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState)
        {
            // LogoutTime is bound as given: unlike the other overload, this one does not turn
            // MinValue into NULL.
            cmd.Parameters.Add("LogoutTime", SqlDbType.DateTime).Value = LogoutTime;
            cmd.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1).Value = (!string.IsNullOrEmpty(LogoutLocationID)) ? LogoutLocationID : DBNull.Value;
            // WinCE marks the row for check-out upload; other platforms mark it ReadyForUpload.
            cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = mDbProperties.PlatForm == DBProperties.DeviceOS.WinCE ? (byte)LabelData.LabelStateForSync.ReadyForCheckOutUpload : (byte)LabelData.LabelStateForSync.ReadyForUpload;
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelID;
            // CurrDate1 and CurrDate2 come from the new LogoutTime itself, so the row must already
            // hold a logout time on that same day to be updated.
            cmd.Parameters.Add("CurrDate1", SqlDbType.DateTime).Value = LogoutTime.Date;
            cmd.Parameters.Add("CurrDate2", SqlDbType.DateTime).Value = LogoutTime.Date.AddSeconds(ElevenFiftyNineSecsSubtractor);
            cmd.Parameters.Add("LabelState", SqlDbType.Int).Value = LabelState;
        }

        /// <summary>
        /// PictureType supplies both the bit subtracted in the query and, through
        /// GetUpdatePictureQuery, the column name, so the two always refer to the same picture.
        /// </summary>
        private void AddPictureBytesParams(SqlCeCommand cmd, LabelPictureIdentifiers LabelPicIdentifier, byte[] PictureBytes, LabelData.OleObjectTypes PictureType)
        {
            cmd.Parameters.Add("PictureBytes", SqlDbType.Image).Value = PictureBytes;
            cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = (byte)PictureType;
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelPicIdentifier.LabelID;
            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = LabelPicIdentifier.MilleniumDay;
            cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = (byte)PictureType;
        }

        /// <summary>
        /// Binds UpdateCheckOutForEpidexRedirectedLabelsQry, and always writes
        /// ReadyForCheckOutUpload, whatever the platform.
        /// </summary>
        private void AddCheckoutUpdateParameters(SqlCeCommand cmd, int LabelID, int MilleniumDay, DateTime LogoutTime, string LogoutLocationID, LabelData.LabelRecordState LabelState)
        {
            // DateTime.MinValue clears the stored logout time.
            cmd.Parameters.Add("LogoutTime", SqlDbType.DateTime).Value = (LogoutTime != DateTime.MinValue) ? LogoutTime : DBNull.Value;
            cmd.Parameters.Add("LogoutLocationID", SqlDbType.NVarChar, 1).Value = (!string.IsNullOrEmpty(LogoutLocationID)) ? LogoutLocationID : DBNull.Value;
            cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)LabelData.LabelStateForSync.ReadyForCheckOutUpload;
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelID;
            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = MilleniumDay;
            cmd.Parameters.Add("LabelState", SqlDbType.Int).Value = (byte)LabelState;
        }

        /// <summary>
        /// OleObjSyncState is added twice with the same value. Both entries must stay in step if
        /// the picture type changes.
        /// </summary>
        private void AddLabelOleObjSyncStateParams(SqlCeCommand cmd, int LabelID, int MilleniumDay, LabelData.OleObjectTypes PictureType)
        {
            cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = (byte)PictureType;
            // SyncState 5 is part of the query's filter, so only labels in that state lose a bit.
            cmd.Parameters.Add("SyncState", SqlDbType.TinyInt).Value = (byte)5;
            cmd.Parameters.Add("LabelID", SqlDbType.Int).Value = LabelID;
            cmd.Parameters.Add("MilleniumDay", SqlDbType.Int).Value = MilleniumDay;
            cmd.Parameters.Add("OleObjSyncState", SqlDbType.TinyInt).Value = (byte)PictureType;
        }


        /// <summary>
        /// Reads the pending images from fixed file names under BasePath. The visitor photo adds 1
        /// to the state and is stored as read. The photo ID adds 4 and is encrypted first. With
        /// both files present the state is 5; with neither it stays 0 and null is returned.
        /// </summary>
        private LabelPictures SetLabelPictures(string BasePath, string EncryptKey, string UniqueString, out byte OleObjSyncState)
        {
            OleObjSyncState = 0;
            LabelPictures objLabPic = null;
            try
            {
                int ObjectsCounter = 0;
                // File names are appended to BasePath by plain concatenation, with no separator
                // added.
                if (File.Exists(BasePath + LabelData._VisitorPhotoFileName))
                {
                    if (objLabPic == null)
                        objLabPic = new LabelPictures();

                    // The visitor photo is stored exactly as read from disk, without encryption.
                    objLabPic.VisitorPhoto = File.ReadAllBytes(BasePath + LabelData._VisitorPhotoFileName);
                    ObjectsCounter++;
                    OleObjSyncState += 1;
                }
                if (File.Exists(BasePath + LabelData._PhotoIDFileName))
                {
                    if (objLabPic == null)
                        objLabPic = new LabelPictures();

                    RijndaelNetCrypto oEncryption = new RijndaelNetCrypto();
                    objLabPic.PhotoID = oEncryption.EncryptBytesWithPassword(File.ReadAllBytes(BasePath + LabelData._PhotoIDFileName), EncryptKey, UniqueString);
                    ObjectsCounter++;
                    OleObjSyncState += 4;
                }
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Exception occured while setting OLE Objects: ", ex.ToString());
            }

            // If encrypting the photo ID fails, the object keeps only the visitor photo, and the
            // state keeps only its 1, so data and state still agree. If reading the visitor photo
            // fails, the photo ID is never tried, and an empty object returns with state 0.
            return objLabPic;
        }


        /// <summary>
        /// Allocates the next daily sequence number from the Setting table and derives the label
        /// ID, the printed ID and the seconds value. It returns 0 on any failure, and AddLabel
        /// treats 0 as "do not insert".
        /// </summary>
        private int GetLabelIDToSet(SqlCeConnection SqlCECon, LabelData LabelRecord, out string PrintedLabelIDVal, out int LoginTimeMilleniumValue)
        {
            // Stays 0 unless a sequence was both allocated and stored; the check after the try
            // turns 0 into a failed result.
            short DailySequenceVal = 0;
            DateTime CurrDate = DateTime.MinValue;
            try
            {

                // One command on the caller's open connection carries every Setting read and
                // write, with CommandText and Parameters[0] switched between steps.
                using (SqlCeCommand XCmd = new SqlCeCommand(GetSettingValueQry, SqlCECon))
                {
                    XCmd.CommandType = CommandType.Text;
                    XCmd.Parameters.Add("SyncState", SqlDbType.NVarChar, 50).Value = SettingDescriptions.CurrentCheckInDate.ToString();
                    object objTmp = XCmd.ExecuteScalar();
                    // A missing CurrentCheckInDate row gives null and skips everything, so the
                    // sequence stays 0. A NULL value becomes MinValue, which is earlier than any
                    // login and therefore starts a new day.
                    if (objTmp != null)
                    {
                        if (objTmp != DBNull.Value)
                            CurrDate = Convert.ToDateTime(objTmp);
                        else
                            CurrDate = DateTime.MinValue;

                        // A login on a later date than the stored CurrentCheckInDate starts a new
                        // day: the date setting is rewritten and this label gets sequence 1.
                        if (CurrDate.Date < LabelRecord.LoginTime.Date)
                        {
                            // The date is written with ToShortDateString and read back with
                            // Convert.ToDateTime. Both use the current culture, so changing the
                            // device culture between runs can make the stored date unreadable.
                            XCmd.CommandText = @"UPDATE Setting SET value = '" + LabelRecord.LoginTime.ToShortDateString() + "' WHERE (Description = 'CurrentCheckInDate')";
                            // If the date update matches no row, the sequence stays 0 and no label
                            // is created.
                            if (XCmd.ExecuteNonQuery() > 0)
                            {
                                XCmd.CommandText = ResetLastCheckInIDValueQry;
                                // The single parameter is named SyncState but carries the Setting
                                // key. GetSettingValueQry and UpdateLastCheckInIDValueQry both
                                // bind it under that name, so it is reused here rather than
                                // re-added.
                                XCmd.Parameters[0].Value = SettingDescriptions.LastLabelDailySequence.ToString();
                                // Example: a stored date of yesterday and a login today rewrite
                                // the date, reset the sequence text to "1", and give this label
                                // sequence 1.
                                if (XCmd.ExecuteNonQuery() > 0)
                                    DailySequenceVal = 1;
                            }
                        }
                        else
                        {
                            XCmd.CommandText = GetSettingValueQry;
                            // Parameters[0] is switched to the sequence key before the read. The
                            // following update then increments the same setting that was just
                            // read.
                            XCmd.Parameters[0].Value = SettingDescriptions.LastLabelDailySequence.ToString();
                            // Example: a stored sequence of 41 is read here, becomes 42 both
                            // locally and in the row, and the label uses 42.
                            objTmp = XCmd.ExecuteScalar();
                            if (objTmp != null)
                            {
                                // Convert.ToInt16 limits the daily sequence to 32767. Reading a
                                // larger stored value throws, and the label is not created.
                                short lastCheckInCount = Convert.ToInt16(objTmp);
                                lastCheckInCount++;
                                XCmd.CommandText = UpdateLastCheckInIDValueQry;
                                // The sequence is used only if the increment was stored. This
                                // keeps two labels on the same day from sharing a number.
                                if (XCmd.ExecuteNonQuery() > 0)
                                    DailySequenceVal = lastCheckInCount;
                            }

                        }
                    }
                }
            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
            }

            // A sequence of 0 covers a missing setting row, a failed update or any caught
            // exception. Both out values are cleared so AddLabel sees a clean failure.
            if (DailySequenceVal == 0)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", "DailySequenceVal is 0 = CurrDateSettingValue: " + LabelRecord.LoginTime.ToShortDateString() + "  Value in seetings table is: " + CurrDate.ToShortDateString());
                PrintedLabelIDVal = null;
                LoginTimeMilleniumValue = 0;
                return 0;
            }

            // The seconds value comes from LoginTime, not from the clock, and is passed on to
            // GetLabelID for nameless labels.
            LoginTimeMilleniumValue = GetMilleniumDay(LabelRecord.LoginTime);
            // LoginLocationID[0] requires a non-empty location string. An empty string throws
            // outside the try block above, and AddLabel catches it.
            int LabelIDVal = GetLabelID(LabelRecord.FirstName, LabelRecord.LastName, DailySequenceVal, (byte)LabelRecord.LoginLocationID[0], LoginTimeMilleniumValue);
            string ReducedLabelID = LabelIDVal.ToString();
            // The printed ID takes the decimal text of the label ID in three pieces. Digits 0-1
            // become one character, digits 2-3 another, and digits 4-6 stay as digits; the
            // location is appended. For "6576012…" with location "B" this gives "AL012B". The
            // label ID must therefore have at least seven digits, and each two-digit pair must be
            // a valid byte.
            PrintedLabelIDVal = Convert.ToChar(Convert.ToByte(ReducedLabelID.Substring(0, 2))).ToString() + Convert.ToChar(Convert.ToByte(ReducedLabelID.Substring(2, 2))).ToString() + ReducedLabelID.Substring(4, 3) + LabelRecord.LoginLocationID;

            return LabelIDVal;
        }
        /// <summary>
        /// Despite the name, this returns whole seconds since 2011-01-01, not days. For example,
        /// 2011-01-02 00:00 gives 86400. Int32 holds this only until early 2079; after that
        /// Convert.ToInt32 throws.
        /// </summary>
        private int GetMilleniumDay(DateTime LoginDate)
        {
            // Convert.ToInt32 rounds fractional seconds to the nearest whole number, with ties to
            // even, so 2.5 seconds gives 2. A LoginTime before 2011 gives a negative value.
            return Convert.ToInt32((LoginDate - AppBaseDateTime).TotalSeconds);
        }

        /// <summary>
        /// Returns the code of the first character in Name whose code is at most 90. The scan
        /// starts from the sentinel 100 so the loop runs at least once. For "ANN" this is 65. For
        /// "3M" it is 51, because digits also pass the test. Convert.ToByte throws
        /// OverflowException for a character above 255.
        /// </summary>
        private static byte GetLabelIDPartOnAlphabet(byte LocationIDCharByte, string Name)
        {
            byte CharByte = 100;
            int i = 0;
            // Example: "ÉRIC" after upper-casing. É is 201, above 90, so the scan moves on, and R
            // is 82 and is returned. Name must not be null; each caller checks IsNullOrEmpty first
            // or passes number text.
            while (CharByte > 90 && i < Name.Length)
            {
                CharByte = Convert.ToByte(Name[i]);
                i++;
            }

            // If every character is above 90 (lower-case letters, for example) or the name is
            // empty, the location byte is used instead.
            if (CharByte > 90) //unable to find an alphabet in the name
                CharByte = LocationIDCharByte;

            return CharByte;
        }

        /// <summary>
        /// A non-int scalar, such as NULL, counts as 0, so a failed count lowers the totals rather
        /// than throwing.
        /// </summary>
        private static int CountPicturesWithState(SqlCeCommand cmd, string QryFormat, int OleObjState)
        {
            // For state 6 the text becomes "SELECT COUNT(*) FROM Label WHERE OleObjSyncState = 6",
            // followed by " AND SyncState = 5" when the caller appended that clause.
            cmd.CommandText = string.Format(QryFormat, OleObjState);
            object objTmp = cmd.ExecuteScalar();
            return (objTmp != null && objTmp is int) ? (int)objTmp : 0;
        }

        /// <summary>
        /// The first GetBytes call, with a null buffer, returns the field length. It sizes the
        /// array for the second call.
        /// </summary>
        private static byte[] ReadImageBytes(SqlCeDataReader dr, int ColumnIndex)
        {
            // A NULL column gives null, not an empty array.
            if (dr[ColumnIndex] == DBNull.Value)
                return null;

            byte[] imageBytes = new byte[dr.GetBytes(ColumnIndex, 0, null, 0, 0)];
            // Reads the whole field in one call, starting at offset 0.
            dr.GetBytes(ColumnIndex, 0, imageBytes, 0, imageBytes.Length);
            return imageBytes;
        }

        private string GetQueryStringToInsertLabel()
        {
            return InsertLabelQry;
        }

        /// <summary>
        /// The column name comes from the enum name rather than from user input. Adding an enum
        /// member without a matching column makes the update fail.
        /// </summary>
        private string GetUpdatePictureQuery(LabelData.OleObjectTypes PictureType)
        {
            // For PhotoID the text begins "UPDATE Label SET PhotoID = @PictureBytes,
            // OleObjSyncState = OleObjSyncState - @OleObjSyncState".
            return UpdatePictureQryPrefix + PictureType.ToString() + UpdatePictureQrySuffix;
        }

        /// <summary>
        /// A read error is logged, and a partly filled object is still returned and added to the
        /// batch.
        /// </summary>
        private LabelData ReturnLabelObject(SqlCeDataReader dr, LabelTableColumnIndexes objIndexes)
        {
            LabelData objLabel = new LabelData();
            try
            {
                // Fields are filled in order. The first read that throws, such as GetInt32 on a
                // NULL PreloadedNameID, leaves that field and every later one at its default.
                objLabel.LabelID = dr.GetInt32(objIndexes.LabelIDIndex);
                objLabel.MilleniumDay = dr.GetInt32(objIndexes.MilleniumDayIndex);
                objLabel.LabelTypeID = dr.GetByte(objIndexes.LabelTypeIDIndex);
                objLabel.BadgeName = dr.IsDBNull(objIndexes.BadgeNameIndex) ? null : dr.GetString(objIndexes.BadgeNameIndex);
                objLabel.FirstName = dr.IsDBNull(objIndexes.FirstNameIndex) ? null : dr.GetString(objIndexes.FirstNameIndex);
                objLabel.MiddleName = dr.IsDBNull(objIndexes.MiddleNameIndex) ? null : dr.GetString(objIndexes.MiddleNameIndex);
                objLabel.LastName = dr.IsDBNull(objIndexes.LastNameIndex) ? null : dr.GetString(objIndexes.LastNameIndex);
                objLabel.PreloadedNameID = dr.GetInt32(objIndexes.PreloadedNameIDIndex);
                objLabel.LoginTime = dr.GetDateTime(objIndexes.LoginTimeIndex);
                objLabel.LoginLocationID = dr.GetString(objIndexes.LoginLocationIDIndex);
                objLabel.LogoutTime = dr.IsDBNull(objIndexes.LogoutTimeIndex) ? DateTime.MinValue : dr.GetDateTime(objIndexes.LogoutTimeIndex);
                objLabel.LogoutLocationID = dr.IsDBNull(objIndexes.LogoutLocationIDIndex) ? null : dr.GetString(objIndexes.LogoutLocationIDIndex);
                objLabel.Field1 = dr.IsDBNull(objIndexes.Field1Index) ? null : dr.GetString(objIndexes.Field1Index);
                objLabel.Field2 = dr.IsDBNull(objIndexes.Field2Index) ? null : dr.GetString(objIndexes.Field2Index);
                objLabel.Field3 = dr.IsDBNull(objIndexes.Field3Index) ? null : dr.GetString(objIndexes.Field3Index);
                objLabel.Field4 = dr.IsDBNull(objIndexes.Field4Index) ? null : dr.GetString(objIndexes.Field4Index);
                objLabel.Field5 = dr.IsDBNull(objIndexes.Field5Index) ? null : dr.GetString(objIndexes.Field5Index);
                objLabel.Field6 = dr.IsDBNull(objIndexes.Field6Index) ? null : dr.GetString(objIndexes.Field6Index);
                objLabel.Field7 = dr.IsDBNull(objIndexes.Field7Index) ? null : dr.GetString(objIndexes.Field7Index);
                objLabel.Field8 = dr.IsDBNull(objIndexes.Field8Index) ? null : dr.GetString(objIndexes.Field8Index);
                objLabel.Field9 = dr.IsDBNull(objIndexes.Field9Index) ? null : dr.GetString(objIndexes.Field9Index);
                objLabel.Field10 = dr.IsDBNull(objIndexes.Field10Index) ? null : dr.GetString(objIndexes.Field10Index);
                objLabel.Archived = dr.GetBoolean(objIndexes.ArchivedIndex);
                objLabel.NoGoListOverridedInitials = dr.IsDBNull(objIndexes.NoGoListOverridedInitialsIndex) ? null : dr.GetString(objIndexes.NoGoListOverridedInitialsIndex);
                objLabel.SyncState = dr.GetByte(objIndexes.SyncStateIndex);
                // OleObjSyncState is read as Int32 and narrowed. A column value above 255 keeps
                // only the low byte.
                objLabel.OleObjSyncState = (byte)dr.GetInt32(objIndexes.OleObjSyncStateIndex);
                // A NULL InstallationID becomes 0 rather than throwing.
                objLabel.InstallationID = dr.IsDBNull(objIndexes.InstallationIDIndex) ? 0 : dr.GetInt32(objIndexes.InstallationIDIndex);
                objLabel.PreloadedCategoryID = dr.GetInt16(objIndexes.PreloadedCategoryIDIndex);
                objLabel.LoginMethod = dr.GetByte(objIndexes.LoginMethodIndex);
                objLabel.LabelState = dr.IsDBNull(objIndexes.LabelStateIndex) ? (byte)0 : dr.GetByte(objIndexes.LabelStateIndex);
            }
            catch (SqlCeException sqlDbEx)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", sqlDbEx.ToString());
            }
            catch (Exception ex)
            {
                if (mDbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(mDbProperties.LogFileName, "Error: ", ex.ToString());
            }
            return objLabel;
        }

        private LabelCheckOut ReturnCheckOutObject(SqlCeDataReader dr, CheckOutLabelTableColumnIndexes objIndexes)
        {
            LabelCheckOut objCheckOut = new LabelCheckOut();
            // No catch here. A NULL in any column without an IsDBNull check throws to
            // GetLabelCheckOutsToSync, which logs it and returns an empty array.
            objCheckOut.LabelID = dr.GetInt32(objIndexes.LabelIDIndex);
            objCheckOut.LogoutLocationID = dr.GetString(objIndexes.LogoutLocationIDIndex);
            objCheckOut.LogoutTime = dr.GetDateTime(objIndexes.LogoutTimeIndex);
            objCheckOut.MilleniumDay = dr.GetInt32(objIndexes.MilleniumDayIndex);
            objCheckOut.LabelState = dr.IsDBNull(objIndexes.LabelStateIndex) ? (byte)0 : dr.GetByte(objIndexes.LabelStateIndex);
            objCheckOut.SyncState = dr.GetByte(objIndexes.SyncStateIndex);
            return objCheckOut;
        }

        #region Structures
        /// <summary>
        /// Settings are stored under the member name from ToString(). Renaming a member changes the
        /// key and orphans the existing row; the numbers are not stored.
        /// </summary>
        public enum SettingDescriptions
        {
            TwoDBarcodeURI = 1,
            /// <summary>
            /// GetLabelIDToSet writes this as a current-culture short date and reads it back with
            /// Convert.ToDateTime.
            /// </summary>
            CurrentCheckInDate = 2,
            DBVersion = 3,
            /// <summary>
            /// Holds the daily sequence as text: it is reset to "1" on a new day and incremented in
            /// place otherwise.
            /// </summary>
            LastLabelDailySequence = 4,
            LastSyncRequestDate = 5,
            Password = 6,
            SyncURI = 7,
            ImageSyncURI = 8,
            DailyCommentServ = 9,
            LastSignature = 10,
            Device1 = 11,
            Device2 = 12,
            Device3 = 13,
            Device4 = 14,
            AppLocationsURI = 15,
            PrimaryServiceURI = 16,
            ImportOptions = 17,
            PredatorCheckUri = 18,
            AppVersion = 19,
            SecureCheckLic = 20,
            DefaultDLState = 21,

            LastActivityCeasingTimeStamp = 22,
            LastOtherLocationCheckoutCount = 23,
            PrevDayOtherLocationCheckoutCount = 24,
            AcctNumber = 25,

            NotificationUri = 26,

            AcctAuthenticationUri = 27,

            // The cloud sync manager's settings: the service endpoint and pickup URL, the object
            // storage as "serviceUrl,bucket", the encrypted storage credentials and the last sync.
            SyncVmServiceEndpoint = 28,
            SyncVmPickupUrl = 29,
            AwsObjectStorageService = 30,
            ManagerAWSCredentialShards = 31,
            LastSyncDateTime = 32
        }

        #region Table Columns Index Structures
        /// <summary>
        /// Caches LabelLog column ordinals found on the first row, so later rows skip the name
        /// lookups.
        /// </summary>
        private struct CheckOutLabelTableColumnIndexes
        {
            public int LabelIDIndex;
            public int MilleniumDayIndex;
            public int LogoutTimeIndex;
            public int LogoutLocationIDIndex;
            public int LabelStateIndex;
            public int SyncStateIndex;
        }

        /// <summary>
        /// Same role for the Label columns read by ReturnLabelObject.
        /// </summary>
        private struct LabelTableColumnIndexes
        {
            public int LabelIDIndex;
            public int MilleniumDayIndex;
            public int LabelTypeIDIndex;
            public int BadgeNameIndex;
            public int FirstNameIndex;
            public int MiddleNameIndex;
            public int LastNameIndex;
            public int PreloadedNameIDIndex;
            public int ArchivedIndex;
            public int LoginTimeIndex;
            public int LoginLocationIDIndex;
            public int LogoutTimeIndex;
            public int LogoutLocationIDIndex;
            public int Field1Index;
            public int Field2Index;
            public int Field3Index;
            public int Field4Index;
            public int Field5Index;
            public int Field6Index;
            public int Field7Index;
            public int Field8Index;
            public int Field9Index;
            public int Field10Index;
            public int NoGoListOverridedInitialsIndex;
            public int OleObjSyncStateIndex;
            public int SyncStateIndex;
            public int InstallationIDIndex;
            public int PreloadedCategoryIDIndex;
            public int LoginMethodIndex;
            public int LabelStateIndex;
        }
        #endregion

        #endregion
        #region Queries

        /// <summary>
        /// 86399 seconds added to midnight gives 23:59:59 of the same day. CurrDate1 and CurrDate2
        /// therefore bound one calendar day.
        /// </summary>
        private const double ElevenFiftyNineSecsSubtractor = 86399d;
        /// <summary>
        /// The Kind is Unspecified, and DateTime subtraction ignores Kind, so LoginTime is measured
        /// from this date as given, whether local or UTC.
        /// </summary>
        private static readonly DateTime AppBaseDateTime = new DateTime(2011, 1, 1);
        private const string CultureInfo = "";
        /// <summary>
        /// Joins the parts with no separator: part one, part two, the sequence padded to at least
        /// three digits, then the location byte. For 65, 76, sequence 12 and 66 the text is
        /// 657601266; a sequence of 1000 adds a digit instead of wrapping.
        /// </summary>
        private const string LabelIDMask = "{0}{1}{2:000}{3}";

        /// <summary>
        /// Names all 33 columns, including the three images; AssignParameterValuesToAddLabel binds
        /// a parameter for each.
        /// </summary>
        private const string InsertLabelQry = "INSERT INTO Label (LabelID, MilleniumDay, LabelTypeID, BadgeName, FirstName, MiddleName, LastName, PreloadedNameID, LoginTime, LoginLocationID, LogoutTime, LogoutLocationID, Field1, Field2, Field3, Field4, Field5, Field6, Field7, Field8, Field9, Field10, Archived, NoGoListOverridedInitials, OleObjSyncState, SyncState, InstallationID, PreloadedCategoryID, LoginMethod, LabelState, VisitorPhoto, Signature, PhotoID) VALUES (@LabelID, @MilleniumDay, @LabelTypeID, @BadgeName, @FirstName, @MiddleName, @LastName, @PreloadedNameID, @LoginTime, @LoginLocationID, @LogoutTime, @LogoutLocationID, @Field1, @Field2, @Field3, @Field4, @Field5, @Field6, @Field7, @Field8, @Field9, @Field10, @Archived, @NoGoListOverridedInitials, @OleObjSyncState, @SyncState, @InstallationID, @PreloadedCategoryID, @LoginMethod, @LabelState, @VisitorPhoto, @Signature, @PhotoID)";
        /// <summary>
        /// No image columns; SetLabelsToSync pairs it with AddParametersToInsertLabels called with
        /// false.
        /// </summary>
        private const string InsertImportedLabelQry = "INSERT INTO Label (LabelID, MilleniumDay, LabelTypeID, BadgeName, FirstName, MiddleName, LastName, PreloadedNameID, LoginTime, LoginLocationID, LogoutTime, LogoutLocationID, Field1, Field2, Field3, Field4, Field5, Field6, Field7, Field8, Field9, Field10, Archived, NoGoListOverridedInitials, OleObjSyncState, SyncState, InstallationID, PreloadedCategoryID, LoginMethod, LabelState) VALUES (@LabelID, @MilleniumDay, @LabelTypeID, @BadgeName, @FirstName, @MiddleName, @LastName, @PreloadedNameID, @LoginTime, @LoginLocationID, @LogoutTime, @LogoutLocationID, @Field1, @Field2, @Field3, @Field4, @Field5, @Field6, @Field7, @Field8, @Field9, @Field10, @Archived, @NoGoListOverridedInitials, @OleObjSyncState, @SyncState, @InstallationID, @PreloadedCategoryID, @LoginMethod, @LabelState)";
        /// <summary>
        /// Used as a count: setting SyncState to the value it already has leaves data unchanged,
        /// while ExecuteNonQuery still reports the number of matching rows.
        /// </summary>
        private const string CountLabelCheckOutsQry = "UPDATE LabelLog SET SyncState = @SyncState WHERE SyncState = @SyncState";
        /// <summary>
        /// This one does change data: rows below PrevState become OldState, and GetLabelsToSyncQry
        /// then selects OldState.
        /// </summary>
        private const string CountLabelsToSyncQry = "UPDATE Label SET SyncState = @OldState WHERE SyncState < @PrevState";
        private const string GetLabelsToSyncQry = "SELECT LabelID, MilleniumDay, LabelTypeID, BadgeName, FirstName, MiddleName, LastName, PreloadedNameID, LoginTime, LoginLocationID, LogoutTime, LogoutLocationID, Field1, Field2, Field3, Field4, Field5, Field6, Field7, Field8, Field9, Field10, Archived, NoGoListOverridedInitials, OleObjSyncState, SyncState, InstallationID, PreloadedCategoryID, LoginMethod, LabelState FROM Label WHERE SyncState = @OldState";
        /// <summary>
        /// {0} is filled with a picture state by CountPicturesWithState; the sync-state clause may
        /// be appended after it.
        /// </summary>
        private const string GetPicsCountForSyncQryBase = "SELECT COUNT(*) FROM Label WHERE OleObjSyncState = {0}";
        private const string PicsCountSyncStateClause = " AND SyncState = ";
        /// <summary>
        /// Sync state 5 is written into the text rather than bound, and TOP (1) with ORDER BY
        /// LoginTime yields the oldest pending label.
        /// </summary>
        private const string GetNextLabelPicturesToSyncQry = "SELECT TOP (1) LabelID, MilleniumDay, InstallationID, OleObjSyncState, LoginTime, VisitorPhoto, Signature, PhotoID FROM Label WHERE SyncState = 5 AND OleObjSyncState > 0 ORDER BY LoginTime";
        private const string GetNextLabelIDsWithPicturesQry = "SELECT TOP (1) LabelID, MilleniumDay, InstallationID, OleObjSyncState, LoginTime FROM Label WHERE SyncState = @SyncState AND OleObjSyncState > 0 ORDER BY LoginTime";
        /// <summary>
        /// Same counting pattern as for LabelLog: SyncState is set to its own value, so only the
        /// affected-row count matters.
        /// </summary>
        private const string CountLabelsWithPicsReadyToSyncQry = "UPDATE Label SET SyncState = @SyncState WHERE SyncState = @SyncState";
        private const string GetLabelsWithPicsReadyToSyncQry = "SELECT LabelID, MilleniumDay FROM Label WHERE SyncState = @SyncState";
        private const string SetLabelsWithPicsReadyToSyncQry = "UPDATE Label SET SyncState = @SyncState WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay";
        private const string GetLabelOleObjSyncStateQry = "SELECT OleObjSyncState FROM Label WHERE SyncState = @SyncState AND LabelID = @LabelID AND MilleniumDay = @MilleniumDay";
        /// <summary>
        /// Leaves SyncState and the picture columns alone; only the logout data and LabelState
        /// change.
        /// </summary>
        private const string SetLabelCheckOutsToSyncQry = "UPDATE Label SET LogoutTime = @LogoutTime, LogoutLocationID = @LogoutLocationID, LabelState = @LabelState WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay";
        private const string UpdatePictureQryPrefix = "UPDATE Label SET ";
        /// <summary>
        /// Completed by GetUpdatePictureQuery, which puts the column name between prefix and
        /// suffix. The bit test stops a second write of the same picture from subtracting twice.
        /// </summary>
        private const string UpdatePictureQrySuffix = " = @PictureBytes, OleObjSyncState = OleObjSyncState - @OleObjSyncState WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay AND (OleObjSyncState & @OleObjSyncState) > 0";

        /// <summary>
        /// Every row with any pending picture bit is given the same state, whatever bits it had.
        /// </summary>
        private const string UpdateLabelOleObjState = @"UPDATE Label SET OleObjSyncState = @OleObjState WHERE OleObjSyncState <> 0";
        private const string GetSettingValueQry = @"SELECT [Value] FROM [Setting] WHERE Description = @SyncState";
        /// <summary>
        /// Counts labels logged out within the day bounds, in SyncState 0 to 3, whose logout
        /// location differs from their login location.
        /// </summary>
        private const string GetPrevDayLocationCheckOutQry = @"SELECT COUNT(LabelID) FROM Label WHERE (LogoutTime BETWEEN  @LogoutTime AND @DayEnd) AND (SyncState = 0 OR SyncState = 1 OR SyncState = 2 OR SyncState = 3) AND (LogoutLocationID <> LoginLocationID)";
        /// <summary>
        /// Finds the label by LabelID and a LogoutTime within one day, for callers that pass no
        /// seconds value.
        /// </summary>
        private const string UpdateCheckOutForLabelIDQry = @"UPDATE Label SET LogoutTime = @LogoutTime, LogoutLocationID = @LogoutLocationID, SyncState = @SyncState, LabelState = @LabelState WHERE (LabelID = @LabelID) AND (LogoutTime BETWEEN @CurrDate1 AND @CurrDate2)";
        /// <summary>
        /// Finds the label by LabelID and MilleniumDay, so it matches whether or not the row has a
        /// logout time yet.
        /// </summary>
        private const string UpdateCheckOutForEpidexRedirectedLabelsQry = @"UPDATE Label SET LogoutTime = @LogoutTime, LogoutLocationID = @LogoutLocationID, SyncState = @SyncState, LabelState = @LabelState WHERE (LabelID = @LabelID) AND (MilleniumDay = @MilleniumDay)";
        /// <summary>
        /// Clears one picture bit after its upload. The bit is removed only from the state pairs
        /// listed here: 2 from 3, 1 from 5, 4 from 6, and 7 from 7. For example, state 5 with
        /// picture 1 becomes 4; any other combination updates no row.
        /// </summary>
        private const string UpdateLabelOleObjSyncStateQry = @"UPDATE Label SET OleObjSyncState = OleObjSyncState - @OleObjSyncState WHERE ((OleObjSyncState - @OleObjSyncState > -1) OR (OleObjSyncState - 4 = @OleObjSyncState)) AND (SyncState = @SyncState) AND (LabelID = @LabelID) AND (MilleniumDay = @MilleniumDay) AND ((@OleObjSyncState = 2 AND OleObjSyncState = 3) OR (@OleObjSyncState = 1 AND OleObjSyncState = 5) OR (@OleObjSyncState = 4 AND OleObjSyncState = 6) OR (@OleObjSyncState = 7 AND OleObjSyncState = 7))";
        private const string InsertorUpdateLblSgnQry = @"UPDATE Label SET Signature = @Signature, SyncState = @SyncState WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay";
        /// <summary>
        /// Clears Signature bytes on rows still InProgress and moves those rows to PrevState.
        /// </summary>
        private const string UpdatePreviousIterationSgnQry = @"UPDATE Label SET Signature = NULL, SyncState = @PrevState WHERE Signature IS NOT NULL AND SyncState = @OldState";
        private const string UpdatePreviousIterationPhotoQry = @"UPDATE Label SET PhotoID = NULL, SyncState = @PrevState WHERE PhotoID IS NOT NULL AND SyncState = @OldState";
        private const string GetLabelCheckOutQry =
@"SELECT LabelID, LogoutLocationID, LogoutTime, MilleniumDay, LabelState, SyncState FROM LabelLog WHERE SyncState = 1";

        /// <summary>
        /// {0} is a column name, filled in by SearchCheckInRecord with any "]" doubled; ORDER BY
        /// LabelID DESC puts the highest ID first.
        /// </summary>
        private const string LabelSearchQry = @"SELECT LabelID, MilleniumDay, LabelState, LoginTime, FirstName, MiddleName, LastName FROM Label WHERE [{0}] = @SearchValue AND LogoutTime BETWEEN @CurrDate1 AND @CurrDate2 ORDER BY LabelID DESC";
        private const string InsertCheckOutQry =
                        @"INSERT INTO LabelLog (LabelID, MilleniumDay, LogoutTime, LogoutLocationID, LabelState, SyncState) VALUES (@LabelID, @MilleniumDay, @LogoutTime, @LogoutLocationID, @LabelState, @SyncState)";

        /// <summary>
        /// Removes the row whatever its sync state.
        /// </summary>
        private const string deleteCheckInRecordQry = @"DELETE FROM Label WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay";
        /// <summary>
        /// The extra SyncState condition turns the delete into a no-op once the row's state has
        /// moved on.
        /// </summary>
        private const string deleteCheckInRecordWithSyncStatusQry = @"DELETE FROM Label WHERE LabelID = @LabelID AND MilleniumDay = @MilleniumDay AND SyncState = @state";
        /// <summary>
        /// Increments the stored value inside the database rather than writing the number
        /// GetLabelIDToSet computed.
        /// </summary>
        private const string UpdateLastCheckInIDValueQry = @"UPDATE Setting SET [Value] = [Value] +1 WHERE Description = @SyncState";
        /// <summary>
        /// Writes the text "1" as the new day's first sequence.
        /// </summary>
        private const string ResetLastCheckInIDValueQry = @"UPDATE Setting SET [Value] = '1' WHERE Description = @SyncState";
        private const string UpdateSettingValQry = @"UPDATE Setting SET [Value] = @value WHERE Description = @SyncState";
        #endregion
    }
}
