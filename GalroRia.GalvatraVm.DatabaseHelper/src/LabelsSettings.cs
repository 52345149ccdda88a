using GalroRia.GalvatraVm.ExternalDependencies;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Fixed COM identity for the class; with ClassInterfaceType.None no class interface is
    /// generated, so COM clients reach these members only through ILabelsSettings.
    /// </summary>
    [Guid("FF681DB9-E99F-43CD-A933-0FC9B34254A9")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class LabelsSettings : ILabelsSettings
    {
        #region "Public Members"

        /// <summary>
        /// Number of additional-info slots on each label. It must agree with the four IncludeInfo1
        /// to IncludeInfo4 column groups spelled out in the insert and update SQL, and it sizes the
        /// per-slot delete counters that SaveLabelAdditionalInfo fills and ResetSavedAnswers reads.
        /// </summary>
        public const byte NUMBER_OF_ADD_INFO_PER_LABEL = 4;

        #endregion "Public Members"

        #region "Private Members"

        /// <summary>
        /// One entry per label type ID. An entry is null before the label is touched, a placeholder
        /// with LabelTypeID 0xFF after a load that found no row or failed, or the settings read
        /// from the database, created by the seeding methods or handed in by SetSettingsToSync.
        /// </summary>
        private LabelSettings[] _LabelsSettings;
        /// <summary>
        /// Parallel to _LabelsSettings. The indexer reloads any entry whose flag is false,
        /// SaveLabelSettings treats a false flag as nothing to save, and the seeding methods only
        /// build settings for entries whose flag is false.
        /// </summary>
        private bool[] _LabelsSettingsLoadedStatus;
        /// <summary>
        /// Count of label types; valid indexes run from 0 to this value minus one. It stays 0 until
        /// SetCurrentConfigInfo, LoadSettings or InitLabelsSettings assigns it, bounds the indexer
        /// and every per-label loop, and is written into the title query when the license is not
        /// checked.
        /// </summary>
        private byte _SupportedLabels;
        /// <summary>
        /// Connection string, database mode, current license ID and logging settings shared by
        /// every method; assigned through _DBProps and dereferenced without a null check.
        /// </summary>
        private DBProperties _DBProperties;
        /// <summary>
        /// Chosen once in SetCurrentConfigInfo; when true the indexer's on-demand load also reads
        /// each slot's stored answers.
        /// </summary>
        private bool _IncludeAddInfo;

        #endregion "Private Members"

        /// <summary>
        /// Leaves every field at its default. _DBProps must be set, and one of
        /// SetCurrentConfigInfo, LoadSettings or InitLabelsSettings called, before the indexer or
        /// any save, because those read the arrays and _DBProperties.
        /// </summary>
        public LabelsSettings()
        {
        }

        #region ILabelsSettings Members

        /// <summary>
        /// This will return settings for a specific label
        /// </summary>
        public LabelSettings this[short index]
        {
            // The index runs from 0 to SupportedLabels minus one; anything else throws
            // ArgumentException. A label whose loaded flag is false is fetched from the database
            // here, so the first access costs a query. If that load finds no row or fails, the
            // returned object is the placeholder with LabelTypeID 0xFF and the flag stays false,
            // so the next access queries again.
            get
            {
                if (index < 0 || index >= _SupportedLabels)
                {
                    throw new ArgumentException("index must be greater than zero and less than SupportedLabels");
                }

                if (!_LabelsSettingsLoadedStatus[index])
                {
                    // Answers are read as well only when _IncludeAddInfo was set by
                    // SetCurrentConfigInfo.
                    LoadLabelSettings(index, _IncludeAddInfo);
                }

                return _LabelsSettings[index];
            }
        }

        /// <summary>
        /// Write-only hook through which the owning code supplies the database properties; nothing
        /// else in the class assigns _DBProperties.
        /// </summary>
        internal DBProperties _DBProps { set { _DBProperties = value; } }

        /// <summary>
        /// This will return the number of labels supported by this VM
        /// </summary>
        public short SupportedLabels
        {
            get
            {
                return _SupportedLabels;
            }
        }

        /// <summary>
        /// This will return the max number of additional info per label.
        /// </summary>
        public short NumberAdditionalInfoPerLabel
        {
            get
            {
                return NUMBER_OF_ADD_INFO_PER_LABEL;
            }
        }

        /// <summary>
        /// This will set the state of data to ClearAfterSync to allow only the server to have the data
        /// </summary>
        public void CompleteSyncProcess()
        {
            // Does nothing in eNone mode. The three updates share one command and one open
            // connection but no transaction, so when the second or third statement fails the
            // earlier tables keep their new state and the error is only logged.
            if (_DBProperties._DBMode != DBProperties.eDBMode.eNone)
            {
                using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
                {
                    // LabelsSettings rows with SyncState 3 get 2; the next two statements do the
                    // same for the additional-info and answer tables through their own state
                    // columns.
                    using (SqlCeCommand cmd = new SqlCeCommand("UPDATE LabelsSettings SET SyncState = 2 WHERE (SyncState = 3)", cnn))
                    {
                        cmd.CommandType = CommandType.Text;

                        try
                        {
                            cnn.Open();
                            int RecordCount = cmd.ExecuteNonQuery();

                            cmd.CommandText = "UPDATE LabelsAdditionalInfo SET InfoSyncState = 2 WHERE (InfoSyncState = 3)";
                            RecordCount = cmd.ExecuteNonQuery();

                            cmd.CommandText = "UPDATE LabelAddlInfoAnswers SET AnswerSyncState = 2 WHERE (AnswerSyncState = 3)";
                            RecordCount = cmd.ExecuteNonQuery();
                        }
                        catch (SqlCeException e)
                        {
                            if (_DBProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.CompleteSyncProcess", e.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            if (_DBProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.CompleteSyncProcess", e.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This will retrieve Additional Info Answers that need to be synced
        /// </summary>
        public LabelInfoAnswer[] GetAdditionalInfoAnswersToSync()
        {
            // Returns null in eNone mode, when no answer row has AnswerSyncState 1 or 3, or when a
            // query fails; otherwise an array with one entry per matching row.
            if (_DBProperties._DBMode != DBProperties.eDBMode.eNone)
            {
                using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM LabelAddlInfoAnswers AS A " +
                        "WHERE (A.AnswerSyncState = 1) OR (A.AnswerSyncState = 3)", cnn))
                    {
                        cmd.CommandType = CommandType.Text;

                        try
                        {
                            cnn.Open();
                            
                            // The count runs first so that the row query, the reader and the list
                            // are skipped when nothing is pending; a count of zero falls through
                            // to the null return.
                            object Count = cmd.ExecuteScalar();

                            if (Count != null && Convert.ToInt32(Count) > 0)
                            {
                                cmd.CommandText = "SELECT A.LabelNumber, A.InfoNumber, A.LabelTypeID, A.InfoAnswer, A.InfoAnswerID, A.AnswerSyncState FROM LabelAddlInfoAnswers AS A " +
                        "WHERE (A.AnswerSyncState = 1) OR (A.AnswerSyncState = 3)";

                                // Stays null unless the reader returns a row, which leads to the
                                // null return further down.
                                List<LabelInfoAnswer> Answers = null;

                                using (SqlCeDataReader sqldr = cmd.ExecuteReader())
                                {
                                    if (sqldr.Read())
                                    {
                                        Answers = new List<LabelInfoAnswer>();
                                        // Column ordinals are looked up once, after the first row
                                        // is read, and reused for that row and every later row.
                                        int LabelTypeIDInOrdinal = sqldr.GetOrdinal("LabelTypeID");
                                        int InfoNumberInOrdinal = sqldr.GetOrdinal("InfoNumber");
                                        int AnswerInOrdinal = sqldr.GetOrdinal("InfoAnswer");
                                        int SyncStateInOrdinal = sqldr.GetOrdinal("AnswerSyncState");

                                        // Each entry keeps the stored answer text and sync state;
                                        // the label type ID and info number are read as bytes, so
                                        // a value of another type makes GetByte throw, which the
                                        // catch below logs before the method returns null.
                                        Answers.Add(new LabelInfoAnswer(new AddlInfoAnswer(sqldr.GetString(AnswerInOrdinal), (SettingSyncState)sqldr.GetByte(SyncStateInOrdinal)),
                                            sqldr.GetByte(LabelTypeIDInOrdinal), sqldr.GetByte(InfoNumberInOrdinal)));
                                        while (sqldr.Read())
                                        {
                                            Answers.Add(new LabelInfoAnswer(new AddlInfoAnswer(sqldr.GetString(AnswerInOrdinal), (SettingSyncState)sqldr.GetByte(SyncStateInOrdinal)),
                                            sqldr.GetByte(LabelTypeIDInOrdinal), sqldr.GetByte(InfoNumberInOrdinal)));
                                        }
                                    }
                                }

                                if (Answers != null)
                                {
                                    return Answers.ToArray();
                                }
                            }
                        }
                        catch (SqlCeException e)
                        {
                            if (_DBProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.GetLLabelAdditionalInfoAnswersToSyncist", e.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            if (_DBProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.GetLLabelAdditionalInfoAnswersToSyncist", e.ToString());
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets Additional information Answers after they have been synced
        /// </summary>
        /// <param name="AddlInfoAnswersToSync"></param>
        public void SetAdditionalInfoAnswersToSync(LabelInfoAnswer[] AddlInfoAnswersToSync)
        {
            // A null or empty array leaves memory and database untouched.
            if (AddlInfoAnswersToSync == null || AddlInfoAnswersToSync.Length == 0)
            {
                return;
            }

            byte LabelTypeID;

            foreach (LabelInfoAnswer Answer in AddlInfoAnswersToSync)
            {
                // The type ID indexes _LabelsSettings directly. The indexer call below loads the
                // label first when needed and throws ArgumentException for an ID outside 0 to
                // SupportedLabels minus one; that throw happens before the try block, so it
                // reaches the caller.
                LabelTypeID = Answer.LabelTypeID;

                // Before we update the answer, we make sure the label exists in our collection of labels
                if (this[LabelTypeID].AdditionalInfo == null)
                {
                    _LabelsSettings[LabelTypeID] = new LabelSettings();
                    _LabelsSettings[LabelTypeID].AdditionalInfo = new LabelsAdditionalInfos();
                }

                // Flagging the slot is what makes SaveLabelAdditionalInfo write its answers and
                // ResetSavedAnswers trim it further down in this method.
                _LabelsSettings[LabelTypeID].AdditionalInfo[Answer.InfoNumber].InfoAnswers._ChangesPendingForSaving = true;

                // The incoming sync state is captured as a byte, the answer itself is marked
                // Complete, and the captured byte is then cast to Validate.eStatus and passed to
                // AddAnswer as the record status.
                byte SyncState = (byte)Answer.AddlInfAnswer.SyncState;
                Answer.AddlInfAnswer.SyncState = SettingSyncState.Complete;

                _LabelsSettings[LabelTypeID].AdditionalInfo[Answer.InfoNumber].InfoAnswers.AddAnswer(Answer.AddlInfAnswer, (Validate.eStatus)SyncState);
            }

            // Every label with a non-null entry, not only those named in the input, is written in
            // one transaction through one shared command.
            using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
            {
                try
                {
                    cnn.Open();

                    // One delete counter per info slot, filled by SaveLabelAdditionalInfo and read
                    // by ResetSavedAnswers once the transaction is committed.
                    int NumberOfAddInfoPerLabel = LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL;
                    int[] TransactionCount = new int[NumberOfAddInfoPerLabel];

                    using (SqlCeTransaction transaction = cnn.BeginTransaction())
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand("", cnn, transaction))
                        {
                            for (LabelTypeID = 0; LabelTypeID < _SupportedLabels; LabelTypeID++)
                            {
                                if (_LabelsSettings[LabelTypeID] != null)
                                {
                                    // A false return means an answer write hit an error; throwing
                                    // here skips Commit, so the using block disposes the
                                    // transaction uncommitted and the catch below logs the
                                    // exception.
                                    if (!SaveLabelAdditionalInfo(LabelTypeID, cmd, transaction, true, ref TransactionCount))
                                    {
                                        // This SHOULD never happen... if it does... we do NOT want to remove the records from our local DB
                                        throw new Exception("Not able to save a label setting... this should never happen... please notify tech support");
                                    }
                                }
                            }
                        }

                        // The in-memory answer lists are trimmed only after Commit succeeds, so a
                        // failed save leaves them as they were.
                        transaction.Commit();

                        // What was saved is now as stored, as SaveLabelSettings leaves it.
                        for (LabelTypeID = 0; LabelTypeID < _SupportedLabels; LabelTypeID++)
                            if (_LabelsSettings[LabelTypeID] != null)
                                ResetSavedAnswers(LabelTypeID, TransactionCount);
                    }
                }
                catch (SqlCeException e)
                {
                    if (_DBProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetAdditionalInfoAnswersToSync", e.ToString());
                    }
                }
                catch (Exception e)
                {
                    if (_DBProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetAdditionalInfoAnswersToSync", e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// This will retrieve label titles
        /// </summary>
        /// <param name="RetrieveEnabledLabelsOnly">If true only the titles for the enabled labels will be retrieve.</param>
        /// <param name="ValidateLicenseID">If true, only LabelTitles for the current license id are returned</param>
        /// <returns>An array containing the label titles requested.</returns>
        public string[] GetLabelTitles(bool RetrieveEnabledLabelsOnly = false, bool ValidateLicenseID = false)
        {
            // Returns the titles ordered by label type ID, or an empty array when no row matches
            // or a query fails.
            using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(BuildGetLabelTitleSQLCommand(RetrieveEnabledLabelsOnly, ValidateLicenseID), cnn))
                {
                    cmd.CommandType = CommandType.Text;

                    try
                    {
                        cnn.Open();

                        using (SqlCeDataReader sqldr = cmd.ExecuteReader())
                        {
                            if (sqldr.Read())
                            {
                                // We were able to retrieve the labels settings from the local DB so we can return them and we are done
                                List<string> retList = new List<string>();

                                // A NULL title becomes an empty string, so every matching row
                                // still yields one entry in the result.
                                retList.Add(sqldr.IsDBNull(0) ? string.Empty : sqldr.GetString(0));
                                while (sqldr.Read())
                                {
                                    retList.Add(sqldr.IsDBNull(0) ? string.Empty : sqldr.GetString(0));
                                }

                                return retList.ToArray();
                            }
                        }

                        // If we get here we don't have label titles 
                        cmd.CommandText = "SELECT ApplicationDBVersion FROM ApplicationInfo";

                        // Reached only when no title row matched. Every ApplicationDBVersion value
                        // is gathered and written to the log with the current license ID, and this
                        // log call does not check LogErrors; the method still returns an empty
                        // array.
                        using (SqlCeDataReader sqldr = cmd.ExecuteReader())
                        {
                            if (sqldr.Read())
                            {
                                List<int> versionList = new List<int>();

                                versionList.Add(sqldr.GetInt32(0));
                                while (sqldr.Read())
                                {
                                    versionList.Add(sqldr.GetInt32(0));
                                }

                                GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.GetLabelTitles", string.Format("Failed to get Label Titles. Current License ID = {0}. Versions = {1}",
                                    _DBProperties._CurrentLicenseID, string.Join(", ", versionList)));
                            }
                        }
                    }
                    catch (SqlCeException e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.GetLabelTitles", e.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.GetLabelTitles", e.ToString());
                        }
                    }

                    // Reached when no title row was found or after an error was logged.
                    return new string[0];
                }
            }
        }

        /// <summary>
        /// With ValidateLicenseID the rows are filtered by the current license ID only; otherwise
        /// by LabelTypeID below SupportedLabels, with no license filter. Example: SupportedLabels
        /// 10 with enabled labels only gives WHERE LabelTypeID &lt; 10 AND LabelEnabled = 1,
        /// ordered by LabelTypeID.
        /// </summary>
        private string BuildGetLabelTitleSQLCommand(bool RetrieveEnabledLabelsOnly, bool ValidateLicenseID)
        {
            if (ValidateLicenseID)
            {
                return string.Format("SELECT LabelTitle FROM LabelsSettings WHERE LicenseID = {0} {1} ORDER BY LabelTypeID ASC ",
                _DBProperties._CurrentLicenseID,
                (RetrieveEnabledLabelsOnly? " AND LabelEnabled = 1" : "")
                );
            }

            return string.Format("SELECT LabelTitle FROM LabelsSettings WHERE LabelTypeID < {0} {1} ORDER BY LabelTypeID ASC ",
            _SupportedLabels,
            (RetrieveEnabledLabelsOnly ? " AND LabelEnabled = 1" : "")
            );
        }

        /// <summary>
        /// This will retrieve label settings that need to be synced
        /// </summary>
        public LabelSettings[] GetSettingsToSync()
        {
            // Returns the current license's settings whose SyncState is 1 or 3, or null when there
            // are none or a query fails.
            using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(string.Format("SELECT COUNT(*) FROM LabelsSettings WHERE SyncState IN(1, 3) AND LicenseID = {0}", _DBProperties._CurrentLicenseID), cnn))
                {
                    cmd.CommandType = CommandType.Text;

                    try
                    {
                        cnn.Open();
                        
                        object Count = cmd.ExecuteScalar();

                        if (Count != null && Convert.ToInt32(Count) > 0)
                        {
                            // SELECT * supplies every column that LoadSqlLabelSettingsFromReader
                            // reads by name.
                            cmd.CommandText = "SELECT * FROM LabelsSettings WHERE SyncState IN(1, 3) AND LicenseID = " + _DBProperties._CurrentLicenseID;

                            List<LabelSettings> Retlist = null;

                            using (SqlCeDataReader sqldr = cmd.ExecuteReader())
                            {
                                if (sqldr.Read())
                                {
                                    Retlist = new List<LabelSettings>();
                                    // A row that fails to convert still yields a partly filled
                                    // object, because LoadSqlLabelSettingsFromReader logs the
                                    // error and returns what it has.
                                    Retlist.Add(LoadSqlLabelSettingsFromReader(sqldr));
                                    while (sqldr.Read())
                                    {
                                        Retlist.Add(LoadSqlLabelSettingsFromReader(sqldr));
                                    }
                                }
                            }

                            if (Retlist != null)
                            {
                                return Retlist.ToArray();
                            }
                        }
                    }
                    catch (SqlCeException e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.GetLabelsSettingsToSync", e.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.GetLabelsSettingsToSync", e.ToString());
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the database with the synced settings so that we won't sync again unnecessarily
        /// </summary>
        public void SetSettingsToSync(LabelSettings[] LabelsSettingsToSync)
        {
            // Stores each returned setting in memory and rewrites its database row as Complete. A
            // null or empty array does nothing.
            if (LabelsSettingsToSync == null || LabelsSettingsToSync.Length == 0)
            {
                return;
            }

            byte LabelTypeID;
            foreach (LabelSettings LabelSetting in LabelsSettingsToSync)
            {
                // The incoming LabelTypeID indexes _LabelsSettings directly, before any try block,
                // so an ID at or beyond the array length throws IndexOutOfRangeException to the
                // caller.
                LabelTypeID = LabelSetting.LabelTypeID;

                // Before we update the label, we make sure the label exists in our collection of labels
                if (_LabelsSettings[LabelTypeID] == null)
                {
                    _LabelsSettings[LabelTypeID] = new LabelSettings();
                    _LabelsSettings[LabelTypeID].AdditionalInfo = new LabelsAdditionalInfos();
                }

                // The incoming object itself becomes the cached entry; its loaded flag is not
                // changed.
                _LabelsSettings[LabelTypeID] = LabelSetting;

                // Update the DB with the results from the request. Otherwise we will keep syncing over and over again
                using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
                {
                    try
                    {
                        cnn.Open();

                        using (SqlCeTransaction transaction = cnn.BeginTransaction())
                        {
                            using (SqlCeCommand cmd = new SqlCeCommand(BuildUpdateLabelSettingstSqlText(), cnn, transaction))
                            {
                                cmd.CommandType = CommandType.Text;

                                // The cached object is marked Complete before its values become
                                // parameters; outside eCentral mode,
                                // SetLabelSettingsAddParametersFromLabelSettings stores 0 as
                                // SyncState instead.
                                _LabelsSettings[LabelTypeID].SyncState = SettingSyncState.Complete;
                                SetLabelSettingsAddParametersFromLabelSettings(cmd, _LabelsSettings[LabelTypeID]);

                                // The update matches on LabelTypeID and the current license ID, so
                                // a row stored under another license is left alone, and the
                                // returned count is not checked.
                                int RecordsAffected = cmd.ExecuteNonQuery();
                            }

                            transaction.Commit();
                        }
                    }
                    catch (SqlCeException e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetSettingsToSync", e.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetSettingsToSync", e.ToString());
                        }
                    }
                }
            }
        }

        #endregion ILabelsSettings Members

        #region "Public Methods"

        /// <summary>
        /// Seeds the settings table for a configuration inside the caller's transaction, with no
        /// catch, so errors propagate and the caller decides on rollback. SupLabels must be 7 to
        /// 12. For each type ID, an existing row only has its LicenseID rewritten; a missing row is
        /// built from LabelSettingConfig when given, or from defaults, and inserted. Example:
        /// SupLabels 9 with rows for 0 to 7 gives eight license updates and one insert for type 8.
        /// </summary>
        internal void LoadSettings(SqlCeTransaction transaction, string MacAddr, byte SupLabels, LabelSettings LabelSettingConfig = null, string[] LabelDefaultTitles = null)
        {
            if (SupLabels < 7 || SupLabels > 12)
            {
                throw new ArgumentException("SupLabels is not a valid value");
            }

            // Titles are looked up by type ID, so a supplied array needs an entry for each label
            // that gets inserted.
            if (LabelDefaultTitles == null)
            {
                LabelDefaultTitles = GetDefaultTitles(SupLabels);
            }

            // _SupportedLabels changes before the arrays are sized; a smaller value keeps the
            // longer arrays, and only the first SupLabels entries are used.
            this._SupportedLabels = SupLabels;

            // Arrays are created on the first call and grow on a later call with a larger
            // SupLabels.
            if (_LabelsSettings == null)
            {
                _LabelsSettings = new LabelSettings[_SupportedLabels];
                _LabelsSettingsLoadedStatus = new bool[_SupportedLabels];
            }
            else if (_LabelsSettings.Length < _SupportedLabels)
            {
                Array.Resize(ref _LabelsSettings, _SupportedLabels);
                Array.Resize(ref _LabelsSettingsLoadedStatus, _SupportedLabels);
            }

            // The returned string is parsed below as hexadecimal with Convert.ToInt32, so a string
            // that is not hex throws FormatException, which reaches the caller.
            string LicenseID = GalvatraVmLibrary.RetreiveMacAddress(MacAddr, _DBProperties.InstallationIDString, _DBProperties.InstallationIDString + SupLabels.ToString());
            using (SqlCeCommand CmdOwnerCheck = new SqlCeCommand("SELECT LicenseID FROM LabelsSettings WHERE LabelTypeID = @LabelTypeID", transaction.Connection, transaction))
            {
                using (SqlCeCommand cmdInsertIntoTable = new SqlCeCommand(BuildInsertLabelsSqlCommand(), transaction.Connection, transaction))
                {
                    using (SqlCeCommand cmdUpdateLicenseCmd = new SqlCeCommand(@"UPDATE LabelsSettings SET LicenseID = @LicenseID WHERE LabelTypeID = @LabelTypeID", transaction.Connection, transaction))
                    {
                        CmdOwnerCheck.CommandType = CommandType.Text;
                        cmdInsertIntoTable.CommandType = CommandType.Text;
                        cmdUpdateLicenseCmd.CommandType = CommandType.Text;

                        // Each command gets its parameters once here; inside the loop only their
                        // values change per label.
                        SqlCeParameter prmTableTypeID = CmdOwnerCheck.Parameters.Add("@LabelTypeID", SqlDbType.TinyInt);

                        // The parsed value becomes the current license for the whole object, and
                        // the insert's @LicenseID parameter is filled from it.
                        _DBProperties._CurrentLicenseID = Convert.ToInt32(LicenseID, 16);
                        cmdUpdateLicenseCmd.Parameters.Add("@LicenseID", SqlDbType.Int).Value = _DBProperties._CurrentLicenseID;
                        
                        SqlCeParameter prmLabelTypeID = cmdUpdateLicenseCmd.Parameters.Add("@LabelTypeID", SqlDbType.TinyInt);

                        for (byte i = 0; i < _SupportedLabels; i++)
                        {
                            prmTableTypeID.Value = i;
                            // A non-null result means a row for this type ID already exists under
                            // some license; that row is moved to the current license and nothing
                            // is inserted.
                            object RetObj = CmdOwnerCheck.ExecuteScalar();

                            if (RetObj != null)
                            {
                                prmLabelTypeID.Value = i;
                                int RecordsAffected = cmdUpdateLicenseCmd.ExecuteNonQuery();
                                continue;
                            }

                            // A label already loaded in memory is inserted as it stands; only
                            // unloaded ones are created from the template or defaults and then
                            // flagged as loaded.
                            if (!_LabelsSettingsLoadedStatus[i])
                            {
                                if (LabelSettingConfig != null)
                                {
                                    _LabelsSettings[i] = CreateLabelsSettingTemplate(LabelSettingConfig, i, LabelDefaultTitles[i]);
                                }
                                else
                                {
                                    _LabelsSettings[i] = CreateDefaultLabelsSetting(i, LabelDefaultTitles[i]);
                                }

                                _LabelsSettingsLoadedStatus[i] = true;
                            }

                            // The first insert adds all parameters to the command; later
                            // iterations find them present and only replace their values. The two
                            // helpers differ in SyncState: the adding one stores 0 outside
                            // eCentral mode, the other stores the label's own state.
                            if (cmdInsertIntoTable.Parameters.Count > 0)
                            {
                                SetLabelSettingsParametersFromLabelSettings(cmdInsertIntoTable, _LabelsSettings[i]);
                            }
                            else
                            {
                                SetLabelSettingsAddParametersFromLabelSettings(cmdInsertIntoTable, _LabelsSettings[i]);
                            }

                            int RowsAffected = cmdInsertIntoTable.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as LoadSettings, except that the parsed license ID goes only into
        /// the license update and is not stored as _DBProperties._CurrentLicenseID. Inserted rows
        /// therefore take whatever current license ID the properties already hold, because both
        /// parameter helpers read it from there.
        /// </summary>
        internal void InitLabelsSettings(SqlCeTransaction transaction, string MacAddr, byte SupLabels, LabelSettings LabelSettingConfig = null, string[] LabelDefaultTitles = null)
        {
            if (SupLabels < 7 || SupLabels > 12)
            {
                throw new ArgumentException("SupLabels is not a valid value");
            }

            if (LabelDefaultTitles == null)
            {
                LabelDefaultTitles = GetDefaultTitles(SupLabels);
            }

            this._SupportedLabels = SupLabels;
            
            if (_LabelsSettings == null)
            {
                _LabelsSettings = new LabelSettings[_SupportedLabels];
                _LabelsSettingsLoadedStatus = new bool[_SupportedLabels];
            }
            else if (_LabelsSettings.Length < _SupportedLabels)
            {
                Array.Resize(ref _LabelsSettings, _SupportedLabels);
                Array.Resize(ref _LabelsSettingsLoadedStatus, _SupportedLabels);
            }

            string LicenseID = GalvatraVmLibrary.RetreiveMacAddress(MacAddr, _DBProperties.InstallationIDString, _DBProperties.InstallationIDString + SupLabels.ToString());
            using (SqlCeCommand CmdOwnerCheck = new SqlCeCommand("SELECT LicenseID FROM LabelsSettings WHERE LabelTypeID = @LabelTypeID", transaction.Connection, transaction))
            {
                using (SqlCeCommand cmTrysToUpdate = new SqlCeCommand(BuildInsertLabelsSqlCommand(), transaction.Connection, transaction))
                {
                    using (SqlCeCommand cmdUpdateLicense = new SqlCeCommand(@"UPDATE LabelsSettings SET LicenseID = @LicenseID WHERE LabelTypeID = @LabelTypeID", transaction.Connection, transaction))
                    {
                        CmdOwnerCheck.CommandType = CommandType.Text;
                        cmTrysToUpdate.CommandType = CommandType.Text;
                        cmdUpdateLicense.CommandType = CommandType.Text;

                        SqlCeParameter prmTableTypeID = CmdOwnerCheck.Parameters.Add("@LabelTypeID", SqlDbType.TinyInt);

                        // This value reaches only the update of rows that already exist.
                        cmdUpdateLicense.Parameters.Add("@LicenseID", SqlDbType.Int).Value = Convert.ToInt32(LicenseID, 16);

                        SqlCeParameter prmLabelTypeID = cmdUpdateLicense.Parameters.Add("@LabelTypeID", SqlDbType.TinyInt);

                        for (byte i = 0; i < _SupportedLabels; i++)
                        {
                            prmTableTypeID.Value = i;
                            object RetObj = CmdOwnerCheck.ExecuteScalar();

                            if (RetObj != null)
                            {
                                prmLabelTypeID.Value = i;

                                int RecordsAffected = cmdUpdateLicense.ExecuteNonQuery();
                                continue;
                            }

                            if (!_LabelsSettingsLoadedStatus[i])
                            {
                                if (LabelSettingConfig != null)
                                {
                                    _LabelsSettings[i] = CreateLabelsSettingTemplate(LabelSettingConfig, i, LabelDefaultTitles[i]);
                                }
                                else
                                {
                                    _LabelsSettings[i] = CreateDefaultLabelsSetting(i, LabelDefaultTitles[i]);
                                }

                                _LabelsSettingsLoadedStatus[i] = true;
                            }

                            if (cmTrysToUpdate.Parameters.Count > 0)
                            {
                                SetLabelSettingsParametersFromLabelSettings(cmTrysToUpdate, _LabelsSettings[i]);
                            }
                            else
                            {
                                SetLabelSettingsAddParametersFromLabelSettings(cmTrysToUpdate, _LabelsSettings[i]);
                            }

                            int RowsAffected = cmTrysToUpdate.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does its work only while _SupportedLabels is 0. The label count comes from
        /// GetSupportedLabelCount; a count from 1 to 12 allocates both arrays with every flag false
        /// and returns true. A count of 0 returns false and leaves a later call free to try again;
        /// a count above 12 returns false but stays in _SupportedLabels, so later calls also return
        /// false and the arrays stay unallocated.
        /// </summary>
        internal bool SetCurrentConfigInfo(bool ConfigMode_Sync)
        {
            bool Ret = false;
            // In eNone mode the answers are always loaded, whatever the caller asked for.
            if (_DBProperties._DBMode == DBProperties.eDBMode.eNone)
            {
                ConfigMode_Sync = true;
            }

            if (_SupportedLabels == 0)
            {
                _SupportedLabels = (byte)GalvatraVmLibrary.GetSupportedLabelCount(_DBProperties);
                _IncludeAddInfo = ConfigMode_Sync;

                if (_SupportedLabels > 0 && _SupportedLabels <= 12)
                {
                    _LabelsSettings = new LabelSettings[_SupportedLabels];
                    _LabelsSettingsLoadedStatus = new bool[_SupportedLabels];

                    for (byte i = 0; i < _SupportedLabels; i++)
                    {
                        _LabelsSettingsLoadedStatus[i] = false;
                    }

                    Ret = true;
                }
            }

            return Ret;
        }

        /// <summary>
        /// Saves setting for a label
        /// </summary>
        /// <param name="LabelTypeID">ID for the label to save</param>
        /// <param name="SaveAdditionalInfoAnswersOnly">When true this method will save only saved answers for additional info in the database and NOT update the settings</param>
        public bool SaveLabelSettings(short LabelTypeID, bool SaveAdditionalInfoAnswersOnly = false)
        {
            // Returns true when the label and its answer changes are committed, or when the label
            // was never loaded; false when an answer write fails or an error is logged. An ID
            // outside 0 to SupportedLabels minus one throws ArgumentException.
            bool bRetValue = false;

            if (LabelTypeID < 0 || LabelTypeID >= _SupportedLabels)
            {
                throw new ArgumentException("index must be greater than zero and less than SupportedLabels");
            }

            if (!_LabelsSettingsLoadedStatus[LabelTypeID])
            {
                // We don't have this record in the DB yet.  So why are we calling to save?  Just return true since it was never changed
                return true;
            }

            using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
            {
                try
                {
                    cnn.Open();

                    using (SqlCeTransaction transaction = cnn.BeginTransaction())
                    {
                        int NumberOfAddInfoPerLabel = LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL;
                        int[] TransactionCount = new int[NumberOfAddInfoPerLabel];

                        using (SqlCeCommand cmd = new SqlCeCommand("", cnn, transaction))
                        {
                            cmd.CommandType = CommandType.Text;

                            // Without the answers-only flag, the label is marked UpdateToCloud and
                            // its full row rewritten before the answers; outside eCentral mode the
                            // stored SyncState is 0.
                            if (!SaveAdditionalInfoAnswersOnly)
                            {
                                _LabelsSettings[LabelTypeID].SyncState = SettingSyncState.UpdateToCloud;
                                cmd.CommandText = BuildUpdateLabelSettingstSqlText();

                                SetLabelSettingsAddParametersFromLabelSettings(cmd, _LabelsSettings[LabelTypeID]);

                                // Save changes
                                int RecordCount = cmd.ExecuteNonQuery();
                            }

                            // SaveLabelAdditionalInfo clears this command's parameters and reuses
                            // it for answer updates, so the settings update has to run first. On
                            // failure the rollback undoes the settings update too.
                            if (!SaveLabelAdditionalInfo(LabelTypeID, cmd, transaction, false, ref TransactionCount))
                            {
                                transaction.Rollback();
                                return bRetValue;
                            }
                        }

                        transaction.Commit();

                        // Runs only after Commit, with the per-slot delete counts that
                        // SaveLabelAdditionalInfo recorded.
                        ResetSavedAnswers(LabelTypeID, TransactionCount);

                        bRetValue = true;
                    }
                }
                catch (SqlCeException e)
                {
                    if (_DBProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetSettingsToSync", e.ToString());
                    }
                }
                catch (Exception e)
                {
                    if (_DBProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.SetSettingsToSync", e.ToString());
                    }
                }
            }

            return bRetValue;
        }

        #endregion "Public Methods"

        #region "Private Methods"

        /// <summary>
        /// Puts a placeholder with LabelTypeID 0xFF in the slot first, so after a call the slot is
        /// never null even when no row is found or the query fails; in those cases the loaded flag
        /// stays false. The query inner-joins LabelsAdditionalInfo and filters by the current
        /// license, so a label without info rows, or stored under another license, is not found.
        /// Only the first joined row is read.
        /// </summary>
        private void LoadLabelSettings(short LabelTypeID, bool IncludeAddInfo)
        {
            _LabelsSettings[LabelTypeID] = new LabelSettings();
            _LabelsSettings[LabelTypeID].LabelTypeID = 0xFF;

            using (SqlCeConnection cnn = new SqlCeConnection(_DBProperties._GetConnectionString()))
            {
                using (SqlCeCommand cmd = new SqlCeCommand(
                    string.Format(@"SELECT LabelsSettings.*, LabelsAdditionalInfo.* FROM LabelsSettings INNER JOIN LabelsAdditionalInfo 
                    ON LabelsSettings.LabelTypeID  = LabelsAdditionalInfo.LabelTypeID WHERE LabelsSettings.LabelTypeID = {0} AND LabelsSettings.LicenseID = {1}", 
                   LabelTypeID, _DBProperties._CurrentLicenseID), cnn)
                    )
                {
                    cmd.CommandType = CommandType.Text;

                    try
                    {
                        cnn.Open();

                        using (SqlCeDataReader sqldr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (sqldr.Read())
                            {
                                // We were able to retrieve the labels settings from the local DB so we can return them and we are done
                                _LabelsSettings[LabelTypeID] = LoadSqlLabelSettingsFromReader(sqldr);
                                _LabelsSettingsLoadedStatus[LabelTypeID] = true;
                            }
                        }

                        // Answers are loaded through the same command and connection whether or
                        // not the settings row was found.
                        if (IncludeAddInfo)
                        {
                            LoadassociatedAdditionalInfo(LabelTypeID, cmd);
                        }
                    }
                    catch (SqlCeException e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.LoadLabelSettings", e.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.LoadLabelSettings", e.ToString());
                        }
                    }
                }
            }
        }

        private void SetLabelSettingsAddParametersFromLabelSettings(SqlCeCommand cmd, LabelSettings LabelSetting)
        {
            byte IncludeInfoInfoIDRefVal = 0;

            try
            {
                cmd.Parameters.Add("@LabelEnabled", SqlDbType.Bit).Value = LabelSetting.LabelEnabled;
                cmd.Parameters.Add("@LabelTitle", SqlDbType.NVarChar, 50).Value = string.IsNullOrEmpty(LabelSetting.LabelTitle) ? DBNull.Value : LabelSetting.LabelTitle;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 120).Value = string.IsNullOrEmpty(LabelSetting.Description) ? DBNull.Value : LabelSetting.Description;
                cmd.Parameters.Add("@AllowNoName", SqlDbType.Bit).Value = LabelSetting.AllowNoName;
                cmd.Parameters.Add("@MessageBoard", SqlDbType.NVarChar, 200).Value = string.IsNullOrEmpty(LabelSetting.MessageBoard) ? DBNull.Value : LabelSetting.MessageBoard;
                cmd.Parameters.Add("@IncludeCheckinAndCheckout", SqlDbType.TinyInt).Value = LabelSetting.IncludeCheckinAndCheckout;

                for (short i = 0; i < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; i++)
                {
                    IncludeInfoInfoIDRefVal++;

                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}Displayed", IncludeInfoInfoIDRefVal), SqlDbType.Bit).Value = LabelSetting.AdditionalInfo[i].InfoDisplayed;
                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}DisplyAtCheckout", IncludeInfoInfoIDRefVal), SqlDbType.Bit).Value = LabelSetting.AdditionalInfo[i].InfoDisplayAtCheckout;
                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}Freeform", IncludeInfoInfoIDRefVal), SqlDbType.Bit).Value = LabelSetting.AdditionalInfo[i].InfoFreeform;
                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}Printed", IncludeInfoInfoIDRefVal), SqlDbType.Bit).Value = LabelSetting.AdditionalInfo[i].InfoPrinted;
                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}Required", IncludeInfoInfoIDRefVal), SqlDbType.Bit).Value = LabelSetting.AdditionalInfo[i].InfoRequired;
                    cmd.Parameters.Add(string.Format("@IncludeInfo{0}Title", IncludeInfoInfoIDRefVal), SqlDbType.NVarChar, 50).Value = string.IsNullOrEmpty(LabelSetting.AdditionalInfo[i].InfoTitle) ? 
                        DBNull.Value : LabelSetting.AdditionalInfo[i].InfoTitle;
                }

                cmd.Parameters.Add("@AutoLogoutType", SqlDbType.TinyInt).Value = LabelSetting.AutoLogoutType;
                cmd.Parameters.Add("@AutoLogoutTime", SqlDbType.NVarChar, 10).Value = string.IsNullOrEmpty(LabelSetting.AutoLogoutTime) ? DBNull.Value : LabelSetting.AutoLogoutTime;
                cmd.Parameters.Add("@NameLabelPrefix", SqlDbType.NVarChar, 40).Value = string.IsNullOrEmpty(LabelSetting.NameLabelPrefix) ? DBNull.Value : LabelSetting.NameLabelPrefix;
                cmd.Parameters.Add("@PreloadCategoryID", SqlDbType.SmallInt).Value = LabelSetting.PreloadCategoryID;
                cmd.Parameters.Add("@PreloadListFreeform", SqlDbType.Bit).Value = LabelSetting.PreloadListFreeform;
                // SyncState is stored as 0 unless the mode is eCentral, where the label's own
                // state is kept.
                cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value = (byte)(_DBProperties._DBMode != DBProperties.eDBMode.eCentral ? 0 : (byte)LabelSetting.SyncState);
                cmd.Parameters.Add("@LabelTypeID", SqlDbType.TinyInt).Value = LabelSetting.LabelTypeID;
                cmd.Parameters.Add("@LicenseID", SqlDbType.Int).Value = _DBProperties._CurrentLicenseID;
            }
            catch (SqlCeException e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SetLabelSettingsAddParametersFromLabelSettings", e.ToString());
                }
            }
            catch (Exception e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SetLabelSettingsAddParametersFromLabelSettings", e.ToString());
                }
            }
        }

        /// <summary>
        /// Always fills the first seven titles and the eighth to tenth when SupLabels allows; with
        /// 11 or 12 labels the last entries stay null. A SupLabels below 7 would index past the
        /// array, which the 7 to 12 checks in both callers rule out.
        /// </summary>
        private string[] GetDefaultTitles(byte SupLabels)
        {
            string[] Retval = new string[SupLabels];

            Retval[0] = "Security";
            Retval[1] = "Event";
            Retval[2] = "Bus Incident";
            Retval[3] = "Sick Call";
            Retval[4] = "Work Incident";
            Retval[5] = "Visitor";
            Retval[6] = "Injury";
            if (SupLabels > 7)
            {
                Retval[7] = "Customer Service";
                if (SupLabels > 8)
                {
                    Retval[8] = "Location";
                    if (SupLabels > 9)
                    {
                        Retval[9] = "School Bus";
                    }
                }
            }

            return Retval;
        }

        /// <summary>
        /// Counterpart of SetLabelSettingsAddParametersFromLabelSettings for a command that already
        /// holds every parameter: values are replaced by name, and SyncState is the label's own
        /// state whatever the mode. A missing name makes the lookup throw, which is caught and
        /// logged, leaving the rest of the values as they were.
        /// </summary>
        private void SetLabelSettingsParametersFromLabelSettings(SqlCeCommand cmd, LabelSettings LabelSetting)
        {
            byte IncludeInfoInfoIDRefVal = 0;

            try
            {
                cmd.Parameters["@LabelEnabled"].Value = LabelSetting.LabelEnabled;
                cmd.Parameters["@LabelTitle"].Value = string.IsNullOrEmpty(LabelSetting.LabelTitle) ? DBNull.Value : LabelSetting.LabelTitle;
                cmd.Parameters["@Description"].Value = string.IsNullOrEmpty(LabelSetting.Description) ? DBNull.Value : LabelSetting.Description;
                cmd.Parameters["@AllowNoName"].Value = LabelSetting.AllowNoName;
                cmd.Parameters["@MessageBoard"].Value = string.IsNullOrEmpty(LabelSetting.MessageBoard) ? DBNull.Value : LabelSetting.MessageBoard;
                cmd.Parameters["@IncludeCheckinAndCheckout"].Value = LabelSetting.IncludeCheckinAndCheckout;

                for (short i = 0; i < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; i++)
                {
                    IncludeInfoInfoIDRefVal++;

                    cmd.Parameters[string.Format("@IncludeInfo{0}Displayed", IncludeInfoInfoIDRefVal)].Value = LabelSetting.AdditionalInfo[i].InfoDisplayed;
                    cmd.Parameters[string.Format("@IncludeInfo{0}DisplyAtCheckout", IncludeInfoInfoIDRefVal)].Value = LabelSetting.AdditionalInfo[i].InfoDisplayAtCheckout;
                    cmd.Parameters[string.Format("@IncludeInfo{0}Freeform", IncludeInfoInfoIDRefVal)].Value = LabelSetting.AdditionalInfo[i].InfoFreeform;
                    cmd.Parameters[string.Format("@IncludeInfo{0}Printed", IncludeInfoInfoIDRefVal)].Value = LabelSetting.AdditionalInfo[i].InfoPrinted;
                    cmd.Parameters[string.Format("@IncludeInfo{0}Required", IncludeInfoInfoIDRefVal)].Value = LabelSetting.AdditionalInfo[i].InfoRequired;
                    cmd.Parameters[string.Format("@IncludeInfo{0}Title", IncludeInfoInfoIDRefVal)].Value = string.IsNullOrEmpty(LabelSetting.AdditionalInfo[i].InfoTitle) ? DBNull.Value : LabelSetting.AdditionalInfo[i].InfoTitle;
                }

                cmd.Parameters["@AutoLogoutType"].Value = LabelSetting.AutoLogoutType;
                cmd.Parameters["@AutoLogoutTime"].Value = string.IsNullOrEmpty(LabelSetting.AutoLogoutTime) ? DBNull.Value : LabelSetting.AutoLogoutTime;
                cmd.Parameters["@NameLabelPrefix"].Value = string.IsNullOrEmpty(LabelSetting.NameLabelPrefix) ? DBNull.Value : LabelSetting.NameLabelPrefix;
                cmd.Parameters["@PreloadCategoryID"].Value = LabelSetting.PreloadCategoryID;
                cmd.Parameters["@PreloadListFreeform"].Value = LabelSetting.PreloadListFreeform;
                cmd.Parameters["@SyncState"].Value = (byte)LabelSetting.SyncState;
                cmd.Parameters["@LabelTypeID"].Value = LabelSetting.LabelTypeID;
                cmd.Parameters["@LicenseID"].Value = _DBProperties._CurrentLicenseID;
            }
            catch (SqlCeException e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SetSettingsToSync", e.ToString());
                }
            }
            catch (Exception e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SetSettingsToSync", e.ToString());
                }
            }
        }

        /// <summary>
        /// Creates a label settings with some predefined default settings
        /// </summary>
        private LabelSettings CreateDefaultLabelsSetting(byte LabelType, string Title)
        {
            // Builds a fresh label. Each slot gets AddInfoID 1 to 4, is displayed and freeform but
            // not printed, required or shown at checkout, has an empty title, and its answer list
            // takes the current database mode. The label is enabled, IncludeCheckinAndCheckout is
            // 2, and its sync state is Complete.
            LabelSettings RetSetting = new LabelSettings();
            RetSetting.AdditionalInfo = new LabelsAdditionalInfos();

            byte AddlInfoID = 0;

            for (short i = 0; i < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; i++)
            {
                AddlInfoID++;

                RetSetting.AdditionalInfo[i].AddInfoID = AddlInfoID;
                RetSetting.AdditionalInfo[i].InfoDisplayed = true;
                RetSetting.AdditionalInfo[i].InfoDisplayAtCheckout = false;
                RetSetting.AdditionalInfo[i].InfoFreeform = true;
                RetSetting.AdditionalInfo[i].InfoPrinted = false;
                RetSetting.AdditionalInfo[i].InfoRequired = false;
                RetSetting.AdditionalInfo[i].InfoTitle = string.Empty;
                RetSetting.AdditionalInfo[i].InfoAnswers._SaveData = _DBProperties._DBMode;
            }

            RetSetting.AllowNoName = false;
            RetSetting.AutoLogoutTime = string.Empty;
            RetSetting.AutoLogoutType = 0;
            RetSetting.Description = string.Empty;
            RetSetting.IncludeCheckinAndCheckout = 2;
            RetSetting.LabelEnabled = true;
            RetSetting.LabelTitle = Title;
            RetSetting.LabelTypeID = LabelType;
            RetSetting.MessageBoard = string.Empty;
            RetSetting.NameLabelPrefix = string.Empty;
            RetSetting.PreloadCategoryID = 0;
            RetSetting.PreloadListFreeform = true;
            RetSetting.SyncState = SettingSyncState.Complete;

            return RetSetting;
        }

        /// <summary>
        /// This will create a new label setting using a pre-defined label setting (template)
        /// </summary>
        private LabelSettings CreateLabelsSettingTemplate(LabelSettings LabelSettingConfig, byte LabelType, string Title)
        {
            // Copies every setting from LabelSettingConfig except the title and type ID, which
            // come from the arguments, and the sync state, which is set to Complete. All four
            // template slots are read by index, so the template must have them; answers are not
            // copied, and each new answer list takes the current database mode.
            LabelSettings RetSetting = new LabelSettings();
            RetSetting.AdditionalInfo = new LabelsAdditionalInfos();

            byte AddlInfoID = 0;

            for (short i = 0; i < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; i++)
            {
                AddlInfoID++;

                RetSetting.AdditionalInfo[i].AddInfoID = AddlInfoID;
                RetSetting.AdditionalInfo[i].InfoDisplayed = LabelSettingConfig.AdditionalInfo[i].InfoDisplayed;
                RetSetting.AdditionalInfo[i].InfoDisplayAtCheckout = LabelSettingConfig.AdditionalInfo[i].InfoDisplayAtCheckout;
                RetSetting.AdditionalInfo[i].InfoFreeform = LabelSettingConfig.AdditionalInfo[i].InfoFreeform;
                RetSetting.AdditionalInfo[i].InfoPrinted = LabelSettingConfig.AdditionalInfo[i].InfoPrinted;
                RetSetting.AdditionalInfo[i].InfoRequired = LabelSettingConfig.AdditionalInfo[i].InfoRequired;
                RetSetting.AdditionalInfo[i].InfoTitle = LabelSettingConfig.AdditionalInfo[i].InfoTitle;
                RetSetting.AdditionalInfo[i].InfoAnswers._SaveData = _DBProperties._DBMode;
            }

            RetSetting.AllowNoName = LabelSettingConfig.AllowNoName;
            RetSetting.AutoLogoutTime = LabelSettingConfig.AutoLogoutTime;
            RetSetting.AutoLogoutType = LabelSettingConfig.AutoLogoutType;
            RetSetting.Description = LabelSettingConfig.Description;
            RetSetting.IncludeCheckinAndCheckout = LabelSettingConfig.IncludeCheckinAndCheckout;
            RetSetting.LabelEnabled = LabelSettingConfig.LabelEnabled;
            RetSetting.LabelTitle = Title;
            RetSetting.LabelTypeID = LabelType;
            RetSetting.MessageBoard = LabelSettingConfig.MessageBoard;
            RetSetting.NameLabelPrefix = LabelSettingConfig.NameLabelPrefix;
            RetSetting.PreloadCategoryID = LabelSettingConfig.PreloadCategoryID;
            RetSetting.PreloadListFreeform = LabelSettingConfig.PreloadListFreeform;
            RetSetting.SyncState = SettingSyncState.Complete;

            return RetSetting;
        }

        /// <summary>
        /// Lists 38 columns: six label fields, six per slot for four slots, then eight more ending
        /// in SyncState, LabelTypeID and LicenseID. Every parameter name here, including the
        /// DisplyAtCheckout spelling, must match one added by
        /// SetLabelSettingsAddParametersFromLabelSettings.
        /// </summary>
        private string BuildInsertLabelsSqlCommand()
        {
            return "INSERT INTO LabelsSettings (LabelEnabled, LabelTitle, Description, AllowNoName, MessageBoard, IncludeCheckinAndCheckout, " +
             "IncludeInfo1Displayed, IncludeInfo1DisplyAtCheckout, IncludeInfo1Freeform, IncludeInfo1Printed, IncludeInfo1Required, IncludeInfo1Title, " +
             "IncludeInfo2Displayed, IncludeInfo2DisplyAtCheckout, IncludeInfo2Freeform, IncludeInfo2Printed, IncludeInfo2Required, IncludeInfo2Title, " +
             "IncludeInfo3Displayed, IncludeInfo3DisplyAtCheckout, IncludeInfo3Freeform, IncludeInfo3Printed, IncludeInfo3Required, IncludeInfo3Title, " +
             "IncludeInfo4Displayed, IncludeInfo4DisplyAtCheckout, IncludeInfo4Freeform, IncludeInfo4Printed, IncludeInfo4Required, IncludeInfo4Title, " +
             "AutoLogoutType, AutoLogoutTime, NameLabelPrefix, PreloadCategoryID, PreloadListFreeform, SyncState, LabelTypeID, LicenseID) " +
             "VALUES(@LabelEnabled, @LabelTitle, @Description, @AllowNoName, @MessageBoard, @IncludeCheckinAndCheckout, @IncludeInfo1Displayed, " +
             "@IncludeInfo1DisplyAtCheckout, @IncludeInfo1Freeform, @IncludeInfo1Printed, @IncludeInfo1Required, @IncludeInfo1Title, @IncludeInfo2Displayed, " +
             "@IncludeInfo2DisplyAtCheckout, @IncludeInfo2Freeform, @IncludeInfo2Printed, @IncludeInfo2Required, @IncludeInfo2Title, @IncludeInfo3Displayed, " +
             "@IncludeInfo3DisplyAtCheckout, @IncludeInfo3Freeform, @IncludeInfo3Printed, @IncludeInfo3Required, @IncludeInfo3Title, @IncludeInfo4Displayed, " +
             "@IncludeInfo4DisplyAtCheckout, @IncludeInfo4Freeform, @IncludeInfo4Printed, @IncludeInfo4Required, @IncludeInfo4Title, @AutoLogoutType, @AutoLogoutTime, " +
             "@NameLabelPrefix, @PreloadCategoryID, @PreloadListFreeform, @SyncState, @LabelTypeID, @LicenseID)";
        }

        private string BuildUpdateLabelSettingstSqlText()
        {
            return "UPDATE LabelsSettings SET " +
             "LabelEnabled = @LabelEnabled, LabelTitle = @LabelTitle, Description = @Description, AllowNoName = @AllowNoName, MessageBoard = @MessageBoard, IncludeCheckinAndCheckout = @IncludeCheckinAndCheckout, " +
             "IncludeInfo1Displayed = @IncludeInfo1Displayed, IncludeInfo1DisplyAtCheckout = @IncludeInfo1DisplyAtCheckout, IncludeInfo1Freeform = @IncludeInfo1Freeform, IncludeInfo1Printed = @IncludeInfo1Printed, IncludeInfo1Required = @IncludeInfo1Required, IncludeInfo1Title = @IncludeInfo1Title, IncludeInfo2Displayed = @IncludeInfo2Displayed, " +
             "IncludeInfo2DisplyAtCheckout = @IncludeInfo2DisplyAtCheckout, IncludeInfo2Freeform = @IncludeInfo2Freeform, IncludeInfo2Printed = @IncludeInfo2Printed, IncludeInfo2Required = @IncludeInfo2Required, IncludeInfo2Title = @IncludeInfo2Title, IncludeInfo3Displayed = @IncludeInfo3Displayed, " +
             "IncludeInfo3DisplyAtCheckout = @IncludeInfo3DisplyAtCheckout, IncludeInfo3Freeform = @IncludeInfo3Freeform, IncludeInfo3Printed = @IncludeInfo3Printed, IncludeInfo3Required = @IncludeInfo3Required, IncludeInfo3Title = @IncludeInfo3Title, IncludeInfo4Displayed = @IncludeInfo4Displayed, " +
             "IncludeInfo4DisplyAtCheckout = @IncludeInfo4DisplyAtCheckout, IncludeInfo4Freeform = @IncludeInfo4Freeform, IncludeInfo4Printed = @IncludeInfo4Printed, IncludeInfo4Required = @IncludeInfo4Required, IncludeInfo4Title = @IncludeInfo4Title, AutoLogoutType = @AutoLogoutType, " +
             "AutoLogoutTime = @AutoLogoutTime, NameLabelPrefix = @NameLabelPrefix, PreloadCategoryID = @PreloadCategoryID, PreloadListFreeform = @PreloadListFreeform, SyncState = @SyncState " +
             "WHERE LabelTypeID = @LabelTypeID AND LicenseID = @LicenseID";
        }

        /// <summary>
        /// Reads one row by column name, so the reader must carry every LabelsSettings column,
        /// which SELECT * and LabelsSettings.* provide. NULL text columns become empty strings; a
        /// NULL in a bit or number column makes Convert throw, which is logged, and the object
        /// comes back with whatever was filled before the failure.
        /// </summary>
        private LabelSettings LoadSqlLabelSettingsFromReader(SqlCeDataReader sqldr)
        {
            LabelSettings RetSetting = new LabelSettings();
            byte AddlInfoID = 0;

            try
            {
                //NUMBER_OF_ADD_INFO_PER_LABEL must be set to the same value as was used when these fields are defined in the SQL Server and SQL CE DBs
                RetSetting.AdditionalInfo = new LabelsAdditionalInfos();

                for (short i = 0; i < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; i++)
                {
                    AddlInfoID++;

                    RetSetting.AdditionalInfo[i].AddInfoID = AddlInfoID;
                    RetSetting.AdditionalInfo[i].InfoDisplayed = Convert.ToBoolean(sqldr[string.Format("IncludeInfo{0}Displayed", AddlInfoID)]);
                    RetSetting.AdditionalInfo[i].InfoDisplayAtCheckout = Convert.ToBoolean(sqldr[string.Format("IncludeInfo{0}DisplyAtCheckout", AddlInfoID)]);
                    RetSetting.AdditionalInfo[i].InfoFreeform = Convert.ToBoolean(sqldr[string.Format("IncludeInfo{0}Freeform", AddlInfoID)]);
                    RetSetting.AdditionalInfo[i].InfoPrinted = Convert.ToBoolean(sqldr[string.Format("IncludeInfo{0}Printed", AddlInfoID)]);
                    RetSetting.AdditionalInfo[i].InfoRequired = Convert.ToBoolean(sqldr[string.Format("IncludeInfo{0}Required", AddlInfoID)]);
                    // Slot i reads the 1-based column names, so slot 0 reads the IncludeInfo1
                    // columns.
                    RetSetting.AdditionalInfo[i].InfoTitle = sqldr[string.Format("IncludeInfo{0}Title", AddlInfoID)] == DBNull.Value ? string.Empty :
                        sqldr[string.Format("IncludeInfo{0}Title", AddlInfoID)].ToString();
                }
                
                RetSetting.AllowNoName = Convert.ToBoolean(sqldr["AllowNoName"]);
                RetSetting.AutoLogoutTime = sqldr["AutoLogoutTime"] != DBNull.Value ? sqldr["AutoLogoutTime"].ToString() : string.Empty;
                RetSetting.AutoLogoutType = Convert.ToByte(sqldr["AutoLogoutType"]);
                RetSetting.Description = sqldr["Description"] != DBNull.Value ? sqldr["Description"].ToString() : string.Empty;
                RetSetting.IncludeCheckinAndCheckout = Convert.ToByte(sqldr["IncludeCheckinAndCheckout"]);
                RetSetting.LabelEnabled = Convert.ToBoolean(sqldr["LabelEnabled"]);
                RetSetting.LabelTitle = sqldr["LabelTitle"] != DBNull.Value ? sqldr["LabelTitle"].ToString() : string.Empty;
                RetSetting.LabelTypeID = Convert.ToByte(sqldr["LabelTypeID"]);
                RetSetting.MessageBoard = sqldr["MessageBoard"] != DBNull.Value ? sqldr["MessageBoard"].ToString() : string.Empty;
                RetSetting.NameLabelPrefix = sqldr["NameLabelPrefix"] != DBNull.Value ? sqldr["NameLabelPrefix"].ToString() : string.Empty;
                RetSetting.PreloadCategoryID = Convert.ToInt16(sqldr["PreloadCategoryID"]);
                RetSetting.PreloadListFreeform = Convert.ToBoolean(sqldr["PreloadListFreeform"]);
                RetSetting.SyncState = (SettingSyncState)Convert.ToByte(sqldr["SyncState"]);
            }
            catch (SqlCeException e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.LoadSqlLabelSettingsFromReader", e.ToString());
                }
            }
            catch (Exception e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.LoadSqlLabelSettingsFromReader", e.ToString());
                }
            }

            return RetSetting;
        }

        private void LoadassociatedAdditionalInfo(short LabelTypeID, SqlCeCommand cmd)
        {
            cmd.CommandText = BuildLoadAdditionalInfoSelectSql(LabelTypeID);

            SqlCeParameter prmInfoOffset = cmd.Parameters.Add("@InfoNumber", SqlDbType.TinyInt);

            try
            {
                SqlCeDataReader sqldr;
                for (byte InfoOffset = 0; InfoOffset < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; InfoOffset++)
                {
                    cmd.Parameters["@InfoNumber"].Value = InfoOffset;
                    sqldr = cmd.ExecuteReader();

                    // The answer list takes the current database mode before any answers are
                    // added.
                    this._LabelsSettings[LabelTypeID].AdditionalInfo[InfoOffset].InfoAnswers._SaveData = _DBProperties._DBMode;

                    if (sqldr.Read())
                    {
                        int AnswerTextInOrdinal = sqldr.GetOrdinal("InfoAnswer");
                        int SyncStateInOrdinal = sqldr.GetOrdinal("AnswerSyncState");
                        this._LabelsSettings[LabelTypeID].AdditionalInfo[InfoOffset].InfoAnswers.AddAnswer(new AddlInfoAnswer(sqldr[AnswerTextInOrdinal].ToString(), (SettingSyncState)sqldr.GetByte(SyncStateInOrdinal)), Validate.eStatus.eOriginal);
                        while (sqldr.Read())
                        {
                            this._LabelsSettings[LabelTypeID].AdditionalInfo[InfoOffset].InfoAnswers.AddAnswer(new AddlInfoAnswer(sqldr[AnswerTextInOrdinal].ToString(), (SettingSyncState)sqldr.GetByte(SyncStateInOrdinal)), Validate.eStatus.eOriginal);
                        }
                    }

                    this._LabelsSettings[LabelTypeID].AdditionalInfo[InfoOffset].InfoAnswers._ChangesPendingForSaving = true;
                    sqldr.Close();
                }
            }
            catch (SqlCeException e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.Load_assocaiated_additional_info", e.ToString());
                }
            }
            catch (Exception e)
            {
                if (_DBProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "Called from LabelsSettings.Load_assocaiated_additional_info", e.ToString());
                }
            }
        }

        /// <summary>
        /// Central and other modes get the same query text. The join keeps only answers whose slot
        /// has a LabelsAdditionalInfo row, and ordering by the answer text fixes the order in which
        /// answers are added.
        /// </summary>
        private string BuildLoadAdditionalInfoSelectSql(short LabelTypeID)
        {
            if (_DBProperties._DBMode == DBProperties.eDBMode.eCentral)
            {
                return "SELECT LabelAddlInfoAnswers.*, LabelsAdditionalInfo.InfoAnswerRequired " +
                "FROM LabelAddlInfoAnswers INNER JOIN LabelsAdditionalInfo ON LabelAddlInfoAnswers.LabelTypeID = LabelsAdditionalInfo.LabelTypeID " +
                "AND LabelAddlInfoAnswers.InfoNumber = LabelsAdditionalInfo.InfoNumber " +
                "WHERE LabelAddlInfoAnswers.InfoNumber = @InfoNumber AND LabelAddlInfoAnswers.LabelTypeID = " + LabelTypeID.ToString() + 
                " ORDER BY LabelAddlInfoAnswers.InfoAnswer";
            }

            return "SELECT LabelAddlInfoAnswers.*, LabelsAdditionalInfo.InfoAnswerRequired " +
                "FROM LabelAddlInfoAnswers INNER JOIN LabelsAdditionalInfo ON LabelAddlInfoAnswers.LabelTypeID = LabelsAdditionalInfo.LabelTypeID " +
                "AND LabelAddlInfoAnswers.InfoNumber = LabelsAdditionalInfo.InfoNumber " +
                "WHERE LabelAddlInfoAnswers.InfoNumber = @InfoNumber AND LabelAddlInfoAnswers.LabelTypeID = " + LabelTypeID.ToString() + 
                " ORDER BY LabelAddlInfoAnswers.InfoAnswer";
        }

        /// <summary>
        /// After a committed save, the label's pending answer lists hold what is stored: deleted
        /// answers leave them and the others are original.
        /// </summary>
        private void ResetSavedAnswers(short LabelTypeID, int[] TransactionCount)
        {
            for (byte InfoIDOffset = 0; InfoIDOffset < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; InfoIDOffset++)
            {
                LabelAddlInfoAnswers addlInfoAnswers = _LabelsSettings[LabelTypeID].AdditionalInfo[InfoIDOffset].InfoAnswers;

                // Only slots flagged with pending changes are touched: the slot's delete count is
                // passed on so the list can drop those answers, then the flag is cleared.
                if (addlInfoAnswers.ChangesPendingForSaving)
                {
                    addlInfoAnswers.RemoveRecordsToNotExistInDBValueCount(TransactionCount[InfoIDOffset]);

                    addlInfoAnswers.ChangesPendingForSaving = false;
                }
            }
        }

        /// <summary>
        /// Writes one label's answer changes on the caller's transaction and returns true only if
        /// every slot is processed without an exception. The caller's command is cleared and turned
        /// into the answer update, and two new commands insert and delete answers. Each slot whose
        /// list has pending changes is walked answer by answer and handled by record status.
        /// </summary>
        internal bool SaveLabelAdditionalInfo(short LabelTypeID, SqlCeCommand cmd, SqlCeTransaction transaction, bool AddOnly, ref int[] NumberOfRecordsUpdative)
        {
            bool Retval = false;
            int TotalRowsChanged = 0;
            SqlCeConnection connection = transaction.Connection;
            Action InsertMissingAnswer = null;
            Action InsertNewAnswer = null;
            bool Scheduled;

            using (SqlCeCommand cmdInsertAnswer = new SqlCeCommand(GetLASqlInsertCommand(LabelTypeID), connection, transaction))
            {
                using (SqlCeCommand cmdDelete = new SqlCeCommand(GetLASqlDeleteCommand(LabelTypeID), connection, transaction))
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = GetLASqlUpdateCommand(LabelTypeID);

                    cmdInsertAnswer.CommandType = CommandType.Text;
                    cmdDelete.CommandType = CommandType.Text;

                    SqlCeParameter prmInfoOffsetInsert = cmdInsertAnswer.Parameters.Add("@InfoNumber", SqlDbType.TinyInt);
                    SqlCeParameter prmAnswerInsert = cmdInsertAnswer.Parameters.Add("@InfoAnswer", SqlDbType.NVarChar, 40);
                    SqlCeParameter prmAnswerSyncStateInsert = cmdInsertAnswer.Parameters.Add("@SyncState", SqlDbType.TinyInt);

                    SqlCeParameter prmAnswerSyncStateUpdate = cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt);
                    SqlCeParameter prmInfoOffset = cmd.Parameters.Add("@InfoNumber", SqlDbType.TinyInt);
                    SqlCeParameter prmAnswerUpdate = cmd.Parameters.Add("@InfoAnswer", SqlDbType.NVarChar, 40);

                    SqlCeParameter prmInfoOffsetDelete = cmdDelete.Parameters.Add("@InfoNumber", SqlDbType.TinyInt);
                    SqlCeParameter prmAnswerDelete = cmdDelete.Parameters.Add("@InfoAnswer", SqlDbType.NVarChar, 40);

                    try
                    {
                        // The connection normally arrives open with the caller's transaction; it
                        // is opened here only if closed.
                        if (connection.State == ConnectionState.Closed)
                        {
                            connection.Open();
                        }

                        byte InfoOffset;
                        LabelAddlInfoAnswers AddlInfoAnswers;
                        short AllAnswersArrayOffset;

                        for (InfoOffset = 0; InfoOffset < LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL; InfoOffset++)
                        {
                            AddlInfoAnswers = _LabelsSettings[LabelTypeID].AdditionalInfo[InfoOffset].InfoAnswers;
                            // Each slot's delete counter is zeroed even when the slot has no
                            // pending changes, so counts never carry over from an earlier label.
                            NumberOfRecordsUpdative[InfoOffset] = 0;

                            if (AddlInfoAnswers.ChangesPendingForSaving)
                            {
                                cmdInsertAnswer.Parameters["@InfoNumber"].Value = InfoOffset;
                                cmd.Parameters["@InfoNumber"].Value = InfoOffset;
                                cmdDelete.Parameters["@InfoNumber"].Value = InfoOffset;

                                for (AllAnswersArrayOffset = 0; AllAnswersArrayOffset < AddlInfoAnswers.Count; AllAnswersArrayOffset++)
                                {
                                    switch (AddlInfoAnswers[AllAnswersArrayOffset].RecordStatus)
                                    {
                                        // An updated answer is matched by slot, label and its own
                                        // text, so only its sync state changes. When no row
                                        // matches, an insert with sync state 1 is handed to
                                        // ScheduleAction rather than run here.
                                        case Validate.eStatus.eUpdated:
                                            cmd.Parameters["@InfoAnswer"].Value = AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.AnswerText;
                                            cmd.Parameters["@SyncState"].Value = (byte)AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.SyncState;

                                            if (cmd.ExecuteNonQuery() == 0)
                                            {
                                                cmdInsertAnswer.Parameters["@InfoAnswer"].Value = AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.AnswerText;
                                                cmdInsertAnswer.Parameters["@SyncState"].Value = (byte)1;

                                                // The lambda is created once per call and reads
                                                // cmdInsertAnswer's parameter values whenever it
                                                // runs, not the values present when it was handed
                                                // over.
                                                if (InsertMissingAnswer == null)
                                                {
                                                    InsertMissingAnswer = () =>
                                                    {
                                                        int RowsChanged = cmdInsertAnswer.ExecuteNonQuery();
                                                    };
                                                }

                                                GalvatraVmLibrary.ScheduleAction(InsertMissingAnswer, out Scheduled);
                                            }
                                            break;

                                        // A new answer is inserted with its own sync state, also
                                        // through ScheduleAction with a lambda created once per
                                        // call.
                                        case Validate.eStatus.eNew:
                                            cmdInsertAnswer.Parameters["@InfoAnswer"].Value = AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.AnswerText;
                                            cmdInsertAnswer.Parameters["@SyncState"].Value = (byte)AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.SyncState;

                                            if (InsertNewAnswer == null)
                                            {
                                                InsertNewAnswer = () =>
                                                {
                                                    int RowsChanged = cmdInsertAnswer.ExecuteNonQuery();
                                                };
                                            }

                                            GalvatraVmLibrary.ScheduleAction(InsertNewAnswer, out Scheduled);
                                            break;

                                        // Deletes run at once and are counted per slot;
                                        // ResetSavedAnswers uses the count after commit.
                                        case Validate.eStatus.eToDelete:

                                            cmdDelete.Parameters["@InfoAnswer"].Value = AddlInfoAnswers[AllAnswersArrayOffset].InfoAnswer.AnswerText;
                                            int RecordsChanged = cmdDelete.ExecuteNonQuery();

                                            NumberOfRecordsUpdative[InfoOffset]++;
                                            break;
                                    }

                                    // Every answer visited counts, including ones whose status
                                    // writes nothing. Once the counter passes 250 the thread
                                    // sleeps 100 ms and the counter restarts, so 600 answers give
                                    // two pauses, after the 251st and the 502nd.
                                    TotalRowsChanged++;

                                    if (TotalRowsChanged > 250)
                                    {
                                        TotalRowsChanged = 0;
                                        Thread.Sleep(100);
                                    }
                                }
                            }
                        }

                        // Reached only when no exception occurred; a logged error leaves false,
                        // which makes SaveLabelSettings roll back and
                        // SetAdditionalInfoAnswersToSync throw.
                        Retval = true;
                    }
                    catch (SqlCeException e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SaveLabelAdditionalInfo", e.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        if (_DBProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_DBProperties.LogFileName, "LabelsSettings.SaveLabelAdditionalInfo", e.ToString());
                        }
                    }
                }
            }

            return Retval;
        }

        /// <summary>
        /// This will get the correct SQL CMD for saving
        /// </summary>
        private string GetLASqlInsertCommand(short LabelTypeID)
        {
            // The label type ID is written into the text, while slot, answer text and sync state
            // are parameters set per answer.
            return "INSERT INTO LabelAddlInfoAnswers(LabelTypeID, InfoNumber, InfoAnswer, AnswerSyncState) VALUES(" + LabelTypeID.ToString() + ", @InfoNumber, @InfoAnswer, @SyncState)";
        }

        private string GetLASqlUpdateCommand(short LabelTypeID)
        {
            // InfoAnswer is both the value set and the match key, so the row keeps its text and
            // only AnswerSyncState changes.
            return @"UPDATE LabelAddlInfoAnswers SET InfoAnswer = @InfoAnswer, AnswerSyncState = @SyncState WHERE InfoNumber = @InfoNumber AND LabelTypeID = " + 
                LabelTypeID.ToString() + " AND InfoAnswer = @InfoAnswer";
        }

        private string GetLASqlDeleteCommand(short LabelTypeID)
        {
            // Removes rows by slot, label and exact answer text, so duplicate texts in one slot
            // are removed together.
            return @"DELETE FROM LabelAddlInfoAnswers WHERE InfoNumber = @InfoNumber AND LabelTypeID = " + LabelTypeID.ToString() + " AND InfoAnswer = @InfoAnswer";
        }

        #endregion "Private Methods"
    }
}
