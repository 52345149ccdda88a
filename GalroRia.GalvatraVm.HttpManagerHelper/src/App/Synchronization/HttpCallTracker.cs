/*
 * Records HTTP call failures in a text log, folding repeated failures of one method on the same
 * link into a count, and turns failed responses and aggregate exceptions into error strings. Three
 * static per-method structures hold the state: a failure counter, the ticks when the current run
 * began and the last link, all indexed by the integer value of HttpManagerMethods. Initialize must
 * run before TrackCall, since the arrays are null until then. ParseErrorResponse and
 * ProcessAggregateException report through TrackCall, which writes through WriteLogEntry, and
 * FlushCallStats writes pending counts and zeroes the counters. It also reads the host's IPv4
 * address and hardware UUID.
 */
using System;
using System.Net;
using System.Linq;
using System.IO;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using GalroRia.GalvatraVm.HttpManagerHelper;
using System.Net.Http.Formatting;
using System.Collections.Concurrent;
using System.Threading;
using System.Management;

namespace App.Synchronization
{
    static class HttpCallTracker
    {
        /// <summary>
        /// Last logged link for each http method
        /// </summary>
        static ConcurrentDictionary<int, string> _linkDicErrors;
        /// <summary>
        /// Count of failures in the current run for each method, indexed by the integer value of
        /// HttpManagerMethods; it stays null until Initialize runs, and FlushCallStats checks that
        /// null before using it.
        /// </summary>
        static int[] _httpMethodsErrors = null;
        /// <summary>
        /// DateTime ticks of the first failure in each method's current run, used to report how
        /// many minutes a run of repeated errors lasted.
        /// </summary>
        static long[] _httpErrorsMaxTime = null;

        #region configuration

        /// <summary>
        /// Initializes error count dictionary and error dates dictionary
        /// </summary>
        /// <param name="numberOfMethods"></param>
        internal static void Initialize(int numberOfMethods)
        {
            // Allocation happens only once, so a later call with a different numberOfMethods keeps
            // the first sizes; every method value cast to int must be below that size.
            if (_httpMethodsErrors == null)
            {
                _httpMethodsErrors = new int[numberOfMethods];
                _httpErrorsMaxTime = new long[numberOfMethods];
                _linkDicErrors = new ConcurrentDictionary<int, string>();
            }
        }

        #endregion

        #region Error HttpManagerMethods Logging

        /// <summary>
        /// Adds 1 to the error count while the same link keeps failing; when the link changes, a notification is written if more than 10 errors were counted, the counter is reset and the message is logged
        /// </summary>
        /// <param name="logFilePath"></param>
        /// <param name="message"></param>
        /// <param name="linkString"></param>
        /// <param name="httpManagerMethod"></param>
        internal static void TrackCall(string logFilePath, string message, string linkString, HttpManagerMethods httpManagerMethod)
        {
            try
            {
                int methodType = (int)httpManagerMethod;

                int nOfErrors = _httpMethodsErrors[methodType];
                // Interlocked.Read keeps the 64-bit tick value from being read half-written on
                // 32-bit processes.
                long lastTicks = Interlocked.Read(ref _httpErrorsMaxTime[methodType]);
                // On a method's first failure the link is stored and returned, so lastLink equals
                // linkString and the check below still falls through because the counter is 0.
                string lastLink = _linkDicErrors.GetOrAdd(methodType, linkString);
                // Repeat of the same link within a run: the counter is raised and nothing is
                // written. For example, five failures on link A write one entry and leave the
                // counter at 5.
                if (nOfErrors != 0 && linkString == lastLink)
                {
                    Interlocked.Add(ref _httpMethodsErrors[methodType], 1);
                    return;
                }
                // TryUpdate succeeds only if no other thread replaced the stored link since it was
                // read; if it fails, the message is still logged below but the counter and start
                // time are not reset.
                if (_linkDicErrors.TryUpdate(methodType, linkString, lastLink))
                {
                    // Example: twelve failures on link A followed by one on link B write a
                    // notification for A with count 12 and the minutes since A's first failure,
                    // then start a new run for B.
                    if (nOfErrors > 10)
                    {
                        //Se actualiza el último error de la situación presentada
                        WriteLogEntry(logFilePath, string.Format("[NOTIFICATION] The error {0} has been log {1} times in the last {2} minutes", httpManagerMethod, nOfErrors, (DateTime.Now - (new DateTime(lastTicks))).TotalMinutes), lastLink);
                    }
                    // The new link counts as the first failure of a new run. After FlushCallStats
                    // zeroes a counter, the next failure of that method is logged again even on
                    // the same link.
                    Interlocked.Exchange(ref _httpMethodsErrors[methodType], 1);
                    Interlocked.Exchange(ref _httpErrorsMaxTime[methodType], DateTime.Now.Ticks);
                }
                WriteLogEntry(logFilePath, message, linkString);
            }
            catch (Exception ex)
            {
                // An index outside the arrays sized by Initialize, or arrays that were never
                // allocated, ends here; the exception text is written in place of the link.
                WriteLogEntry(logFilePath, "Error editin _httpMethodsErrors, " + message, ex.ToString());
            }


        }

