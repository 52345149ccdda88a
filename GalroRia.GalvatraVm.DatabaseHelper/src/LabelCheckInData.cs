/*
 * Value struct that SearchCheckInRecord fills through a ref parameter, with ErrMsg marshaled as a
 * COM BSTR.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public struct LabelCheckInData
    {
        public int LabelID;
        public int MilleniumDay;
        public DateTime LoginTime;
        public int LabelIDCounter;

        [MarshalAs(UnmanagedType.BStr)]
        public string ErrMsg;
    }
}
