/*
 * Pairs a query string with an action string, both marshaled as COM BSTRs so the struct can cross
 * the COM boundary.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public struct SqlCEParam
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string QueryString;

        [MarshalAs(UnmanagedType.BStr)]
        public string Action;
    }
}
