using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Where one database file is and how to reach it. Each database file gets its own instance,
    /// so one connection string serves every caller.
    /// </summary>
    [Guid("2F7C8E61-0B4A-4D27-9C51-6A3E4B8D1F02")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DBProperties : IDBProperties
    {
        public enum DeviceOS { WinCE, Windows }
        public enum eDBMode { eNone, eCentral, eLocal }
        public enum DBStructVer { Ver1, CustomDB }
        public enum DbState { Enabled, Disabled, Suspended }
        public enum DBLocation { None, galvatraVM_Central, galvatraVM_Station }
        public enum Edition { eStandard, eSettings, eSUBMITONLY }

        private DeviceOS _PlatForm = Environment.OSVersion.Platform == PlatformID.WinCE ? DeviceOS.WinCE : DeviceOS.Windows;

        public string DBAccessKey { get; set; }
        public string DBName { get; set; }
        public string DBUser { get; set; }
        public string InstallationIDString { get; set; }
        public string LogFileName { get; set; }

        /// <summary>Errors are logged, and handed back in error messages, when a log file is named.</summary>
        public bool LogErrors
        {
            get { return !string.IsNullOrEmpty(LogFileName); }
        }

        public string DBFileName
        {
            get { return Path.GetFileName(DBName); }
        }

        /// <summary>The folder of the database file, with a trailing separator.</summary>
        public string DBPath
        {
            get { return Path.GetDirectoryName(Path.GetFullPath(DBName)) + Path.DirectorySeparatorChar; }
        }

        /// <summary>Size of the database file in megabytes.</summary>
        public double FileSize
        {
            get { return new FileInfo(DBName).Length / 1048576.0; }
        }

        /// <summary>Tells the device (WinCE) database from the manager one; defaults from the OS.</summary>
        public DeviceOS PlatForm
        {
            get { return _PlatForm; }
            set { _PlatForm = value; }
        }

        /// <summary>How settings are kept: eCentral (the default) stores their sync states for the cloud.</summary>
        public eDBMode _DBMode { get; set; } = eDBMode.eCentral;
        public int _CurrentLicenseID { get; set; }
        public DBStructVer DataStructVer { get; set; }
        public DbState SyncState { get; set; }
        public DBLocation LocationType { get; set; }
        public Edition ProductEdition { get; set; }
        public string ProductNames { get; set; }
        public int LocationID { get; set; }
        public int DBLocationID { get; set; }
        /// <summary>This installation's station code: its installation ID string read as hex, else 0.</summary>
        public int StationID
        {
            get
            {
                int id;
                return int.TryParse(InstallationIDString, System.Globalization.NumberStyles.HexNumber, null, out id) ? id : 0;
            }
        }

        public int Station { get; set; }
        public int LastSyncMasterSchoolSubmitId { get; set; }

        /// <summary>The connection string of the database file; DatabaseName, when given, names another file.</summary>
        public string GetLabelsDBConnection(string DatabaseName = null)
        {
            return "Data Source=" + (DatabaseName ?? DBName) + ";Password=" + DBAccessKey + ";";
        }

        public string SqlCeConnectionOpenString() { return GetLabelsDBConnection(); }
        public string _GetConnectionString() { return GetLabelsDBConnection(); }
        public string GetConString() { return GetLabelsDBConnection(); }
        public string GetDBConnectString() { return GetLabelsDBConnection(); }
        public string GetConnectionString() { return GetLabelsDBConnection(); }
        public string DBConnectionString { get { return GetLabelsDBConnection(); } }

        /// <summary>Runs one statement with its parameters; false, logged, when it fails.</summary>
        public bool executeDbNonQuery(string Query, bool CheckFirst, string ErrorContext, SqlCEParam[] Parameters)
        {
            return GalvatraVmLibrary.SqlCEStoredProcedureExec(this, Query, CheckFirst, ErrorContext, Parameters);
        }
    }
}
