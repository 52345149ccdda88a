// Stand-in for the hashing part of the maker's GalroRia.Cryptography library: SHA-256, MD5 and
// CRC-32 from System.Security.Cryptography and the CRC-32 polynomial, as hex text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalroRia.Cryptography
{
    public class SHA256NETHash
    {
        /// <summary>The SHA-256 of the salt followed by the text, as hex.</summary>
        public string GetStringHash(string text, string salt)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + text)));
        }

        public string GetStringMD5Hash(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }

    public class CRC32 : IDisposable
    {
        /// <summary>The CRC-32 of the text's UTF-8 bytes, as hex without leading zeros.</summary>
        public string GetHashedString(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (~crc).ToString("X");
        }

        public void Dispose() { }
    }
}
