namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the Source Header.
	/// </summary>
	public class SipcSourceHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcSourceHeader() : base("SO") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcSourceHeader(string value) : base("SO", value) { }
	}
}
