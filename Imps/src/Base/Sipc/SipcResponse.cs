using System;

namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents an response Sip-C message.
	/// </summary>
	public class SipcResponse : SipcMessage
	{
		#region Fields
		private string _reasonPhrase = string.Empty;
		/// <summary>
		/// StatusCode stays 0 until it is set.
		/// </summary>
		private int _statusCode = 0;
		#endregion

		#region Properties
		/// <summary>
		/// Get or set the response status code.
		/// </summary>
		public int StatusCode
		{
			get { return _statusCode; }
			set { _statusCode = value; }
		}

		/// <summary>
		/// Get or set the reason phrease.
		/// </summary>
		public string ReasonPhrase
		{
			get { return _reasonPhrase; }
			set { _reasonPhrase = value == null ? string.Empty : value.Trim(); }
		}

		/// <summary>
		/// Get the request method.
		/// </summary>
		public string Method
		{
			get
			{
				// The method is taken from the CSeq header and is empty when that header is
				// absent.
				SipcCSeqHeader header = CSeq;
				if (header != null)
				{
					return header.Method;
				}
				return string.Empty;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcResponse() { }
		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="statusCode"></param>
		/// <param name="reasonPhrease"></param>
		public SipcResponse(int statusCode, string reasonPhrease)
		{
			StatusCode = statusCode;
			ReasonPhrase = reasonPhrease;
		}

		/// <summary>
		/// Create an instance from a request message.
		/// </summary>
		/// <param name="statusCode"></param>
		/// <param name="reasonPhrease"></param>
		/// <param name="req"></param>
		public SipcResponse(int statusCode, string reasonPhrease, SipcRequest req)
		{
			StatusCode = statusCode;
			ReasonPhrase = reasonPhrease;
			// Call-ID and CSeq are copied from the request so the response carries the same
			// values. req must not be null.
			Headers.Add(req.CallId);
			Headers.Add(req.CSeq);
		}
		#endregion

		protected override string GetFirstLine()
		{
			// Status 200 and phrase OK give "SIP-C/2.0 200 OK".
			return string.Format("SIP-C/2.0 {0} {1}", _statusCode, _reasonPhrase);
		}
	}
}
