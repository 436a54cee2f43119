using System;
using System.Security.Cryptography;
using System.Text;

namespace Imps.Client.Core.P2P.ICE
{
    public static class CryptoHelper
    {
        /// <summary>
        /// 数据的 MD5，32位大写十六进制字符串
        /// </summary>
        public static string GetMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(data));
            }
        }

        internal static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
