// Stand-in for the maker's GalroRia.Cryptography library, which is not available: AES with a key and IV
// derived from a password and a salt (PBKDF2, SHA-256). Self-consistent; the cloud stand-in uses it too.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalroRia.Cryptography
{
    public class RijndaelNetCrypto
    {
        static Aes Create(string password, string salt)
        {
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt ?? "");
            if (saltBytes.Length < 8)
                Array.Resize(ref saltBytes, 8);
            byte[] keyAndIV = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? ""), saltBytes, 1000, HashAlgorithmName.SHA256, 48);
            Aes aes = Aes.Create();
            aes.Key = keyAndIV[..32];
            aes.IV = keyAndIV[32..];
            return aes;
        }

        public byte[] EncryptBytesWithPassword(byte[] data, string password, string salt)
        {
            using (Aes aes = Create(password, salt))
                return aes.EncryptCbc(data, aes.IV);
        }

        /// <summary>Decrypts base64 text that EncryptStringWithPassword made with the same password and salt.</summary>
        public string DecryptStringWithPassword(string data, string password, string salt, bool utf8)
        {
            using (Aes aes = Create(password, salt))
                return Text(utf8).GetString(aes.DecryptCbc(Convert.FromBase64String(data), aes.IV));
        }

        public string EncryptStringWithPassword(string text, string password, string salt, bool utf8)
        {
            return Convert.ToBase64String(EncryptBytesWithPassword(Text(utf8).GetBytes(text), password, salt));
        }

        static Encoding Text(bool utf8)
        {
            return utf8 ? Encoding.UTF8 : Encoding.Unicode;
        }
    }
}
