using System;
using System.Runtime.InteropServices;
namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// Indexed read-only view of account fields for COM callers.
    /// </summary>
    [Guid("0F8A95DB-12C3-4571-BC12-18DE98E024BD")]
    public interface IComAccountInfoData
    {
        /// <summary>
        /// A short index keeps the COM signature compatible with 16-bit integers in older clients.
        /// </summary>
        AccountInfoData this[short index] { get; }
        /// <summary>
        /// Also short, so at most 32767 entries can be addressed.
        /// </summary>
        short Count { get; }
    }
    /// <summary>
    /// A structure used to transfer account information values
    /// </summary>
    public struct AccountInfoData
    {
        /// <summary>
        /// A string describing the account information field
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        /// <summary>
        /// The value of the account information field
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Value;
    }

    /// <summary>
    /// A delegate to signal the form or the service the account information is ready
    /// </summary>
    /// <param name="AccountInfo"></param>
    public delegate void GalvatraVmAccountInfoReadyEventHandler(ComAccountInfoData AccountInfo);
}
