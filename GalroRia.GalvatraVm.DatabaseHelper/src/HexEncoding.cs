using System;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public static class HexEncoding
    {
        /// <summary>The bytes that a string of hex digit pairs spells.</summary>
        public static byte[] GetBytes(string HexString)
        {
            return Convert.FromHexString(HexString);
        }
    }
}
