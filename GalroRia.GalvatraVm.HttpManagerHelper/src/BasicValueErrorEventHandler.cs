namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Error encountered during sync operations
    /// </summary>
    /// <param name="ResponseValue">returned value</param>
    /// <param name="ErrorMessage">returned error, empty if none</param>
    public delegate void BasicValueErrorEventHandler(string ResponseValue, string ErrorMessage);
    /// <summary>
    /// Signals the tool is ready to do something with the labels
    /// </summary>
    /// <param name="hasError">true or false</param>
    /// <param name="rowsReceived">number of rows</param>
    /// <param name="param"> add parameter</param>
    /// <param name="ReceivedLabelPicStatisticsObj">pic stats objects</param>
    public delegate void EventManagerSyncCompleteVB(bool hasError, GalroRia.GalvatraVm.DatabaseHelpers.LabelPicturesStatistics ReceivedLabelPicStatisticsObj, string param = null, int rowsReceived = 0);

    /// <summary>
    /// Sync Error
    /// </summary>
    /// <param name="ErrorMessage">errormsg</param>
    public delegate void EventManagerSyncError(string ErrorMessage);
    /// <summary>
    /// to force app to quit
    /// </summary>
    /// <param name="hasError">false</param>
    /// <param name="param">string param</param>
    public delegate void EventManagerSyncDataVB(bool hasError, string param = null);
    /// <summary>
    /// Event Return Manager Sync Data VB
    /// </summary>
    /// <param name="Credentials">credentails</param>
    /// <param name="rowsReadyToSend">number of rows</param>
    public delegate void EventReturnManagerSyncDataVB(ref string Credentials, int rowsReadyToSend = 0);
}
