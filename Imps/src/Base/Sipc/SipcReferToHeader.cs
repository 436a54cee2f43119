namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the Refer-To Header.
	/// </summary>
	public class SipcReferToHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcReferToHeader() : base("RT") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="uri"></param>
		public SipcReferToHeader(string uri) : base("RT", uri) { }
	}
}
