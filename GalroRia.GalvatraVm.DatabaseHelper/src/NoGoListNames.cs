using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The school (NoGoList) or district (DistrictNoGoList) no-go list. Edits are kept in memory
    /// until SaveNoGoList writes them; names compare without case.
    /// </summary>
    [Guid("C4E2A7B9-5D13-4F60-8B2E-91A6D3F7C085")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NoGoListNames : INoGoListNames
    {
        private List<NoGoNameRecord> m_Names;
        private bool m_ChangesPending;

        public NoGoListNames()
        {
        }

        internal DBProperties m_DbProperties { get; set; }
        internal NoGoListMode NoGoMode { private get; set; }

        /// <summary>The table edits and sync go to; SchoolAndDistrict reads both.</summary>
        private string Table
        {
            get { return NoGoMode == NoGoListMode.DistrictLevelOnly ? "DistrictNoGoList" : "NoGoList"; }
        }

        private List<NoGoNameRecord> Names
        {
            get
            {
                if (m_Names == null)
                {
                    m_Names = new List<NoGoNameRecord>();
                    string select = "SELECT FullName, SyncState FROM {0} WHERE SyncState <> 4" + (NoGoMode == NoGoListMode.ReadyToSyncOnly ? " AND SyncState > 0" : "");
                    string query = string.Format(select, Table) + (NoGoMode == NoGoListMode.SchoolAndDistrict ? " UNION " + string.Format(select, "DistrictNoGoList") : "") + " ORDER BY FullName";
                    using (SqlCeConnection cn = new SqlCeConnection(m_DbProperties.GetConString()))
                    using (SqlCeCommand cmd = new SqlCeCommand(query, cn))
                    {
                        cn.Open();
                        using (SqlCeDataReader reader = cmd.ExecuteReader())
                            while (reader.Read())
                                m_Names.Add(new NoGoNameRecord(new NoGoName(reader.GetString(0), (SettingSyncState)reader.GetByte(1)), RecordState.Unchanged));
                    }
                }
                return m_Names;
            }
        }

        private List<NoGoName> Listed
        {
            get { return Names.Where(r => r.RecordStatus != RecordState.Deleted).Select(r => r.NoGoPerson).ToList(); }
        }

        public NoGoName this[short index]
        {
            get { return Listed[index]; }
        }

        public short Count
        {
            get { return (short)Listed.Count; }
        }

        public bool ChangesPendingForSaving
        {
            get { return m_ChangesPending; }
        }

        private NoGoNameRecord Find(string PersonName)
        {
            return Names.FirstOrDefault(r => string.Equals(r.NoGoPerson.PersonName, PersonName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public void AddNoGoName(string PersonName)
        {
            NoGoNameRecord record = Find(PersonName);
            if (record == null)
                Names.Add(new NoGoNameRecord(new NoGoName(PersonName.Trim(), SettingSyncState.NewRecToCloud), RecordState.Added));
            else if (record.RecordStatus == RecordState.Deleted)
                record.RecordStatus = RecordState.Unchanged;
            else
                return;
            m_ChangesPending = true;
        }

        /// <summary>Makes the list the given names: missing ones are added, unlisted ones removed.</summary>
        public void SetFromLocalApp(string NamesSeparatedByNewLineChar)
        {
            List<string> names = SplitNames(NamesSeparatedByNewLineChar);
            foreach (NoGoNameRecord record in Names.ToArray())
            {
                if (names.Any(n => string.Equals(n, record.NoGoPerson.PersonName, StringComparison.OrdinalIgnoreCase)) || record.RecordStatus == RecordState.Deleted)
                    continue;
                if (record.RecordStatus == RecordState.Added)
                    Names.Remove(record);
                else
                    record.RecordStatus = RecordState.Deleted;
                m_ChangesPending = true;
            }
            names.ForEach(AddNoGoName);
        }

        private static List<string> SplitNames(string NamesSeparatedByNewLineChar)
        {
            return (NamesSeparatedByNewLineChar ?? "").Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
        }

        public string GetNogoListSeparatedByNewLineChar()
        {
            return string.Join("\n", Listed.Select(n => n.PersonName));
        }

        public bool SearchNoGoName(string FullName)
        {
            NoGoNameRecord record = Find(FullName ?? "");
            return record != null && record.RecordStatus != RecordState.Deleted;
        }

        /// <summary>The given names that stand on the list.</summary>
        public string[] CompareWithList(string NamesSeparatedByNewLineChar)
        {
            return SplitNames(NamesSeparatedByNewLineChar).Where(SearchNoGoName).ToArray();
        }

        /// <summary>
        /// Writes the pending edits in one transaction: an added name is stored for upload, a
        /// removed one is deleted when the cloud never had it, else marked for deletion.
        /// </summary>
        public bool SaveNoGoList()
        {
            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(m_DbProperties.GetConString()))
                {
                    cn.Open();
                    using (SqlCeTransaction trans = cn.BeginTransaction())
                    {
                        foreach (NoGoNameRecord record in Names.Where(r => r.RecordStatus != RecordState.Unchanged))
                        {
                            NoGoName name = record.NoGoPerson;
                            if (record.RecordStatus == RecordState.Added)
                                Write(trans, name.PersonName, SettingSyncState.NewRecToCloud);
                            else if (name.SyncState == SettingSyncState.NewRecToCloud)
                                Execute(trans, "DELETE FROM {0} WHERE FullName = @FullName", name.PersonName, 0);
                            else
                                Execute(trans, "UPDATE {0} SET SyncState = @SyncState WHERE FullName = @FullName", name.PersonName, (byte)SettingSyncState.DeleteToCloud);
                        }
                        trans.Commit();
                    }
                }
                Names.RemoveAll(r => r.RecordStatus == RecordState.Deleted);
                Names.ForEach(r => r.RecordStatus = RecordState.Unchanged);
                m_ChangesPending = false;
                return true;
            }
            catch (SqlCeException ex)
            {
                if (m_DbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(m_DbProperties.LogFileName, "NoGoListNames.SaveNoGoList", ex.ToString());
                return false;
            }
        }

        private int Execute(SqlCeTransaction trans, string Query, string FullName, byte State)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(string.Format(Query, Table), trans.Connection, trans))
            {
                cmd.Parameters.Add("@FullName", SqlDbType.NVarChar, 100).Value = FullName;
                cmd.Parameters.Add("@SyncState", SqlDbType.TinyInt).Value = State;
                return cmd.ExecuteNonQuery();
            }
        }

        private void Write(SqlCeTransaction trans, string FullName, SettingSyncState State)
        {
            if (Execute(trans, "UPDATE {0} SET SyncState = @SyncState WHERE FullName = @FullName", FullName, (byte)State) == 0)
                Execute(trans, "INSERT INTO {0} (FullName, SyncState) VALUES (@FullName, @SyncState)", FullName, (byte)State);
        }

        /// <summary>The names waiting to go to the cloud, or null when there are none.</summary>
        public NoGoName[] GetToSync()
        {
            List<NoGoName> names = new List<NoGoName>();
            using (SqlCeConnection cn = new SqlCeConnection(m_DbProperties.GetConString()))
            using (SqlCeCommand cmd = new SqlCeCommand(string.Format("SELECT FullName, SyncState FROM {0} WHERE SyncState BETWEEN 1 AND 4", Table), cn))
            {
                cn.Open();
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        names.Add(new NoGoName(reader.GetString(0), (SettingSyncState)reader.GetByte(1)));
            }
            return names.Count > 0 ? names.ToArray() : null;
        }

        /// <summary>Stores the cloud's names in one transaction; a name the cloud deleted goes.</summary>
        public void SetToSync(NoGoName[] NamesFromCloud)
        {
            using (SqlCeConnection cn = new SqlCeConnection(m_DbProperties.GetConString()))
            {
                cn.Open();
                using (SqlCeTransaction trans = cn.BeginTransaction())
                {
                    foreach (NoGoName name in NamesFromCloud)
                    {
                        if (name.SyncState == SettingSyncState.DeleteToCloud)
                            Execute(trans, "DELETE FROM {0} WHERE FullName = @FullName", name.PersonName, 0);
                        else
                            Write(trans, name.PersonName, SettingSyncState.Complete);
                    }
                    trans.Commit();
                }
            }
            m_Names = null;
        }

        /// <summary>After a sync, names marked for deletion go and the others are complete.</summary>
        public bool CompleteSyncProcess()
        {
            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(m_DbProperties.GetConString()))
                {
                    cn.Open();
                    using (SqlCeTransaction trans = cn.BeginTransaction())
                    {
                        Execute(trans, "DELETE FROM {0} WHERE SyncState = @SyncState", null, (byte)SettingSyncState.DeleteToCloud);
                        Execute(trans, "UPDATE {0} SET SyncState = 0 WHERE SyncState BETWEEN 1 AND @SyncState", null, (byte)SettingSyncState.NewRecWUpdateToCloud);
                        trans.Commit();
                    }
                }
                return true;
            }
            catch (SqlCeException ex)
            {
                if (m_DbProperties.LogErrors)
                    GalvatraVmLibrary.LogError(m_DbProperties.LogFileName, "NoGoListNames.CompleteSyncProcess", ex.ToString());
                return false;
            }
        }
    }
}
