/*
 * COM contract for the HTTP manager: settings such as base address, log file, registration ID,
 * request timeout and TLS 1.2 support, plus requests sent to a controller URI for registration,
 * tokens, databases, licenses and locations. The two token methods return strings directly; the
 * other requests return void, and GetAppInstallationInfo delivers its result through an event.
 */
using System;
using System.Runtime.InteropServices;
namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [Guid("ED11FDF0-D3EC-4631-9AA1-8139EBB6FDB0")]
    public interface IIDKHttpManager
    {
        string ApplicationDataPath { get; set; }
        string ClientBaseAddress { get; set; }
        string LogFileName { get; set; }
        /// <summary>
        /// UtcNow is read-only; license and installation requests take their own CredentialsUtcNow
        /// timestamp instead.
        /// </summary>
        DateTime UtcNow { get; }
        string RegistrationID { get; set; }
        int RequestTimeOutMilSec { get; set; }
        float StopWatchElapsedMilliSeconds { get; }
        bool EnableTLS12Support { get; set; }
        void RegisterManager(string ControllerUri, RegistrationData InstallationData, AccountRegistData AccountRegistrationData, DBDownloadData DBDownldDatObj, string UserName, string Password);
        string GetRegistrationToken(string ControllerUri);
        void GetRegisteredDataBase(string ControllerUri, int InstallationID, DBDownloadData DBDownldDatObj, string UserName, string Password);
        void GetLicenseInfo(string ControllerUri, int AppVersion, string UserName, string Password, DateTime CredentialsUtcNow);
        string GetTrialRegitrationToken(string ControllerUri, int InstallationID, string UserName, string Password);
        /// <summary>
        /// LocationsInfo is passed by ref, so the implementation can replace the caller's array,
        /// not just its elements.
        /// </summary>
        void GetLocationsInfoToReplace(string ControllerUri, string LicenseCode, int SchoolNumber, ref LocationInfo[] LocationsInfo, string UserName, string Password);
        void CancelRequest();
        string GetOSFriendlyName();
        void ExecuteCommand(int Command);
        void StopWatchStart();
        void FlushLogErrors();
        /// <summary>
        /// Result arrives through OnGalvatraVmAppInstallationInfoReady.
        /// </summary>
        void GetAppInstallationInfo(string ControllerUri, int InstallationID, string UserName, string Password, DateTime CredentialsUtcNow);
    }
}
