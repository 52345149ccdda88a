/*
 * Keeps in memory the COTApp_GlobalSettings row of one location, the row whose IntradutyLocationID
 * equals m_DBProps.DBLocationID, and writes changes back to a SQL Server Compact database.
 * LoadSettings reads that row through ReadGlobalSettings into fresh settings objects;
 * UpdateSettings and SetToSync write m_BasicGlobalSettings back through SaveSettings, which pairs
 * the statement from GetSaveGSCommandText with the parameters from FillAllGlobalSettingProperties.
 * A numeric SettingsSyncState column drives syncing: writes mark the row, GetSettingsToSync hands
 * pending settings out and sets the column to 1, and CompleteSyncProcess moves 1 to 0. DBProps has
 * to be set before any database method runs, because each one opens its own connection from it.
 * Most database errors are only logged, when LogErrors is set, so callers see false, null or no
 * change instead of an exception.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;
using GCS = GalroRia.GalvatraVm.DatabaseHelpers;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{


	/// <summary>
	/// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
	/// object only through IGlobalSettings.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), Guid("EA86D677-983F-41B3-AFC3-573F35337719")]
	public class GlobalSettings : IGlobalSettings
	{
		/// <summary>
		/// Replaced by a new instance on each successful load, and by the caller's own object in
		/// SetToSync.
		/// </summary>
		private BasicSettings m_BasicGlobalSettings;
		/// <summary>
		/// Stays null until the first LoadSettings that finds a row, so OrganizationName cannot be
		/// read before then.
		/// </summary>
		private SpecialSettings m_SpecialSettings;
		/// <summary>
		/// Filled from the CreationReference column by ReadGlobalSettings.
		/// </summary>
		private string m_AdminUnlockKey;
		private DBProperties m_DBProps;
		/// <summary>
		/// Result of the last LoadSettings; a load that fails with an exception leaves it
		/// unchanged.
		/// </summary>
		private bool m_SettingsLoaded;
		/// <summary>
		/// Read from the row's LocationID column, which is not the DBLocationID used to select the
		/// row.
		/// </summary>
		private byte m_LocationID;

		/// <summary>
		/// Only BasicSettings is created here, so BasicProperties is usable before any load while
		/// the special settings are not.
		/// </summary>
		internal GlobalSettings()
		{
			this.SettingsLoaded = false;
			this.m_BasicGlobalSettings = new BasicSettings();
		}

		/// <summary>
		/// Write-only; every database method takes its connection string, location filter and
		/// logging options from this object.
		/// </summary>
		internal DBProperties DBProps
		{
			set { m_DBProps = value; }
		}

		public bool SettingsLoaded
		{
			get { return m_SettingsLoaded; }
			set { m_SettingsLoaded = value; }
		}

		/// <summary>
		/// A read-only property which returns the current database duty location ID
		/// </summary>
		public Byte LocationID
		{
			get { return m_LocationID; }
			internal set { m_LocationID = value; }
		}

		public string OrganizationName
		{
			get { return this.m_SpecialSettings.OrganizationName; }
		}

		/// <summary>
		/// About the mostly basic properties! 
		/// </summary>
		public BasicSettings BasicProperties
		{
			get { return this.m_BasicGlobalSettings; }
			set { m_BasicGlobalSettings = value; }
		}

		/// <summary>
		/// Returns true only when a row for DBLocationID exists and was read. A missing row sets
		/// false; an exception is logged and returns whatever SettingsLoaded held before, e.g. true
		/// from an earlier load.
		/// </summary>
		internal bool LoadSettings()
		{
			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				using (SqlCeCommand objDBCommand = new SqlCeCommand("SELECT * FROM COTApp_GlobalSettings WHERE IntradutyLocationID = (@IntradutyLocationID)", objDBConnection))
				{
					objDBCommand.CommandType = CommandType.Text;
					objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;

					try
					{
						objDBConnection.Open();

						using (SqlCeDataReader objSqlCeReader = objDBCommand.ExecuteReader(CommandBehavior.SingleResult))
						{
							// Only the first matching row is read.
							if (objSqlCeReader.Read())
							{
								this.m_SpecialSettings = new SpecialSettings();
								this.m_BasicGlobalSettings = new BasicSettings();

								this.ReadGlobalSettings(objSqlCeReader);

								// Set even if ReadGlobalSettings caught an error partway, since
								// that method logs and returns normally.
								this.SettingsLoaded = true;
							}
							else
							{
								this.SettingsLoaded = false;
							}


						}


					}
					catch (SqlCeException oSQLdb) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.LoadSettings", oSQLdb.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.LoadSettings", Ex.ToString());
					}


				}
			}//End using SqlCeConnection

			return this.SettingsLoaded;
		} //End LoadSettings() 

		/// <summary>
		/// Reloads the row first, so the decision uses the stored sync state, not the in-memory
		/// one. Returns the settings only when that state is above Synchronized and the row was
		/// then set to 1; otherwise null.
		/// </summary>
		public BasicSettings GetSettingsToSync()
		{
			LoadSettings();

			if (this.m_BasicGlobalSettings.SyncState > (byte)SettingSyncState.Synchronized)
			{
				if (UpdateSyncStateAsSynchronized())
					return this.m_BasicGlobalSettings;
			}

			return null;
		}//GetSettingsToSync


		/// <summary>
		/// A generic cover to retrieve from the COTApp_GlobalSettings table a value from a single column (e.g. "AdminUnlockKey") given it's name. Returns Null on an error.
		/// </summary>
		public object GetSetting(string SettingName)
		{
			// A column name cannot be a command parameter, so it is spliced into the SQL text;
			// this check limits it to letters, digits and underscores, e.g. "AdminUnlockKey"
			// passes while "Name;x" returns null without a query.
			if (string.IsNullOrEmpty(SettingName) || !SettingName.All(c => char.IsLetterOrDigit(c) || c == '_'))
				return null;

			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				using (SqlCeCommand objDBCommand = new SqlCeCommand("SELECT " + SettingName + " FROM COTApp_GlobalSettings WHERE IntradutyLocationID = (@IntradutyLocationID)", objDBConnection))
				{

					objDBCommand.CommandType = CommandType.Text;

					try
					{
						objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;
						objDBConnection.Open();

						// Yields the first column of the first row, null when no row matches and
						// DBNull when the stored value is NULL.
						return objDBCommand.ExecuteScalar();
					}
					catch (SqlCeException Ex) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.GetSetting", Ex.ToString() + SettingName + " for location " + this.m_DBProps.DBLocationID.ToString());
						return null;
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.GetSetting", Ex.ToString() + SettingName + " for location " + this.m_DBProps.DBLocationID.ToString());

						return null;
					}
				}
			}

		}//GetSetting

		/// <summary>
		/// Saves the organization name and any other future special settings.
		/// </summary>
		[ComVisible(false)]
		public bool SetSpecialSettingsToSync(SpecialSettings NewSettings)
		{
			bool bSuccess = false;

			// Thrown before any database work, so an empty name never reaches the table.
			if (string.IsNullOrEmpty(NewSettings.OrganizationName) == true)
				throw new System.ArgumentNullException("The Organization Name cannot be Null");

			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				// Writes the name and SettingsSyncState 2 straight to the row; neither in-memory
				// settings object is changed, so a later LoadSettings is needed to see the new
				// name.
				using (SqlCeCommand objDBCommand = new SqlCeCommand(@"UPDATE COTApp_GlobalSettings Set OrganizationName = (@OrganizationName), SettingsSyncState = 2 WHERE IntradutyLocationID = (@IntradutyLocationID)", objDBConnection))
				{

					objDBCommand.CommandType = CommandType.Text;
					// The parameter is declared 70 characters long.
					objDBCommand.Parameters.Add("@OrganizationName", SqlDbType.NVarChar, 70).Value = NewSettings.OrganizationName;
					objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;
					try
					{
						objDBConnection.Open();

						bSuccess = objDBCommand.ExecuteNonQuery() > 0;
					}
					catch (SqlCeException Ex) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.SetSpecialSettingsToSync", Ex.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.SetSpecialSettingsToSync", Ex.ToString());
					}
				}
			}//End using SqlCeConnection

			return bSuccess;
		}//End SetSpecialSettingsToSync

		/// <summary>
		/// After successfully syncing with central, this method can be used to replace the local settings with the updated central settings
		/// </summary>
		public void SetToSync(BasicSettings BasicGlobalSettings)
		{
			// Takes the caller's object itself as the in-memory settings and stamps it
			// Synchronized before saving; the save result is not returned.
			this.m_BasicGlobalSettings = BasicGlobalSettings;
			this.m_BasicGlobalSettings.SyncState = (byte)SettingSyncState.Synchronized;

			SaveSettings();

		}

		/// <summary>
		/// The statement has no location filter, so it increments SettingsSyncState (e.g. 0 becomes
		/// 1) and copies ID into LocalDatabaseID on every row of the table.
		/// </summary>
		internal void UpdateSyncStateAndCommit()
		{
			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				using (SqlCeCommand objDBCommand = new SqlCeCommand(@"UPDATE COTApp_GlobalSettings Set SettingsSyncState = [SettingsSyncState] + 1, LocalDatabaseID = [ID]", objDBConnection))
				{

					objDBCommand.CommandType = CommandType.Text;
					try
					{
						objDBConnection.Open();

						int iAffectedRows = objDBCommand.ExecuteNonQuery();
					}
					catch (SqlCeException Ex) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateSyncStateAndCommit", Ex.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateSyncStateAndCommit", Ex.ToString());
					}
				}
			}//End using SqlCeConnection

		}


		/// <summary>
		/// The SettingName argument is passed as the version text, and the CreationReference column
		/// value as the key.
		/// </summary>
		internal AssemblyVerInfo GetDBAssemblyVersion(string SettingName)
		{
			return ParseAssemblyVersion(SettingName, GetSetting("CreationReference").ToString());
		}

		/// <summary>
		/// This method will save the settings from "m_BasicGlobalSettings" to the database and mark them as modified so they get synchronized.
		/// </summary>
		/// <returns>Returns true if successful</returns>
		public bool UpdateSettings()
		{
			// Only a location type other than the enum's default value may save; otherwise nothing
			// is written and false is returned.
			if (this.m_DBProps.LocationType != default(DBProperties.DBLocation))
			{
				//Regardless of the current sync state force it to "Modified" to let syncing happen on the next background job
				this.m_BasicGlobalSettings.SyncState = (byte)SettingSyncState.Modified; 
				// Because the state is forced to Modified first, the saved row is picked up by the
				// next GetSettingsToSync.
				return SaveSettings();
			}


			return false;
		}


		/// <summary>
		/// This method allows you to set a locally-dependent setting value and skip the sync state step. Make sure the SettingDescription matches the appropriate column name.
		/// </summary>
		public void UpdateLocalSetting(GlobalLocalSetting SettingDescription, object SettingValue)
		{
			// Writes one column for this location without touching SettingsSyncState or the
			// in-memory settings; failures are logged and not reported to the caller.
			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{

				// The column name comes from the enum member name; CheckOutDefaultSortBy is stored
				// in DefaultCheckOutSortBy.
				using (SqlCeCommand objDBCommand = new SqlCeCommand("UPDATE COTApp_GlobalSettings SET " + (SettingDescription == GlobalLocalSetting.CheckOutDefaultSortBy ? "DefaultCheckOutSortBy" : SettingDescription.ToString()) + " = (@SFValue) WHERE IntradutyLocationID = (@IntradutyLocationID)", objDBConnection))
				{

					try
					{
						objDBConnection.Open();
						objDBCommand.CommandType = CommandType.Text;
						// The installation ID is stored encrypted with DBAccessKey and
						// InstallationIDString; every other value is stored as given.
						if (SettingDescription == GlobalLocalSetting.InstallationID)
							objDBCommand.Parameters.AddWithValue("@SFValue", GalvatraVmLibrary.EncryptString(SettingValue.ToString(), this.m_DBProps.DBAccessKey, this.m_DBProps.InstallationIDString));
						else
							objDBCommand.Parameters.AddWithValue("@SFValue", SettingValue);

						objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;

						int iRowsAffected = objDBCommand.ExecuteNonQuery();
					}
					catch (SqlCeException Ex) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateLocalSetting - " + SettingDescription.ToString(), Ex.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateLocalSetting - " + SettingDescription.ToString(), Ex.ToString());
					}
				}
			}//End using SqlCeConnection

		}//UpdateLocalSetting


		/// <summary>
		/// Sets SettingsSyncState to 1 for this location only; true when at least one row changed.
		/// </summary>
		private bool UpdateSyncStateAsSynchronized()
		{
			bool bSuccess = false;
			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				using (SqlCeCommand objDBCommand = new SqlCeCommand("UPDATE COTApp_GlobalSettings SET SettingsSyncState = 1 WHERE IntradutyLocationID = (@IntradutyLocationID)", objDBConnection))
				{
					objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;

					objDBCommand.CommandType = CommandType.Text;
					try
					{
						objDBConnection.Open();

						bSuccess = objDBCommand.ExecuteNonQuery() > 0;
					}
					catch (SqlCeException Ex) // Catch a database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateSyncStateAsSynchronized", Ex.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.UpdateSyncStateAsSynchronized", Ex.ToString());
					}
				}
			}//End using SqlCeConnection

			return bSuccess;
		}//End UpdateSyncStateAsSynchronized

		/// <summary>
		/// Writes every field of m_BasicGlobalSettings, SyncState included, to this location's row.
		/// If FillAllGlobalSettingProperties stops partway, a parameter named in the statement is
		/// missing, execution throws, the error is logged and false is returned.
		/// </summary>
		private bool SaveSettings()
		{
			bool bSuccess = false;

			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			{
				using (SqlCeCommand objDBCommand = new SqlCeCommand(this.GetSaveGSCommandText(), objDBConnection))
				{

					try
					{
						objDBConnection.Open();
						objDBCommand.CommandType = CommandType.Text;
						this.FillAllGlobalSettingProperties(objDBCommand);
						// Added after the settings parameters because it is the WHERE filter, not
						// one of the filled fields.
						objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;
						bSuccess = objDBCommand.ExecuteNonQuery() > 0;

					}
					catch (SqlCeException Ex) // Check for database Error
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.SaveSettings", Ex.ToString());
					}
					catch (System.Exception Ex) // Generic exception handling!
					{
						if (this.m_DBProps.LogErrors)
							GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.SaveSettings", Ex.ToString());
					}
				}
			}//End using SqlCeConnection

			return bSuccess;
		}//End SaveSettings()

		/// <summary>
		/// Adds the basic settings to the given command as SQL parameters for saving them.
		/// </summary>
		/// <param name="objDBCommand">The command that receives the parameters</param>
		private void FillAllGlobalSettingProperties(SqlCeCommand objDBCommand)
		{
			// Empty strings are written as NULL and ReadGlobalSettings turns NULL back into an
			// empty string, so text settings round-trip unchanged. Any exception here is only
			// logged, leaving the command with fewer parameters than its statement names.
			try
			{

				// The user has set the "Check Out Button Title"
				objDBCommand.Parameters.Add("@CheckOutButtonTitle", SqlDbType.NVarChar, 50).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.CheckOutButtonTitle) == false) ? m_BasicGlobalSettings.CheckOutButtonTitle : DBNull.Value);
				// The user has set the "Director" name
				objDBCommand.Parameters.Add("@Director", SqlDbType.NVarChar, 50).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.Director) == false) ? m_BasicGlobalSettings.Director : DBNull.Value);
				// The user has entered a "Director" phone number
				objDBCommand.Parameters.Add("@DirectorPhoneNumber", SqlDbType.NVarChar, 15).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.DirectorPhoneNumber) == false) ? m_BasicGlobalSettings.DirectorPhoneNumber : DBNull.Value);
				// The user has entered a "Director" email address
				objDBCommand.Parameters.Add("@DirectorEmail", SqlDbType.NVarChar, 120).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.DirectorEmail) == false) ? m_BasicGlobalSettings.DirectorEmail : DBNull.Value);
				// The user wants to "Force Case" for names
				objDBCommand.Parameters.Add("@ForceCase", SqlDbType.Bit).Value = m_BasicGlobalSettings.ForceCase;

				// The main image displayed when loading galvatraVM
				objDBCommand.Parameters.Add("@MainGraphic", SqlDbType.TinyInt, 50).Value = m_BasicGlobalSettings.MainGraphic;
				// Bound to the MainGraphicHTML column by the save statement.
				objDBCommand.Parameters.Add("@MainGraphicURI", SqlDbType.NVarChar, 120).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.MainGraphicURI) == false) ? m_BasicGlobalSettings.MainGraphicURI : DBNull.Value);
				// Should the mani image displayed be an html link
				objDBCommand.Parameters.Add("@ActivateInternetLinks", SqlDbType.Bit).Value = m_BasicGlobalSettings.ActivateInternetLinks;
				objDBCommand.Parameters.Add("@ReportPrinter", SqlDbType.NVarChar, 60).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.ReportPrinter) == false) ? m_BasicGlobalSettings.ReportPrinter : DBNull.Value);
				// The order by which the reports should be generated by default
				objDBCommand.Parameters.Add("@ReportDefaultOrder", SqlDbType.TinyInt).Value = m_BasicGlobalSettings.ReportDefaultOrder;
				// Property CheckOutDefaultSortBy maps to column DefaultCheckOutSortBy.
				objDBCommand.Parameters.Add("@DefaultCheckOutSortBy", SqlDbType.TinyInt).Value = m_BasicGlobalSettings.CheckOutDefaultSortBy;
				objDBCommand.Parameters.Add("@NameCaptureFormat", SqlDbType.TinyInt).Value = m_BasicGlobalSettings.NameCaptureFormat;
				objDBCommand.Parameters.Add("@NotificationsEnabled", SqlDbType.Bit).Value = m_BasicGlobalSettings.NotificationsEnabled;

				// The override initials to permit visits by "No Go" listed persons
				objDBCommand.Parameters.Add("@NoGoListOverrideInitials", SqlDbType.NVarChar, 50).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.NoGoListOverrideInitials) == false) ? m_BasicGlobalSettings.NoGoListOverrideInitials : DBNull.Value);
				// The message displayed upon a visit attempt by a "No Go" listed person
				objDBCommand.Parameters.Add("@NoGoMatchMessage", SqlDbType.NVarChar, 120).Value = ((string.IsNullOrEmpty(m_BasicGlobalSettings.NoGoMatchMessage) == false) ? m_BasicGlobalSettings.NoGoMatchMessage : DBNull.Value);
				objDBCommand.Parameters.Add("@AutoSnap", SqlDbType.Bit).Value = m_BasicGlobalSettings.AutoSnap;
				objDBCommand.Parameters.Add("@IncludeRFIDAtCheckIn", SqlDbType.Bit).Value = m_BasicGlobalSettings.IncludeRFIDAtCheckIn;
				objDBCommand.Parameters.Add("@SkipQuickCheckOut", SqlDbType.Bit).Value = m_BasicGlobalSettings.SkipQuickCheckOut;
				objDBCommand.Parameters.Add("@HideMiddleNamePlaceHolder", SqlDbType.Bit).Value = m_BasicGlobalSettings.HideMiddleNamePlaceHolder;
				objDBCommand.Parameters.Add("@SyncInterval", SqlDbType.SmallInt).Value = m_BasicGlobalSettings.SyncInterval;
				objDBCommand.Parameters.Add("@OleObjSyncInterval", SqlDbType.SmallInt).Value = m_BasicGlobalSettings.OleObjSyncInterval;
				// Carries whatever state the caller set, e.g. Modified from UpdateSettings or
				// Synchronized from SetToSync.
				objDBCommand.Parameters.Add("@SettingsSyncState", SqlDbType.TinyInt).Value = m_BasicGlobalSettings.SyncState;
				// Only a galvatraVM_Central location copies the settings state into
				// OleObjSyncState; any other location writes 0.
				objDBCommand.Parameters.Add("@OleObjSyncState", SqlDbType.TinyInt).Value = (this.m_DBProps.LocationType == DBProperties.DBLocation.galvatraVM_Central) ? m_BasicGlobalSettings.SyncState : (byte)0;

			}
			catch (SqlCeException Ex) // Check for database Error
			{
				if (this.m_DBProps.LogErrors)
					GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.FillAllGlobalSettingProperties", Ex.ToString());
			}
			catch (System.Exception Ex) // Generic exception handling!
			{
				if (this.m_DBProps.LogErrors)
					GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.FillAllGlobalSettingProperties", Ex.ToString());
			}
		}//End FillAllGlobalSettingProperties

		private string GetSaveGSCommandText()
		{


			// The organization name is not in this statement. It changes only through
			// SetSpecialSettingsToSync.
			return @"UPDATE COTApp_GlobalSettings Set CheckOutButtonTitle = (@CheckOutButtonTitle), Director = (@Director),
DirectorPhoneNumber = (@DirectorPhoneNumber), DirectorEmail = (@DirectorEmail), ForceCase = (@ForceCase), 
MainGraphic = (@MainGraphic), MainGraphicHTML = (@MainGraphicURI), ActivateInternetLinks = (@ActivateInternetLinks), 
ReportPrinter = (@ReportPrinter), ReportDefaultOrder = (@ReportDefaultOrder), DefaultCheckOutSortBy = (@DefaultCheckOutSortBy),
NameCaptureFormat = (@NameCaptureFormat), NotificationsEnabled = (@NotificationsEnabled), NoGoListOverrideInitials = (@NoGoListOverrideInitials),
NoGoMatchMessage = (@NoGoMatchMessage), AutoSnap = (@AutoSnap), IncludeRFIDAtCheckIn = (@IncludeRFIDAtCheckIn),
SkipQuickCheckOut = (@SkipQuickCheckOut), HideMiddleNamePlaceHolder = (@HideMiddleNamePlaceHolder), SyncInterval = (@SyncInterval), 
OleObjSyncInterval = (@OleObjSyncInterval), OleObjSyncState = (@OleObjSyncState), SettingsSyncState = (@SettingsSyncState) WHERE IntradutyLocationID = (@IntradutyLocationID)";

		}//End GetSaveGSCommandText

		/// <summary>
		/// Runs VersionText through EncryptString with ReferenceKey and the installation ID string,
		/// then splits the result on commas and needs at least three parts. For "2,5,7" this gives
		/// Major "2", Minor "5" and Revision 7; fewer parts throw IndexOutOfRangeException and a
		/// third part above 255 throws OverflowException.
		/// </summary>
		private AssemblyVerInfo ParseAssemblyVersion(string VersionText, string ReferenceKey)
		{
			AssemblyVerInfo verInfo = new AssemblyVerInfo();
			string[] versionParts;
			string decodedVersion = GalvatraVmLibrary.EncryptString(VersionText, ReferenceKey, this.m_DBProps.InstallationIDString);
			versionParts = decodedVersion.Split(',');

			verInfo.Major = versionParts[0];
			verInfo.Minor = versionParts[1];
			verInfo.Revision = Convert.ToByte(versionParts[2]);

			return verInfo;
		}

		/// <summary>
		/// Nullable text columns become empty strings and a NULL NotificationsEnabled becomes
		/// false; the other numeric and bit columns are converted directly, so a NULL there throws,
		/// is logged, and leaves the fields after it at their defaults.
		/// </summary>
		private void ReadGlobalSettings(SqlCeDataReader objSqlCeReader)
		{
			try
			{
				this.m_SpecialSettings.OrganizationName = objSqlCeReader["OrganizationName"].ToString();
				this.m_AdminUnlockKey = objSqlCeReader["CreationReference"].ToString();
				// Converted to a byte, so a stored value above 255 throws and stops the read here.
				this.LocationID = Convert.ToByte(objSqlCeReader["LocationID"]);

				m_BasicGlobalSettings.CheckOutButtonTitle = (objSqlCeReader["CheckOutButtonTitle"] != DBNull.Value) ? objSqlCeReader["CheckOutButtonTitle"].ToString() : string.Empty;
				m_BasicGlobalSettings.Director = (objSqlCeReader["Director"] != DBNull.Value) ? objSqlCeReader["Director"].ToString() : string.Empty;
				m_BasicGlobalSettings.DirectorEmail = (objSqlCeReader["DirectorEmail"] != DBNull.Value) ? objSqlCeReader["DirectorEmail"].ToString() : string.Empty;
				m_BasicGlobalSettings.DirectorPhoneNumber = (objSqlCeReader["DirectorPhoneNumber"] != DBNull.Value) ? objSqlCeReader["DirectorPhoneNumber"].ToString() : string.Empty;
				m_BasicGlobalSettings.ForceCase = Convert.ToBoolean(objSqlCeReader["ForceCase"]);
				m_BasicGlobalSettings.MainGraphic = Convert.ToByte(objSqlCeReader["MainGraphic"]);
				m_BasicGlobalSettings.MainGraphicURI = (objSqlCeReader["MainGraphicHTML"] != DBNull.Value) ? objSqlCeReader["MainGraphicHTML"].ToString() : string.Empty;
				m_BasicGlobalSettings.ActivateInternetLinks = Convert.ToBoolean(objSqlCeReader["ActivateInternetLinks"]);
				m_BasicGlobalSettings.NoGoListOverrideInitials = (objSqlCeReader["NoGoListOverrideInitials"] != DBNull.Value) ? objSqlCeReader["NoGoListOverrideInitials"].ToString() : string.Empty;
				m_BasicGlobalSettings.NoGoMatchMessage = (objSqlCeReader["NoGoMatchMessage"] != DBNull.Value) ? objSqlCeReader["NoGoMatchMessage"].ToString() : string.Empty;
				m_BasicGlobalSettings.AutoSnap = Convert.ToBoolean(objSqlCeReader["AutoSnap"]);
				m_BasicGlobalSettings.IncludeRFIDAtCheckIn = Convert.ToBoolean(objSqlCeReader["IncludeRFIDAtCheckIn"]);
				m_BasicGlobalSettings.SkipQuickCheckOut = Convert.ToBoolean(objSqlCeReader["SkipQuickCheckOut"]);
				m_BasicGlobalSettings.HideMiddleNamePlaceHolder = Convert.ToBoolean(objSqlCeReader["HideMiddleNamePlaceHolder"]);
				// The sync state comes from the SettingsSyncState column.
				m_BasicGlobalSettings.SyncState = Convert.ToByte(objSqlCeReader["SettingsSyncState"]);
				m_BasicGlobalSettings.ReportPrinter = (objSqlCeReader["ReportPrinter"] != DBNull.Value) ? objSqlCeReader["ReportPrinter"].ToString() : string.Empty;
				m_BasicGlobalSettings.ReportDefaultOrder = Convert.ToByte(objSqlCeReader["ReportDefaultOrder"]);
				m_BasicGlobalSettings.CheckOutDefaultSortBy = Convert.ToByte(objSqlCeReader["DefaultCheckOutSortBy"]);
				m_BasicGlobalSettings.NameCaptureFormat = Convert.ToByte(objSqlCeReader["NameCaptureFormat"]);
				m_BasicGlobalSettings.NotificationsEnabled = (objSqlCeReader["NotificationsEnabled"] != DBNull.Value) ? Convert.ToBoolean(objSqlCeReader["NotificationsEnabled"]) : false;
				m_BasicGlobalSettings.SyncInterval = Convert.ToInt16(objSqlCeReader["SyncInterval"]);
				m_BasicGlobalSettings.OleObjSyncInterval = Convert.ToInt16(objSqlCeReader["OleObjSyncInterval"]);
			}
			catch (SqlCeException Ex) // Check for database Error
			{
				if (this.m_DBProps.LogErrors)
					GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.ReadGlobalSettings", Ex.ToString());
			}
			catch (System.Exception Ex) // Generic exception handling!
			{
				if (this.m_DBProps.LogErrors)
					GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.ReadGlobalSettings", Ex.ToString());
			}
		}//End ReadGlobalSettings

		/// <summary>
		/// Reads the installation fields of a licence text "InstallationId,InstallationIDVersion,InstallCode".
		/// </summary>
		internal brSecurityHelper.ParsedLicenseInfo ParseAndGetLicenseInfo(string LicenseInfo)
		{
			// Splits on commas and trims each field; for "A1, 3, C9" it returns InstallationId
			// "A1", version 3 and InstallCode "C9". With only two fields InstallCode is null; with
			// fewer, or a version that is not a byte, it throws.
			string[] fields = LicenseInfo.Split(',');
			return new brSecurityHelper.ParsedLicenseInfo { InstallationId = fields[0].Trim(), InstallationIDVersion = Convert.ToByte(fields[1].Trim()), InstallCode = fields.Length > 2 ? fields[2].Trim() : null };
		}

		/// <summary>
		/// Once the cloud has taken the settings handed out as Synchronized, they are complete.
		/// </summary>
		internal void CompleteSyncProcess()
		{
			// Only rows still at 1 move to 0, so a row written again after it was handed out, e.g.
			// set to 2 by SetSpecialSettingsToSync, stays pending for the next sync.
			using (SqlCeConnection objDBConnection = new SqlCeConnection(this.m_DBProps.DBConnectionString))
			using (SqlCeCommand objDBCommand = new SqlCeCommand("UPDATE COTApp_GlobalSettings SET SettingsSyncState = 0 WHERE SettingsSyncState = 1 AND IntradutyLocationID = @IntradutyLocationID", objDBConnection))
			{
				objDBCommand.Parameters.Add("@IntradutyLocationID", SqlDbType.Int).Value = this.m_DBProps.DBLocationID;
				try
				{
					objDBConnection.Open();
					objDBCommand.ExecuteNonQuery();
				}
				catch (SqlCeException Ex)
				{
					if (this.m_DBProps.LogErrors)
						GalvatraVmLibrary.LogError(this.m_DBProps.LogFileName, "GlobalSettings.CompleteSyncProcess", Ex.ToString());
				}
			}
		}
		
	}//galvatraVM_GlobalSettings
}
