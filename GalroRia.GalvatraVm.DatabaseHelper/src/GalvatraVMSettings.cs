/*
 * Builds and hands out the settings objects for one database: global settings, label settings,
 * device settings, and school and district no-go lists. Assigning DbProperties creates these
 * objects, choosing which ones by the bit mask in SettingsTypeToLoad, and gives each the same
 * DBProperties; the getters then load or create them on first use. The sync and license methods
 * use the backing fields directly, and the license methods open their own SQL Server Compact
 * connection and transaction for the label and device loads. Errors go to the log file only when
 * LogErrors is on.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    using brSecurityHelper;
    using System;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.Runtime.InteropServices;

    [Guid("906E2908-775F-4E31-9282-62C4CC79A448"), ClassInterface(ClassInterfaceType.None)]
    public class GalvatraVMSettings : IGalvatraVMSettings
    {
        private DBProperties _DbProperties;
        private GlobalSettings _GlobalSettings;
        private LabelsSettings _labelsSettings;
        private NoGoListNames _schoolNoGoList;
        private NoGoListNames _DistrictNoGoList;
        private DevicesSettings _devicesSettings;
        /// <summary>
        /// Bit mask of SettingsType values; the setter tests only bits 2, 4, 8 and 16, because
        /// global settings are built whatever the mask holds.
        /// </summary>
        private int _SettingsTypeToLoad;

        public GalvatraVMSettings()
        {
            this._DbProperties = null;
            this._GlobalSettings = null;
            this._labelsSettings = null;
            this._schoolNoGoList = null;
            this._DistrictNoGoList = null;
            this._devicesSettings = null;
            // 0x1f is 1+2+4+8+16, every SettingsType flag, so by default all objects are created.
            this._SettingsTypeToLoad = 0x1f;
        }

        /// <summary>
        /// Write-only, and read only by the DbProperties setter when it first builds the objects,
        /// so it must be set before DbProperties; changing it afterwards has no effect.
        /// </summary>
        public int SettingsTypeToLoad
        {
            set
            {
                this._SettingsTypeToLoad = value;
            }
        }

        public DBProperties DbProperties
        {
            get
            {
                return this._DbProperties;
            }
            set
            {
                this._DbProperties = value;
                // Objects are built only on the first assignment; a later assignment replaces
                // _DbProperties here, but the existing objects keep the reference they were given.
                if (this._GlobalSettings == null)
                {
                    this._GlobalSettings = new GlobalSettings();
                    this._GlobalSettings.DBProps = this._DbProperties;
                    // Each flag is tested with a bitwise AND; for example, a mask of 6 (2|4)
                    // builds label and device settings but leaves both no-go lists null.
                    if ((this._SettingsTypeToLoad & 2) > 0)
                    {
                        this._labelsSettings = new LabelsSettings();
                        this._labelsSettings._DBProps = this._DbProperties;
                    }
                    if ((this._SettingsTypeToLoad & 8) > 0)
                    {
                        this._schoolNoGoList = new NoGoListNames();
                        this._schoolNoGoList.m_DbProperties = this._DbProperties;
                        this._schoolNoGoList.NoGoMode = NoGoListMode.SchoolLevelOnly;
                    }
                    if ((this._SettingsTypeToLoad & 0x10) > 0)
                    {
                        this._DistrictNoGoList = new NoGoListNames();
                        this._DistrictNoGoList.m_DbProperties = this._DbProperties;
                        this._DistrictNoGoList.NoGoMode = NoGoListMode.DistrictLevelOnly;
                    }
                    if ((this._SettingsTypeToLoad & 4) > 0)
                    {
                        this._devicesSettings = new DevicesSettings();
                        this._devicesSettings.DatabaseProperties = this._DbProperties;
                    }
                    // The eSettings edition skips reading the stored submit ID; any other edition
                    // reads it, converts it to int and caches it on DbProperties, logging and
                    // rethrowing on failure so the assignment does not fail silently.
                    if (this._DbProperties.ProductEdition != DBProperties.Edition.eSettings)
                    {
                        try
                        {
                            this._DbProperties.LastSyncMasterSchoolSubmitId = GalvatraVmLibrary.ToInt(this._GlobalSettings.GetSetting(LocalSetting.LastSyncMasterSchoolSubmitIdUsingServerKeys).ToString());
                        }
                        catch (Exception exception)
                        {
                            if (this._DbProperties.LogErrors)
                            {
                                GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, string.Concat(new object[] { "Error loading the local settings for ", this._DbProperties.ProductNames, " in GalvatraVMSettings." }), exception.ToString());
                            }
                            throw;
                        }
                    }
                }
            }
        }

        public LabelsSettings labelsSettings
        {
            get
            {
                // Loads the label configuration on first use, detected by SupportedLabels still
                // being 0; the object must exist, which requires the labels flag to have been set
                // when DbProperties was assigned.
                if (this._labelsSettings.SupportedLabels == 0)
                {
                    this._labelsSettings.SetCurrentConfigInfo(true);
                }
                return this._labelsSettings;
            }
        }

        public GlobalSettings GlobalSettings
        {
            get
            {
                // Loads once, on the first read while SettingsLoaded is false; for the eSettings
                // edition nothing is loaded.
                if (!this._GlobalSettings.SettingsLoaded && (this._DbProperties.ProductEdition != DBProperties.Edition.eSettings))
                {
                    this._GlobalSettings.LoadSettings();
                }
                return this._GlobalSettings;
            }
        }

        public NoGoListNames SchoolNoGoList
        {
            get
            {
                // Created here only if the setter skipped it (flag 8 clear). The mode then follows
                // the edition: SchoolLevelOnly for eSUBMITONLY and SchoolAndDistrict otherwise,
                // whereas the setter always uses SchoolLevelOnly.
                if (this._schoolNoGoList == null)
                {
                    this._schoolNoGoList = new NoGoListNames();
                    this._schoolNoGoList.m_DbProperties = this._DbProperties;
                    if (this._DbProperties.ProductEdition == DBProperties.Edition.eSUBMITONLY)
                    {
                        this._schoolNoGoList.NoGoMode = NoGoListMode.SchoolLevelOnly;
                    }
                    else
                    {
                        this._schoolNoGoList.NoGoMode = NoGoListMode.SchoolAndDistrict;
                    }
                }
                return this._schoolNoGoList;
            }
        }

        public NoGoListNames DistrictNoGoList
        {
            get
            {
                // Created here with DistrictLevelOnly mode if flag 16 was clear when DbProperties
                // was assigned.
                if (this._DistrictNoGoList == null)
                {
                    this._DistrictNoGoList = new NoGoListNames();
                    this._DistrictNoGoList.m_DbProperties = this._DbProperties;
                    this._DistrictNoGoList.NoGoMode = NoGoListMode.DistrictLevelOnly;
                }
                return this._DistrictNoGoList;
            }
        }

        public DevicesSettings devicesSettings
        {
            get
            {
                // A SupportedLabels value of 0 marks the device settings as not yet loaded; after
                // GetNumLabels the current DbProperties is assigned again, which also picks up a
                // DbProperties replaced after the first assignment.
                if (this._devicesSettings.SupportedLabels == 0)
                {
                    this._devicesSettings.GetNumLabels();
                    this._devicesSettings.DatabaseProperties = this._DbProperties;
                }
                return this._devicesSettings;
            }
        }

        public void CompleteSync()
        {
            // Uses the backing fields rather than the lazy getters, so all five objects must
            // already exist, which holds with the default mask of 0x1f.
            this._devicesSettings.ClearSyncState();
            this._DistrictNoGoList.CompleteSyncProcess();
            this._GlobalSettings.CompleteSyncProcess();
            this._labelsSettings.CompleteSyncProcess();
            this._schoolNoGoList.CompleteSyncProcess();
        }

        /// <summary>
        /// ComVisible(false) hides this method from COM clients, while the other public members
        /// stay visible.
        /// </summary>
        [ComVisible(false)]
        public void SetLicenseCodeToSync(string LicenseInfo)
        {
            // License parsing happens before the try block, so a parse failure reaches the caller,
            // while failures opening the database or loading are logged and swallowed.
            ParsedLicenseInfo info = this._GlobalSettings.ParseAndGetLicenseInfo(LicenseInfo);
            using (SqlCeConnection sqLite = new SqlCeConnection(this._DbProperties.GetConnectionString()))
            {
                try
                {
                    sqLite.Open();
                    SqlCeTransaction transaction = sqLite.BeginTransaction();
                    try
                    {
                        // Labels and devices load inside one transaction; if either throws, Commit
                        // is skipped and the transaction is disposed, so neither load is
                        // committed.
                        this._labelsSettings.LoadSettings(transaction, info.InstallationId, info.InstallationIDVersion, null, null);
                        this._devicesSettings.LoadSettingsFromDevice(transaction, this._DbProperties.InstallationIDString, info.InstallationId, info.InstallationIDVersion, null);
                        transaction.Commit();
                    }
                    finally
                    {
                        if (transaction != null)
                        {
                            ((IDisposable)transaction).Dispose();
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (this._DbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, "Error opening Local DB.", exception.ToString());
                    }
                }
            }
        }

        public void UpdateInstallationInfo(string LicenseInfo)
        {
            ParsedLicenseInfo info = this._GlobalSettings.ParseAndGetLicenseInfo(LicenseInfo);
            using (SqlCeConnection sqLite = new SqlCeConnection(this._DbProperties.GetConnectionString()))
            {
                try
                {
                    sqLite.Open();
                    SqlCeTransaction transaction = sqLite.BeginTransaction();
                    try
                    {
                        // The license code is written first and takes no transaction argument
                        // here, so as shown this write does not go through the transaction that
                        // the label and device loads share.
                        this._GlobalSettings.UpdateLocalSetting(GlobalLocalSetting.LicenseCode, info.InstallCode);
                        this._labelsSettings.LoadSettings(transaction, info.InstallationId, info.InstallationIDVersion, null, null);
                        this._devicesSettings.LoadSettingsFromDevice(transaction, this._DbProperties.InstallationIDString, info.InstallationId, info.InstallationIDVersion, null);
                        transaction.Commit();
                    }
                    finally
                    {
                        if (transaction != null)
                        {
                            ((IDisposable)transaction).Dispose();
                        }
                    }
                }
                catch (SqlCeException exception)
                {
                    // Database errors and all other exceptions are logged with the same message
                    // and swallowed, so the caller gets no sign of failure.
                    if (this._DbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, "Error opening Local DB.", exception.ToString());
                    }
                }
                catch (Exception exception2)
                {
                    if (this._DbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, "Error opening Local DB.", exception2.ToString());
                    }
                }
            }
        }

        public bool RefreshLicenseInfo()
        {
            try
            {
                // Returns true only when the stored submit ID is nonzero and differs from the
                // cached one. With cached 5 and stored 7, it caches 7 and returns true; with
                // stored 0 or 5, it returns false and, with LogErrors on, logs the value read.
                int num = GalvatraVmLibrary.ToInt(this._GlobalSettings.GetSetting(LocalSetting.LastSyncMasterSchoolSubmitIdUsingServerKeys).ToString());
                if ((num != 0) && (num != this._DbProperties.LastSyncMasterSchoolSubmitId))
                {
                    this._DbProperties.LastSyncMasterSchoolSubmitId = num;
                    return true;
                }
                if (this._DbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, "Verification chack for connecting Local database to master school database", "Reloaded the masterschoolsubmitid as " + num);
                }
            }
            catch (Exception exception)
            {
                // A failed read or conversion is logged and also yields false, so false alone does
                // not distinguish an unchanged ID from an error.
                if (this._DbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(this._DbProperties.LogFileName, "Error loading the local settings for Guest or teacher edition in refresh license info.", exception.ToString());
                }
            }
            return false;
        }

        internal bool Currentconnection_ExecuteNonQuery(string Query, ref SqlCEParam[] Parameters, bool AddInstallationInfoToQuery = false, string ExceptionMessage = null)
        {
            // Passes the arguments on with this object's DbProperties; Parameters is forwarded
            // without ref, so the callee cannot replace the caller's array, only change its
            // elements.
            return GalvatraVmLibrary.SqlCEStoredProcedureExec(this._DbProperties, Query, AddInstallationInfoToQuery, ExceptionMessage, Parameters);
        }

        /// <summary>
        /// Values are single bits meant to be combined into SettingsTypeToLoad; they are listed out
        /// of numeric order, and the setter never tests GlobalSettingsType.
        /// </summary>
        public enum SettingsType
        {
            GlobalSettingsType = 1,
            LabelDevicesSettingstype = 4,
            LabelsSettingstype = 2,
            DistrictNoGoListType = 0x10,
            SchoolNoGoListType = 8
        }
    }
}
