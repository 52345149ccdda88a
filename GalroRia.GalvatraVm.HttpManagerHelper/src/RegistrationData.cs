/*
 * Holds registration values for COM clients. It has no logic, so each property simply stores
 * whatever the caller assigns.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Contains Registration information
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("634D9FE4-E419-403B-96F7-98E72DE4BC5D")]
    public class RegistrationData : IRegistrationData
    {
        public string RegistrationID { get; set; }
        public string MachineID { get; set; }
        public string LocationName { get; set; }
        public string LicenseCode { get; set; }
        public int SchoolNumber { get; set; }
        public int RegistrationType { get; set; }
        /// <summary>
        /// Keeps DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string AdditionalRegistID { get; set; }
        public string UpgradeToken { get; set; }
        public string AppVersion { get; set; }
    }
}
