namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represnets the Referred-By Header.
	/// </summary>
	public class SipcReferredByHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcReferredByHeader() : base("RB") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="uri"></param>
		public SipcReferredByHeader(string uri) : base("RB", uri) { }
	}
}
