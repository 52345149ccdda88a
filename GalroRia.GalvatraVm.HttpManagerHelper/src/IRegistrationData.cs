/*
 * COM contract, fixed by its GUID, describing one registration: identifiers, location, license
 * code, school number, type, creation date, upgrade token and app version, all read-write.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [Guid("F3471F8E-BB1F-4A6B-B27B-230AE146A394")]
    public interface IRegistrationData
    {
        string RegistrationID { get; set; }
        string MachineID { get; set; }
        string LocationName { get; set; }
        string LicenseCode { get; set; }
        int SchoolNumber { get; set; }
        int RegistrationType { get; set; }
        DateTime CreationDate { get; set; }
        string AdditionalRegistID { get; set; }
        string UpgradeToken { get; set; }
        string AppVersion { get; set; }
    }
}
