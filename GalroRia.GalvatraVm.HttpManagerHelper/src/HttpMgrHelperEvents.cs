using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Exposed IHttpMgrHelperEvents
    /// </summary>
    [Guid("C86BE00E-9C4D-49CD-B497-35695CB98CDE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HttpMgrHelperEvents
    {
        /// <summary>
        /// Client Registration Complete
        /// </summary>
        /// <param name="RegistrationID">regId</param>
        /// <param name="ErrorMessage">error</param>
        void OnClientRegistrationComplete(string RegistrationID, string ErrorMessage);
        /// <summary>
        /// Galvatra Vm app installation info event
        /// </summary>
        /// <param name="AccountInfo">acc inof</param>
        void OnGalvatraVmAppInstallationInfoReady(ComAccountInfoData AccountInfo);
        /// <summary>
        /// The license info 
        /// </summary>
        /// <param name="AccountLicenses">lic info</param>
        void OnLicenseInfoReady(ComLicenseInfo3 AccountLicenses);
    }
}
