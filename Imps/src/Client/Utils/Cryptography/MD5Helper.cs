using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Imps.Client.Utils.Cryptography
{
    public static class MD5Helper
    {
        /// <summary>
        /// The MD5 of the file's content as 32 upper-case hex characters.
        /// </summary>
        public static string GetFileMD5(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(fs);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
