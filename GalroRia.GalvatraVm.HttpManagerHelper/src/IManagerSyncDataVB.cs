/*
 * COM contract for a sync manager that a host configures with registration ID, credentials, data
 * path, version and log file, then drives with Start, Stop or ForceStart. EnableTLS12Support is
 * write-only. Progress, errors and credential requests reach the host through the IDispatch
 * ManagerSyncEvents interface.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [Guid("32C9546D-92B7-4BD8-B898-8B8B3571106F")]
    public interface IManagerSyncDataVB
    {
        string RegistrationId { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string AppDataPath { get; set; }
        string AppVersion { get; set; }
        string LogFileName { get; set; }
        DateTime UtcNow { get; }
        bool EnableTLS12Support { set; }
        void Start();
        void Stop();
        void ForceStart();
        void AddLocalAction(string Code, string Action);
        void FlushLogErrors();
    }

    /// <summary>
    /// Events that manager sync raises
    /// </summary>
    [Guid("7DBA4836-D1DC-4529-9B1E-4B10EFAB42D5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ManagerSyncEvents
    {
        void OnSyncStop(bool hasError, string param = null);
        /// <summary>
        /// Credentials is passed by ref, so the host's handler can write new credentials back to
        /// the raiser; rowsReadyToSend defaults to 0.
        /// </summary>
        void OnNewCredentialsRequest(ref string Credentials, int rowsReadyToSend = 0);
        void OnLicenseCodeChanged(bool hasError, string param = null);
        /// <summary>
        /// When the raiser omits them, param defaults to null and rowsReceived to 0.
        /// </summary>
        void OnSyncComplete(bool hasError, GalroRia.GalvatraVm.DatabaseHelpers.LabelPicturesStatistics ReceivedLabelPicStatisticsObj, string param = null, int rowsReceived = 0);
        void OnNewUpdate(bool hasError, string param = null);
        void OnImageSyncCompleted(bool hasError, string param = null);
        void OnSyncError(string ErrorMessage);
        void OnInternetConnectionChanged(bool hasError, string param = null);
    }//ManagerSyncEvents
}
