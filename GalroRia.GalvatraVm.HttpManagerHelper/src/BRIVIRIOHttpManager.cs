/*
 * Wraps one shared HttpClient that talks to a registration and licensing web service and reports
 * results through COM-visible events. Callers set ApplicationDataPath, then LogFileName (which
 * initializes call tracking and, optionally, TLS settings), and optionally the base address,
 * timeout and RegistrationID, before they call the request methods. Token and location lookups
 * block on the response and return it. Registration, database-download, license and
 * installation-info requests attach continuations that run through the ProcessWebServiceTaskResult
 * overloads and end in the OnClientRegistrationComplete, OnLicenseInfoReady or
 * OnGalvatraVmAppInstallationInfoReady handlers. Errors are logged through HttpCallTracker at
 * AppDataPath plus the log file name, and they reach the callbacks as messages instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using GalroRia.GalvatraVm.Managers.Http;
using GalroRia.Cryptography;
using GalroRia.GalvatraVm.Client.Sync;
using GalroRia.GalvatraVm.Client.Sync.Models;
using System.Diagnostics;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using App.Synchronization;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Exposes its events to COM clients through the named source interface. One instance owns one
    /// HttpClient, and its configuration properties take effect once, so set them before the
    /// request methods run.
    /// </summary>
    [ComSourceInterfaces("GalroRia.GalvatraVm.HttpManagerHelper.HttpMgrHelperEvents")]
    [Guid("2AFFA8F7-4E5F-4B33-B669-8E8695784C55")]
    public class BRIVIRIOHttpManager : IIDKHttpManager, IDisposable
    {
        #region Private members
        const string constDateTimeFormatingForJsonSent = "MM/dd/yyyy";
        /// <summary>
        /// Backing delegate for OnClientRegistrationComplete, raised with (value, error) by the
        /// registration and database-download paths. The accessors below update it with
        /// compare-and-swap.
        /// </summary>
        private BasicValueErrorEventHandler OnClientRegisterCompleted;
        /// <summary>
        /// Backing delegate for OnGalvatraVmAppInstallationInfoReady. GetAppInstallationInfo passes
        /// it to the account-info result handler.
        /// </summary>
        private GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReadyy;
        /// <summary>
        /// Backing delegate for OnLicenseInfoReady. Every outcome of GetLicenseInfo, success or
        /// error, is delivered through it.
        /// </summary>
        private LicenseInfoReadyEventHandler OnLicenseInfoReadyy;        
        /// <summary>
        /// Shared by every request. The request methods rewrite its DefaultRequestHeaders, so the
        /// headers in force are those of the last call that set them. The integrity checks read the
        /// Authorization parameter back from here when a response arrives.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Once set through ApplicationDataPath it always ends with a backslash, because log paths
        /// are built by plain concatenation with nLogFileName.
        /// </summary>
        private string AppDataPath;
        private string nLogFileName;
        /// <summary>
        /// Becomes true on the first accepted LogFileName and never resets, which makes the log
        /// name write-once. Most logging calls are skipped while it is false.
        /// </summary>
        private bool IsnLogFileNameSet;
        /// <summary>
        /// Registration ID that is mixed into the response integrity hash. The check needs it to be
        /// at least 12 characters long.
        /// </summary>
        private string Admins_ReceptionPoint;
        /// <summary>
        /// Zero means no timeout has been applied yet. RequestTimeOutMilSec only accepts a value
        /// while this is zero.
        /// </summary>
        private int RequestTimeOut;
        /// <summary>
        /// Timed by callers through StopWatchStart and StopWatchElapsedMilliSeconds. No request
        /// method starts it or reads it.
        /// </summary>
        private Stopwatch stopWatch;
        private bool bEnableTLS12Support;//https://learn.microsoft.com/en-us/dotnet/api/system.net.securityprotocoltype?view=net-7.0#system-net-securityprotocoltype-tls12
// Hallmark of a disposed class is "bool disposed", however
// in certain situations (lifecycle of your class) the "disposing"
// variable is better choice in behavioral meaning:
        bool disposed;
        #endregion
        #region Constructor and Destructor
        public BRIVIRIOHttpManager()
        {
            httpClient = new HttpClient();
            IsnLogFileNameSet = false;
            AppDataPath = null;
            RequestTimeOut = 0;
            stopWatch = new Stopwatch();
            // TLS 1.2 setup is off by default. It takes effect only if EnableTLS12Support is
            // turned on before LogFileName is set.
            bEnableTLS12Support = false;           
        }
        #endregion IDisposable
        /// <summary>
        /// Stops the stopwatch, then releases the HttpClient. A second Dispose only stops the
        /// stopwatch again, because the disposed flag keeps the HttpClient from being disposed
        /// twice.
        /// </summary>
        public void Dispose()
        {
            if (stopWatch.IsRunning)
                stopWatch.Stop();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                httpClient.Dispose();
                disposed = true;
            }
        }
        #region IIDKHttpManager events
        public event BasicValueErrorEventHandler OnClientRegistrationComplete
        {
            // Lock-free add. It reads the current delegate list, builds a combined list, and
            // publishes it with CompareExchange only if the field still holds the list that was
            // read. If another thread changed the field in between, the loop retries with the
            // newer list, so no subscription is lost.
            add
            {
                BasicValueErrorEventHandler OnClientRegisterCompleted2;
                BasicValueErrorEventHandler OnClientRegisterCompleted3 = this.OnClientRegisterCompleted;
                do
                {
                    OnClientRegisterCompleted2 = OnClientRegisterCompleted3;
                    BasicValueErrorEventHandler value2 = (BasicValueErrorEventHandler)System.Delegate.Combine(OnClientRegisterCompleted2, value);
                    OnClientRegisterCompleted3 = System.Threading.Interlocked.CompareExchange(ref this.OnClientRegisterCompleted, value2, OnClientRegisterCompleted2);
                }
                while ((object)OnClientRegisterCompleted3 != (object)OnClientRegisterCompleted2);
            }
            // Same compare-and-swap retry as add, but with Delegate.Remove. Removing a handler
            // that was never added leaves the list unchanged.
            remove
            {
                BasicValueErrorEventHandler OnClientRegisterCompleted2;
                BasicValueErrorEventHandler OnClientRegisterCompleted3 = this.OnClientRegisterCompleted;
                do
                {
                    OnClientRegisterCompleted2 = OnClientRegisterCompleted3;
                    BasicValueErrorEventHandler value2 = (BasicValueErrorEventHandler)System.Delegate.Remove(OnClientRegisterCompleted2, value);
                    OnClientRegisterCompleted3 = System.Threading.Interlocked.CompareExchange(ref this.OnClientRegisterCompleted, value2, OnClientRegisterCompleted2);
                }
                while ((object)OnClientRegisterCompleted3 != (object)OnClientRegisterCompleted2);
            }
        }
        /// <summary>
        /// Uses the same compare-and-swap add and remove accessors as OnClientRegistrationComplete,
        /// over its own backing field.
        /// </summary>
        public event GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReady
        {
            add
            {
                GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReadyy2;
                GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReadyy3 = this.OnGalvatraVmAppInstallationInfoReadyy;
                do
                {
                    OnGalvatraVmAppInstallationInfoReadyy2 = OnGalvatraVmAppInstallationInfoReadyy3;
                    GalvatraVmAccountInfoReadyEventHandler value2 = (GalvatraVmAccountInfoReadyEventHandler)System.Delegate.Combine(OnGalvatraVmAppInstallationInfoReadyy2, value);
                    OnGalvatraVmAppInstallationInfoReadyy3 = System.Threading.Interlocked.CompareExchange(ref this.OnGalvatraVmAppInstallationInfoReadyy, value2, OnGalvatraVmAppInstallationInfoReadyy2);
                }
                while ((object)OnGalvatraVmAppInstallationInfoReadyy3 != (object)OnGalvatraVmAppInstallationInfoReadyy2);
            }
            remove
            {
                GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReadyy2;
                GalvatraVmAccountInfoReadyEventHandler OnGalvatraVmAppInstallationInfoReadyy3 = this.OnGalvatraVmAppInstallationInfoReadyy;
                do
                {
                    OnGalvatraVmAppInstallationInfoReadyy2 = OnGalvatraVmAppInstallationInfoReadyy3;
                    GalvatraVmAccountInfoReadyEventHandler value2 = (GalvatraVmAccountInfoReadyEventHandler)System.Delegate.Remove(OnGalvatraVmAppInstallationInfoReadyy2, value);
                    OnGalvatraVmAppInstallationInfoReadyy3 = System.Threading.Interlocked.CompareExchange(ref this.OnGalvatraVmAppInstallationInfoReadyy, value2, OnGalvatraVmAppInstallationInfoReadyy2);
                }
                while ((object)OnGalvatraVmAppInstallationInfoReadyy3 != (object)OnGalvatraVmAppInstallationInfoReadyy2);
            }
        }
        /// <summary>
        /// Same compare-and-swap accessors over the license backing field. Handlers added here
        /// receive every GetLicenseInfo result.
        /// </summary>
        public event LicenseInfoReadyEventHandler OnLicenseInfoReady
        {
            add
            {
                LicenseInfoReadyEventHandler OnLicenseInfoReadyy2;
                LicenseInfoReadyEventHandler OnLicenseInfoReadyy3 = this.OnLicenseInfoReadyy;
                do
                {
                    OnLicenseInfoReadyy2 = OnLicenseInfoReadyy3;
                    LicenseInfoReadyEventHandler value2 = (LicenseInfoReadyEventHandler)System.Delegate.Combine(OnLicenseInfoReadyy2, value);
                    OnLicenseInfoReadyy3 = System.Threading.Interlocked.CompareExchange(ref this.OnLicenseInfoReadyy, value2, OnLicenseInfoReadyy2);
                }
                while ((object)OnLicenseInfoReadyy3 != (object)OnLicenseInfoReadyy2);
            }
            remove
            {
                LicenseInfoReadyEventHandler OnLicenseInfoReadyy2;
                LicenseInfoReadyEventHandler OnLicenseInfoReadyy3 = this.OnLicenseInfoReadyy;
                do
                {
                    OnLicenseInfoReadyy2 = OnLicenseInfoReadyy3;
                    LicenseInfoReadyEventHandler value2 = (LicenseInfoReadyEventHandler)System.Delegate.Remove(OnLicenseInfoReadyy2, value);
                    OnLicenseInfoReadyy3 = System.Threading.Interlocked.CompareExchange(ref this.OnLicenseInfoReadyy, value2, OnLicenseInfoReadyy2);
                }
                while ((object)OnLicenseInfoReadyy3 != (object)OnLicenseInfoReadyy2);
            }
        }       
        #endregion IIDKHttpManager events       
        
        #region Public Membeers and Properties
        /// <summary>
        /// Returns a fresh DateTime.UtcNow on every read. Nothing is cached.
        /// </summary>
        public DateTime UtcNow
        {
            get
            {
                return DateTime.UtcNow;
            }
        }
        public string ApplicationDataPath
        {

            // Null until a valid directory has been assigned.
            get
            {
                return AppDataPath;
            }

            // Null or empty throws ArgumentNullException, and a path that is not an existing
            // directory throws ArgumentException. An accepted value gets a trailing backslash, so
            // C:\Data becomes C:\Data\ and C:\Data\ stays as it is.
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException();
                if (Directory.Exists(value))
                {
                    if (value.EndsWith("\\"))
                        AppDataPath = value;
                    else
                        AppDataPath = value + "\\";
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }    // ApplicationDataPath
        public string ClientBaseAddress
        {

            // Returns the base address as text, or an empty string when none has been set.
            get
            {
                if (httpClient.BaseAddress != null)
                    return httpClient.BaseAddress.ToString();
                else
                    return string.Empty;
            }

            // Only the first assignment takes effect. Once BaseAddress is set, later values are
            // ignored without error. A null or malformed value throws from the Uri constructor.
            set
            {
                if (httpClient.BaseAddress == null)
                    httpClient.BaseAddress = new Uri(value);
            }
        }      // ClientBaseAddress
        public string LogFileName
        {

            get
            {
                return nLogFileName;
            }

            // Write-once: after the first successful set, later values are ignored without error.
            // ApplicationDataPath must already be set, or ArgumentNullException is thrown, and an
            // empty name throws the same exception.
            set
            {
                if (!IsnLogFileNameSet)                
                {                    
                    if (string.IsNullOrEmpty(value))
                        throw new ArgumentNullException();
                    if (AppDataPath == null)
                        throw new ArgumentNullException();

                    FileInfo oFile = new FileInfo(AppDataPath + value);

                    nLogFileName = value;
                    IsnLogFileNameSet = true;

                    // Sizes the call tracker to the number of HttpManagerMethods members, so
                    // adding a member to that enum enlarges the tracker with no change here.
                    int enumSize = Enum.GetNames(typeof(HttpManagerMethods)).Length;
                    HttpCallTracker.Initialize(enumSize);
                    // SecurityProtocol is process-wide, so this changes TLS settings for every
                    // ServicePointManager connection in the process. Tls11 and Tls12 are added
                    // only when Tls12 is not already present.
                    if (bEnableTLS12Support)
                        try
                        {
                            if (!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
                                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        }
                        catch (Exception e)
                        {
                            bEnableTLS12Support = false;//deactivate the tls12 support, so if it error, tls 12 will don't be invoked anymore.
                            HttpCallTracker.TrackCall(AppDataPath + nLogFileName,
                                                     string.Format(Properties.Resources.SetTLSProtocolException, HttpManagerMethods.LogFileName),
                                                     e.ToString(),
                                                     HttpManagerMethods.LogFileName);
                        }
                }

            }
        }            // LogFileName
        /// <summary>
        /// Stored as given, with no checks. IntegrityIsValid later needs it to be non-null and at
        /// least 12 characters.
        /// </summary>
        public string RegistrationID
        {
            get
            {
                return Admins_ReceptionPoint;
            }

            set
            {
                Admins_ReceptionPoint = value;
            }
        }
        public int RequestTimeOutMilSec
        {
            get
            {
                return RequestTimeOut;
            }

            // Only the first positive value is applied; for example, 30000 becomes a 30-second
            // HttpClient.Timeout. Zero, negative and later values are ignored. HttpClient refuses
            // Timeout changes after it has sent a request, so set this before any call.
            set
            {
                if (value > 0)
                {
                    if (RequestTimeOut == 0)
                    {
                        RequestTimeOut = value;
                        httpClient.Timeout = new TimeSpan(0, 0, 0, 0, value);
                    }
                }
            }
        }     // RequestTimeOut
        /// <summary>
        /// Reading this stops the stopwatch, so a second read without StopWatchStart returns the
        /// same value. Whole milliseconds are returned as a float.
        /// </summary>
        public float StopWatchElapsedMilliSeconds
        {
            get
            {
                stopWatch.Stop();
                return stopWatch.ElapsedMilliseconds;
            }
        }
        /// <summary>
        /// Read only while LogFileName is being set, so changing it afterwards has no effect on
        /// TLS. The LogFileName setter also turns it off if changing the protocol throws.
        /// </summary>
        public bool EnableTLS12Support
        {
            get
            {
                return bEnableTLS12Support;
            }

            set
            {
                bEnableTLS12Support = value;
            }
        }//EnableTLS12Support        
        #endregion 

        #region Public Methods
        /// <summary>
        /// Blocks on .Result, so failures arrive as AggregateException and are logged instead of
        /// thrown. It sends whatever default headers earlier calls left on the shared client.
        /// Returns an empty string on any failure, non-success status or JSON mismatch.
        /// </summary>
        public string GetRegistrationToken(string ControllerUri)
        {
            string strToken = string.Empty;            
            try
            {
                HttpResponseMessage response = httpClient.GetAsync(ControllerUri).Result;
                if (response.IsSuccessStatusCode)
                {
                    string rslt = response.Content.ReadAsStringAsync().Result;

                    if (rslt != null)
                    {
                        try
                        {
                            // A body that deserializes to null makes the property access throw,
                            // and the catch below logs it.
                            strToken = Newtonsoft.Json.JsonConvert.DeserializeObject<RegistrationToken>(rslt).RegistrationTokenID;
                        }
                        catch (Exception xe)
                        {
                            if (IsnLogFileNameSet)
                                HttpCallTracker.TrackCall(AppDataPath + nLogFileName, string.Format(Properties.Resources.jsonStringNotMatch, HttpManagerMethods.GetRegistrationToken), xe.ToString(), HttpManagerMethods.GetRegistrationToken);
                        }
                    }
                }
            }
            catch (AggregateException aggEx)
            {
                // The tracker logs the wrapped exception, taking the log-enabled flag as an
                // argument. Its returned message is discarded, which leaves the empty token.
                HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, null, HttpManagerMethods.GetRegistrationToken, aggEx, IsnLogFileNameSet, null);
            }
            catch (Exception e1)
            {
                if (IsnLogFileNameSet)
                    HttpCallTracker.TrackCall(AppDataPath + nLogFileName, string.Format(Properties.Resources.jsonStringNotMatch, HttpManagerMethods.GetRegistrationToken), e1.ToString(), HttpManagerMethods.GetRegistrationToken);
            }//end try/catch
            return strToken;
        }//End GetRegitrationToken

        /// <summary>
        /// On success, LocationsInfo gets the deserialized list; it may be empty, or left null when
        /// the body deserializes to null. Every failure path instead falls through to build a
        /// one-element array whose LocationName holds the error message and whose InstallationID is
        /// 0. Callers tell errors from results that way.
        /// </summary>
        public void GetLocationsInfoToReplace(string ControllerUri, string LicenseCode, int SchoolNumber, ref LocationInfo[] LocationsInfo, string UserName, string Password)
        {

            LocationsInfo = null;
            LicenseRequest lb = new LicenseRequest();
            lb.LicenseCode = LicenseCode;
            lb.AccountNumber = SchoolNumber;
            lb.AppTypeID = 2;//Replace - Client app. 

            // Basic credentials are user:password in UTF-8, then Base64. For example, user a and
            // password b give a:b and the header value YTpi.
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));
            // Clearing first drops any Accept or Authorization values left by earlier calls, so
            // the Accept header added below is not duplicated.
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            string strResponseError = null;
            try
            {
                // Sends the LicenseRequest as a JSON POST and blocks until the response arrives.
                var response = httpClient.PostAsJsonAsync(ControllerUri, lb).Result;
                if (response.IsSuccessStatusCode)
                {
                    string rslt;
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    rslt = responseContent;
                    if (rslt != null)
                    {
                        try
                        {
                            List<LocationInfo> RespObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LocationInfo>>(rslt);
                            if (RespObj != null)
                                LocationsInfo = RespObj.ToArray();
                        }
                        catch (Exception xe)
                        {
                            HttpCallTracker.TrackCall(AppDataPath + nLogFileName, Properties.Resources.jsonStringError_LocationsInfo, xe.ToString(), HttpManagerMethods.GetLocationsInfoToReplace);
                            strResponseError = xe.Message;
                        }
                    }
                    // A JSON failure leaves strResponseError set, so this return is skipped and
                    // the error is reported through the fallback array below.
                    if (strResponseError == null)
                        return;
                }
                else
                {
                    strResponseError = HttpCallTracker.ParseErrorResponse(AppDataPath + nLogFileName, IsnLogFileNameSet, response, HttpManagerMethods.GetLocationsInfoToReplace);
                }
            }
            catch (AggregateException aggEx)
            {
                // The message from the tracker becomes the LocationName of the error entry.
                strResponseError = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, null, HttpManagerMethods.GetLocationsInfoToReplace, aggEx, IsnLogFileNameSet, null);
            }
            catch (Exception e1)
            {
                if (IsnLogFileNameSet)
                    HttpCallTracker.TrackCall(AppDataPath + nLogFileName, Properties.Resources.jsonStringError_LocationsInfo, e1.ToString(), HttpManagerMethods.GetLocationsInfoToReplace);
                strResponseError = e1.Message;
            }//end try/cath
            LocationsInfo = new LocationInfo[1];
            LocationsInfo[0].LocationName = strResponseError;
            LocationsInfo[0].InstallationID = 0;
        }//End GetLocationsInfoToReplace

        /// <summary>
        /// Returns immediately. A continuation reads a ValidRegistrationReponse, renames the old
        /// log, downloads databases with DBDownldDatObj and then raises
        /// OnClientRegistrationComplete. The returned Task is held only in a local.
        /// </summary>
        public void GetRegisteredDataBase(string ControllerUri, int InstallationID, DBDownloadData DBDownldDatObj, string UserName, string Password)
        {
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // The URL is ControllerUri, then the API key segment, then the installation number
            // appended directly; for example, id 42 adds 42 at the end.
            Task<object> Task = httpClient.GetAsync(ControllerUri + WebConstants.API_GET_REGISTRATIONTOKEN_KEY_ID + InstallationID.ToString()).ContinueWith((task) =>
            {
                return ProcessWebServiceTaskResult<ValidRegistrationReponse>(task, HttpManagerMethods.GetRegisteredDataBase, OnClientRegisterCompleted, DBDownldDatObj);
            });
        }//End GetRegisteredDataBase
        
        /// <summary>
        /// Posts the installation data and account data together as one RegistrationObjects JSON
        /// body. The continuation receives DBDownldDatObj as parArray[0] and the registration type
        /// as parArray[1], and the type decides whether the old log file is renamed before
        /// downloading.
        /// </summary>
        public void RegisterManager(string ControllerUri, RegistrationData InstallationData, AccountRegistData AccountRegistrationData, DBDownloadData DBDownldDatObj, string UserName, string Password)
        {
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

            RegistrationObjects regObjs = new RegistrationObjects();
            regObjs.InstallationData = InstallationData;
            regObjs.AcctRegistrationData = AccountRegistrationData;

            // Added after the Clear above, so only one JSON Accept value is present.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The continuation's result is always null. The registration outcome comes only
            // through OnClientRegistrationComplete.
            Task<object> Task = httpClient.PostAsJsonAsync(ControllerUri, regObjs).ContinueWith((task) =>
            {
                return ProcessWebServiceTaskResult<ValidRegistrationReponse>(task, HttpManagerMethods.RegisterManager, OnClientRegisterCompleted, DBDownldDatObj, InstallationData.RegistrationType);
            });            
        }//End RegisterManager

        /// <summary>
        /// Collects machine details into AppInfo, sends them with PUT, and reports the result
        /// through OnLicenseInfoReady from a continuation. Unlike the other asynchronous calls it
        /// does not clear the default headers, so an Accept header from an earlier call stays in
        /// place.
        /// </summary>
        public void GetLicenseInfo(string ControllerUri, int AppVersion, string UserName, string Password, DateTime CredentialsUtcNow)
        {
            AppInfo AppIfo = new AppInfo
            {
                AppVersion = AppVersion
                ,
                LocalIPAddress = HttpCallTracker.GetLocalIpAddress((NetworkInterfaceType.Ethernet))
                ,
                ComputerName = Environment.MachineName
                ,

                AppType = WebConstants.APPTYPE_GETLICENSEINFO
            }; //End Initializing Http RegistrationData object

            //Preparing AppInfo Object with the OS properties
            string OsVersion, OsServicePackVersion;
            bool OSIs64bit;
            // Falls back to the wireless adapter address when no Ethernet address was found. This
            // depends on GetLocalIpAddress returning an empty string, not null.
            if (AppIfo.LocalIPAddress.Length == 0)
                AppIfo.LocalIPAddress = HttpCallTracker.GetLocalIpAddress(NetworkInterfaceType.Wireless80211);
            string hostUUID, productName;
            OsVersion = HttpCallTracker.QueryHardwareInfo(null, out hostUUID, out productName, out OSIs64bit);
            AppIfo.OSFriendlyName = productName;
            OsServicePackVersion = null;
            // The OS version fields are filled only when a version string came back. Otherwise
            // they keep their defaults.
            if (!string.IsNullOrEmpty(OsVersion))
            {
                AppIfo.OSVersion = GetOSVersionCode(OsVersion);
                byte bOsServicePackVersion;
                bool bOsS = byte.TryParse(OsServicePackVersion, out bOsServicePackVersion);
                AppIfo.OSServicePackVersion = bOsServicePackVersion;
                AppIfo.OSIs64bit = OSIs64bit;
            }

            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));
            // Only Authorization is replaced here. The integrity check in the continuation reads
            // this parameter back from the shared client, so the client must still hold these
            // credentials when the response arrives.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            Task task = httpClient.PutAsJsonAsync(ControllerUri, AppIfo).ContinueWith((obj) =>
            {
                ProcessWebServiceTaskResult(obj, HttpManagerMethods.GetLicenseInfo, CredentialsUtcNow);
            });

        }//End GetLicenseInfo

        /// <summary>
        /// Same blocking pattern as GetRegistrationToken, but it sets Basic credentials and appends
        /// the installation number to the URL. Returns an empty string on any failure.
        /// </summary>
        public string GetTrialRegitrationToken(string ControllerUri, int InstallationID, string UserName, string Password)
        {
            string strRegToken = string.Empty;          
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            try
            {
                HttpResponseMessage response = httpClient.GetAsync(ControllerUri + WebConstants.API_GET_REGISTRATIONTOKEN_KEY_ID + InstallationID.ToString()).Result;
                
                if (response.IsSuccessStatusCode)
                {
                    string rslt = response.Content.ReadAsStringAsync().Result;
                    if (rslt != null)
                    {
                        try
                        {
                            strRegToken = Newtonsoft.Json.JsonConvert.DeserializeObject<RegistrationToken>(rslt).RegistrationTokenID;
                        }
                        catch (Exception xe)
                        {
                            if (IsnLogFileNameSet)
                                HttpCallTracker.TrackCall(AppDataPath + nLogFileName, string.Format(Properties.Resources.jsonStringNotMatch, HttpManagerMethods.GetTrialRegistrationToken), xe.ToString(), HttpManagerMethods.GetTrialRegistrationToken);
                        }
                    }
                }
            }
            catch (AggregateException aggEx)
            {
                // The tracker's message is kept only in a local, and the caller gets the empty
                // token.
                string s = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, null, HttpManagerMethods.GetTrialRegistrationToken, aggEx, IsnLogFileNameSet, null);
            }
            catch (Exception e1)
            {
                if (IsnLogFileNameSet)
                    HttpCallTracker.TrackCall(AppDataPath + nLogFileName, string.Format(Properties.Resources.jsonStringNotMatch, HttpManagerMethods.GetTrialRegistrationToken), e1.ToString(), HttpManagerMethods.GetTrialRegistrationToken);
            }//end try/catch

            return strRegToken;
        }//End GetRegitrationToken     

        /// <summary>
        /// Cancels every request still pending on the shared client. Their continuations see a
        /// canceled task and report the canceled-request message through the usual callbacks.
        /// </summary>
        public void CancelRequest()
        {
            httpClient.CancelPendingRequests();
        }//End Cancelrequest

        public string GetOSFriendlyName()
        {
            return HttpCallTracker.GetHardwareSummary();
        }

        /// <summary>
        /// Sends a custom control code to the updater service and throws if the service is not
        /// running. Windows accepts custom service control codes only from 128 to 255.
        /// </summary>
        public void ExecuteCommand(int Command)
        {
            ServiceController sc = new ServiceController("GalvatraVm.VmUpdater");
            if (sc.Status == ServiceControllerStatus.Running)
            {
                sc.ExecuteCommand(Command);
            }
            else
                throw new Exception("System's Admin Services is not running in order to handle the request");
        }//End ExecuteCommand

        #endregion

        #region StopWatch Methods

        /// <summary>
        /// Restart zeroes the elapsed time and starts timing, so each start measures from this
        /// call.
        /// </summary>
        public void StopWatchStart()
        {
            stopWatch.Restart();
        }
        
        #endregion
        #region Flush Errors        
        /// <summary>
        /// Passes the full log path to the tracker. If ApplicationDataPath or LogFileName is still
        /// unset, the concatenation yields only the directory or an empty string.
        /// </summary>
        public void FlushLogErrors()
        {
            HttpCallTracker.FlushCallStats(AppDataPath + nLogFileName);
        }
        #endregion 


        #region GetAppInstallationInfo        
        /// <summary>
        /// Clears the headers, sets Basic credentials and returns at once. The continuation checks
        /// response integrity and raises OnGalvatraVmAppInstallationInfoReady with either the
        /// account list or a single ErrorMessage entry.
        /// </summary>
        public void GetAppInstallationInfo(string ControllerUri, int InstallationID, string UserName, string Password, DateTime CredentialsUtcNow)
        {
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", UserName, Password));

            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            Task task1 = httpClient.GetAsync(ControllerUri + WebConstants.API_GET_REGISTRATIONTOKEN_KEY_ID + InstallationID.ToString()).ContinueWith((obj) =>
            {   
                // The handler passed is the delegate held when the response arrives, because the
                // field is read inside the continuation.
                ProcessWebServiceTaskResult(obj, HttpManagerMethods.GetAppInstallationInfo, CredentialsUtcNow,OnGalvatraVmAppInstallationInfoReadyy);
            });


        }//End GetAppInstallationInfo
        #endregion GetAppInstallationInfo
        #region Private Methods
        /// <summary>
        /// Builds a one-entry placeholder result with LicenseStatus -2 first, so each error path
        /// only has to set ErrMsg before it raises OnLicenseInfoReady. A continuation's antecedent
        /// has already finished, so IsCompleted is true here and the final block is reached only
        /// for canceled requests.
        /// </summary>
        private void ProcessWebServiceTaskResult(Task<HttpResponseMessage> task, HttpManagerMethods ManagerMethod, DateTime CredUtcNow)
        {
            HttpResponseMessage response;
            LicenseInfo2[] objLicense;
            ComLicenseInfo3 objLicenseInfo;
            string erroMessage;
            
            objLicenseInfo = new ComLicenseInfo3();
            objLicense = new LicenseInfo2[1];
            objLicense[0] = default(LicenseInfo2);
            objLicenseInfo.LicenseInfos = objLicense;
            objLicenseInfo.DeviceSerialNumbers = null;
            objLicenseInfo.Count = 1;
            objLicenseInfo.LicenseInfos[0].LicenseStatus = -2;

            if (task.IsFaulted)
            {
                // A faulted send, such as a connection failure, is reported with the tracker's
                // message, and nothing more is processed.
                objLicenseInfo.LicenseInfos[0].ErrMsg = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName,Properties.Resources.strProcessing, ManagerMethod, task.Exception, IsnLogFileNameSet , Properties.Resources.httpProcessWebServiceTaskResult_IsFaulted);
                ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);
                return;
            }           
            else if (task.IsCompleted)
            {
                if (!task.IsCanceled)
                {
                    response = task.Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // A success status is not enough. The response must also pass the
                        // integrity check against the credentials currently on the client, or the
                        // error message is reported instead of the body.
                        if (!IntegrityIsValid(response.Headers, httpClient.DefaultRequestHeaders.Authorization?.Parameter, CredUtcNow, out erroMessage))
                        {
                            objLicenseInfo.LicenseInfos[0].ErrMsg = erroMessage;
                            ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);
                            return;
                        }

                        // The body is read asynchronously, and the callback fires from this second
                        // continuation, so the method returns before the license data is
                        // delivered.
                        Task<LicenseInfo3> obj = response.Content.ReadAsAsync<LicenseInfo3>();
                        Task obj4 = obj.ContinueWith((Task<LicenseInfo3> i) => {
                            {
                                
                                // A body that cannot be read as LicenseInfo3 is reported with the
                                // result-faulted message.
                                if (i.IsFaulted)
                                {
                                    objLicenseInfo.LicenseInfos[0].ErrMsg = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, Properties.Resources.strProcessing, ManagerMethod, i.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResult_Result_IsFaulted);
                                    ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);
                                    return;
                                }
                                // On success the placeholder is replaced by the server's licenses.
                                // Count is the array length cast to short; for example, 3 licenses
                                // give Count 3.
                                objLicenseInfo.LicenseInfos = i.Result.Licenses;
                                objLicenseInfo.DeviceSerialNumbers = i.Result.DeviceSerialNumbers;
                                objLicenseInfo.Count = (short)i.Result.Licenses.Length;
                                ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);
                            }
                        });
                        return;
                    }
                    else
                    {
                        objLicenseInfo.LicenseInfos[0].ErrMsg = HttpCallTracker.ParseErrorResponse(AppDataPath + nLogFileName, IsnLogFileNameSet, response, ManagerMethod);
                        ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);
                        return;
                    }
                }
            }

            // Reached for a canceled task, for example after CancelRequest. The message names a
            // canceled request, or an unhandled exception for any other status.
            objLicenseInfo.LicenseInfos[0].ErrMsg = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, task.Status == System.Threading.Tasks.TaskStatus.Canceled ? Properties.Resources.strHttpRequestCanceled : Properties.Resources.strUnHandledException, ManagerMethod, task.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResultElse);
            ProcessLicenseEvents(objLicenseInfo, OnLicenseInfoReadyy);

        }//End ProcessWebServiceTaskResult
        /// <summary>
        /// Raises the given handler only when it has subscribers. A null handler drops the result.
        /// </summary>
        private void ProcessLicenseEvents(ComLicenseInfo3 licensesObj, LicenseInfoReadyEventHandler callBackEvent)
        {
            if (callBackEvent != null)
                callBackEvent(licensesObj);
        }//End ProcessLicenseEvents
        /// <summary>
        /// Shared handler for the registration-style requests. Errors go to callBackEvent as (null,
        /// message). Success reads the body as T and, for GetRegisteredDataBase and
        /// RegisterManager, hands it to DownloadDatabases, which raises the callback itself. Always
        /// returns null, because the work continues in another continuation.
        /// </summary>
        private object ProcessWebServiceTaskResult<T>(Task<HttpResponseMessage> task, HttpManagerMethods ManagerMethod, BasicValueErrorEventHandler callBackEvent, params object[] parArray)
        {

            if (task.IsFaulted)
            {
                // Every error passes null as the value, so subscribers see (null, message).
                ProcessBasicEvents(null, HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, Properties.Resources.strProcessing, ManagerMethod, task.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResult_IsFaulted), callBackEvent);
                return null;
            }
            else if (task.IsCompleted)
            {
                if (!task.IsCanceled)
                {
                    HttpResponseMessage response = task.Result;
                    if (response.IsSuccessStatusCode)
                    {
                        Task<T> task1 = response.Content.ReadAsAsync<T>();
                        Task obj4 = task1.ContinueWith((Task<T> reslts) =>
                            {
                                if (reslts.IsFaulted)
                                {
                                    ProcessBasicEvents(null, HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, Properties.Resources.strProcessing, ManagerMethod, reslts.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResult_Result_IsFaulted), callBackEvent);
                                    return;
                                }
                                try
                                {
                                    // dynamic defers the conversion to run time. A T that is not a
                                    // ValidRegistrationReponse fails when DownloadDatabases is
                                    // bound, and the catch below reports it as
                                    // unHandledResultCast.
                                    dynamic Valreg = reslts.Result;
                                    // Other ManagerMethod values fall through the switch and raise
                                    // no callback on success.
                                    switch (ManagerMethod)
                                    {
                                        case HttpManagerMethods.GetRegisteredDataBase:
                                            // Moves the existing log aside in AppDataPath as
                                            // oldLogErrors_ plus a timestamp before the download
                                            // writes new entries. hh in the format is the 12-hour
                                            // clock.
                                            if (File.Exists(AppDataPath + nLogFileName))
                                                File.Move(AppDataPath + nLogFileName, string.Format("{0}oldLogErrors_{1:yyyyMMdd_hhmmss}.txt", AppDataPath, DateTime.Now));
                                            DownloadDatabases(parArray[0], Valreg);
                                            break;
                                        case HttpManagerMethods.RegisterManager:
                                            // parArray[1] is the registration type boxed by
                                            // RegisterManager. Only a Save registration renames
                                            // the log, but every registration downloads the
                                            // databases.
                                            if ((int)parArray[1] == (int)HttpRegisterType.Save)
                                            {
                                                if (File.Exists(AppDataPath + nLogFileName))
                                                    File.Move(AppDataPath + nLogFileName, AppDataPath + "oldLogErrors_"
                                                        + System.DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".txt");
                                            }
                                            DownloadDatabases(parArray[0], Valreg);
                                            break;
                                    }
                                    // Success returns here with no callback of its own, because
                                    // DownloadDatabases has already raised
                                    // OnClientRegistrationComplete.
                                    return;
                                }
                                catch (Exception e)
                                {
                                    if (IsnLogFileNameSet)
                                        HttpCallTracker.TrackCall(AppDataPath + nLogFileName, string.Format(Properties.Resources.jsonStringNotMatch, ManagerMethod), e.ToString(), ManagerMethod);
                                    ProcessBasicEvents(null, string.Format(Properties.Resources.unHandledResultCast, ManagerMethod), callBackEvent);
                                }
                                return;
                            });
                    }
                    else
                    {
                        // For a non-success status, the tracker turns the response into the error
                        // message for the callback.
                        ProcessBasicEvents(null, HttpCallTracker.ParseErrorResponse(AppDataPath + nLogFileName, IsnLogFileNameSet, response, ManagerMethod), callBackEvent);
                    }
                    return null;
                }
            }
            // Canceled requests end here with the canceled-request message.
            ProcessBasicEvents(null, HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName, task.Status == System.Threading.Tasks.TaskStatus.Canceled ? Properties.Resources.strHttpRequestCanceled : Properties.Resources.strUnHandledException, ManagerMethod, task.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResultElse), callBackEvent);
            return null;
        }//End ProcessWebServiceTaskResult
        private void ProcessAccountEvents(ComAccountInfoData accountInfoData, GalvatraVmAccountInfoReadyEventHandler callBackEvent)
        {
            if (callBackEvent != null)
                callBackEvent(accountInfoData);
        }//End ProcessAccountEvents
        /// <summary>
        /// Invokes the registration callback with a value and an error string. A null handler means
        /// no subscriber, and the result is dropped.
        /// </summary>
        private void ProcessBasicEvents(string responseValue, string errMsg, BasicValueErrorEventHandler callBackEvent)
        {
            if (callBackEvent != null)
                callBackEvent(responseValue, errMsg);
        }//End ProcessBasicEvents
        /// <summary>
        /// Account-info counterpart of the license handler. Every error becomes a one-element
        /// Accounts array whose entry has Description ErrorMessage and the message as Value, with
        /// Count 1, so subscribers check that entry to detect failure.
        /// </summary>
        private void ProcessWebServiceTaskResult(Task<HttpResponseMessage> task, HttpManagerMethods ManagerMethod, DateTime CredUtcNow, GalvatraVmAccountInfoReadyEventHandler callBackEvent)
        {
            HttpResponseMessage response;
            string erroMessage;
            // Created first so that every branch fills the same object before raising the handler.
            ComAccountInfoData accountStatusData = new ComAccountInfoData();
            if (task.IsFaulted)
            {
                accountStatusData.Accounts = new AccountInfoData[1];                
                accountStatusData.Accounts[0] = new AccountInfoData()
                {
                    Description = "ErrorMessage",
                    Value = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName,Properties.Resources.strProcessing, ManagerMethod, task.Exception, IsnLogFileNameSet, Properties.Resources.httpProcessWebServiceTaskResult_IsFaulted)
                };
                accountStatusData.Count = 1;
                ProcessAccountEvents(accountStatusData, callBackEvent);
                return;
            }
            else if (task.IsCompleted)
            {
                if (!task.IsCanceled)
                {
                    response = task.Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // Same integrity rule as the license path: a response without a matching
                        // digest is reported as an error entry instead of account data.
                        if (!IntegrityIsValid(response.Headers, httpClient.DefaultRequestHeaders.Authorization?.Parameter, CredUtcNow, out erroMessage))
                        {
                            accountStatusData.Accounts = new AccountInfoData[1];
                            accountStatusData.Accounts[0] = new AccountInfoData()
                            {
                                Description = "ErrorMessage",
                                Value = erroMessage
                            };
                            accountStatusData.Count = 1;
                            ProcessAccountEvents(accountStatusData, callBackEvent);
                            return;
                        }

                        // The body is expected to be a JSON list of AccountInfoData.
                        Task<List<AccountInfoData>> task1 = response.Content.ReadAsAsync<List<AccountInfoData>>();
                        Task obj4 = task1.ContinueWith((Task<List<AccountInfoData>> reslts) =>
                        {
                            if (reslts.IsFaulted)
                            {
                                accountStatusData.Accounts = new AccountInfoData[1];
                                accountStatusData.Accounts[0] = new AccountInfoData()
                                {
                                    Description = "ErrorMessage",
                                    Value = HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName,
                                                                               Properties.Resources.strProcessing,
                                                                               ManagerMethod,
                                                                               reslts.Exception,
                                                                               IsnLogFileNameSet,
                                                                               Properties.Resources.httpProcessWebServiceTaskResult_Result_IsFaulted
                                                                               )
                                };
                                accountStatusData.Count = 1;
                                ProcessAccountEvents(accountStatusData, callBackEvent);
                                return;
                            }
                            // A null list leaves Accounts and Count as they were in the newly
                            // created object, and the handler still fires.
                            if (reslts.Result != null)
                            {
                                accountStatusData.Accounts = reslts.Result.ToArray();
                                // Count is the list length cast to short; for example, 4 accounts
                                // give 4.
                                accountStatusData.Count = (short)accountStatusData.Accounts.Length;
                            }
                            ProcessAccountEvents(accountStatusData, callBackEvent);
                        });
                        return;
                    }
                    else
                    {
                         accountStatusData.Accounts = new AccountInfoData[1];
                         accountStatusData.Accounts[0] = new AccountInfoData()
                         {
                             Description = "ErrorMessage",
                             Value =   HttpCallTracker.ParseErrorResponse(AppDataPath + nLogFileName, IsnLogFileNameSet, response, ManagerMethod)
                         };
                         accountStatusData.Count = 1;
                         ProcessAccountEvents(accountStatusData, callBackEvent);
                        return;
                    }
                }
            }

            accountStatusData.Accounts = new AccountInfoData[1];
            accountStatusData.Accounts[0] = new AccountInfoData()
            {
                Description = "ErrorMessage",
                Value =  HttpCallTracker.ProcessAggregateException(AppDataPath + nLogFileName,
                                                        task.Status == System.Threading.Tasks.TaskStatus.Canceled ? Properties.Resources.strHttpRequestCanceled : Properties.Resources.strUnHandledException,
                                                        ManagerMethod,
                                                        task.Exception,
                                                        IsnLogFileNameSet,
                                                        null
                                                        )
            };
            accountStatusData.Count = 1;
            ProcessAccountEvents(accountStatusData, callBackEvent);

        }//End ProcessWebServiceTaskResult
        /// <summary>
        /// Treats the Authorization-Integrity header as the server's digest and recomputes the
        /// expected value from the sent credentials and RegistrationID. A missing header gives one
        /// error code, and a mismatch or any exception gives another. Returns true only on an exact
        /// match.
        /// </summary>
        private bool IntegrityIsValid(System.Net.Http.Headers.HttpResponseHeaders responseHeaders, string parameter,  DateTime CredUtcNow, out string erroMessage)
        {
            bool bIntegrity = false;
            erroMessage = null;
            IEnumerable<string> headerValues;
            if (responseHeaders.TryGetValues("Authorization-Integrity", out headerValues))
            {
                try
                {
                    // Expects a value shaped like a scheme, a space, then Base64. The second part
                    // is decoded with Encoding.Default, which is platform-dependent.
                    string strparameter = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(headerValues.FirstOrDefault().Split(' ')[1]));
                    SHA256NETHash SHA256Fact = new SHA256NETHash();
                    string psstw, generatedIntegrity;
                    // parameter.Substring(12, 25) needs at least 37 Base64 characters. Base64 uses
                    // 4 characters per 3 bytes, so that means a user:password of 28 or more UTF-8
                    // bytes. RegistrationID needs at least 12 characters for Substring(2, 10).
                    psstw = SHA256Fact.GetStringMD5Hash(Admins_ReceptionPoint + parameter.Substring(12, 25));
                    // The key is this hash text followed by HexadecimalCRC32 of its tail from
                    // index 15 plus ten RegistrationID characters starting at index 2.
                    psstw = psstw + HexadecimalCRC32(psstw.Substring(15) + Admins_ReceptionPoint.Substring(2, 10));

                    // The expected digest is a keyed hash of the Authorization parameter followed
                    // by RegistrationID. string.Equals compares ordinally and is case-sensitive.
                    generatedIntegrity = SHA256Fact.GetStringHash(parameter + Admins_ReceptionPoint, psstw);
                    if (string.Equals(strparameter, generatedIntegrity))
                        bIntegrity = true;
                    else
                        erroMessage = Properties.Resources.GetErrorCodeMessage(0x10000005);
                }
                catch (Exception)
                {
                    // Credentials, a registration ID or a header too short to check fail the check.
                    erroMessage = Properties.Resources.GetErrorCodeMessage(0x10000005);
                }
            }
            else
                erroMessage = Properties.Resources.GetErrorCodeMessage(0x10000000);
            return bIntegrity;
        }   //End IntegrityIsValid
        /// <summary>
        /// Decrypts the access data sent with the registration response and downloads the labels
        /// database through ManagerSyncData. It then raises OnClientRegistrationComplete with the
        /// registration ID and an empty error, or with an empty ID and the download error message.
        /// </summary>
        private ValidRegistrationReponse DownloadDatabases(object DBDownldSettingsObj,ValidRegistrationReponse RespObj)
        {
            ManagerSyncData InstallLDSync = new ManagerSyncData();
            DBDownloadData DBDownloadSettings = (DBDownloadData)DBDownldSettingsObj;
            // DBDecode needs at least two comma-separated parts for indexes 0 and 1. Fewer parts
            // throw IndexOutOfRangeException, which the calling continuation catches and reports
            // as a cast error.
            string[] DBDecode = GetInfoToDecryptStingWithPassword(RespObj.Value.DailyCommentServ, DBDownloadSettings.LabelsDBName, DBDownloadSettings.DBUserName, RespObj.Value.RegistrationID);
            InstallLDSync.AppDataPath = AppDataPath;
            string strInstallationID = RespObj.Value.RegistrationID;
            string strError = string.Empty;




            // Completion is logged by ProcessAccessDbSyncDataCompleted and does not change the
            // values sent to the callback.
            InstallLDSync.EventAccessDbSyncCompleted = ProcessAccessDbSyncDataCompleted;
            // Runs on a download error: it logs the error if a log file is set and clears the ID.
            // Only an error raised before DownloadAccessDbs returns changes the values the
            // callback receives below.
            InstallLDSync.EventOnError = (ErrMessage, inputParameters) =>
            {
                if (IsnLogFileNameSet)
                    HttpCallTracker.WriteLogEntry(AppDataPath + nLogFileName, Properties.Resources.ErroOccuredWhenDownloadingDataBase, ErrMessage.Message);
                strError = Properties.Resources.ErroOccuredWhenDownloadingDataBase;
                strInstallationID = string.Empty;
            };
            // Downloads only the labels database object key. It passes the first and second
            // decrypted values, then the service URL and bucket name from the settings.
            InstallLDSync.DownloadAccessDbs(new string[] { RespObj.Value.DBLabelsObjKey },
                                            DBDecode[0],
                                            DBDecode[1],
                                            DBDownloadSettings.ServiceURL,
                                            DBDownloadSettings.BucketName                                           
                                            );

            ProcessBasicEvents(strInstallationID, strError, OnClientRegisterCompleted);
            return RespObj;
        }//End DownloadDatabases
        /// <summary>
        /// The salt is the CRC32 string of the registration token with every # removed. The
        /// password is GetSaltedHash of DBUserName followed by DBPassword, and callers pass
        /// LabelsDBName in the DBPassword position. The decrypted text is split on commas.
        /// </summary>
        private string[] GetInfoToDecryptStingWithPassword(string ConfidentialData, string DBPassword, string DBUserName, string RegistrationToken)
        {
            RijndaelNetCrypto RijndaelKey = new RijndaelNetCrypto();
            string salt;
            salt = HexadecimalCRC32(RegistrationToken.Replace("#", string.Empty));
            string accessInfo = RijndaelKey.DecryptStringWithPassword(ConfidentialData,
                                                                GetSaltedHash(DBUserName + DBPassword), salt, true);
            return accessInfo.Split(',');
        }//End GetInfoToDecryptStingWithPassword
        /// <summary>
        /// Hashes value with a fixed key: the whole seconds between two fixed dates, as text. The
        /// key is the same on every call, so the result depends only on value, and the seconds
        /// count fits in an int, so Convert.ToInt32 does not overflow.
        /// </summary>
        private string GetSaltedHash(string value)
        {
            TimeSpan ts = new DateTime(2001, 1, 1) - new DateTime(1950, 1, 1);
            SHA256NETHash SHA256Fact = new SHA256NETHash();
            return SHA256Fact.GetStringHash(Convert.ToInt32(ts.TotalSeconds).ToString().Trim(), value);
        }//End GetSaltedHash
        /// <summary>
        /// Computes the CRC32 of value as a string and passes it through
        /// StringExtensions.PadToEightDigits. The using block releases the CRC32 object afterwards.
        /// </summary>
        private string HexadecimalCRC32(string value)
        {
            using (CRC32 crc = new CRC32())
            {
                return StringExtensions.PadToEightDigits(crc.GetHashedString(value));
            }
        }//End HexadecimalCRC32
        /// <summary>
        /// Turns a dotted version into one integer by joining the decimal text of major, minor and
        /// build. For example, 10.0.19045 gives 10019045 and 6.1.7601 gives 617601. Parts after the
        /// third are ignored and missing parts count as 0, so 6.1 gives 610. A non-numeric part, or
        /// a result beyond int range, makes it return 0.
        /// </summary>
        private int GetOSVersionCode(string strOsVersion)
        {
            int os_major = 0, os_minor = 0, os_build = 0;
            int iOsVersion = 0;
            if (string.IsNullOrEmpty(strOsVersion))
                return iOsVersion;
            try
            {
                string[] splited = strOsVersion.Split(new Char[] { '.' });
                int i;
                for (i = 0; i < splited.Length; i++)
                {
                    switch (i)
                    {
                        case 0: //major value
                            os_major = Convert.ToInt32(splited[i]);
                            break;
                        case 1://minor value
                            os_minor = Convert.ToInt32(splited[i]);
                            break;
                        case 2://build value
                            os_build = Convert.ToInt32(splited[i]);
                            break;
                    }
                }

                iOsVersion = Convert.ToInt32(string.Format("{0}{1}{2}", os_major, os_minor, os_build));
            }
            catch
                { }
            return iOsVersion;
        }//End GetOSVersionCode

        /// <summary>
        /// Completion callback for the database download. A non-null Obj is written to the log as a
        /// download processing error. Null means nothing is logged.
        /// </summary>
        private void ProcessAccessDbSyncDataCompleted(ResponseErrorMsg Obj, object[] inputParameters)
        {
            if (Obj != null)
            {
                HttpCallTracker.WriteLogEntry(AppDataPath + nLogFileName, Properties.Resources.jsonStringError_ProcessDBDownload, Properties.Resources.ErrorCode2_001);
            }
        }

        #endregion private methods
    }//end class
}//end namespace
