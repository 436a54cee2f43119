namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the Unsupported Header.
	/// </summary>
	public class SipcUnsupportedHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcUnsupportedHeader() : base("UK") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcUnsupportedHeader(string value) : base("UK", value) { }
	}
}
