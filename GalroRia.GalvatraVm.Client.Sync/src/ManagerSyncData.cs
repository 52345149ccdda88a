/*
 * Runs a client's two-way sync loop. A data timer packs pending rows from the settings, label and
 * preloaded-list stores into a request, sends it through ClientSync, and writes the returned
 * tables back. An image timer pulls one label's pictures per tick from Amazon S3 through
 * ImageSync. Each tick stops its own timer and re-arms it only when done, and a two-slot
 * in-process array makes stop requests wait until neither job runs. Update packages announced by
 * the server are downloaded, scheduled with a third timer, and installed by stopping both loops;
 * separate public methods fetch Access database files from S3.
 */
using GalroRia.GalvatraVm.Client.Sync.Models;
using GalroRia.GalvatraVm.DatabaseHelpers;
using DBObjects = GalroRia.GalvatraVm.DatabaseHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.S3;
using System.IO;
using System.ServiceProcess;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>
    /// Holds all sync state for one client installation. Callers assign the public event, path and
    /// version properties, call Start, and later call Stop or ForceToSync. The Elapsed handlers run
    /// on thread-pool threads, so the event callbacks can be raised on threads other than the one
    /// that called Start.
    /// </summary>
    public class ManagerSyncData
    {
        #region Constants
        /// <summary>
        /// The labels, settings and preloaded-list stores all use this same file name; each
        /// DBProperties builder below prefixes it with AppDataPath.
        /// </summary>
        private const string DB_LABELS_NAME = "LandaVoManager.sdf";
        private const string DB_SETTINGS_NAME = "LandaVoManager.sdf";
        private const string DB_PRELOAD_LISTS_NAME = "LandaVoManager.sdf";

        /// <summary>
        /// Each of these keys goes into the DBAccessKey of the matching DBProperties builder, and
        /// the stores receive them through that object.
        /// </summary>
        private const string DB_SETTINGS_MANAGER_ACCESS_KEY = "DB_ACCESS_KEY_PLACEHOLDER";
        private const string DB_PRELOAD_LISTS_MNGR_ACCESS_KEY = "DB_ACCESS_KEY_PLACEHOLDER";
        private const string DB_LABELS_MNGR_ACCESS_KEY = "DB_ACCESS_KEY_PLACEHOLDER";

        /// <summary>
        /// The log file and database user are shared by all three DBProperties objects; the user
        /// name is also passed to Utility.GetAcctAccess when the S3 key pair is resolved.
        /// </summary>
        private const string APP_LOG_FILE_NAME = "GalvatraVmHelper.log";
        private const string APP_MANAGER_USER = "AppManager";


        /// <summary>
        /// Format in which the server's LastSync is parsed by SyncCompleted with
        /// DateTime.ParseExact; a string in any other shape throws FormatException.
        /// </summary>
        private const string LAST_SYNC_DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Application identifier sent in the updater row of each request and used to pick the
        /// temporary folder and to look for newer packages.
        /// </summary>
        private const int APP_ID = 1;

        #endregion

        #region fields
        /// <summary>
        /// Result of the most recent connectivity check; both sync passes overwrite it on every
        /// tick.
        /// </summary>
        private bool hasInternetConnection;
        /// <summary>
        /// Folder from Utility.GetTempFolder where update packages are looked for at start and
        /// downloaded to later. The package file name is appended directly to it.
        /// </summary>
        private string _UpdaterDownloadPath = "";
        private string AwsAccessKey;
        private string AwsSecurityKey;
        /// <summary>
        /// Numeric form of InstallationIDString, parsed as hexadecimal in Init and sent in each
        /// request.
        /// </summary>
        private int InstallationId;
        private string InstallationIDString;
        private string SyncDateTimeFormat = LAST_SYNC_DATE_TIME_FORMAT;

        /// <summary>
        /// Data sync, image sync and update-install timers. The first two are created once in
        /// Start; the third is replaced each time an install is scheduled.
        /// </summary>
        private System.Timers.Timer _syncTimer;
        private System.Timers.Timer _imgSyncTimer;
        private System.Timers.Timer _updaterTimer;

        private ClientSync _clientSync;
        private ImageSync _imageSync;

        private DBProperties myDBProperties;
        private GalvatraVMSettings SettingsObj;
        private Labels LblsObj;
        private PreloadedList PreldListObj;
        private PreloadedCategories PrelCatsObj;

        private string _PRIMARY_SERVICE_URI;
        /// <summary>
        /// Tick periods in milliseconds, computed from the stored tenths-of-a-second settings and
        /// updated when the server sends new global settings.
        /// </summary>
        private double syncTimerInterval;
        private double syncImageTimerInterval;
        private Amazon.S3.AmazonS3Config awsS3Config;
        private string _BucketName;

        /// <summary>
        /// Update announced by the server or found in the temporary folder. It is non-null while an
        /// update is pending and cleared after an install attempt. While it is set, getUpdaters
        /// stops sending the version row.
        /// </summary>
        private UpdaterObject _updaterObject;

        /// <summary>
        /// Deferred action set by updater timer ticks; the next successful data sync callback runs
        /// it and then clears it.
        /// </summary>
        private EventManagerSyncData _EventDoUpdate;
        /// <summary>
        /// One-shot callback that OnStop runs once an internal stop finds no sync in progress. Each
        /// callback clears this field first so that it fires only once.
        /// </summary>
        private EventManagerSyncData _EventOnStopInternally;
        /// <summary>
        /// Two slots: index 0 is true while a data sync runs and index 1 while an image sync runs.
        /// Stop callbacks wait until both are false.
        /// </summary>
        private bool[] _isSyncInProcess;
        /// <summary>
        /// _isStoped is set by Stop and cleared by a later Start. _isStopedInternally is set by
        /// ForceToSync and by update installs, and their callbacks clear it. Either flag makes
        /// StartSyncTimer and StartImageSyncTimer decline to restart and report through OnStop
        /// instead.
        /// </summary>
        private bool _isStoped;
        private bool _isStopedInternally;
        /// <summary>
        /// Requested TLS 1.2 setting. Init hands it to ClientSync and then copies back the value
        /// that the client reports.
        /// </summary>
        public bool EnableTLS12Support { get; set; }


        #endregion

        #region properties
        /// <summary>
        /// Registration string that Init turns into the installation ID. It is also sent in each
        /// request and used to resolve the S3 key pair.
        /// </summary>
        public string RegistrationId { get; set; }
        /// <summary>
        /// Prefix for every database, log and downloaded file path. It is concatenated without a
        /// separator, so it has to end with one.
        /// </summary>
        public string AppDataPath { get; set; }
        /// <summary>
        /// Current version, compared with packages in the temporary folder and reported in the
        /// updater row while no update is pending.
        /// </summary>
        public string AppVersion { get; set; }
        /// <summary>
        /// Selects the test setup: a fixed service endpoint and S3 address, plain HTTP to S3, 5 s
        /// and 3 s timers, and the count-only before/after sync events.
        /// </summary>
        public bool IsLocalHost { get; set; }
        /// <summary>
        /// Local actions sent with the next request under ETableName.LocalAction. completeGetToSync
        /// replaces them with an empty array after a completed sync.
        /// </summary>
        public LocalAction[] LocalActionsObj { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Optional callbacks. Each is checked for null before it is raised, and most failures are
        /// reported as a ResponseErrorMsg through EventOnError.
        /// </summary>
        public EventManagerSyncData EventBeforeSync { get; set; }
        public EventManagerSyncData EventSyncCompleted { get; set; }
        public EventManagerSyncData EventBeforeImageSync { get; set; }
        public EventManagerSyncData EventImageSyncCompleted { get; set; }

        public EventManagerSyncData EventBeforeAccessDbSync { get; set; }
        public EventManagerSyncData EventAccessDbSyncCompleted { get; set; }

        public EventManagerSyncData EventOnError { get; set; }
        public EventManagerSyncData EventOnStop { get; set; }

        /// <summary>
        /// Required before Start. It receives the number of outgoing rows and returns either null
        /// or a two-element array of user name and password for ClientSync.
        /// </summary>
        public EventReturnManagerSyncData EventOnCredentialsChange { get; set; }
        public EventManagerSyncData EventOnNewUpdate { get; set; }
        /// <summary>
        /// Raised with true or false after every data-sync connectivity check, not only when the
        /// state changes.
        /// </summary>
        public EventManagerSyncData EventOnInternetConnectionChanged { get; set; }
        /// <summary>
        /// Raised after the received tables are applied, with the list of table names and, when a
        /// license code arrived, that code as well.
        /// </summary>
        public EventManagerSyncData EventOnDataReceived { get; set; }

        /// <summary>
        /// When true, global settings received from the server no longer change the two timer
        /// periods.
        /// </summary>
        public bool DisableAutoResetTimer { get; set; }

        #endregion


        /// <summary>
        /// Only sets the TLS default; all other setup waits for the first Start call, which runs
        /// Init.
        /// </summary>
        public ManagerSyncData()
        {
            EnableTLS12Support = false;
        }

        #region Initializers And Starters

        /// <summary>
        /// Builds all collaborators in an order the later steps depend on. The installation ID is
        /// computed before the settings DBProperties copies it, and LblsObj gets its DBProperties
        /// before its settings are read for the endpoint, S3 data and credentials. Any exception
        /// here escapes to the catch in Start.
        /// </summary>
        private void Init()
        {
            // Checked first because StartSync casts this callback's result on every tick and
            // cannot run without it.
            if (EventOnCredentialsChange == null) throw new Exception("Must assign first the EventOnCredentialsChange event.");
            this._isSyncInProcess = new bool[] { false, false };
            InstallationIDString = Utility.GetStringID(this.RegistrationId);
            // Parsed as base 16: for example the string "1A" gives 26, and a string longer than
            // eight hex digits throws OverflowException.
            InstallationId = Convert.ToInt32(InstallationIDString, 16);

            SettingsObj = new GalvatraVMSettings();
            myDBProperties = GetGalvatraVmMngrSettingsDBProperties();
            SettingsObj.DbProperties = myDBProperties;
            LblsObj = new Labels();
            LblsObj.DbProperties = GetGalvatraVmMngrLabelsDBProperties();
            PreldListObj = new PreloadedList();
            PreldListObj.DbProperties = GetGalvatraVmMngrPreloadListsDBProperties();
            PrelCatsObj = new PreloadedCategories();
            // Categories use the same preloaded-list connection settings as the record store,
            // through a separately built object.
            PrelCatsObj.DbProperties = GetGalvatraVmMngrPreloadListsDBProperties();

            if (this.IsLocalHost)
            {
                _PRIMARY_SERVICE_URI = "http://localhost:6080/GalvatraVm.Sync.ServiceHost.sync/GalvatraVmSyncService.svc";
            }
            else
            {
                // Outside local host mode, the service endpoint comes from the labels store
                // settings.
                _PRIMARY_SERVICE_URI = LblsObj.GetSettingValue(Labels.SettingDescriptions.SyncVmServiceEndpoint).ToString(); 
            }
            // The setting is split on commas: the first part becomes the S3 service URL and the
            // second the bucket name. With no comma, reading index 1 throws and Start reports the
            // error.
            var awsServices = LblsObj.GetSettingValue(Labels.SettingDescriptions.AwsObjectStorageService).Split(',');
            this._BucketName = awsServices[1];
            this.awsS3Config = new Amazon.S3.AmazonS3Config();
            this.awsS3Config.ServiceURL = awsServices[0];
            // Both modes resolve the key pair the same way. They differ only in the S3 address and
            // in using HTTP versus HTTPS.
            if (IsLocalHost)
            {
                this.awsS3Config.ServiceURL = "192.168.0.90:6087";
                this.awsS3Config.CommunicationProtocol = Amazon.S3.Model.Protocol.HTTP;
                string managerAwsAccessKey = LblsObj.GetSettingValue(Labels.SettingDescriptions.ManagerAWSCredentialShards);
                // Returns the key pair as an array: element 0 is the access key and element 1 the
                // secret key, which are later handed to ImageSync and the updater.
                var key = Utility.GetAcctAccess(managerAwsAccessKey, DB_SETTINGS_NAME, APP_MANAGER_USER, this.RegistrationId);
                AwsAccessKey = key[0];
                AwsSecurityKey = key[1];
            }
            else
            {
                //Step One: retrieve the Shards setting 
                string managerAwsAccessKey = LblsObj.GetSettingValue(Labels.SettingDescriptions.ManagerAWSCredentialShards);
                var key = Utility.GetAcctAccess(managerAwsAccessKey, DB_SETTINGS_NAME, APP_MANAGER_USER, this.RegistrationId);
                AwsAccessKey = key[0];
                AwsSecurityKey = key[1];
                this.awsS3Config.CommunicationProtocol = Amazon.S3.Model.Protocol.HTTPS;
            }

            // Converts the stored interval to milliseconds: for example, SyncInterval 300 gives
            // 300 / 10.0 * 1000 = 30000 ms. Dividing by 10.0 keeps the fraction, so 5 gives 500
            // ms.
            this.syncTimerInterval = SettingsObj.GlobalSettings.BasicProperties.SyncInterval / 10.0 * 1000;
            this.syncImageTimerInterval = SettingsObj.GlobalSettings.BasicProperties.OleObjSyncInterval / 10.0 * 1000;
            this._UpdaterDownloadPath = Utility.GetTempFolder(APP_ID);

            var syncUrl = LblsObj.GetSettingValue(Labels.SettingDescriptions.SyncVmPickupUrl);
            // The client is built with the current TLS flag, and the property is then refreshed
            // from the client so it reflects the setting actually in use.
            this._clientSync = new ClientSync(new Uri(_PRIMARY_SERVICE_URI), this.EnableTLS12Support);
            this._clientSync.SyncUrl = syncUrl;
            this.EnableTLS12Support = this._clientSync.EnableTLS12Support;
            // ImageSync receives the key pair, the bucket and the same S3 config object that the
            // patch updater later reuses.
            this._imageSync = new ImageSync();
            this._imageSync.AWSAccessKey = AwsAccessKey;
            this._imageSync.AWSSecretKey = AwsSecurityKey;
            this._imageSync.BucketName = _BucketName;
            this._imageSync.S3Config = awsS3Config;
        }

        /// <summary>
        /// Same conversion as in Init, used when new global settings arrive: for example 600
        /// becomes 60000 ms, and 0 becomes 0, which the caller ignores.
        /// </summary>
        private double GetTimerInterval(short interval)
        {
            return interval / 10.0 * 1000;
        }

        /// <summary>
        /// Settings store connection. Unlike the other two builders it also carries
        /// InstallationIDString, which is why Init must set that field first.
        /// </summary>
        private DBProperties GetGalvatraVmMngrSettingsDBProperties()
        {
            return new DBProperties()
            {
                DBAccessKey = DB_SETTINGS_MANAGER_ACCESS_KEY,
                DBName = this.AppDataPath + DB_SETTINGS_NAME,
                DBUser = APP_MANAGER_USER,
                LogFileName = this.AppDataPath + APP_LOG_FILE_NAME,
                InstallationIDString = this.InstallationIDString
            };
        }

        /// <summary>
        /// Shared by PreldListObj and PrelCatsObj. Each call returns a new object, so the two
        /// stores do not share one instance.
        /// </summary>
        private DBProperties GetGalvatraVmMngrPreloadListsDBProperties()
        {
            return new DBProperties()
            {
                DBAccessKey = DB_PRELOAD_LISTS_MNGR_ACCESS_KEY,
                DBName = this.AppDataPath + DB_PRELOAD_LISTS_NAME,
                DBUser = APP_MANAGER_USER,
                LogFileName = this.AppDataPath + APP_LOG_FILE_NAME
            };
        }

        private DBProperties GetGalvatraVmMngrLabelsDBProperties()
        {
            return new DBProperties()
            {
                DBAccessKey = DB_LABELS_MNGR_ACCESS_KEY,
                DBName = this.AppDataPath + DB_LABELS_NAME,
                DBUser = APP_MANAGER_USER,
                LogFileName = this.AppDataPath + APP_LOG_FILE_NAME
            };
        }

        /// <summary>
        /// The first call runs Init and creates both timers. Later calls, made after Stop, clear
        /// _isStoped and restart the existing timers with the current periods. Any failure is
        /// reported with status 500 and then passed to ForceToStop, which raises EventOnStop only
        /// if Stop had already been called.
        /// </summary>
        public void Start()
        {
            try
            {
                if (_syncTimer == null)
                {
                    Init();
                    // Local host mode uses fixed 5 s and 3 s periods and checks the temporary
                    // folder for an update only after the timers exist.
                    if (this.IsLocalHost)
                    {
                        // sync process check every 5 seconds.
                        this._syncTimer = new System.Timers.Timer(5000);
                        this._syncTimer.Elapsed += new System.Timers.ElapsedEventHandler(_syncTimer_Elapsed);
                        this._syncTimer.Enabled = true;

                        // image sync process check in every 3 seconds
                        this._imgSyncTimer = new System.Timers.Timer(3000);
                        this._imgSyncTimer.Elapsed += new System.Timers.ElapsedEventHandler(_imgSyncTimer_Elapsed);
                        this._imgSyncTimer.Enabled = true;

                        //start update process
                        StartDownloadAndUpdatePatch(true);

                    }
                    else
                    {
                        // Here the temporary folder is checked before the timers are created. If
                        // an install starts, StopTimers finds the timers null and skips them, and
                        // because no sync is in progress the install callback runs at once.
                        StartDownloadAndUpdatePatch(true);
                        this._syncTimer = new System.Timers.Timer(this.syncTimerInterval);
                        this._syncTimer.Elapsed += new System.Timers.ElapsedEventHandler(_syncTimer_Elapsed);
                        this._syncTimer.Enabled = true;

                        this._imgSyncTimer = new System.Timers.Timer(this.syncImageTimerInterval);
                        this._imgSyncTimer.Elapsed += new System.Timers.ElapsedEventHandler(_imgSyncTimer_Elapsed);
                        this._imgSyncTimer.Enabled = true;
                    }

                }
                else
                {
                    // Restart path: only _isStoped is cleared here. The periods are re-applied
                    // because global settings may have changed them while the timers were stopped.
                    this._isStoped = false;
                    _syncTimer.Interval = this.syncTimerInterval;
                    _syncTimer.Start();
                    _imgSyncTimer.Interval = this.syncImageTimerInterval;
                    _imgSyncTimer.Start();
                }
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                this.ForceToStop();
            }
        }

        /// <summary>
        /// Each tick starts one pass. The pass stops this timer as its first step and restarts it
        /// only when it is finished.
        /// </summary>
        private void _imgSyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.StartImageSync();
        }

        private void _syncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.StartSync();
        }

        /// <summary>
        /// Marks a user stop and halts all three timers. EventOnStop fires now if no sync is
        /// running; otherwise it fires from the running pass's final StartSyncTimer or
        /// StartImageSyncTimer call.
        /// </summary>
        public void Stop()
        {
            this._isStoped = true;
            this.StopTimers();
            this.OnStop(StopFlags.User);
        }

        /// <summary>
        /// Internal stop used by ForceToSync and update installs. The caller stores
        /// _EventOnStopInternally before calling this, so that OnStop can run it.
        /// </summary>
        private void StopInternally(StopFlags flag)
        {
            this._isStopedInternally = true;
            this.StopTimers();
            this.OnStop(flag);
        }

        /// <summary>
        /// Raises stop callbacks only when both in-process slots are false. If a sync is still
        /// running, nothing fires here. That sync later calls StartSyncTimer or
        /// StartImageSyncTimer, which sees the stop flag and calls back into this method, so the
        /// callbacks fire after the last job ends. In that deferred call, the flag passed on is
        /// StopFlags.User.
        /// </summary>
        private void OnStop(StopFlags flag)
        {
            if (this._isStopedInternally)
            {
                if (this._EventOnStopInternally != null)
                {
                    if (Array.TrueForAll(_isSyncInProcess, x => !x))
                    {
                        this._EventOnStopInternally(null, flag);
                    }
                }
                // After an internal stop, EventOnStop is also raised only when the user had called
                // Stop as well.
                if (this.EventOnStop != null && this._isStoped)
                {
                    if (Array.TrueForAll(_isSyncInProcess, x => !x))
                    {
                        this.EventOnStop();
                    }
                }
            }
            else
            {
                if (this.EventOnStop != null && this._isStoped)
                {
                    if (Array.TrueForAll(_isSyncInProcess, x => !x))
                    {
                        this.EventOnStop();
                    }
                }
            }
        }

        /// <summary>
        /// Used after failures. It raises EventOnStop only if Stop was already requested, and it
        /// does not stop any timers itself.
        /// </summary>
        private void ForceToStop()
        {
            if (this._isStoped)
            {
                if (this.EventOnStop != null) this.EventOnStop();
            }
        }

        /// <summary>
        /// Requests an immediate data sync by stopping internally and queuing a callback. Once no
        /// sync is running, the callback restarts the data timer with a 1000 ms period and restarts
        /// the image timer. The next StartSyncTimer puts the normal period back. A second call
        /// while an internal stop is pending does nothing.
        /// </summary>
        public void ForceToSync()
        {
            if (!this._isStopedInternally)
            {
                this._EventOnStopInternally = (x, param) =>
                {
                    // Cleared first so OnStop cannot run this callback twice, and so that the sync
                    // callback's check of this field allows the patch download again.
                    this._EventOnStopInternally = null;
                    this._syncTimer.Interval = 1000;
                    this._isStopedInternally = false;
                    this._syncTimer.Start();
                    this.StartImageSyncTimer();
                };

                this.StopInternally(StopFlags.ForceSync);
            }
        }

        /// <summary>
        /// Called at the end of each data pass. It either re-arms the timer with the current period
        /// or, if a stop is pending, reports through OnStop instead, which is how a stop requested
        /// mid-sync completes.
        /// </summary>
        private bool StartSyncTimer()
        {
            if (this._isStoped || this._isStopedInternally)
            {
                this.OnStop(StopFlags.User);
                return false;
            }
            this._syncTimer.Interval = this.syncTimerInterval;
            this._syncTimer.Start();
            return true;
        }

        private bool StartImageSyncTimer()
        {
            if (this._isStoped || this._isStopedInternally)
            {
                this.OnStop(StopFlags.User);
                return false;
            }
            this._imgSyncTimer.Interval = this.syncImageTimerInterval;
            this._imgSyncTimer.Start();
            return true;
        }

        /// <summary>
        /// Slot index 0 is the data sync and index 1 the image sync.
        /// </summary>
        private void SetInProcess(int index, bool status)
        {
            this._isSyncInProcess[index] = status;
        }

        /// <summary>
        /// One data sync pass. It checks connectivity, packs pending local changes with the last
        /// sync time, obtains credentials, and sends the request through ClientSync. The
        /// asynchronous callback applies the response, runs any deferred update or starts a patch
        /// download, reports completion, and in its finally block clears slot 0 and re-arms the
        /// timer. Every early return also clears slot 0 and re-arms, so a stop request can
        /// complete.
        /// </summary>
        private void StartSync()
        {
            try
            {
                _syncTimer.Stop();
                SetInProcess(0, true);

                // Connectivity is checked against the primary service URI. When the check fails,
                // the pass ends without touching the stores.
                this.hasInternetConnection = Utility.HasInternetConnection(this._PRIMARY_SERVICE_URI);
                if (!this.hasInternetConnection)
                {
                    if (EventOnInternetConnectionChanged!=null)EventOnInternetConnectionChanged(null, false);
                    SetInProcess(0, false);
                    this.StartSyncTimer();
                    return;
                }
                if (EventOnInternetConnectionChanged != null) EventOnInternetConnectionChanged(null, true);


                // The stored LastSyncDateTime, written after the previous completed sync, is sent
                // unchanged as the request's LastSync.
                string lastSync = Convert.ToString(LblsObj.GetSettingValue(Labels.SettingDescriptions.LastSyncDateTime));
                RequestMsg req = getRequestMsg(lastSync, RegistrationId, InstallationId);
                if (IsLocalHost)
                {
                    BeforeSendSyncTest(req);
                }
                else
                {
                    BeforeSendSync();
                }
                // The credentials callback receives the total outgoing row count: for example,
                // tables with 3, 0 and 4 rows give 7. Rows are summed as decimal and converted
                // back with Convert.ToInt32, which throws OverflowException beyond the int range.
                var credentials = (string[])this.EventOnCredentialsChange(req.Data != null ? Convert.ToInt32(req.Data.Sum(x => (decimal)x.Rows.Count())) : 0);
                // New credentials replace the stored pair. A null result keeps the previous pair,
                // and if no pair is stored the pass is skipped until the next tick.
                if (credentials != null)
                {
                    this._clientSync.UserName = credentials[0];
                    this._clientSync.Password = credentials[1];
                }
                else if (string.IsNullOrEmpty(this._clientSync.UserName) || string.IsNullOrEmpty(this._clientSync.Password))
                {
                    SetInProcess(0, false);
                    this.StartSyncTimer();
                    return;
                }

                this._clientSync.StartSync(req, (r, ex) =>
                {
                    try
                    {
                        // Read before the response is applied and passed to the label and image
                        // table handlers. It is handed to SyncCompleted only when it counts at
                        // least one picture.
                        LabelPicturesStatistics picsStadObj = LblsObj.GetLabelPicturesStatisticsObject();
                        if (r != null && ex == null)
                        {
                            AfterSyncCompletedSuccessfully(r, picsStadObj);
                            // A pending update set by the updater timer runs now, after the
                            // response has been applied, and is then cleared. Otherwise, the patch
                            // download starts if the response brought an updater object, no
                            // install timer exists yet, and no internal stop is pending.
                            if (_EventDoUpdate != null)
                            {
                                _EventDoUpdate(ex);
                                _EventDoUpdate = null;
                            }
                            else
                            {
                                //start Patch updater process if there are updates.
                                if (_updaterObject != null && this._updaterTimer == null && this._EventOnStopInternally == null)
                                {
                                    StartDownloadAndUpdatePatch(false);
                                }
                            }
                        }
                        else
                        {
                            if (this.EventOnError != null)
                            {
                                this.EventOnError(ex);
                            }
                        }

                        // Local host mode reports only counts; the normal path reports the parsed
                        // server time and the row count.
                        if (this.IsLocalHost)
                        {
                            this.SyncCompletedTest(ex, r);
                        }
                        else
                        {
                            this.SyncCompleted(ex, r, picsStadObj.TotalPicturesCount > 0 ? picsStadObj : null);
                        }

                    }
                    catch (Exception exe)
                    {
                        if (this.EventOnError != null)
                        {
                            this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = exe.ToString(), Status = 500 });
                        }
                        this.SyncCompleted(new ResponseErrorMsg() { Code = 0, Message = exe.ToString(), Status = 500 });
                    }
                    finally
                    {
                        SetInProcess(0, false);
                        this.StartSyncTimer();
                    }
                });
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                SetInProcess(0, false);
                this.StartSyncTimer();
            }
        }

        /// <summary>
        /// Translates the response into EventSyncCompleted arguments: param[0] is the ResponseMsg
        /// and param[1] the optional picture statistics. A null response raises the event with the
        /// error only, and a response with an empty LastSync raises nothing. A call with no extra
        /// arguments, as from the exception path, gets an empty array and raises the event with the
        /// error and that array.
        /// </summary>
        private void SyncCompleted(ResponseErrorMsg ex, params object[] param)
        {
            if (this.EventSyncCompleted != null)
            {
                if (param != null && param.Length > 0)
                {
                    ResponseMsg resMgs = (ResponseMsg)param[0];
                    if (resMgs != null)
                    {
                        if (!string.IsNullOrEmpty(resMgs.LastSync))
                        {
                            // The server time is parsed with the fixed format and the current
                            // culture, re-tagged as UTC with the same ticks, and converted to
                            // local time for the event.
                            DateTime dt = DateTime.ParseExact(resMgs.LastSync, this.SyncDateTimeFormat, null);
                            dt = new DateTime(dt.Ticks, DateTimeKind.Utc);
                            if (param.Length > 1 && param[1] != null)
                            {
                                // The row count uses the same decimal sum as the request side; the
                                // statistics argument is appended only when present.
                                this.EventSyncCompleted(ex, dt.ToLocalTime(), (resMgs.Data != null) ? Convert.ToInt32(resMgs.Data.Sum(x => (decimal)x.Rows.Count())) : 0, param[1]);
                            }
                            else
                            {
                                this.EventSyncCompleted(ex, dt.ToLocalTime(), (resMgs.Data != null) ? Convert.ToInt32(resMgs.Data.Sum(x => (decimal)x.Rows.Count())) : 0);
                            }
                        }
                    }
                    else
                    {
                        this.EventSyncCompleted(ex);
                    }
                }
                else
                {
                    this.EventSyncCompleted(ex, param);
                }
            }
        }
        /// <summary>
        /// Local host mode reports the received row count in the Code field: for example, 2 tables
        /// of 5 rows each give Code 10. A null response or null Data gives Code 0.
        /// </summary>
        private void SyncCompletedTest(ResponseErrorMsg ex, ResponseMsg msg)
        {
            if (this.EventSyncCompleted != null)
            {
                if (msg != null)
                {
                    if (msg.Data != null)
                    {
                        decimal amount = msg.Data.Sum(x => (decimal)x.Rows.Count());
                        this.EventSyncCompleted(new ResponseErrorMsg() { Code = (int)amount });
                        return;
                    }
                }
                this.EventSyncCompleted(new ResponseErrorMsg() { Code = 0 });
            }
        }

        private void BeforeSendSync()
        {
            if (this.EventBeforeSync != null)
            {
                this.EventBeforeSync();
            }
        }
        /// <summary>
        /// Counterpart of SyncCompletedTest for the outgoing request. The decimal total is narrowed
        /// to int with an explicit cast.
        /// </summary>
        private void BeforeSendSyncTest(RequestMsg msg)
        {
            if (this.EventBeforeSync != null)
            {
                if (msg.Data != null)
                {
                    decimal amount = msg.Data.Sum(x => (decimal)x.Rows.Count());
                    EventBeforeSync(new ResponseErrorMsg() { Code = (int)amount });
                    return;
                }
                EventBeforeSync(new ResponseErrorMsg() { Code = 0 });
            }
        }
        #endregion

        #region Sync

        /// <summary>
        /// Wraps one store write. On failure it reports the exception with Code 502 and rethrows.
        /// The rethrow ends the remaining table steps in AfterSyncCompletedSuccessfully and lands
        /// in its catch, where the error is reported again with Code 0.
        /// </summary>
        private void dataProcessingErrorHandling(Action func)
        {
            try
            {
                func();
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 502, Message = ex.ToString(), Status = 500 });
                }
                throw ex;
            }
        }

        /// <summary>
        /// Runs only after every received table was applied without error, and before the new
        /// LastSync is stored. It clears the local actions that were just sent and tells each
        /// store, once per preloaded list type, that the sync finished.
        /// </summary>
        private void completeGetToSync()
        {
            LocalActionsObj = new LocalAction[0];

            SettingsObj.CompleteSync();
            PreldListObj.CompleteSyncProcess((short)PreloadedRecord.PreloadedListTypes.Others);
            PreldListObj.CompleteSyncProcess((short)PreloadedRecord.PreloadedListTypes.Student);
            PreldListObj.CompleteSyncProcess((short)PreloadedRecord.PreloadedListTypes.RFIDUser);
            PrelCatsObj.CompleteSyncProcess();
        }

        /// <summary>
        /// Applies a successful response. Each table is extracted into a typed list, where null
        /// means the table was absent. Present tables are converted to store objects, written in a
        /// fixed order, and their names collected in syncedTables. Any exception stops the writes
        /// and sets flag. The updater block, data-received event and completion step after the try
        /// always run, but completion and the LastSync update happen only while flag is false.
        /// </summary>
        private void AfterSyncCompletedSuccessfully(ResponseMsg r, LabelPicturesStatistics picsStadObj)
        {
            List<Label> labelsList = ClientSync.getObjectList<Label>(r, ETableName.Labels);
            List<Models.LabelCheckOut> checkoutsList = ClientSync.getObjectList<Models.LabelCheckOut>(r, ETableName.LabelCheckouts);
            List<Models.LabelSettings> labelSettingsList = ClientSync.getObjectList<Models.LabelSettings>(r, ETableName.LabelSettings);
            List<Models.DeviceSettings> deviceSettingsList = ClientSync.getObjectList<Models.DeviceSettings>(r, ETableName.DeviceSettings);
            List<AdditionalInfoAnswers> answersList = ClientSync.getObjectList<AdditionalInfoAnswers>(r, ETableName.AdditionalInfoAnswers);
            List<NoGoList> noGoList = ClientSync.getObjectList<NoGoList>(r, ETableName.NoGoList);
            List<DistrictNoGoList> districtNoGoList = ClientSync.getObjectList<DistrictNoGoList>(r, ETableName.DistrictNoGoList);
            List<GlobalSettings> globalSettingsObj = ClientSync.getObjectList<GlobalSettings>(r, ETableName.GlobalSettings);
            List<GlobalSettingsLicenseCode> licenceCodesList = ClientSync.getObjectList<GlobalSettingsLicenseCode>(r, ETableName.GlobalSettingsLicenceCode);
            List<OtherPreloadedList> otPrelListList = ClientSync.getObjectList<OtherPreloadedList>(r, ETableName.PreloadedOtherLists);
            List<PreloadedListCategory> prelListCatList = ClientSync.getObjectList<PreloadedListCategory>(r, ETableName.PreloadedListCategories);
            List<Models.PreloadedStudent> prelStudentsList = ClientSync.getObjectList<Models.PreloadedStudent>(r, ETableName.PreloadedStudents);
            List<Models.RFIDUser> rfidUsersList = ClientSync.getObjectList<Models.RFIDUser>(r, ETableName.RFIDUsers);
            List<Models.Updater> updaterList = ClientSync.getObjectList<Models.Updater>(r, ETableName.Updater);
            List<Models.SpecialSettings> specialSettings = ClientSync.getObjectList<Models.SpecialSettings>(r, ETableName.SpecialSettings);
            List<LabelImage> labelImagesList = ClientSync.getObjectList<LabelImage>(r, ETableName.LabelImages);
            List<ETableName> syncedTables = new List<ETableName>();

            bool flag = false;
            try
            {
                if (labelsList != null)
                {
                    // Labels are converted field by field. A null LogoutTime becomes
                    // DateTime.MinValue, and enum-like values are narrowed to byte or short with
                    // explicit casts.
                    LabelData[] labelListToSet = labelsList.Select(x => new LabelData
                    {
                        Archived = x.Archived,
                        BadgeName = x.BadgeName,
                        Field1 = x.Field1,
                        Field10 = x.Field10,
                        Field2 = x.Field2,
                        Field3 = x.Field3,
                        Field4 = x.Field4,
                        Field5 = x.Field5,
                        Field6 = x.Field6,
                        Field7 = x.Field7,
                        Field8 = x.Field8,
                        Field9 = x.Field9,
                        FirstName = x.FirstName,
                        LabelID = x.LabelID,
                        LabelTypeID = (byte)x.LabelTypeID,
                        LastName = x.LastName,
                        LoginLocationID = x.LoginLocationID,
                        LoginTime = x.LoginTime,
                        LogoutLocationID = x.LogoutLocationID,
                        LogoutTime = x.LogoutTime == null ? DateTime.MinValue : x.LogoutTime.Value,
                        MiddleName = x.MiddleName,
                        MilleniumDay = x.MilleniumDay,
                        NoGoListOverridedInitials = x.NoGoListOverridedInitials,
                        PreloadedNameID = x.PreloadedNameID,
                        OleObjSyncState = (byte)x.OleObjSyncState,
                        InstallationID = x.InstallationID,
                        SyncState = (byte)x.SyncState,
                        PreloadedCategoryID = (short)x.PreloadedCategoryID,
                        LoginMethod = x.LoginMethod,
                        LabelState = x.LabelState,
                    }).ToArray();
                    dataProcessingErrorHandling(() => LblsObj.SetLabelsToSync(labelListToSet, picsStadObj));
                    syncedTables.Add(ETableName.Labels);
                }
                if (checkoutsList != null)
                {
                    // Unlike labels, LogoutTime is read with .Value here, so a checkout row
                    // without one throws InvalidOperationException during ToArray and goes to the
                    // catch below.
                    DBObjects.LabelCheckOut[] checkoutListToSet = checkoutsList.Select(x => new DBObjects.LabelCheckOut
                    {
                        LabelID = x.LabelID,
                        LogoutLocationID = x.LogoutLocationID,
                        MilleniumDay = x.MilleniumDay,
                        SyncState = (byte)x.SyncState,
                        LogoutTime = x.LogoutTime.Value,
                        LabelState = x.LabelState
                    }).ToArray();
                    dataProcessingErrorHandling(() => LblsObj.SetLabelCheckoutsToSync(checkoutListToSet));
                    syncedTables.Add(ETableName.LabelCheckouts);
                }
                if (labelSettingsList != null)
                {
                    // Each row's four flat Info1..Info4 groups are folded into AdditionalInfo
                    // slots 0..3 with AddInfoID 1..4, so the new LabelsAdditionalInfos must expose
                    // at least four entries. getLabelsSettings reverses this mapping for outgoing
                    // rows.
                    List<DBObjects.LabelSettings> labelSettList = new List<DBObjects.LabelSettings>();

                    foreach (var x in labelSettingsList)
                    {
                        DBObjects.LabelSettings set = new DBObjects.LabelSettings
                        {
                            AdditionalInfo = new LabelsAdditionalInfos(),
                            AllowNoName = x.AllowNoName,
                            AutoLogoutTime = x.AutoLogoutTime,
                            AutoLogoutType = (byte)x.AutoLogoutType,
                            Description = x.Description,
                            IncludeCheckinAndCheckout = (byte)x.IncludeCheckinAndCheckout,
                            LabelEnabled = x.LabelEnabled,
                            LabelTitle = x.LabelTitle,
                            LabelTypeID = (byte)x.LabelTypeID,
                            MessageBoard = x.MessageBoard,
                            NameLabelPrefix = x.NameLabelPrefix,
                            PreloadCategoryID = (short)x.PreloadCategoryID,
                            PreloadListFreeform = x.PreloadListFreeform,
                            SyncState = (SettingSyncState)(byte)x.SyncState,
                        };
                        set.AdditionalInfo[0].AddInfoID = 1;
                        set.AdditionalInfo[0].InfoDisplayAtCheckout = x.Info1DisplayAtCheckout;
                        set.AdditionalInfo[0].InfoDisplayed = x.Info1Displayed;
                        set.AdditionalInfo[0].InfoFreeform = x.Info1Freeform;
                        set.AdditionalInfo[0].InfoPrinted = x.Info1Printed;
                        set.AdditionalInfo[0].InfoRequired = x.Info1Required;
                        set.AdditionalInfo[0].InfoTitle = x.Info1Title;

                        set.AdditionalInfo[1].AddInfoID = 2;
                        set.AdditionalInfo[1].InfoDisplayAtCheckout = x.Info2DisplayAtCheckout;
                        set.AdditionalInfo[1].InfoDisplayed = x.Info2Displayed;
                        set.AdditionalInfo[1].InfoFreeform = x.Info2Freeform;
                        set.AdditionalInfo[1].InfoPrinted = x.Info2Printed;
                        set.AdditionalInfo[1].InfoRequired = x.Info2Required;
                        set.AdditionalInfo[1].InfoTitle = x.Info2Title;

                        set.AdditionalInfo[2].AddInfoID = 3;
                        set.AdditionalInfo[2].InfoDisplayAtCheckout = x.Info3DisplayAtCheckout;
                        set.AdditionalInfo[2].InfoDisplayed = x.Info3Displayed;
                        set.AdditionalInfo[2].InfoFreeform = x.Info3Freeform;
                        set.AdditionalInfo[2].InfoPrinted = x.Info3Printed;
                        set.AdditionalInfo[2].InfoRequired = x.Info3Required;
                        set.AdditionalInfo[2].InfoTitle = x.Info3Title;

                        set.AdditionalInfo[3].AddInfoID = 4;
                        set.AdditionalInfo[3].InfoDisplayAtCheckout = x.Info4DisplayAtCheckout;
                        set.AdditionalInfo[3].InfoDisplayed = x.Info4Displayed;
                        set.AdditionalInfo[3].InfoFreeform = x.Info4Freeform;
                        set.AdditionalInfo[3].InfoPrinted = x.Info4Printed;
                        set.AdditionalInfo[3].InfoRequired = x.Info4Required;
                        set.AdditionalInfo[3].InfoTitle = x.Info4Title;

                        labelSettList.Add(set);
                    }
                    dataProcessingErrorHandling(() => SettingsObj.labelsSettings.SetSettingsToSync(labelSettList.ToArray()));
                    syncedTables.Add(ETableName.LabelSettings);
                }
                if (deviceSettingsList != null)
                {
                    DBObjects.DeviceSettings[] seList = deviceSettingsList.Select(x => new DBObjects.DeviceSettings
                    {
                        AddApprovedVisitors = x.AddApprovedVisitors,
                        AutoRFIDBadgePrinting = x.AutoRFIDBadgePrinting,
                        BadgeQtyToPrint = (byte)x.BadgeQtyToPrint,
                        CheckSxOffender = x.CheckSxOffender,
                        GraphicOption = x.GraphicOption,
                        LabelTypeID = (byte)x.LabelTypeID,
                        Printer = x.Printer,
                        PrinterPaperRoll = (byte)x.PrinterPaperRoll,
                        PrinterPaperSize = (byte)x.PrinterPaperSize,
                        PrintingOption = x.PrintingOption,
                        RFIDCheckInOutMode = (byte)x.RFIDCheckInOutMode,
                        ScannerMode = (byte)x.ScannerMode,
                        SignaturePadMode = (byte)x.SignaturePadMode,
                        SyncState = (byte)x.SyncState,
                        UseDefaultBackScanSettings = x.UseDefaultBackScanSettings,
                        UseDefaultFrontScanSettings = x.UseDefaultFrontScanSettings,
                        WebCamMode = (byte)x.WebCamMode,
                        ScannerType = x.ScannerType,
                        LabelEnabled = x.LabelEnabled
                    }).ToArray();
                    // This write is not wrapped in dataProcessingErrorHandling, so a failure here
                    // reaches the catch directly and is reported only once, with Code 0.
                    SettingsObj.devicesSettings.SetSettingsToSync(seList);
                    syncedTables.Add(ETableName.DeviceSettings);
                }
                if (answersList != null)
                {
                    // Each answer is built from its text and sync state, then paired with its
                    // label type and info number.
                    LabelInfoAnswer[] answListToSet = answersList.Select(x => new LabelInfoAnswer(new AddlInfoAnswer(x.AnswerText, (byte)x.SyncState), (byte)x.LabelTypeID, (byte)x.InfoNumber)).ToArray();
                    dataProcessingErrorHandling(() => SettingsObj.labelsSettings.SetAdditionalInfoAnswersToSync(answListToSet));
                    syncedTables.Add(ETableName.AdditionalInfoAnswers);
                }
                if (noGoList != null)
                {
                    // School and district no-go rows are mapped the same way but written to
                    // separate lists.
                    NoGoName[] noGoListToSet = noGoList.Select(x => new NoGoName(x.FullName, (SettingSyncState)(byte)x.SyncState)).ToArray();
                    dataProcessingErrorHandling(() => SettingsObj.SchoolNoGoList.SetToSync(noGoListToSet));
                    syncedTables.Add(ETableName.NoGoList);
                }
                if (districtNoGoList != null)
                {
                    NoGoName[] noGoListToSet = districtNoGoList.Select(x => new NoGoName(x.FullName, (SettingSyncState)(byte)x.SyncState)).ToArray();
                    dataProcessingErrorHandling(() => SettingsObj.DistrictNoGoList.SetToSync(noGoListToSet));
                    syncedTables.Add(ETableName.DistrictNoGoList);
                }
                if (globalSettingsObj != null)
                {
                    // Each global settings row is written to the store and may then change the
                    // timer periods.
                    foreach (var x in globalSettingsObj)
                    {
                        BasicSettings set = new BasicSettings();
                        set.ActivateInternetLinks = x.ActivateInternetLinks;
                        set.AutoSnap = x.AutoSnap;
                        set.Director = x.Director;
                        set.DirectorEmail = x.DirectorEmail;
                        set.DirectorPhoneNumber = x.DirectorPhoneNumber;
                        set.ForceCase = x.ForceCase;
                        set.IncludeRFIDAtCheckIn = x.IncludeRFIDAtCheckIn;
                        set.MainGraphic = (byte)x.MainGraphic;
                        set.MainGraphicURI = x.MainGraphicURI;
                        set.NoGoListOverrideInitials = x.NoGoListOverrideInitials;
                        set.NoGoMatchMessage = x.NoGoMatchMessage;
                        set.OleObjSyncInterval = x.OleObjSyncInterval;
                        set.ReportDefaultOrder = (byte)x.ReportDefaultOrder;
                        set.ReportPrinter = x.ReportPrinter;
                        set.SyncInterval = x.SyncInterval;
                        set.CheckOutButtonTitle = x.CheckOutButtonTitle;
                        set.CheckOutDefaultSortBy = (byte)x.CheckOutDefaultSortBy;
                        set.SkipQuickCheckOut = x.SkipQuickCheckOut;
                        set.HideMiddleNamePlaceHolder = x.HideMiddleNamePlaceHolder;
                        set.NotificationsEnabled = x.NotificationsEnabled;

                        // DefaultScanner on the wire maps to NameCaptureFormat locally; a null
                        // value falls back to the Exact format.
                        if (x.DefaultScanner.HasValue)
                        {
                            set.NameCaptureFormat = (byte)x.DefaultScanner.Value;
                        }
                        else
                        {
                            set.NameCaptureFormat = (byte)CaptureDeviceSettings.NameCaptureFormats.Exact;
                        }
                                                
                        dataProcessingErrorHandling(() => SettingsObj.GlobalSettings.SetToSync(set));

                        // A new period is adopted only when it differs from the current one and is
                        // above zero. For example, a received SyncInterval of 600 gives 60000 ms
                        // and replaces 30000 ms, while 0 is ignored. StartSyncTimer also
                        // re-applies the stored period after each pass.
                        if (!DisableAutoResetTimer)
                        {
                            double syncTimerIntervalTem = this.GetTimerInterval(set.SyncInterval);
                            double syncImageTimerIntervalTemp = this.GetTimerInterval(set.OleObjSyncInterval);
                            if (this.syncTimerInterval != syncTimerIntervalTem && syncTimerIntervalTem > 0)
                            {
                                this.syncTimerInterval = syncTimerIntervalTem;
                                this._syncTimer.Interval = this.syncTimerInterval;
                            }
                            if (this.syncImageTimerInterval != syncImageTimerIntervalTemp && syncImageTimerIntervalTemp > 0)
                            {
                                this.syncImageTimerInterval = syncImageTimerIntervalTemp;
                                this._imgSyncTimer.Interval = this.syncImageTimerInterval;
                            }
                        }
                       
                    }
                    syncedTables.Add(ETableName.GlobalSettings);
                }
                // License codes are not written to a store here. The table is only recorded, and
                // its first code is passed out through EventOnDataReceived below.
                if (licenceCodesList != null)
                {
                   
                    syncedTables.Add(ETableName.GlobalSettingsLicenceCode);

                }
                if (otPrelListList != null)
                {
                    List<PreloadedRecord> oprs = new List<PreloadedRecord>();
                    foreach (var x in otPrelListList)
                    {
                        // The store builds the record from category, ID and sync state; the name
                        // and field values are then copied onto it.
                        PreloadedRecord set = PreldListObj.GetPreloadedRecordObject((short)x.PreloadedCategoryID, x.ID, (byte)x.SyncState);
                        set.Field1 = x.Field1;
                        set.Field2 = x.Field2;
                        set.Field3 = x.Field3;
                        set.Field4 = x.Field4;
                        set.Field5 = x.Field5;
                        set.Field6 = x.Field6;
                        set.Field7 = x.Field7;
                        set.Field8 = x.Field8;
                        set.FirstName = x.FirstName;
                        set.LastName = x.LastName;
                        set.MiddleName = x.MiddleName;
                        oprs.Add(set);

                    }
                    dataProcessingErrorHandling(() => PreldListObj.SetToSync(oprs.ToArray()));
                    syncedTables.Add(ETableName.PreloadedOtherLists);
                }
                if (prelListCatList != null)
                {
                    List<PreloadedCategory> prls = new List<PreloadedCategory>();
                    foreach (var x in prelListCatList)
                    {
                        prls.Add(PrelCatsObj.GetPreloadCategoryObject((short)x.PreloadedCategoryID, x.PreloadedCategoryName, (byte)x.SyncState));
                    }
                    dataProcessingErrorHandling(() => PrelCatsObj.SetToSync(prls.ToArray()));
                    syncedTables.Add(ETableName.PreloadedListCategories);
                }
                if (prelStudentsList != null)
                {
                    // Students and RFID users go through the same PreldListObj.SetToSync as other
                    // preloaded records, as subtypes of PreloadedRecord obtained from the store.
                    List<PreloadedRecord> prls = new List<PreloadedRecord>();
                    foreach (var x in prelStudentsList)
                    {
                        DBObjects.PreloadedStudent set = PreldListObj.GetPreloadedStudentObject(x.ID, (byte)x.SyncState);
                        set.Field1 = x.Field1;
                        set.Field2 = x.Field2;
                        set.Field3 = x.Field3;
                        set.Field4 = x.Field4;
                        set.Field5 = x.Field5;
                        set.Field6 = x.Field6;
                        set.Field7 = x.Field7;
                        set.Field8 = x.Field8;
                        set.FirstName = x.FirstName;
                        set.LastName = x.LastName;
                        set.MiddleName = x.MiddleName;
                        set.StudentID = x.IDNumber;

                        prls.Add(set);
                    }
                    dataProcessingErrorHandling(() => PreldListObj.SetToSync(prls.ToArray()));
                    syncedTables.Add(ETableName.PreloadedStudents);
                }
                if (rfidUsersList != null)
                {
                    List<PreloadedRecord> prls = new List<PreloadedRecord>();
                    foreach (var x in rfidUsersList)
                    {
                        DBObjects.RFIDUser set = PreldListObj.GetRFIDUserObject(x.ID, (byte)x.SyncState);
                        set.Field1 = x.Field1;
                        set.Field2 = x.Field2;
                        set.Field3 = x.Field3;
                        set.Field4 = x.Field4;
                        set.Field5 = x.Field5;
                        set.Field6 = x.Field6;
                        set.Field7 = x.Field7;
                        set.Field8 = x.Field8;
                        set.FirstName = x.FirstName;
                        set.LastName = x.LastName;
                        set.MiddleName = x.MiddleName;
                        set.LabelTypeID = (byte)x.LabelTypeID;
                        set.RFCardID = x.RFCardID;

                        prls.Add(set);
                    }
                    dataProcessingErrorHandling(() => PreldListObj.SetToSync(prls.ToArray()));
                    syncedTables.Add(ETableName.RFIDUsers);
                }
                // Only the first special settings row is used. An empty list throws on index 0 and
                // goes to the catch.
                if (specialSettings != null)
                {
                    DBObjects.SpecialSettings toSet = new DBObjects.SpecialSettings
                    {
                        OrganizationName = specialSettings[0].OrganizationName,
                    };
                    dataProcessingErrorHandling(() =>
                    {
                        SettingsObj.GlobalSettings.SetSpecialSettingsToSync(toSet);
                    });
                    syncedTables.Add(ETableName.SpecialSettings);
                }
                // Set synced Images
                if (labelImagesList != null)
                {
                    // Image rows carry only LabelID, MilleniumDay and sync state. The statistics
                    // object read before this method is passed along with them.
                    LabelWithPicturesReadyToSyncFromS3[] labelImagesToSet = labelImagesList.Select(x => new LabelWithPicturesReadyToSyncFromS3 { LabelID = x.LabelID, MilleniumDay = x.MilleniumDay, SyncState = (byte)x.SyncState, }).ToArray();
                    dataProcessingErrorHandling(() => LblsObj.SetLabelsWithPicsReadyToSyncFromS3(labelImagesToSet, picsStadObj));
                    syncedTables.Add(ETableName.LabelImages);
                }
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                this.SetInProcess(0, false);
                flag = true;
            }
            {


                // Updater Object Set..
                if (updaterList != null)
                {
                    // Only the first updater row is taken, and only when no update is already
                    // pending, so a later response does not replace a pending update.
                    if (this._updaterObject == null)
                    {
                        var ux = updaterList.FirstOrDefault();
                        this._updaterObject = new UpdaterObject();
                        this._updaterObject.AppId = ux.AppId;
                        this._updaterObject.PrefixKey = null;
                        this._updaterObject.Type = ux.Type;
                        this._updaterObject.Version = ux.Version;
                        this._updaterObject.ScheduleDateTime = ux.ScheduleDateTime;
                        this._updaterObject.NotificationType = ux.NotificationType;
                    }
                    syncedTables.Add(ETableName.Updater);
                }
                // Report the received tables, with the license code when it was synchronized.
                if (syncedTables.Count > 0)
                {
                    if (this.EventOnDataReceived != null)
                    {
                        if (syncedTables.Contains(ETableName.GlobalSettingsLicenceCode))
                        {
                            this.EventOnDataReceived(null, syncedTables,licenceCodesList[0].LicenseCode);
                            // A code starting with "INVALID:" clears flag, so the completion step
                            // and LastSync update below run even if a table write failed. Any
                            // other code triggers RefreshLicenseInfo on the settings store.
                            if (licenceCodesList[0].LicenseCode.StartsWith("INVALID:"))
                            {
                                flag = false;
                            }
                            else
                            {
                                bool licenseRefreshed = this.SettingsObj.RefreshLicenseInfo();
                            }
                        }
                        else
                        {
                            this.EventOnDataReceived(null, syncedTables);
                        }
                    }
                }
                // While flag is set, LastSync keeps its old value, and the next request sends that
                // value again.
                if (flag == false)
                {
                    this.completeGetToSync();
                    LblsObj.UpdateSettingValue(Labels.SettingDescriptions.LastSyncDateTime, r.LastSync);
                }
            }
        }

        /// <summary>
        /// Builds the outgoing request from the identity fields, the stored LastSync, and one list
        /// of pending rows per table. The lists are collected as IRow so ClientSync.getSyncData can
        /// pack them uniformly into request.Data.
        /// </summary>
        private RequestMsg getRequestMsg(string lastSync, string registrationId, int InstallationId)
        {
            RequestMsg request = new RequestMsg();
            if (IsLocalHost)
            {
                request.RegistrationId = registrationId;
                request.InstallationId = InstallationId;
            }
            else
            {
                request.RegistrationId = registrationId;
                request.InstallationId = InstallationId;
            }
            request.LastSync = lastSync;

            Dictionary<ETableName, List<IRow>> lists = new Dictionary<ETableName, List<IRow>>();
            lists.Add(ETableName.LabelSettings, getLabelsSettings().ToList<IRow>());
            lists.Add(ETableName.GlobalSettings, getGlobalSettings().ToList<IRow>());
            lists.Add(ETableName.AdditionalInfoAnswers, getAdditionalInfoAnswers().ToList<IRow>());
            lists.Add(ETableName.NoGoList, getNoGoList().ToList<IRow>());
            lists.Add(ETableName.PreloadedListCategories, getPreloadedListCategory().ToList<IRow>());
            lists.Add(ETableName.PreloadedOtherLists, getOtherPreloadedList().ToList<IRow>());
            lists.Add(ETableName.PreloadedStudents, getPreloadedStudents().ToList<IRow>());
            lists.Add(ETableName.RFIDUsers, getRFIDUsers().ToList<IRow>());
            lists.Add(ETableName.Updater, getUpdaters().ToList<IRow>());
            // LocalActionsObj may be null before any caller sets it; in that case an empty array
            // is sent.
            lists.Add(ETableName.LocalAction, (LocalActionsObj ?? new LocalAction[0]).ToList<IRow>());
            request.Data = ClientSync.getSyncData(lists);
            return request;
        }

        /// <summary>
        /// Maps pending label settings from the store to wire rows, flattening AdditionalInfo slots
        /// 0..3 back into Info1..Info4. A null result from the store gives an empty list.
        /// </summary>
        private List<Models.LabelSettings> getLabelsSettings()
        {
            List<Models.LabelSettings> settings = new List<Models.LabelSettings>();
            LabelsSettings lbSetting = this.SettingsObj.labelsSettings;
            DBObjects.LabelSettings[] labelsSettingsObj = lbSetting.GetSettingsToSync();
            if (labelsSettingsObj != null)
            {
                foreach (DBObjects.LabelSettings x in labelsSettingsObj)
                {
                    Models.LabelSettings set = new Models.LabelSettings
                    {
                        AllowNoName = x.AllowNoName,
                        AutoLogoutTime = x.AutoLogoutTime,
                        AutoLogoutType = x.AutoLogoutType,
                        Description = x.Description,
                        IncludeCheckinAndCheckout = x.IncludeCheckinAndCheckout,
                        LabelEnabled = x.LabelEnabled,
                        LabelTitle = x.LabelTitle,
                        LabelTypeID = x.LabelTypeID,
                        MessageBoard = x.MessageBoard,
                        NameLabelPrefix = x.NameLabelPrefix,
                        PreloadCategoryID = x.PreloadCategoryID,
                        PreloadListFreeform = x.PreloadListFreeform,
                        SyncState = x.SyncState,
                        Info1DisplayAtCheckout = x.AdditionalInfo[0].InfoDisplayAtCheckout,
                        Info1Displayed = x.AdditionalInfo[0].InfoDisplayed,
                        Info1Freeform = x.AdditionalInfo[0].InfoFreeform,
                        Info1Printed = x.AdditionalInfo[0].InfoPrinted,
                        Info1Required = x.AdditionalInfo[0].InfoRequired,
                        Info1Title = x.AdditionalInfo[0].InfoTitle,
                        Info2DisplayAtCheckout = x.AdditionalInfo[1].InfoDisplayAtCheckout,
                        Info2Displayed = x.AdditionalInfo[1].InfoDisplayed,
                        Info2Freeform = x.AdditionalInfo[1].InfoFreeform,
                        Info2Printed = x.AdditionalInfo[1].InfoPrinted,
                        Info2Required = x.AdditionalInfo[1].InfoRequired,
                        Info2Title = x.AdditionalInfo[1].InfoTitle,
                        Info3DisplayAtCheckout = x.AdditionalInfo[2].InfoDisplayAtCheckout,
                        Info3Displayed = x.AdditionalInfo[2].InfoDisplayed,
                        Info3Freeform = x.AdditionalInfo[2].InfoFreeform,
                        Info3Printed = x.AdditionalInfo[2].InfoPrinted,
                        Info3Required = x.AdditionalInfo[2].InfoRequired,
                        Info3Title = x.AdditionalInfo[2].InfoTitle,
                        Info4DisplayAtCheckout = x.AdditionalInfo[3].InfoDisplayAtCheckout,
                        Info4Displayed = x.AdditionalInfo[3].InfoDisplayed,
                        Info4Freeform = x.AdditionalInfo[3].InfoFreeform,
                        Info4Printed = x.AdditionalInfo[3].InfoPrinted,
                        Info4Required = x.AdditionalInfo[3].InfoRequired,
                        Info4Title = x.AdditionalInfo[3].InfoTitle,
                    };

                    settings.Add(set);
                }
            }

            return settings;
        }

        /// <summary>
        /// The store returns at most one BasicSettings object, so this list holds zero or one row.
        /// NameCaptureFormat goes out as DefaultScanner, mirroring the receive side.
        /// </summary>
        private List<GlobalSettings> getGlobalSettings()
        {
            List<GlobalSettings> settings = new List<GlobalSettings>();
            BasicSettings bs = this.SettingsObj.GlobalSettings.GetSettingsToSync();
            if (bs != null)
            {
                settings.Add(new GlobalSettings
                {
                    ActivateInternetLinks = bs.ActivateInternetLinks,
                    AutoSnap = bs.AutoSnap,
                    CheckOutButtonTitle = bs.CheckOutButtonTitle,
                    CheckOutDefaultSortBy = bs.CheckOutDefaultSortBy,
                    Director = bs.Director,
                    DirectorEmail = bs.DirectorEmail,
                    DirectorPhoneNumber = bs.DirectorPhoneNumber,
                    ForceCase = bs.ForceCase,
                    IncludeRFIDAtCheckIn = bs.IncludeRFIDAtCheckIn,
                    MainGraphic = bs.MainGraphic,
                    MainGraphicURI = bs.MainGraphicURI,
                    NoGoListOverrideInitials = bs.NoGoListOverrideInitials,
                    NoGoMatchMessage = bs.NoGoMatchMessage,
                    OleObjSyncInterval = bs.OleObjSyncInterval,
                    ReportDefaultOrder = bs.ReportDefaultOrder,
                    ReportPrinter = bs.ReportPrinter,
                    SyncInterval = bs.SyncInterval,
                    SyncState = (ESyncState)bs.SyncState,
                    SkipQuickCheckOut = bs.SkipQuickCheckOut,
                    HideMiddleNamePlaceHolder = bs.HideMiddleNamePlaceHolder,
                    NotificationsEnabled = bs.NotificationsEnabled,
                    DefaultScanner = bs.NameCaptureFormat
                });
            }
            return settings;
        }

        private List<AdditionalInfoAnswers> getAdditionalInfoAnswers()
        {
            List<AdditionalInfoAnswers> answers = new List<AdditionalInfoAnswers>();
            LabelsSettings lbs = this.SettingsObj.labelsSettings;
            LabelInfoAnswer[] answerList = lbs.GetAdditionalInfoAnswersToSync();
            if (answerList != null)
            {
                foreach (LabelInfoAnswer x in answerList)
                {
                    AdditionalInfoAnswers ans = new AdditionalInfoAnswers
                    {
                        SyncState = x.AddlInfAnswer.SyncState,
                        LabelTypeID = x.LabelTypeID,
                        InfoNumber = x.InfoNumber,
                        AnswerText = x.AddlInfAnswer.AnswerText,
                    };

                    answers.Add(ans);
                }
            }

            return answers;
        }

        /// <summary>
        /// Only the school no-go list is sent, and PersonName becomes FullName on the wire.
        /// </summary>
        private List<NoGoList> getNoGoList()
        {
            List<NoGoList> listToReturn = new List<NoGoList>();
            NoGoListNames nglnames = this.SettingsObj.SchoolNoGoList;
            NoGoName[] nogoNames = nglnames.GetToSync();
            if (nogoNames != null)
            {
                foreach (NoGoName x in nogoNames)
                {
                    NoGoList noGo = new NoGoList
                    {
                        SyncState = x.SyncState,
                        FullName = x.PersonName,
                    };

                    listToReturn.Add(noGo);
                }
            }
            return listToReturn;
        }

        private List<PreloadedListCategory> getPreloadedListCategory()
        {
            List<PreloadedListCategory> listToReturn = new List<PreloadedListCategory>();

            PreloadedCategory[] cats = PrelCatsObj.GetToSync();
            if (cats != null)
            {
                foreach (PreloadedCategory x in cats)
                {
                    PreloadedListCategory prlCat = new PreloadedListCategory
                    {
                        SyncState = x.SyncState,
                        PreloadedCategoryID = x.CategoryID,
                        PreloadedCategoryName = x.CategoryName,
                    };

                    listToReturn.Add(prlCat);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Each record returned for the Student type is cast to the student subtype; a record of
        /// another subtype would throw InvalidCastException.
        /// </summary>
        private List<Models.PreloadedStudent> getPreloadedStudents()
        {
            List<Models.PreloadedStudent> listToReturn = new List<Models.PreloadedStudent>();
            PreloadedRecord[] prlRecord = PreldListObj.GetToSync((short)PreloadedRecord.PreloadedListTypes.Student);
            if (prlRecord != null)
            {
                foreach (PreloadedRecord x in prlRecord)
                {
                    DBObjects.PreloadedStudent prlObj = (DBObjects.PreloadedStudent)x;
                    Models.PreloadedStudent student = new Models.PreloadedStudent
                    {
                        Field1 = prlObj.Field1,
                        Field2 = prlObj.Field2,
                        Field3 = prlObj.Field3,
                        Field4 = prlObj.Field4,
                        Field5 = prlObj.Field5,
                        Field6 = prlObj.Field6,
                        Field7 = prlObj.Field7,
                        Field8 = prlObj.Field8,
                        FirstName = prlObj.FirstName,
                        ID = prlObj.ID,
                        LastName = prlObj.LastName,
                        MiddleName = prlObj.MiddleName,
                        SyncState = (ESyncState)prlObj.SyncState,
                        IDNumber = prlObj.StudentID,
                    };
                    listToReturn.Add(student);
                }
            }
            return listToReturn;
        }

        /// <summary>
        /// Same pattern for RFID users, with the card ID and label type added.
        /// </summary>
        private List<Models.RFIDUser> getRFIDUsers()
        {
            List<Models.RFIDUser> listToReturn = new List<Models.RFIDUser>();
            PreloadedRecord[] prlRecord = PreldListObj.GetToSync((short)PreloadedRecord.PreloadedListTypes.RFIDUser);
            if (prlRecord != null)
            {
                foreach (PreloadedRecord x in prlRecord)
                {
                    DBObjects.RFIDUser userObj = (DBObjects.RFIDUser)x;
                    Models.RFIDUser newUser = new Models.RFIDUser
                    {
                        Field1 = userObj.Field1,
                        Field2 = userObj.Field2,
                        Field3 = userObj.Field3,
                        Field4 = userObj.Field4,
                        Field5 = userObj.Field5,
                        Field6 = userObj.Field6,
                        Field7 = userObj.Field7,
                        Field8 = userObj.Field8,
                        FirstName = userObj.FirstName,
                        ID = userObj.ID,
                        LastName = userObj.LastName,
                        MiddleName = userObj.MiddleName,
                        SyncState = (ESyncState)userObj.SyncState,
                        RFCardID = userObj.RFCardID,
                        LabelTypeID = userObj.LabelTypeID,
                    };
                    listToReturn.Add(newUser);
                }
            }
            return listToReturn;
        }

        /// <summary>
        /// Other preloaded records are sent as the base type, with their category ID.
        /// </summary>
        private List<OtherPreloadedList> getOtherPreloadedList()
        {
            List<OtherPreloadedList> listToReturn = new List<OtherPreloadedList>();

            PreloadedRecord[] prlRecord = PreldListObj.GetToSync((short)PreloadedRecord.PreloadedListTypes.Others);
            if (prlRecord != null)
            {
                foreach (PreloadedRecord x in prlRecord)
                {
                    OtherPreloadedList otherPrl = new OtherPreloadedList
                    {
                        Field1 = x.Field1,
                        Field2 = x.Field2,
                        Field3 = x.Field3,
                        Field4 = x.Field4,
                        Field5 = x.Field5,
                        Field6 = x.Field6,
                        Field7 = x.Field7,
                        Field8 = x.Field8,
                        FirstName = x.FirstName,
                        ID = x.ID,
                        LastName = x.LastName,
                        MiddleName = x.MiddleName,
                        SyncState = (ESyncState)x.SyncState,
                        PreloadedCategoryID = x.CategoryID,
                    };
                    listToReturn.Add(otherPrl);
                }
            }
            return listToReturn;
        }

        /// <summary>
        /// While no update is pending, one row is sent with state ToBeAdded, announcing this
        /// application's ID, the manager type and the current version. Once an update is held, the
        /// list is empty.
        /// </summary>
        private List<Models.Updater> getUpdaters()
        {
            List<Models.Updater> listToReturn = new List<Models.Updater>();
            if (this._updaterObject == null)
            {
                listToReturn.Add(new Models.Updater
                {
                    AppId = APP_ID,
                    Type = EUpdaterObjectType.Manager,
                    Version = this.AppVersion,
                    SyncState = ESyncState.ToBeAdded
                });
            }
            return listToReturn;
        }

        /// <summary>
        /// One image pass handles at most one label per tick. The label's OleObjSyncState gives the
        /// list of image types: ID images use .png, product and vehicle images use .scx, and any
        /// other type is skipped. Pictures are requested through ImageSync.Download, whose callback
        /// stores each result, raises EventImageSyncCompleted and re-arms the timer. Every exit
        /// clears slot 1 and re-arms, so a stop requested mid-pass still completes.
        /// </summary>
        private void StartImageSync()
        {
            try
            {
                _imgSyncTimer.Stop();
                SetInProcess(1, true);
                // With no connectivity the pass ends quietly; unlike the data pass, no connection
                // event is raised.
                this.hasInternetConnection = Utility.HasInternetConnection(this._PRIMARY_SERVICE_URI);
                if (!this.hasInternetConnection)
                {
                    SetInProcess(1, false);
                    this.StartImageSyncTimer();
                    return;
                }


                List<ImageObject> images = new List<ImageObject>();
                LabelPictureIdentifiers lbl = LblsObj.GetNextAvailableLabelIDsWithPicturesToSyncFrom();
                if (lbl != null)
                {
                    byte oleObjSyncState = lbl.OleObjSyncState;
                    System.Collections.Generic.List<EImageType> imgTypes = ImageObject.getImageTypes(oleObjSyncState);
                    foreach (EImageType t in imgTypes)
                    {
                        if (t == EImageType.Id)
                        {
                            images.Add(new ImageObject
                            {
                                FileExtension = ".png",
                                ImageType = EImageType.Id,
                                InstallationId = lbl.InstallationID,
                                LabelId = lbl.LabelID,
                                LoginTime = lbl.LoginTime,
                                MilleniumDay = lbl.MilleniumDay,
                                PrefixKey = null,

                            });
                        }
                        else if (t == EImageType.Product)
                        {
                            images.Add(new ImageObject
                            {
                                FileExtension = ".scx",
                                ImageType = EImageType.Product,
                                InstallationId = lbl.InstallationID,
                                LabelId = lbl.LabelID,
                                LoginTime = lbl.LoginTime,
                                MilleniumDay = lbl.MilleniumDay,
                                PrefixKey = null,
                            });
                        }
                        else if (t == EImageType.Vehicle)
                        {
                            images.Add(new ImageObject
                            {
                                FileExtension = ".scx",
                                ImageType = EImageType.Vehicle,
                                InstallationId = lbl.InstallationID,
                                LabelId = lbl.LabelID,
                                LoginTime = lbl.LoginTime,
                                MilleniumDay = lbl.MilleniumDay,
                                PrefixKey = null,
                            });
                        }
                    }
                    if (images.Count > 0)
                    {
                        this._imageSync.Download(images.ToArray(), (imgObj, ex) =>
                        {
                            try
                            {
                                if (ex == null)
                                {
                                    // The downloaded bytes are written against the label key taken
                                    // from the image object. The image type is cast through byte
                                    // to the store's OLE object type.
                                    bool saved = LblsObj.SetLabelPictureBytesToSync(new LabelPictureIdentifiers { InstallationID = imgObj.InstallationId, LabelID = imgObj.LabelId, MilleniumDay = imgObj.MilleniumDay, LoginTime = imgObj.LoginTime }, imgObj.ImageByte, (DBObjects.LabelData.OleObjectTypes)(byte)imgObj.ImageType);
                                    if (saved)
                                    {
                                        if (this.EventImageSyncCompleted != null)
                                        {
                                            this.EventImageSyncCompleted(null, (int)imgObj.ImageType);
                                        }
                                    }
                                    else if (this.EventImageSyncCompleted != null)
                                    {
                                        // A false result from the store is reported with status
                                        // 501 instead of a success event.
                                        this.EventImageSyncCompleted(new ResponseErrorMsg() { Code = 0, Message = "File saved locally, but it does not match the location for save over this Label.", Status = 501 });
                                    }
                                }
                                else if (ex.Code != 1)
                                {
                                    if (this.EventImageSyncCompleted != null)
                                    {
                                        this.EventImageSyncCompleted(ex);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                if (this.EventOnError != null)
                                {
                                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = e.ToString(), Status = 500 });
                                }
                            }
                            finally
                            {
                                SetInProcess(1, false);
                                this.StartImageSyncTimer();
                            }
                        });
                    }
                    else
                    {
                        SetInProcess(1, false);
                        this.StartImageSyncTimer();
                    }
                }
                else
                {
                    SetInProcess(1, false);
                    this.StartImageSyncTimer();
                }
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                SetInProcess(1, false);
                this.StartImageSyncTimer();
            }
        }
        #endregion

        #region Download AccessDB
        /// <summary>
        /// Downloads Access database files from S3 into AppDataPath, using the bucket name that
        /// Init read. Each key yields one EventAccessDbSyncCompleted call: after a download, on a
        /// download error (which also goes to EventOnError), or when the file already exists. A
        /// download failure does not stop the loop.
        /// </summary>
        public void DownloadAccessDbs(string[] objectKeys, string awsAccessKey, string awsSecurityKey, string awsServiceUrl)
        {
            ServerSyncData s3 = new ServerSyncData();
            s3.AwsAccessKey = awsAccessKey;
            s3.AwsSecurityKey = awsSecurityKey;
            s3.BucketName = this._BucketName;
            s3.S3Config = new Amazon.S3.AmazonS3Config { ServiceURL = awsServiceUrl, CommunicationProtocol = Amazon.S3.Model.Protocol.HTTPS };
            foreach (var key in objectKeys)
            {
                // The database type is the single character after the last '-', and the file name
                // is everything after the last '.'. For example, key "a-1.b" gives type 1 and name
                // "b". A non-digit in that position makes int.Parse throw outside the try, which
                // ends the loop.
                var dbType = (EAccessDbType)int.Parse(key.Substring(key.LastIndexOf('-') + 1, 1));
                var guid = key.Substring(key.LastIndexOf('.') + 1);
                var filePath = @"Data\{0}\{1}.accdb";
                // Known types map to fixed folder names; any other value is formatted by its enum
                // name or number.
                switch (dbType)
                {
                    case EAccessDbType.Setting:
                        filePath = string.Format(filePath, "Settings", guid);
                        break;
                    case EAccessDbType.List:
                        filePath = string.Format(filePath, "PreList", guid);
                        break;
                    case EAccessDbType.Label:
                        filePath = string.Format(filePath, "Labels", guid);
                        break;
                    default:
                        filePath = string.Format(filePath, dbType, guid);
                        break;
                }
                // Existing files are not downloaded again, but the completion event still fires
                // for them.
                if (!File.Exists(this.AppDataPath + filePath))
                {
                    try
                    {
                        s3.DownloadAccessDb(key, this.AppDataPath + filePath);
                        if (this.EventAccessDbSyncCompleted != null)
                        {
                            this.EventAccessDbSyncCompleted();
                        }
                    }
                    catch(Exception ex)
                    {
                        ResponseErrorMsg exError = new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 };
                        if (this.EventAccessDbSyncCompleted != null)
                        {
                            this.EventAccessDbSyncCompleted(exError);
                        }
                        if (this.EventOnError != null)
                        {
                            this.EventOnError(exError);
                        }
                    }
                    
                }
                else
                {
                    if (this.EventAccessDbSyncCompleted != null)
                    {
                        this.EventAccessDbSyncCompleted();
                    }
                }
            }

        }

        /// <summary>
        /// Same as the overload above, except that the bucket is passed in instead of using the one
        /// Init read.
        /// </summary>
        public void DownloadAccessDbs(string[] objectKeys, string awsAccessKey, string awsSecurityKey, string awsServiceUrl, string bucketName)
        {
            ServerSyncData s3 = new ServerSyncData();
            s3.AwsAccessKey = awsAccessKey;
            s3.AwsSecurityKey = awsSecurityKey;
            s3.BucketName = bucketName;
            s3.S3Config = new Amazon.S3.AmazonS3Config { ServiceURL = awsServiceUrl, CommunicationProtocol = Amazon.S3.Model.Protocol.HTTPS };
            foreach (var key in objectKeys)
            {
                var dbType = (EAccessDbType)int.Parse(key.Substring(key.LastIndexOf('-') + 1, 1));
                var guid = key.Substring(key.LastIndexOf('.') + 1);
                var filePath = @"Data\{0}\{1}.accdb";
                switch (dbType)
                {
                    case EAccessDbType.Setting:
                        filePath = string.Format(filePath, "Settings", guid);
                        break;
                    case EAccessDbType.List:
                        filePath = string.Format(filePath, "PreList", guid);
                        break;
                    case EAccessDbType.Label:
                        filePath = string.Format(filePath, "Labels", guid);
                        break;
                    default:
                        filePath = string.Format(filePath, dbType, guid);
                        break;
                }
                if (!File.Exists(this.AppDataPath + filePath))
                {
                    try
                    {
                        s3.DownloadAccessDb(key, this.AppDataPath + filePath);
                        if (this.EventAccessDbSyncCompleted != null)
                        {
                            this.EventAccessDbSyncCompleted();
                        }
                    }
                    catch (Exception ex)
                    {
                        ResponseErrorMsg exError = new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 };
                        if (this.EventAccessDbSyncCompleted != null)
                        {
                            this.EventAccessDbSyncCompleted(exError);
                        }
                        if (this.EventOnError != null)
                        {
                            this.EventOnError(exError);
                        }
                    }

                }
                else
                {
                    if (this.EventAccessDbSyncCompleted != null)
                    {
                        this.EventAccessDbSyncCompleted();
                    }
                }
            }

        }
        #endregion

        #region Updater Methods

        /// <summary>
        /// Each timer is checked for null because this can run before Start has created them or
        /// before any install was scheduled.
        /// </summary>
        private void StopTimers()
        {
            if (this._syncTimer != null)
            {
                _syncTimer.Stop();
            }
            if (this._imgSyncTimer != null)
            {
                _imgSyncTimer.Stop();
            }
            if (this._updaterTimer != null)
            {
                this._updaterTimer.Stop();
            }
        }

        /// <summary>
        /// Queues the install as the internal stop callback and then stops internally; the callback
        /// runs once no sync is in progress. It raises EventOnNewUpdate, sends a custom command to
        /// the named manager Windows service if it is running, and always clears the internal stop
        /// flag and the pending update. Unlike the ForceToSync callback, it does not restart the
        /// timers.
        /// </summary>
        private void UpdaterInstall()
        {
            if (this._updaterObject != null)
            {
                this._EventOnStopInternally = (x, param) =>
                {
                    this._EventOnStopInternally = null;
                    try
                    {
                        if (this.EventOnNewUpdate != null)
                        {
                            this.EventOnNewUpdate();
                        }
                        #region Stop Manager 
                        ServiceController service = new ServiceController("GalvatraVmManagerService");
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            // ServiceController.ExecuteCommand sends a custom control code, which
                            // Windows accepts only in the 128 to 255 range.
                            service.ExecuteCommand(200);
                        }
                        else
                        {
                            if (this.EventOnError != null)
                            {
                                this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = "Manager Service are not running", Status = 500 });
                            }
                        }
                        #endregion
                        this._isStopedInternally = false;
                    }
                    catch (Exception ex)
                    {
                        if (this.EventOnError != null)
                        {
                            this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                        }
                        this.ForceToStop();
                    }
                    finally
                    {
                        this._isStopedInternally = false;
                        this._updaterObject = null;

                    }
                };

                this.StopInternally(StopFlags.NewUpdate);
            }
        }

        /// <summary>
        /// Schedules the install. The delay is the time from now (UTC) to ScheduleDateTime, or 10 s
        /// if that time has passed; for example, a schedule 90 minutes ahead gives 5,400,000 ms.
        /// Any previous install timer is stopped and replaced. A delay over Int32.MaxValue ms,
        /// about 24.8 days, makes the Timer constructor throw and lands in the catch.
        /// </summary>
        private void UpdaterStartTimerInstall()
        {
            try
            {
                if (this._updaterObject != null)
                {
                    DateTime updaterHour = this._updaterObject.ScheduleDateTime;
                    TimeSpan periodTime;
                    if (updaterHour > DateTime.Now.ToUniversalTime())
                    {
                        periodTime = updaterHour - DateTime.Now.ToUniversalTime();
                    }
                    else
                    {
                        periodTime = new TimeSpan(0, 0, 0, 10);
                    }

                    if (this._updaterTimer != null)
                    {
                        this._updaterTimer.Stop();
                    }
                    this._updaterTimer = new System.Timers.Timer(periodTime.TotalMilliseconds);
                    this._updaterTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.updaterTimer_Elapsed);
                    this._updaterTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                this.ForceToStop();
            }
        }

        /// <summary>
        /// The first tick only queues the install in _EventDoUpdate, which the next successful data
        /// sync runs and clears. If the timer ticks again before that, the queued action runs
        /// directly from here. The timer keeps its default AutoReset, so it repeats at the same
        /// period until stopped.
        /// </summary>
        private void updaterTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this._EventDoUpdate != null)
            {
                this._EventDoUpdate(null);
            }
            else
            {
                this._EventDoUpdate = (ResponseErrorMsg ex, object[] param) =>
                {
                    this.UpdaterInstall();
                };
            }


        }

        /// <summary>
        /// On the first call, it looks in the temporary folder for a package newer than AppVersion
        /// and, if one is found, installs it at once. Later calls, made after a sync brought
        /// updater data, download that package to the temporary folder with the current S3 settings
        /// and schedule its install when the download succeeds. Download errors go to EventOnError.
        /// </summary>
        private void StartDownloadAndUpdatePatch(bool isFirstTime)
        {
            try
            {
                if (isFirstTime)
                {
                    this._updaterObject = UpdaterObject.GetNewerFromFolder(this._UpdaterDownloadPath, APP_ID, this.AppVersion);
                    if (this._updaterObject != null)
                    {
                        this.UpdaterInstall();
                    }
                }
                else
                {
                    if (this._updaterObject != null)
                    {
                        Updater udt = new Updater();
                        udt.AWSAccessKey = AwsAccessKey;
                        udt.AWSSecretKey = AwsSecurityKey;
                        udt.BucketName = this._BucketName;
                        udt.S3Config = this.awsS3Config;
                        string tempFile = this._UpdaterDownloadPath + this._updaterObject.getFileName();
                        udt.Download(this._updaterObject, tempFile, (a, ex) =>
                        {
                            try
                            {
                                if (ex == null)
                                {
                                    UpdaterStartTimerInstall();
                                }
                                else
                                {
                                    if (this.EventOnError != null)
                                    {
                                        this.EventOnError(ex);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                if (this.EventOnError != null)
                                {
                                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = e.ToString(), Status = 500 });
                                }
                                this.ForceToStop();
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.EventOnError != null)
                {
                    this.EventOnError(new ResponseErrorMsg() { Code = 0, Message = ex.ToString(), Status = 500 });
                }
                this.ForceToStop();
            }
        }
        #endregion

        /// <summary>
        /// Reasons passed to OnStop and on to the internal stop callback.
        /// </summary>
        private enum StopFlags : int
        {
            User = 0,
            NewUpdate = 1,
            ForceSync =2
        }
    }
}
