using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Structure containing a location entry for the Locations list in main form
    /// </summary>
    public struct LocationInfo
    {
        /// <summary>
        /// Location's name
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string LocationName;
        /// <summary>
        /// Installaion ID
        /// </summary>
        public int InstallationID;
    }
}
