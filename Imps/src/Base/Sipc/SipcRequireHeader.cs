namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represnets the Require Header.
	/// </summary>
	public class SipcRequireHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcRequireHeader() : base("RQ") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value"></param>
		public SipcRequireHeader(string value) : base("RQ", value) { }
	}
}
