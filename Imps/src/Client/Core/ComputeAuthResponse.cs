using System;
using System.Security.Cryptography;
using System.Text;

namespace Imps.Client.Core
{
    /// <summary>
    /// 计算 SipC 注册（R）第二步的摘要应答。
    /// <para>
    /// H is SHA1 for "SHA1-sess" (sha1Sess true) and MD5 for "MD5-sess" (sha1Sess false);
    /// hex is upper case (<see cref="BinaryToHex"/>), ':' is the ASCII colon, strings are UTF-8.
    /// </para>
    /// <list type="number">
    /// <item>key = H(sid ":" domain ":" ‖ HexToBinary(password)) when sha1Sess, where password is the
    /// stored hash hex(salt4 ‖ SHA1(salt4 ‖ SHA1(pwd))); key = H(sid ":" domain ":" password) otherwise,
    /// where password is the plain text.</item>
    /// <item>ha1 = hex(H(key ‖ ":" nonce ":" cnonce))</item>
    /// <item>ha2 = hex(H("REGISTER:" sid))</item>
    /// <item>response = hex(H(ha1 ":" nonce ":" ha2))</item>
    /// </list>
    /// sid is the F value of the request, nonce the W header's nonce, cnonce the value sent in the A
    /// header (32 upper-case hex chars, fixed per instance).
    /// </summary>
    public class ComputeAuthResponse
    {
        private string _sid;
        private string _password;
        private string _domain;
        private string _nonce;
        private bool _sha1Sess;
        private string _cnonce;

        public ComputeAuthResponse(string sid, string password, string domain, string nonce, bool sha1Sess)
        {
            _sid = sid ?? string.Empty;
            _password = password ?? string.Empty;
            _domain = domain ?? string.Empty;
            _nonce = nonce ?? string.Empty;
            _sha1Sess = sha1Sess;
        }

        /// <summary>
        /// 客户端随机数，同一实例多次调用返回同一值。
        /// </summary>
        public string GetCNonce()
        {
            if (_cnonce == null)
            {
                byte[] b = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(b);
                }
                _cnonce = BinaryToHex(b);
            }
            return _cnonce;
        }

        public string ComputeResponse()
        {
            using (HashAlgorithm h = _sha1Sess ? (HashAlgorithm)SHA1.Create() : MD5.Create())
            {
                byte[] prefix = Encoding.UTF8.GetBytes(_sid + ":" + _domain + ":");
                byte[] secret = _sha1Sess ? HexToBinary(_password) : Encoding.UTF8.GetBytes(_password);
                byte[] key = h.ComputeHash(Concat(prefix, secret));
                string ha1 = BinaryToHex(h.ComputeHash(Concat(key, Encoding.UTF8.GetBytes(":" + _nonce + ":" + GetCNonce()))));
                string ha2 = BinaryToHex(h.ComputeHash(Encoding.UTF8.GetBytes("REGISTER:" + _sid)));
                return BinaryToHex(h.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ":" + _nonce + ":" + ha2)));
            }
        }

        public static string BinaryToHex(byte[] binary)
        {
            StringBuilder sb = new StringBuilder(binary.Length * 2);
            foreach (byte b in binary)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 十六进制字符串（大小写均可）转为字节数组；长度为奇数或含非十六进制字符时抛出 FormatException。
        /// </summary>
        public static byte[] HexToBinary(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("hex string of odd length");
            }
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return b;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, r, 0, a.Length);
            Buffer.BlockCopy(b, 0, r, a.Length, b.Length);
            return r;
        }
    }
}
