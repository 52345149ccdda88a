/*
 * Wraps an array of AccountInfoData for COM clients. Internal code assigns the array through
 * Accounts and sets Count separately, and COM callers then read items through the short indexer.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B9892F96-903B-4351-8CA3-E6D5E4F33CC4")]
    public class ComAccountInfoData : IComAccountInfoData
    {
        //field
        private AccountInfoData[] __accounts;
        /// <summary>
        /// Not derived from the array: it stays 0 until set, and nothing checks it against
        /// __accounts.Length.
        /// </summary>
        private short __count = 0;
        private List<LicenseInfo2> __licenses;

        //constructor
        public ComAccountInfoData()
        {
            __count = 0;
        }

        //properties
        public AccountInfoData this[short index]
        {
            get
            {
                // Throws NullReferenceException if Accounts was never assigned, and
                // IndexOutOfRangeException for an index outside the array.
                return __accounts[index];
            }
        }

        internal AccountInfoData[] Accounts
        {
            get { return __accounts; }
            set { __accounts = value; }
        }

        public short Count
        {
            get { return __count; }
            set { __count = value; }
        }
    }
}
