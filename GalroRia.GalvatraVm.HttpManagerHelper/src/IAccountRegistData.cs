/*
 * COM contract, identified by its GUID, for an account's registration details: school, location,
 * contact, district, license code, expiry and activation status, plus an error code. Every
 * property is read-write, so either side can fill it.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [Guid("48606DB6-5FC1-4175-9310-A9DD6A558044")]
    public interface IAccountRegistData
    {
        string RegistrationID { get; set; }

        int eRegCustID { get; set; }

        string SchoolName { get; set; }

        string State { get; set; }

        string ZipCode { get; set; }

        string EmailAddress { get; set; }

        string DistrictNumberString { get; set; }

        int DistrictNumber { get; set; }

        string DistrictLicenseCode { get; set; }

        DateTime LicenseExpirationDate { get; set; }

        bool ActivatedLicense { get; set; }

        DateTime ActivationDate { get; set; }

        int ErrorCode { get; set; }
    }
}
