using System;
namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Structure used to pass information about the calling app to the web services
    /// </summary>
    public struct AppInfo
    {
        /// <summary>
        /// Calling application version
        /// </summary>
        public int AppVersion;
        /// <summary>
        /// Calling Application Type
        /// </summary>
        public string AppType;
        /// <summary>
        /// Client's IP Address
        /// </summary>
        public string LocalIPAddress;
        /// <summary>
        /// Computer's Name
        /// </summary>
        public string ComputerName;
        /// <summary>
        /// Os Friendly Name
        /// </summary>
        public string OSFriendlyName;
        /// <summary>
        /// OSVersion
        /// </summary>
        public int OSVersion;
        /// <summary>
        /// Service pack version
        /// </summary>
        public byte OSServicePackVersion;
        /// <summary>
        /// is OS 64-bit
        /// </summary>
        public bool OSIs64bit;
    }
}
