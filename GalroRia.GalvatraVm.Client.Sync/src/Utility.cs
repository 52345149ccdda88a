using System;
using System.IO;
using System.Net.Http;
using GalroRia.Cryptography;

namespace GalroRia.GalvatraVm.Client.Sync
{
    public static class Utility
    {
        private static readonly HttpClient Probe = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>The installation's ID: the CRC-32 of the registration ID without '#', as 8 hex digits.</summary>
        public static string GetStringID(string registrationId)
        {
            using (CRC32 crc = new CRC32())
                return crc.GetHashedString(registrationId.Replace("#", string.Empty)).PadLeft(8, '0');
        }

        /// <summary>
        /// The storage key and secret, decrypted from the stored credential shards with a password
        /// salted from the database user and name, and the installation's ID.
        /// </summary>
        public static string[] GetAcctAccess(string encryptedShards, string dbName, string dbUser, string registrationId)
        {
            TimeSpan ts = new DateTime(2001, 1, 1) - new DateTime(1950, 1, 1);
            string password = new SHA256NETHash().GetStringHash(Convert.ToInt32(ts.TotalSeconds).ToString(), dbUser + dbName);
            return new RijndaelNetCrypto().DecryptStringWithPassword(encryptedShards, password, GetStringID(registrationId), true).Split(',');
        }

        /// <summary>The application's download folder, with a trailing separator.</summary>
        public static string GetTempFolder(int appId)
        {
            string folder = Path.Combine(Path.GetTempPath(), "GalvatraVm", appId.ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Whether the address answers at all.</summary>
        public static bool HasInternetConnection(string uri)
        {
            try
            {
                using (HttpResponseMessage response = Probe.Send(new HttpRequestMessage(HttpMethod.Get, uri)))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