        /// <summary>
        /// Create & Update Http Log Error file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="newMessage"></param>
        /// <param name="exception"></param>
        internal static void WriteLogEntry(string filePath, string newMessage, string exception)
        {
            // When the lock cannot be acquired the entry is dropped without any error reaching the
            // caller.
            TimeoutMutex l_lockManager = new TimeoutMutex();
            if (l_lockManager.TryAcquire()
                )
            {
                try
                {
                    // Open the file to write into it
                    StreamWriter logWriter;
                    // The first entry creates the file and later entries append to it.
                    if (!System.IO.File.Exists(filePath))
                    {
                        logWriter = System.IO.File.CreateText(filePath);
                    }
                    else
                    {
                        logWriter = System.IO.File.AppendText(filePath);
                    }
                    // Write into the log file
                    logWriter.WriteLine(DateTime.Now.ToString() + " " + newMessage);
                    // The second line holds whatever detail the caller passes, such as a link, an
                    // error text or exception.ToString().
                    logWriter.WriteLine(exception);
                    // WriteLine of Environment.NewLine adds two line breaks, which leaves a blank
                    // gap between entries.
                    logWriter.WriteLine(Environment.NewLine);
                    logWriter.Flush();
                    // Close the writing file
                    logWriter.Close();
                    // Release is called on both paths, and the empty catch discards write failures
                    // such as a missing directory.
                    l_lockManager.Release();
                }
                catch
                { l_lockManager.Release(); }

            }

        }

        /// <summary>
        /// Reports each method whose counter exceeds 5, a lower threshold than the 10 used in
        /// TrackCall, then zeroes every counter whether reported or not.
        /// </summary>
        internal static void FlushCallStats(string logFilePath)
        {
            if (_httpMethodsErrors != null)
            {
                string lastLinkString = null;
                for (int i = 0; i < _httpMethodsErrors.Length; i++)
                {
                    if (_httpMethodsErrors[i] > 5)
                    {
                        // GetOrAdd with an empty string stores "" for a method that has no stored
                        // link yet, so that method is skipped here.
                        lastLinkString = _linkDicErrors.GetOrAdd(i, "");
                        if (!String.IsNullOrEmpty(lastLinkString))
                        {
                            WriteLogEntry(logFilePath, string.Format("[NOTIFICATION] The error {0} has been log {1} times in the last {2} minutes", (HttpManagerMethods)i, _httpMethodsErrors[i], (DateTime.Now - (new DateTime(Interlocked.Read(ref _httpErrorsMaxTime[i])))).TotalMinutes), lastLinkString);
                        }
                    }
                    // Zeroing makes TrackCall treat the next failure as a new run, and that
                    // failure is logged.
                    Interlocked.Exchange(ref _httpMethodsErrors[i], 0);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the current HOST local IP address from a determined network interface type
        /// </summary>
        /// <param name="interfaceType"></param>
        /// <returns></returns>
        internal static string GetLocalIpAddress(NetworkInterfaceType interfaceType)
        {
            string localIP = "";
            // Every interface is visited and nothing breaks out of the loop, so the IPv4 address
            // found last among matching interfaces is the one returned.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {

                if (item.NetworkInterfaceType == interfaceType)
                {
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties properties = item.GetIPProperties();
                        // Interfaces without at least one gateway address are ignored.
                        if (properties.GatewayAddresses.FirstOrDefault() != null)
                        {
                            foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    localIP = ip.Address.ToString();
                                }
                            }
                        }
                    }
                }
            }
            // Returns an empty string when no interface of the requested type is up with a gateway
            // and an IPv4 address.
            return localIP;
        }

