namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the RosterMangaer Header.
	/// </summary>
	public class SipcRosterManagerHeader : SipcHeader
	{
		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcRosterManagerHeader() : base("RM") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="uri"></param>
		public SipcRosterManagerHeader(string uri) : base("RM", uri) { }
	}
}
