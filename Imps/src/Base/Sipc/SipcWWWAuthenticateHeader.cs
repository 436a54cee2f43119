using System;

namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the WWW-Authenticate Header.
	/// </summary>
	public class SipcWWWAuthenticateHeader : SipcHeader
	{
		private string _method = string.Empty;
		private string _algorithm = string.Empty;
		private string _nonce = string.Empty;

	    /// <summary>
	    /// Get or set Authentication method used.
	    /// </summary>
	    /// <value>
	    /// 	Authentication method used. e.g. DIGEST-MD5.
	    /// </value>
	    public string Method {
	        get {
	            return _method;
	        }
            set {
                _method = value == null ? string.Empty : value.Trim();
            }
	    }

		/// <summary>
		/// Get of set algorithm to encrypt authentication data.
		/// </summary>
		/// <value>
		/// 	The algorithm. e.g. MD5.
		/// </value>
		public string Algorithm
		{
			get { return _algorithm; }
			set { _algorithm = value == null ? string.Empty : value.Trim(); }
		}

        /// <summary>
        /// Get Set the Server nonce used by sha1-hmac auth.
        /// </summary>
        public string Nonce
        {
            get
            {
                return _nonce;
            }
            set
            {
                // Unlike Method and Algorithm, the nonce is kept exactly as given, without
                // trimming.
                _nonce = value == null ? string.Empty : value;
            }
        }
        
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcWWWAuthenticateHeader() : base("W") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcWWWAuthenticateHeader(string value) : base("W", value) { }

		/// <summary>
		/// Parse the header value to get header information.
		/// </summary>
		/// <param name="value"></param>
		public override void Parse(string value)
		{
			Value = value;
			// The method is the text before the first space. With no space, only Value changes,
			// and method, algorithm and nonce keep their earlier values.
			int pos = value.IndexOf(" ");
			if (pos < 0)
			{
				return;
			}
			this._method = value.Substring(0, pos).Trim();
			// For 'DIGEST-MD5 algorithm="MD5",nonce="abc"' this gives method DIGEST-MD5, algorithm
			// MD5 and nonce abc.
			string[] paras = value.Substring(pos + 1).Split(new char[] { ',' });
			foreach (string pv in paras)
			{
				string[] arr = pv.Trim().Split(new char[] { '=' }, 2);
				// Keys match case-insensitively. Unknown keys and entries without '=' are ignored.
				if (arr.Length > 1)
				{
					switch (arr[0].ToLower())
					{
						case "algorithm":
							this._algorithm = arr[1].Trim().Trim(new char[] { '"' });
							break;
						case "nonce":
							this._nonce = arr[1].Trim().Trim(new char[] { '"' });
							break;
					}
				}
			}
		}

		public override string ToString()
		{
			// Algorithm and nonce are always written in quotes, even when empty.
			return string.Format("{0}: {1} algorithm=\"{2}\",nonce=\"{3}\"",
                "W", this._method, this._algorithm, this._nonce);
		}
	}
}