        /// <summary>
        /// Gets the host's hardware information followed by its operating system architecture
        /// </summary>
        /// <returns></returns>
        internal static string GetHardwareSummary()
        {
            string hostUUID, version;
            bool is64Architecture;
            // The UUID comes back in the serial out value; the result is the error text when the
            // query fails.
            string queryResult = QueryHardwareInfo("Unable to get VM Host UUID error proc: ", out hostUUID, out version, out is64Architecture);
            // On success the query returns the Version text, which is ignored here, and the result
            // is the UUID plus a suffix, such as the UUID followed by "_64B". Without a UUID the
            // error text or null is used, and null concatenates as empty, giving just "_32B". The
            // flag is only set after a Version property is found, so every failure path yields
            // "_32B".
            return (hostUUID ?? queryResult) + (is64Architecture ? "_64B" : "_32B");
        }


        /// <summary>
        /// Queries the host's computer system product information
        /// </summary>
        /// <param name="processErrorMsg"></param>
        /// <returns></returns>
        internal static string QueryHardwareInfo(string processErrorMsg, out string o_serial, out string o_version, out bool o_is64Architecture)
        {
            string o_returnedError = null;
            o_serial = null;
            o_version = null;
            o_is64Architecture = false;

            try
            {
                // WMI query; only the first returned instance of Win32_ComputerSystemProduct is
                // read.
                ManagementObjectSearcher l_moSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct");
                ManagementObject l_moBaseboard = l_moSearcher.Get().Cast<ManagementObject>().FirstOrDefault();
                if (l_moBaseboard != null)
                {
                    if (l_moBaseboard.Properties["UUID"] != null)
                    {
                        o_serial = l_moBaseboard.Properties["UUID"].Value.ToString();

                        if (l_moBaseboard.Properties["Version"] != null)
                        {
                            // On success the return value holds the Version property rather than
                            // an error, so callers cannot use a non-null result alone to detect
                            // failure.
                            o_returnedError = l_moBaseboard.Properties["Version"].Value.ToString();

                            if (l_moBaseboard.Properties["Name"] != null)
                            {
                                // The Name property is what goes into o_version.
                                o_version = l_moBaseboard.Properties["Name"].Value.ToString();
                            }

                            o_is64Architecture = Environment.Is64BitOperatingSystem;
                        }
                        else
                        {
                            // Without a Version property the call counts as failed:
                            // processErrorMsg is returned and the UUID already read is discarded.
                            o_returnedError = processErrorMsg;
                            o_serial = null;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // A message is built only if nothing was set before the exception; if
                // processErrorMsg is null the result stays null. When no instance is found and
                // nothing throws, null is returned with all out values at their defaults.
                if (String.IsNullOrEmpty(o_returnedError))
                {
                    o_returnedError = processErrorMsg != null ? processErrorMsg + ResourceLookup.C(2211) + ex.Message + "." : null;
                }
            }

            return o_returnedError;
        }


        /// <summary>
        /// Maps an error response to a message. 502 and 503 return a fixed text, 401 is read from
        /// its JSON body, two registration methods read an ApiErrorPayload, and all other cases use
        /// the JSON message field or the status text. Only the last path logs on success; the
        /// others log only when deserialization throws and logErrors is set.
        /// </summary>
        internal static string ParseErrorResponse(string logFilePath, Boolean logErrors, HttpResponseMessage response, HttpManagerMethods httpMethodType)
        {
            string errorMessage = null;

            if (response.StatusCode == HttpStatusCode.ServiceUnavailable || response.StatusCode == HttpStatusCode.BadGateway)
            {
                errorMessage = "Service is unavailable.";
                
                return errorMessage;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // .Result blocks the calling thread until the body has been read.
                string responseJson = response.Content.ReadAsStringAsync().Result;
                errorMessage = "StatusCode: " + response.StatusCode.ToString();
                if (!string.IsNullOrEmpty(responseJson))
                {
                    try
                    {
                        dynamic jsonResult = JToken.Parse(responseJson);
                        if (jsonResult != null)
                        {
                            // When the body's code field equals 365425 the message field is
                            // combined with ResourceLookup.C values; otherwise the plain message
                            // field is used.
                            if (jsonResult.code == 365425)
                            {
                                errorMessage = ResourceLookup.C(530) + Convert.ToString(jsonResult.message).Replace(ResourceLookup.C(511), "");
                            }
                            else if (!string.IsNullOrEmpty(Convert.ToString(jsonResult.message)))
                            {
                                errorMessage = Convert.ToString(jsonResult.message);
                            }
                            else
                            {
                                errorMessage = "StatusCode: " + response.StatusCode.ToString();
                            }
                        }
                        else
                        {
                            errorMessage = "StatusCode: " + response.StatusCode.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logErrors)
                        {
                            // The exception text is passed as TrackCall's link, so only identical
                            // exception texts are counted as a repeated run.
                            TrackCall(logFilePath, string.Format(" An error ocurred while Deserializing response Content (JToken): Method Name: {0}", httpMethodType), ex.ToString(), httpMethodType);
                        }
                        errorMessage = string.Format(" Http status code: {0}.  Error getting response message = {1}, Method Name: {2}", response.StatusCode, ex.Message, httpMethodType);
                    }
                }
            }
            else
            {
                // For these two methods any status other than 500 is read as an ApiErrorPayload
                // and returned without logging when it deserializes.
                HttpManagerMethods[] nonRaiseExMethods = new HttpManagerMethods[] { HttpManagerMethods.RegisterManager, HttpManagerMethods.GetRegisteredDataBase };

                if ((response.StatusCode != HttpStatusCode.InternalServerError) &&
                    (nonRaiseExMethods.Contains(httpMethodType)))
                {
                    errorMessage = null;
                    try
                    {
                        ApiErrorPayload errorResponse = response.Content.ReadAsAsync<ApiErrorPayload>().Result;
                        errorMessage = string.Format("Value: {0} - Message: {1}", errorResponse.Value, errorResponse.Message);
                    }
                    catch (Exception ex)
                    {
                        if (logErrors)
                        {
                            TrackCall(logFilePath, string.Format("An error ocurred while Deserializing response Content (JsonMessage): Method Name: {0}", httpMethodType), ex.ToString(), httpMethodType);
                        }
                        // Also the text returned when the payload cannot be read for a status
                        // other than 500.
                        errorMessage = "Unknow error in response, internal server error";
                    }
                    return errorMessage;
                }

                // Default kept when the body is not JSON or has no message field; the empty catch
                // below drops parse errors.
                errorMessage = "StatusCode: " + response.StatusCode.ToString();
                try
                {
                    dynamic jsonResult = JToken.Parse(response.Content.ReadAsStringAsync().Result);
                    if (jsonResult.message != null)
                    {
                        errorMessage = (string)jsonResult.message;
                    }
                }
                catch
                { }
                if (logErrors)
                {
                    // The error text is passed as TrackCall's link, so repeated identical errors
                    // of one method are counted instead of each being written.
                    TrackCall(logFilePath, string.Format("Http Error: Method Name: {0}", httpMethodType), errorMessage, httpMethodType);
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Processes exception object to extract a localized error information string
        /// </summary>
        /// <param name="LogFilePath">Absolute path of logfile</param>
        /// <param name="ErrMsg">Error message string, initial value is appended to process output message</param>
        /// <param name="callerMethod"></param>
        /// <param name="TaskExcp"></param>
        /// <param name="logErrors"></param>
        /// <param name="additionalMessage"></param>
        /// <returns></returns>
        internal static string ProcessAggregateException(string LogFilePath, string ErrMsg, HttpManagerMethods callerMethod, AggregateException TaskExcp, bool logErrors, string additionalMessage = null)
        {
            // With a null exception ErrMsg is returned unchanged, and it is still logged when
            // logErrors is set.
            if (TaskExcp != null)
            {
                if (TaskExcp.InnerExceptions.Count > 0)
                {
                    var messageBuilder = new StringBuilder();
                    // Each inner exception's message and its whole InnerException chain are joined
                    // with no separator: one inner exception "A" wrapping "B", plus a second inner
                    // "C", gives "ABC".
                    foreach (Exception ex in TaskExcp.InnerExceptions)
                    {
                        messageBuilder.Append(ex.Message);
                        Exception innerException = ex.InnerException;
                        while (innerException != null)
                        {
                            messageBuilder.Append(innerException.Message);
                            innerException = innerException.InnerException;
                        }
                    }
                    ErrMsg = messageBuilder.ToString();
                }
                else if (TaskExcp.InnerException != null)
                {
                    ErrMsg = TaskExcp.InnerException.Message;
                }
                else
                {
                    ErrMsg = TaskExcp.Message;
                }
            }
            if (logErrors)
            {
                // additionalMessage is appended straight after the method name, and a null adds
                // nothing. ErrMsg is the link, so repeats of the same text are only counted.
                TrackCall(LogFilePath, string.Format("An error ocurred while executing {0}{1}", callerMethod, additionalMessage), ErrMsg, callerMethod);
            }
            
            return ErrMsg;
        }


    }
}
