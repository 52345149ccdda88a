/*
 * Wraps a ManagerSyncData sync engine behind a COM-facing object. The caller sets AppDataPath,
 * then optionally LogFileName, plus RegistrationId, AppVersion, the TLS flag and any local
 * actions, and then calls Start. The first Start builds the inner engine once, copying those
 * values and wiring private callbacks. Each callback turns the engine's (ResponseErrorMsg,
 * object[]) payload into typed arguments and raises the matching public event. Start, Stop and
 * several callbacks write failures through HttpCallTracker to the file at AppDataPath +
 * LogFileName. Values changed after the first Start are never copied again.
 */
using App.Synchronization;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.Client.Sync.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Exposes the members of ManagerSyncEvents to COM clients as connection-point events, so the
    /// public events below can be sunk from COM.
    /// </summary>
    [ComSourceInterfaces(typeof(ManagerSyncEvents))]
    [Guid("D6F2EC95-93C8-4129-BFBB-34F6BCC108B2")]
    public class ManagerSyncDataVB : IManagerSyncDataVB
    {
        #region Private properties
        /// <summary>
        /// Whenever the AppDataPath setter assigns this, it ends with a backslash, so the log path
        /// is formed by plain concatenation with _logFileName.
        /// </summary>
        private string _appDataPath;
        private string _logFileName;
        /// <summary>
        /// Set to true only by the LogFileName setter. Start, Stop and most callbacks write to the
        /// tracker only when it is true.
        /// </summary>
        private bool _logFlag = false;
        /// <summary>
        /// Queued by AddLocalAction and copied into the inner engine as an array by the first
        /// Start, which then clears it. Actions added after that stay here, because the engine is
        /// built only once.
        /// </summary>
        private List<Client.Sync.Models.LocalAction> _localActionsObj = new List<Client.Sync.Models.LocalAction>();
        /// <summary>
        /// Read only when the inner engine is built, so it must be set through EnableTLS12Support
        /// before the first Start.
        /// </summary>
        private bool enableTLS12Support = false;

        //events
        private EventReturnManagerSyncDataVB _eventOnCredentialsChange;
        /// <summary>
        /// These delegate fields, together with _eventOnCredentialsChange above, hold the
        /// subscribers of the public events. Callbacks raise them with ?.Invoke, so raising an
        /// event that has no subscriber does nothing.
        /// </summary>
        private EventManagerSyncDataVB _eventOnStop;
        private EventManagerSyncDataVB _eventOnLicenseCodeChanged;
        private EventManagerSyncCompleteVB _eventSyncCompleted;
        private EventManagerSyncDataVB _eventOnNewUpdate;
        private EventManagerSyncDataVB _eventImageSyncCompleted;
        private EventManagerSyncError _eventOnError;
        private EventManagerSyncDataVB _eventOnInternetConnectionChanged;
        /// <summary>
        /// RegistrationId and AppVersion are copied into the engine by the first Start. Later
        /// changes do not reach it.
        /// </summary>
        private string _registrationId;
        private string _userName;
        private string _password;
        private string _appVersion;

        #endregion
        #region Public properties

        public string RegistrationId { get => _registrationId; set => _registrationId = value; }
        public string UserName { get => _userName; set => _userName = value; }
        public string Password { get => _password; set => _password = value; }
        /// <summary>
        /// Computed on every read and not stored.
        /// </summary>
        public DateTime UtcNow => DateTime.UtcNow;
        public string AppVersion { get => _appVersion; set => _appVersion = value; }

        public string AppDataPath
        {
            get
            {
                return _appDataPath;
            }
            set
            {
                // An empty string is rejected together with null, so the path concatenations below
                // always start from a real directory.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException($"Value of {nameof(AppDataPath)} cannot be null or empty.");
                }
                // The directory must already exist when the value is assigned. A missing path
                // throws ArgumentException and leaves the previous value in place.
                if (Directory.Exists(value))
                {
                    // Normalizes the trailing separator: "C:\data" is stored as "C:\data\", and
                    // "C:\data\" is stored unchanged.
                    if (value.EndsWith("\\"))
                    {
                        _appDataPath = value;
                    }
                    else
                    {
                        _appDataPath = value + "\\";
                    }
                }
                else
                {
                    throw new ArgumentException($"{nameof(value)} we expected a valid directory, but found an invalid one [{value}]");
                }
            }
        }
        public string LogFileName
        {
            get => _logFileName;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException($"Value of {nameof(LogFileName)} cannot be null or empty.");
                }
                // Order rule: AppDataPath must be set before LogFileName, because the log path is
                // built from both.
                if (_appDataPath == null)
                {
                    throw new ArgumentNullException($"You should set {nameof(AppDataPath)} before calling {nameof(LogFileName)}");
                }
                FileInfo fileInfo = new FileInfo(_appDataPath + value);

                _logFileName = value;
                // From here on, failures are logged. Setting LogFileName again re-runs the tracker
                // initialization below.
                _logFlag = true;
                // Initializes the tracker with the number of names in HttpManagerMethods. Every
                // TrackCall in this class passes one of those values.
                HttpCallTracker.Initialize(Enum.GetNames(typeof(HttpManagerMethods)).Length);
            }
        }

        //Events
        public event EventReturnManagerSyncDataVB OnNewCredentialsRequest
        {
            // Lock-free subscribe: take a snapshot of the field, build the combined delegate, and
            // install it with CompareExchange only if the field still equals the snapshot. If
            // another thread changed it in the meantime, retry with the value it returned. The
            // seven other events use the same loop.
            add
            {
                EventReturnManagerSyncDataVB handler = _eventOnCredentialsChange;
                EventReturnManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    // Delegate.Combine with a null snapshot just returns value, which covers the
                    // first subscriber.
                    var combine = (EventReturnManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    // CompareExchange returns the value the field held before the call. When that
                    // equals the snapshot, the swap succeeded and the loop ends.
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnCredentialsChange, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            // Same compare-and-swap loop, but with Delegate.Remove. Removing the last subscriber
            // leaves the field null.
            remove
            {
                EventReturnManagerSyncDataVB handler = _eventOnCredentialsChange;
                EventReturnManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    // Delegate.Remove drops the last occurrence of value. If value is not
                    // subscribed, the list comes back unchanged.
                    var combine = (EventReturnManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnCredentialsChange, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        /// <summary>
        /// Same compare-and-swap add/remove pattern as OnNewCredentialsRequest, applied to
        /// _eventOnStop.
        /// </summary>
        public event EventManagerSyncDataVB OnSyncStop
        {
            add
            {
                EventManagerSyncDataVB handler = _eventOnStop;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnStop, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncDataVB handler = _eventOnStop;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnStop, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        /// <summary>
        /// Raised by OnLicenseCodeChangedEvent, which is wired to the engine's EventOnDataReceived.
        /// </summary>
        public event EventManagerSyncDataVB OnLicenseCodeChanged
        {
            add
            {
                EventManagerSyncDataVB handler = _eventOnLicenseCodeChanged;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnLicenseCodeChanged, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncDataVB handler = _eventOnLicenseCodeChanged;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnLicenseCodeChanged, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        /// <summary>
        /// Uses the four-argument EventManagerSyncCompleteVB delegate: error flag, picture
        /// statistics, completion time text and label count.
        /// </summary>
        public event EventManagerSyncCompleteVB OnSyncComplete
        {
            add
            {
                EventManagerSyncCompleteVB handler = _eventSyncCompleted;
                EventManagerSyncCompleteVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncCompleteVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventSyncCompleted, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncCompleteVB handler = _eventSyncCompleted;
                EventManagerSyncCompleteVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncCompleteVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventSyncCompleted, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        public event EventManagerSyncDataVB OnNewUpdate
        {
            add
            {
                EventManagerSyncDataVB handler = _eventOnNewUpdate;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnNewUpdate, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncDataVB handler = _eventOnNewUpdate;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnNewUpdate, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        public event EventManagerSyncDataVB OnImageSyncCompleted
        {
            add
            {
                EventManagerSyncDataVB handler = _eventImageSyncCompleted;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventImageSyncCompleted, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncDataVB handler = _eventImageSyncCompleted;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventImageSyncCompleted, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        /// <summary>
        /// The single-argument delegate receives only the error message text.
        /// </summary>
        public event EventManagerSyncError OnSyncError
        {
            add
            {
                EventManagerSyncError handler = _eventOnError;
                EventManagerSyncError eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncError)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnError, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncError handler = _eventOnError;
                EventManagerSyncError eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncError)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnError, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }

        public event EventManagerSyncDataVB OnInternetConnectionChanged
        {
            add
            {
                EventManagerSyncDataVB handler = _eventOnInternetConnectionChanged;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Combine(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnInternetConnectionChanged, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
            remove
            {
                EventManagerSyncDataVB handler = _eventOnInternetConnectionChanged;
                EventManagerSyncDataVB eventHandlercandidate;
                do
                {
                    eventHandlercandidate = handler;
                    var combine = (EventManagerSyncDataVB)Delegate.Remove(eventHandlercandidate, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                             ref _eventOnInternetConnectionChanged, combine, eventHandlercandidate);
                } while (handler != eventHandlercandidate);
            }
        }
        #endregion

        //managerobj
        #region Private properties
        private ManagerSyncData ManagerObj { get; set; }

        #endregion
        /// <summary>
        /// Does nothing. The engine is created lazily by Start, so all configuration can be set
        /// after construction.
        /// </summary>
        public ManagerSyncDataVB()
        {
        }
        #region Methods
        #region Public methods
        /// <summary>
        /// Appends an action to the queue. It reaches the engine only if it is added before the
        /// first Start.
        /// </summary>
        public void AddLocalAction(string newCode, string newAction)
        {
            _localActionsObj.Add(new Client.Sync.Models.LocalAction
            {
                Action = newAction,
                Code = newCode
            });
        }

        public void Start()
        {
            // Builds the engine only on the first call. Later calls restart the same instance with
            // its original settings.
            if (ManagerObj == null)
            {
                // Every engine callback is routed to a private handler in this class. The engine's
                // EventOnDataReceived goes to OnLicenseCodeChangedEvent.
                ManagerObj = new ManagerSyncData
                {
                    RegistrationId = this.RegistrationId,
                    AppDataPath = _appDataPath,
                    AppVersion = _appVersion,
                    IsLocalHost = false,
                    EnableTLS12Support = this.enableTLS12Support,
                    LocalActionsObj = _localActionsObj.ToArray(),
                    // Events Deligates
                    EventOnCredentialsChange = new EventReturnManagerSyncData(OnNewCredentialsRequestEvent),
                    EventOnInternetConnectionChanged = new EventManagerSyncData(OnInternetConenctionChangedEvent),
                    EventOnStop = new EventManagerSyncData(OnSyncStopEvent),
                    EventOnDataReceived = new EventManagerSyncData(OnLicenseCodeChangedEvent),
                    EventSyncCompleted = new EventManagerSyncData(OnSyncCompleteEvent),
                    EventOnNewUpdate = new EventManagerSyncData(OnNewUpdateEvent),
                    EventImageSyncCompleted = new EventManagerSyncData(OnImageSyncCompletedEvent),
                    EventOnError = new EventManagerSyncData(OnSyncErrorEvent)
                };
                // Clears the queue after ToArray has copied it into the engine.
                _localActionsObj.Clear();
            }

            // Exceptions from the engine's Start are swallowed here. When logging is enabled they
            // are recorded, so the COM caller never sees them.
            try
            {
                ManagerObj.Start();
            }
            catch (Exception ex)
            {
                if (_logFlag)
                    HttpCallTracker.TrackCall($"{_appDataPath}{_logFileName}", ex.Message, ex.StackTrace, HttpManagerMethods.ManagerSyncDataVBStart);
            }
        }

        public void Stop()
        {
            try
            {
                // If Start has never run, ManagerObj is null, and the resulting exception is
                // caught and logged like any other.
                ManagerObj.Stop();
            }
            catch (Exception ex)
            {
                if (_logFlag)
                    HttpCallTracker.TrackCall($"{_appDataPath}{_logFileName}", ex.Message, ex.StackTrace, HttpManagerMethods.ManagerSyncDataVBStop);
            }
        }

        public void ForceStart()
        {
            // Requires a prior Start. There is no try/catch, so any exception from ForceToSync
            // reaches the caller.
            ManagerObj.ForceToSync();
        }

        public void FlushLogErrors()
        {
            // Not gated by _logFlag. It writes the tracker's stats to AppDataPath + LogFileName as
            // they are at call time.
            HttpCallTracker.FlushCallStats($"{_appDataPath}{_logFileName}");
        }
        /// <summary>
        /// Write-only, and copied into the engine only when the first Start builds it.
        /// </summary>
        public bool EnableTLS12Support
        {
            set => enableTLS12Support = value;
        }
        #endregion

        #region Events 
        /// <summary>
        /// Gets called when a full sync operation complete successfully 
        /// </summary>
        /// <param name="errorObj">If exists it indicates that the sync have error</param>
        /// <param name="dataObj">The complete sync attribute holds the Updaed label pictures status and the downloaded labels title count</param>
        private void OnSyncCompleteEvent(ResponseErrorMsg errorObj, params object[] dataObj)
        {
            // On error, subscribers get (true, null, "", 0), and dataObj is ignored.
            if (errorObj != null)
            {
                _eventSyncCompleted?.Invoke(true, null, "", 0);
            }
            else
            {
                // Expects [DateTime, int count?, LabelPicturesStatistics?]. A null or empty
                // dataObj raises nothing.
                if (dataObj != null && dataObj.Length > 0)
                {
                    // Tracks which element was being converted, so that the catch can name it in
                    // the log.
                    int defaultIndex = 0;
                    try
                    {
                        // Post-increment: element 0 is read and defaultIndex becomes 1 before the
                        // cast. If element 0 is not a DateTime, the catch logs "Param 1".
                        DateTime completedDateTime = (DateTime)dataObj[defaultIndex++];

                        // Example: [dt, 5, stats] raises (false, stats, dt.ToString("U"), 5). [dt,
                        // 5] raises (false, null, ..., 5). [dt, "x"] or [dt, null] raises (false,
                        // null, ..., 0).
                        if (dataObj.Length > 1)
                        {
                            if (dataObj[1] != null)
                            {
                                // Only a boxed int counts. Any other type falls through to a count
                                // of 0 rather than being converted.
                                if (dataObj[1] is int)
                                {
                                    int downloadLabelCount = Convert.ToInt32(dataObj[1]);
                                    if (dataObj.Length > 2 && dataObj[2] is DatabaseHelpers.LabelPicturesStatistics)
                                    {
                                        defaultIndex++;
                                        // The "U" format produces the universal full date/time
                                        // pattern, which converts the value to UTC before
                                        // formatting.
                                        _eventSyncCompleted?.Invoke(false, (DatabaseHelpers.LabelPicturesStatistics)dataObj[2], completedDateTime.ToString("U"),
                                            downloadLabelCount);
                                    }
                                    else
                                    {
                                        _eventSyncCompleted?.Invoke(false, null, completedDateTime.ToString("U"), downloadLabelCount);
                                    }
                                }
                                else
                                {
                                    _eventSyncCompleted?.Invoke(false, null, completedDateTime.ToString("U"), 0);
                                }
                            }
                            else
                            {
                                _eventSyncCompleted?.Invoke(false, null, completedDateTime.ToString("U"), 0);
                            }

                        }
                        else // only date
                        {
                            _eventSyncCompleted?.Invoke(false, null, completedDateTime.ToString("U"), 0);
                        }
                    }
                    catch
                    {
                        // The catch also receives exceptions thrown by subscribers of
                        // OnSyncComplete, because they are invoked inside the try. This log call
                        // is not gated by _logFlag.
                        HttpCallTracker.TrackCall($"{_appDataPath}{_logFileName}", "Could not convert to specified Type.",
                            $"type of Param {defaultIndex},dataObj{(dataObj.Length > defaultIndex ? dataObj[defaultIndex] : dataObj[0])}",
                            HttpManagerMethods.OnSyncCompleteEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Gets called when Images Syn complete
        /// </summary>
        /// <param name="errorObj">If exists it indicates it's an error</param>
        /// <param name="dataObj">rest of images that not downloaded</param>
        private void OnImageSyncCompletedEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            if (errorObj != null)
            {
                // On error, subscribers get (true, message). dataObj is not read.
                _eventImageSyncCompleted?.Invoke(true, errorObj.Message);
            }
            else
            {
                if (dataObj != null && dataObj.Length > 0)
                {
                    // Element 0 must be a boxed int. It is sent as text, for example 3 becomes
                    // "3". Any other type throws back into the engine's callback.
                    _eventImageSyncCompleted?.Invoke(false, ((int)dataObj[0]).ToString());
                }
            }
        }
        /// <summary>
        /// Gets called when a new app update is available
        /// </summary>
        /// <param name="errorObj">If exists it indicates that the update have error</param>
        /// <param name="dataObj">Isn't used</param>
        private void OnNewUpdateEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            // Update errors are only logged. Subscribers are not notified of them.
            if (errorObj != null)
            {
                if (_logFlag)
                    HttpCallTracker.TrackCall($"{this._appDataPath}{this._logFileName}", "OnNewUpdateEvent", errorObj.Message, HttpManagerMethods.OnNewUpdateEvent);
            }
            else
            {
                // Success raises (false, null). dataObj is not read.
                if (this._eventOnNewUpdate != null)
                    this._eventOnNewUpdate(false, null);
            }
        }
        /// <summary>
        /// Gets called when license code is changed
        /// </summary>
        /// <param name="errorObj">Isn't used</param>
        /// <param name="dataObj">contains the new license code value</param>
        private void OnLicenseCodeChangedEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            // errorObj is ignored. Element 0 must be a List<ETableName>, and nothing is raised
            // unless it contains Location.
            List<Client.Sync.Models.ETableName> getUpdatedTable = (List<Client.Sync.Models.ETableName>)dataObj[0];
            if (getUpdatedTable.Contains(Client.Sync.Models.ETableName.Location))
            {
                string newLicenseCode = dataObj[1].ToString();
                // Codes that start with a backslash, equal "1", or start with "INVALID:" are
                // flagged true. For example, "INVALID:abc" raises (true, "INVALID:abc"), while
                // "ABC123" raises (false, "ABC123").
                if (newLicenseCode.StartsWith("\\") || newLicenseCode == "1" || newLicenseCode.StartsWith("INVALID:"))
                {
                    this._eventOnLicenseCodeChanged?.Invoke(true, newLicenseCode);
                }
                else
                {
                    this._eventOnLicenseCodeChanged?.Invoke(false, newLicenseCode);
                }
            }
        }
        /// <summary>
        /// Gets called when syn error exists.
        /// </summary>
        /// <param name="errorObj">Contains the error code and message</param>
        /// <param name="dataObj">Isn't used</param>
        private void OnSyncErrorEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            // A null errorObj is ignored entirely.
            if (errorObj != null)
            {
                if (_logFlag)
                    HttpCallTracker.TrackCall($"{_appDataPath}{_logFileName}", errorObj.Code.ToString(), errorObj.Message, HttpManagerMethods.ManagerSyncDataVBOnError);
                // An empty message is logged, when logging is on, but not raised. For example,
                // "Got null exception here" is raised as "Got Exception here".
                if (!string.IsNullOrEmpty(errorObj.Message))
                {
                    //Need replace to avoid ocx null value error
                    _eventOnError?.Invoke(errorObj.Message.Replace("null exception", "Exception"));
                }
            }
        }
        /// <summary>
        /// Gets called when internet connection changed
        /// </summary>
        /// <param name="errorObj">REserved</param>
        /// <param name="dataObj">Contains true if connection available</param>
        private void OnInternetConenctionChangedEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            // Element 0 must be a boxed bool.
            bool IsInternetAvaialable = (bool)dataObj[0];
            // Only a lost connection is reported. Regaining it raises nothing.
            if (!IsInternetAvaialable)
            {
                if (_logFlag)
                    HttpCallTracker.TrackCall($"{_appDataPath}{_logFileName}", "Internet connection lost.", "No Internet", HttpManagerMethods.OnInternetConnectionChanged);

                // The flag is negated, so subscribers receive true to mean the connection was
                // lost.
                _eventOnInternetConnectionChanged?.Invoke(!IsInternetAvaialable, null);
            }
        }
        /// <summary>
        /// Gets called when new credentials are requested
        /// </summary>
        /// <param name="reservedDataObj">May contain the request reason as its first item</param>
        private object[] OnNewCredentialsRequestEvent(params object[] reservedDataObj)
        {
            string newRequestData = null;
            // If the first element is an int, it is passed to subscribers as the request reason.
            // Otherwise they get 0.
            if (reservedDataObj != null && reservedDataObj[0] is int)
            {
                // Subscribers return data by assigning the ref string. With several subscribers,
                // each sees the value left by the one before it.
                this._eventOnCredentialsChange?.Invoke(ref newRequestData, (int)reservedDataObj[0]);
            }
            else
            {
                this._eventOnCredentialsChange?.Invoke(ref newRequestData, 0);
            }

            // Either no subscriber exists or none assigned a value. This case is logged without
            // checking _logFlag, and null is returned to the engine.
            if (newRequestData == null)
            {
                HttpCallTracker.TrackCall($"{this._appDataPath}{_logFileName}", "OnNewCredentialRequest", "No value returned", HttpManagerMethods.OnNewCredentailsRequest);
                return null;
            }
            // Returns the reply as comma-separated parts, so "a,b,c" becomes three strings.
            return newRequestData.Split(',');
        }
        /// <summary>
        /// Gets called when to stop sync
        /// </summary>
        /// <param name="errorObj"></param>
        /// <param name="dataObj"></param>
        private void OnSyncStopEvent(ResponseErrorMsg errorObj, object[] dataObj)
        {
            // The error flag reflects only whether errorObj is present. dataObj is not read.
            if (errorObj != null)
            {
                this._eventOnStop?.Invoke(true, null);
            }
            else
                this._eventOnStop?.Invoke(false, null);
        }
        #endregion
        #endregion
    }
}
