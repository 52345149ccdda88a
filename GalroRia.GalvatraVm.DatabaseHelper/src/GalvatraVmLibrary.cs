using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The routines every part of the library shares: the error log, retried and guarded command
    /// execution, visitor name parsing and the installation-derived identifiers.
    /// </summary>
    public static class GalvatraVmLibrary
    {
        static readonly object LogLock = new object();
        static readonly string[] NamePrefixes = { "MR", "MRS", "MS", "MISS", "DR", "PROF", "REV", "SR", "SRA" };
        static readonly string[] NameSuffixes = { "JR", "SR", "II", "III", "IV", "V", "MD", "PHD", "ESQ", "DDS" };

        /// <summary>Appends one time-stamped entry to the log file; a log that can't be written is skipped.</summary>
        public static void LogError(string LogFile, string Source, string Details)
        {
            if (string.IsNullOrEmpty(LogFile))
                return;
            try
            {
                lock (LogLock)
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, Source, Details, Environment.NewLine));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void LogError(string LogFile, EventLogType Source, string Details)
        {
            LogError(LogFile, Source.ToString(), Details);
        }

        /// <summary>
        /// Runs a command; success tells that it changed a row. A lock time-out is tried again
        /// twice, then it escapes to the caller.
        /// </summary>
        public static void ExecuteWithRetry(Func<int> Action, out bool Success)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Success = Action() > 0;
                    return;
                }
                catch (SqlCeException e) when (e.NativeError == 25016 && attempt < 2)
                {
                }
            }
        }

        /// <summary>Runs the action; Failed tells that it threw, and the exception is dropped.</summary>
        public static void TryExecute(Action Action, out bool Failed)
        {
            try
            {
                Action();
                Failed = false;
            }
            catch (Exception)
            {
                Failed = true;
            }
        }

        /// <summary>Runs the action once; Executed tells that it ran to the end.</summary>
        public static void ExecuteOnce(Action Action, out bool Executed)
        {
            bool failed;
            TryExecute(Action, out failed);
            Executed = !failed;
        }

        /// <summary>Runs the action now, on the caller's thread, while its command is still open.</summary>
        public static void ScheduleAction(Action Action, out bool Scheduled)
        {
            Action();
            Scheduled = true;
        }

        /// <summary>
        /// Runs one statement; each SqlCEParam binds its QueryString name to its Action value.
        /// False, logged, when the statement fails.
        /// </summary>
        public static bool SqlCEStoredProcedureExec(DBProperties DbProperties, string Query, bool UsedForRead, string ContextInfo, SqlCEParam[] Parameters)
        {
            try
            {
                using (SqlCeConnection cn = new SqlCeConnection(DbProperties.GetLabelsDBConnection()))
                using (SqlCeCommand cmd = new SqlCeCommand(Query, cn))
                {
                    foreach (SqlCEParam p in Parameters ?? new SqlCEParam[0])
                        cmd.Parameters.AddWithValue(p.QueryString, (object)p.Action ?? DBNull.Value);
                    cn.Open();
                    if (UsedForRead)
                        cmd.ExecuteScalar();
                    else
                        cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (DbProperties.LogErrors)
                    LogError(DbProperties.LogFileName, ContextInfo ?? "SqlCEStoredProcedureExec", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Splits a full name: "Last, First Middle" when it has a comma, else "First Middle Last";
        /// a known title before and a known suffix after are taken apart.
        /// </summary>
        public static VisitorName ParseVisitorName(string FullName)
        {
            VisitorName name = new VisitorName { Prefix = "", FirstName = "", MiddleName = "", LastName = "", Suffix = "" };
            if (string.IsNullOrWhiteSpace(FullName))
                return name;
            string[] sides = FullName.Split(new[] { ',' }, 2);
            char[] blank = { ' ' };
            List<string> words = new List<string>(sides[sides.Length - 1].Split(blank, StringSplitOptions.RemoveEmptyEntries));
            if (sides.Length == 2)
                name.LastName = string.Join(" ", sides[0].Split(blank, StringSplitOptions.RemoveEmptyEntries));
            if (words.Count > 1 && Array.IndexOf(NamePrefixes, words[0].TrimEnd('.').ToUpperInvariant()) >= 0)
            {
                name.Prefix = words[0];
                words.RemoveAt(0);
            }
            if (words.Count > 1 && Array.IndexOf(NameSuffixes, words[words.Count - 1].TrimEnd('.').ToUpperInvariant()) >= 0)
            {
                name.Suffix = words[words.Count - 1];
                words.RemoveAt(words.Count - 1);
            }
            if (sides.Length == 1 && words.Count > 1)
            {
                name.LastName = words[words.Count - 1];
                words.RemoveAt(words.Count - 1);
            }
            if (words.Count > 0)
            {
                name.FirstName = words[0];
                name.MiddleName = string.Join(" ", words.GetRange(1, words.Count - 1));
            }
            return name;
        }

        /// <summary>
        /// The installation's identifier for its settings rows, as hex: it is derived from the
        /// installation or station code and the installation strings.
        /// </summary>
        public static string RetreiveMacAddress(string InstallationCode, string InstallationIDString, string InstallationKey)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(InstallationCode + "|" + InstallationIDString + "|" + InstallationKey));
            return Convert.ToHexString(hash, 0, 4).Substring(1);
        }

        /// <summary>
        /// The number of badge types the current licence holds settings for; a process that was
        /// not told its licence takes the one the settings were stored under.
        /// </summary>
        public static int GetSupportedLabelCount(DBProperties DbProperties)
        {
            using (SqlCeConnection cn = new SqlCeConnection(DbProperties.GetLabelsDBConnection()))
            using (SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(LicenseID) FROM LabelsSettings", cn))
            {
                cn.Open();
                if (DbProperties._CurrentLicenseID == 0)
                    DbProperties._CurrentLicenseID = ToInt(cmd.ExecuteScalar());
                cmd.CommandText = "SELECT COUNT(*) FROM LabelsSettings WHERE LicenseID = @LicenseID";
                cmd.Parameters.Add("@LicenseID", SqlDbType.Int).Value = DbProperties._CurrentLicenseID;
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        public static int ToInt(object Value)
        {
            int result;
            return Value != null && int.TryParse(Value.ToString(), out result) ? result : 0;
        }

        /// <summary>
        /// Scrambles text with a key stream drawn from the key and salt. The same call turns the
        /// result back into the text.
        /// </summary>
        public static string EncryptString(string Text, string Key, string Salt)
        {
            byte[] stream = SHA256.HashData(Encoding.UTF8.GetBytes(Key + "|" + Salt));
            StringBuilder sb = new StringBuilder(Text.Length);
            for (int i = 0; i < Text.Length; i++)
                sb.Append((char)(Text[i] ^ (stream[i % stream.Length] & 0x1F)));
            return sb.ToString();
        }
    }
}
