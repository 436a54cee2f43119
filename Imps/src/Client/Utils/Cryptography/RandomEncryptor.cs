using System;
using System.Security.Cryptography;
using System.Text;

namespace Imps.Client.Utils.Cryptography
{
    /// <summary>
    /// Keeps a secret encrypted in memory under a key made at random for this instance, so only
    /// the same instance can read it back.
    /// </summary>
    public class RandomEncryptor
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public RandomEncryptor()
        {
            using (Aes aes = Aes.Create())
            {
                aes.GenerateKey();
                aes.GenerateIV();
                _key = aes.Key;
                _iv = aes.IV;
            }
        }

        /// <summary>
        /// The text encrypted (AES-CBC under this instance's key), as Base64.
        /// </summary>
        public string Encrypt(string plain)
        {
            byte[] data = Encoding.UTF8.GetBytes(plain);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform t = aes.CreateEncryptor(_key, _iv))
            {
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform t = aes.CreateDecryptor(_key, _iv))
            {
                return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
