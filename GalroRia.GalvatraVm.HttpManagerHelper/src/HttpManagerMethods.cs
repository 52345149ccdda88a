/*
 * Names the HTTP manager's operations and events, from registration and license queries to sync
 * start, stop, errors and notifications, each with a fixed integer value and None as zero.
 */
namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    internal enum HttpManagerMethods
    {
        None = 0,
        LogFileName = 1,
        GetRegistrationToken = 2,
        GetLocationsInfoToReplace = 3,
        GetRegisteredDataBase = 4,
        GetAppInstallationInfo = 5,
        RegisterManager = 6,
        GetLicenseInfo = 7,
        GetTrialRegistrationToken = 8,
        ManagerSyncDataVBStart = 9,
        OnNewUpdateEvent = 10,
        ManagerSyncDataVBOnError = 11,
        OnInternetConnectionChanged = 12,
        OnNewCredentailsRequest = 13,
        OnSyncCompleteEvent = 14,
        ManagerSyncDataVBStop = 15
    }
}
