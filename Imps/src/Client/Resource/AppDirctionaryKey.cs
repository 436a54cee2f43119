/*
 * Gathers string constants whose values equal their own names, used as keys so that every caller
 * shares one spelling for each entry.
 */
namespace Imps.Client.Resource
{
	/// <summary>
	/// Because these are const, their values are copied into calling code at compile time, so
	/// changing one requires rebuilding its callers.
	/// </summary>
	public class AppDirctionaryKey
	{
		public const string BizName="BizName";
        public const string CarrierPortal = "CarrierPortal";
		public const string ExServiceEnglishName = "ExServiceEnglishName";
		public const string ExServiceLocalName = "ExServiceLocalName";
        public const string FullEnglishName = "FullEnglishName";
        public const string FullLocalName = "FullLocalName";
		public const string MatchServiceLocalName = "MatchServiceLocalName";
        public const string OtherServiceLocalName = "OtherServiceLocalName";
        public const string PcClientName = "PcClientName";
        public const string ShareContentFolderName = "ShareContentFolderName";
        public const string ShortEnglishName = "ShortEnglishName";
        public const string ShortLocalName = "ShortLocalName";
		public const string SidLocalName="SidLocalName";
	}
}
