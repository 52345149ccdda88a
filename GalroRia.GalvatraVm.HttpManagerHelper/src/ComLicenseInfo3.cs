using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Contains License information
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1924DA19-961A-43E5-81B1-F8E62CAFE5C6")]
    public class ComLicenseInfo3 : IComLicenseInfo3
    {
        /// <summary>
        /// License Information collection. indexed by short
        /// </summary>
        private LicenseInfo2[] licenseInfoObj;

        /// <summary>
        /// Device serial numbers splitted with comma if number of licensed device more than one.
        /// </summary>
        private string devicesSerialNumbers;

        /// <summary>
        /// Total number of license object exists in this class.
        /// </summary>
        private short count;
        /// <summary>
        /// Staging list filled by AddLicenseInfoObject. The indexer reads only the array built by
        /// CompleteLicensesAddition, so added entries are not visible until that call.
        /// </summary>
        private List<LicenseInfo2> licenseInfoTempList;

        public ComLicenseInfo3()
        {
            count = 0;
            devicesSerialNumbers = null;
        }

        #region Public Read-Only Properties

        /// <summary>
        /// Appointer to LicenseInfo object according to the index.
        /// </summary>
        public LicenseInfo2 this[short index] => licenseInfoObj[index];

        #endregion
        #region Methods

        #region Public methods

        /// <summary>
        /// An index outside the array, or an array not yet built, is ignored silently. The four
        /// fields are copied into the existing entry.
        /// </summary>
        public void SetLicenseInfoObject(short index, ref LicenseInfo2 LicenseObj)
        {
            try
            {
                licenseInfoObj[index].ErrMsg = LicenseObj.ErrMsg;
                licenseInfoObj[index].LicenseExpDate = LicenseObj.LicenseExpDate;
                licenseInfoObj[index].LicenseStatus = LicenseObj.LicenseStatus;
                licenseInfoObj[index].LicenseTypeID = LicenseObj.LicenseTypeID;
            }
            catch { }
        }

        public void AddLicenseInfoObject(ref LicenseInfo2 LicenseObj)
        {
            // A new batch starts whenever Count is 0. A caller that resets Count to 0 through its
            // public setter therefore starts a fresh list.
            if (count == 0)
            {
                licenseInfoTempList = new List<LicenseInfo2>();
            }
            // The four fields are copied into a new entry rather than storing the caller's object.
            licenseInfoTempList.Add(new LicenseInfo2
            {
                ErrMsg = LicenseObj.ErrMsg,
                LicenseExpDate = LicenseObj.LicenseExpDate,
                LicenseStatus = LicenseObj.LicenseStatus,
                LicenseTypeID = LicenseObj.LicenseTypeID
            });
            count++;
        }

        /// <summary>
        ///  Indicates complete sequence of AddLicenseInfoObject call to optimize the inserted value.
        /// </summary>
        /// <param name="deviceSerialNumbers">Delimiterd with comma serial numbers. if there's only one number or null pass it will considered as not used attribute</param>
        public void CompleteLicensesAddition(string deviceSerialNumbers)
        {
            if (licenseInfoTempList != null)
            {
                // Replaces the whole array with this batch. Count keeps its value, so it must be
                // set back to 0 before adding another batch.
                licenseInfoObj = licenseInfoTempList.ToArray();
                licenseInfoTempList = null;
            }

            // Null or empty leaves the previously stored serial numbers in place.
            if (!string.IsNullOrEmpty(deviceSerialNumbers))
            {
                devicesSerialNumbers = deviceSerialNumbers;
            }
        }
        #endregion
        #endregion

        #region properties
        internal LicenseInfo2[] LicenseInfos { get => licenseInfoObj; set => licenseInfoObj = value; }
        public string DeviceSerialNumbers { get => devicesSerialNumbers; internal set => devicesSerialNumbers = value; }
        /// <summary>
        /// Counts AddLicenseInfoObject calls since the last reset, not the length of the indexed
        /// array.
        /// </summary>
        public short Count { get => count; set => count = value; }

        #endregion
    }


}
