/*
 * Holds one set of account registration values as a COM-visible object. Every property reads or
 * writes its own backing field directly, with no validation, conversion or link between fields.
 * Callers fill it through the setters and read it back through the getters, so it returns whatever
 * was last assigned.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// these members only through IAccountRegistData; the fixed Guid keeps the class ID the same
    /// across builds.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("25C68866-133C-489F-B478-9E6D94951E83")]
    public class AccountRegistData:IAccountRegistData
    {
        //fields
        private string __registrationID = null;
        /// <summary>
        /// Unassigned int fields such as this one and __districtNumber read as 0.
        /// </summary>
        private int __eRegCustID;
        private string __schoolName = null;
        private string __state = null;
        private string __zipCode = null;
        private string __emailAddress = null;
        private string __districtNumString = null;
        /// <summary>
        /// Stored apart from __districtNumString; setting one never updates the other, so callers
        /// using both must keep them in step.
        /// </summary>
        private int __districtNumber;
        private string __licenseCode = null;
        /// <summary>
        /// Until assigned, this and __activationDate hold DateTime.MinValue rather than null, so an
        /// unset date can only be spotted by comparing against that value.
        /// </summary>
        private DateTime __expirationDate;
        private bool __activated = false;
        private DateTime __activationDate;
        /// <summary>
        /// Starts at 0 and changes only through the ErrorCode setter; nothing in the class assigns
        /// it.
        /// </summary>
        private int __errorCode = 0;

        //properties
        public string RegistrationID
        {
            get { return __registrationID; }
            set { __registrationID = value; }
        }

        public int eRegCustID
        {
            get { return __eRegCustID; }
            set { __eRegCustID = value; }
        }

        public string SchoolName
        {
            get { return __schoolName; }
            set { __schoolName = value; }
        }

        public string State
        {
            get { return __state; }
            set { __state = value; }
        }

        public string ZipCode
        {
            get { return __zipCode; }
            set { __zipCode = value; }
        }

        public string EmailAddress
        {
            get { return __emailAddress; }
            set { __emailAddress = value; }
        }

        public string DistrictNumberString
        {
            get { return __districtNumString; }
            set { __districtNumString = value; }
        }

        public int DistrictNumber
        {
            get { return __districtNumber; }
            set { __districtNumber = value; }
        }

        public string DistrictLicenseCode
        {
            get { return __licenseCode; }
            set { __licenseCode = value; }
        }

        public DateTime LicenseExpirationDate
        {
            get { return __expirationDate; }
            set { __expirationDate = value; }
        }

        public bool ActivatedLicense
        {
            get { return __activated; }
            set { __activated = value; }
        }

        public DateTime ActivationDate
        {
            get { return __activationDate; }
            set { __activationDate = value; }
        }

        public int ErrorCode
        {
            get { return __errorCode; }
            set { __errorCode = value; }
        }
    }
}
