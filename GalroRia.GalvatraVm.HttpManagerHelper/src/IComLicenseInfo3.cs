using System;
using System.Runtime.InteropServices;
namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Collection of licence entries that COM callers fill and read one at a time.
    /// </summary>
    [Guid("ADE93E33-9A6B-4B06-87F5-0D717028394D")]
    public interface IComLicenseInfo3
    {
        /// <summary>
        /// Returned by value, so changing the result does not change the stored entry; use
        /// SetLicenseInfoObject for that.
        /// </summary>
        LicenseInfo2 this[short index] { get; }
        /// <summary>
        /// Filled by CompleteLicensesAddition.
        /// </summary>
        string DeviceSerialNumbers { get; }
        /// <summary>
        /// Short, so at most 32767 licences are reachable through the indexer.
        /// </summary>
        short Count { get; }
        /// <summary>
        /// Passed by ref so older clients marshal the struct by reference.
        /// </summary>
        void SetLicenseInfoObject(short index, ref LicenseInfo2 LicenseObj);
        /// <summary>
        /// Appends one entry; call CompleteLicensesAddition once all entries have been added.
        /// </summary>
        void AddLicenseInfoObject(ref LicenseInfo2 LicenseObj);
        /// <summary>
        /// Closes the batch and records the serial numbers that go with these licences.
        /// </summary>
        void CompleteLicensesAddition(string deviceSerialNumbers);
    }

    /// <summary>
    /// Structure to return license info and status to calling applications
    /// </summary>
    public struct LicenseInfo2
    {
        /// <summary>
        /// The TypeID of the license
        /// </summary>
        public Int16 LicenseTypeID;
        /// <summary>
        /// the license's expiration data
        /// </summary>
        public DateTime LicenseExpDate;
        /// <summary>
        /// Status code of the license
        /// </summary>
        public Int16 LicenseStatus;
        /// <summary>
        /// Error message
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string ErrMsg;
    }

    /// <summary>
    /// Structure to return license info and status to calling applications
    /// </summary>
    public struct LicenseInfo3
    {
        /// <summary>
        /// contains license info
        /// </summary>
        public LicenseInfo2[] Licenses;
        /// <summary>
        /// contains device serial numbers
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string DeviceSerialNumbers;
    }

    /// <summary>
    /// A delegate to signal the form or the service the license info and status is ready
    /// </summary>
    /// <param name="AccountLicenses"></param>
    public delegate void LicenseInfoReadyEventHandler(ComLicenseInfo3 AccountLicenses);
}
