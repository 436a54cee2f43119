/*
 * Models the authorization header named "A". It either builds its value from a method, algorithm,
 * response, client nonce and optional salt, or parses received text to recover the method,
 * response and cnonce. The string constructor goes through the base constructor, which calls this
 * Parse override. The four-argument constructor delegates to the five-argument one with a null
 * salt.
 */
namespace Imps.Base.Sipc
{
    public class SipcAuthorizationHeader : SipcHeader
    {
        /// <summary>
        /// Field initializers run before the base constructor, so these are already empty strings
        /// when the base constructor invokes Parse.
        /// </summary>
        private string _method = string.Empty;
        private string _algorithm = string.Empty;
        private string _response = string.Empty;
        private string _cNonce = string.Empty;

        /// <summary>
        /// 请求方法
        /// </summary>
        public string Method
        {
            get { return _method; }
            set { _method = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// 加密算法
        /// </summary>
        public string Algorithm
        {
            get { return _algorithm; }
            set { _algorithm = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// 响应
        /// </summary>
        public string Response
        {
            get { return _response; }
            set { _response = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// 现实数（随机数）
        /// </summary>
        public string CNonce
        {
            get { return _cNonce; }
            set { _cNonce = value == null ? string.Empty : value; }
        }

        public SipcAuthorizationHeader()
            : base("A")
        {
        }

        public SipcAuthorizationHeader(string value)
            : base("A", value)
        {
        }

        public SipcAuthorizationHeader(string method, string algorithm, string response, string cnonce)
            : this(method, algorithm, response, cnonce, null)
        {
        }

        /// <summary>
        /// Stores the arguments directly and bypasses the trimming setters, then composes Value.
        /// For example, ("Digest", "SHA1", "ab", "cn", "s1") gives Digest
        /// algorithm="SHA1",response="ab",cnonce="cn",salt="s1". A null or empty salt leaves the
        /// salt item out.
        /// </summary>
        public SipcAuthorizationHeader(string method, string algorithm, string response, string cnonce, string salt)
            : base("A")
        {
            _method = method;
            _response = response;
            _cNonce = cnonce;
            _algorithm = algorithm;

            Value = string.Format("{0} algorithm=\"{1}\",response=\"{2}\",cnonce=\"{3}\"", method, algorithm, response, cnonce);
            if (!string.IsNullOrEmpty(salt))
            {
                Value += ",salt=\"" + salt + "\"";
            }
        }

        /// <summary>
        /// Keeps the whole trimmed text in Value and does not call the base Parse, so Parameters
        /// stays empty. Text without a space changes nothing beyond Value. Otherwise, fields absent
        /// from the text keep their earlier contents.
        /// </summary>
        public override void Parse(string value)
        {
            this.Value = value;
            int p = value.IndexOf(" ");
            if (p < 0)
            {
                return;
            }
            _method = value.Substring(0, p).Trim();
            // Items are split on commas, so values must not contain a comma. Only response and
            // cnonce are read, with keys compared after lower-casing; other keys are ignored.
            string[] parts = value.Substring(p + 1).Split(',');
            foreach (string part in parts)
            {
                // Splitting at the first '=' only, so values containing '=' stay whole.
                string[] elements = part.Trim().Split(new char[] { '=' }, 2);
                if (elements.Length <= 1)
                {
                    continue;
                }
                if (elements[0].ToLower() == "response")
                {
                    _response = elements[1].Trim().Trim(new char[] { '"' });
                }
                else if (elements[0].ToLower() == "cnonce")
                {
                    _cNonce = elements[1].Trim().Trim(new char[] { '"' });
                }
            }
        }

        /// <summary>
        /// Prints Name and the stored Value, e.g. "A: Digest algorithm=...", without the base
        /// class's parameter list.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, Value);
        }
    }
}
