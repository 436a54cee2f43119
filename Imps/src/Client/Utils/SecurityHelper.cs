using System;
using System.Security.Cryptography;
using System.Text;

namespace Imps.Client.Utils
{
    /// <summary>
    /// Password protection: for storage on this machine (Windows data protection, current user)
    /// and for sending a new password to the server.
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Protects the text for the current Windows user; the result is Base64.
        /// </summary>
        public static string EncryptPassword(string plain)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses EncryptPassword; throws when the text was not protected by this user.
        /// </summary>
        public static string DecryptPassword(string text)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// The new password encrypted under the old one, for a password change:
        /// key = the first 16 bytes of SHA1(UTF8(sid ":" domain ":" oldPassword)); the result is
        /// the upper-case hex of a random 16-byte IV followed by AES-128-CBC (PKCS7) of
        /// UTF8(newPassword) under that key and IV.
        /// </summary>
        public static string EncryptPass(string sid, string domain, string oldPassword, string newPassword)
        {
            byte[] key = new byte[16];
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(sid + ":" + domain + ":" + oldPassword));
                Buffer.BlockCopy(hash, 0, key, 0, key.Length);
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] plain = Encoding.UTF8.GetBytes(newPassword);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                StringBuilder sb = new StringBuilder();
                foreach (byte b in aes.IV)
                {
                    sb.Append(b.ToString("X2"));
                }
                foreach (byte b in cipher)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
