namespace GalroRia.GalvatraVm.HttpManagerHelper.Properties
{
    /// <summary>The messages of the web API client; {0} is the method's name where a message has one.</summary>
    internal static class Resources
    {
        internal const string SetTLSProtocolException = "The TLS 1.2 protocol could not be set for {0}.";
        internal const string jsonStringNotMatch = "The reply to {0} is not the expected JSON.";
        internal const string unHandledResultCast = "The reply to {0} could not be handled.";
        internal const string strProcessing = "An error occurred while processing the request.";
        internal const string strHttpRequestCanceled = "The request was canceled or timed out.";
        internal const string strUnHandledException = "An unexpected error occurred.";
        internal const string httpProcessWebServiceTaskResult_IsFaulted = " (the request failed)";
        internal const string httpProcessWebServiceTaskResult_Result_IsFaulted = " (the reply could not be read)";
        internal const string httpProcessWebServiceTaskResultElse = " (the request did not complete)";
        internal const string jsonStringError_LocationsInfo = "The locations reply is not the expected JSON.";
        internal const string ErroOccuredWhenDownloadingDataBase = "An error occurred while downloading the database.";
        internal const string jsonStringError_ProcessDBDownload = "The database download reported an error.";
        internal const string ErrorCode2_001 = "Error 2-001: the database could not be stored.";

        /// <summary>The message of an integrity error code.</summary>
        internal static string GetErrorCodeMessage(int code)
        {
            switch (code)
            {
                case 0x10000000: return "The reply carries no integrity header.";
                case 0x10000005: return "The reply's integrity check failed.";
                default: return "Error " + code.ToString("X8") + ".";
            }
        }
    }
}
