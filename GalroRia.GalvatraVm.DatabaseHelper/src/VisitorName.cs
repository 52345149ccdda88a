/*
 * Holds a visitor's name split into prefix, first, middle, last and suffix, each marshaled as a
 * BSTR. ILabels.ParseVisitorName and IPreloadedList.GetPreloadedVisitorName both return this
 * struct.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public struct VisitorName
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Prefix;

        [MarshalAs(UnmanagedType.BStr)]
        public string FirstName;

        [MarshalAs(UnmanagedType.BStr)]
        public string MiddleName;

        [MarshalAs(UnmanagedType.BStr)]
        public string LastName;

        [MarshalAs(UnmanagedType.BStr)]
        public string Suffix;
    }
}
