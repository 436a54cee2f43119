namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represnets the To Header.
	/// </summary>
	public class SipcToHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcToHeader() : base("T") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcToHeader(string value) : base("T", value) { }
	}
}
