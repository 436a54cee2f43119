using System;

namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents an Sip-C request message.
	/// </summary>
	public class SipcRequest : SipcMessage
	{
		#region Fields
		private string _method = string.Empty;
		private string _uri = string.Empty;
		#endregion

        #region Properties

		/// <summary>
		/// Get the method of this request, e.g. REGISTE.
		/// </summary>
		public string Method
		{
			get { return _method; }
		}

		/// <summary>
		/// Get or set the request uri.
		/// </summary>
		public string Uri
		{
			get { return _uri; }
            set { _uri = value == null ? string.Empty : value.Trim(); }
		}
        #endregion

        #region Constructors
		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="method"></param>
		public SipcRequest(string method)
		{
			// The method is fixed at construction, trimmed and uppercased. A null method throws
			// NullReferenceException.
			_method = method.Trim().ToUpper();
		}

		public SipcRequest(string method, string uri)
		{
			_method = method.Trim().ToUpper();
			Uri = uri;
		}
        #endregion


		protected override string GetFirstLine()
		{
			// Method "R" and uri "abc" give "R abc SIP-C/2.0". An empty uri leaves two spaces.
			return string.Format("{0} {1} SIP-C/2.0", _method, _uri);
		}
	}
}
