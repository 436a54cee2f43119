namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the Supported Header.
	/// </summary>
	public class SipcSupportedHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcSupportedHeader() : base("K") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcSupportedHeader(string value) : base("K", value) { }
	}
}
