namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represnets the From Header.
	/// </summary>
	public class SipcFromHeader : SipcHeader
	{
		/// <summary>
		/// Represents the epid parameter name.
		/// </summary>
		public const string EpidParamName = "epid";

		/// <summary>
		/// Get the value of epid parameter.
		/// </summary>
		public string Epid
		{
			get
			{
				// The value keeps its parameters (see Parse), so epid is split out of it here. A
				// missing epid parameter yields an empty string, never null, so callers need no
				// null check.
				SipcParameter epidParam = new SipcHeader(Name, Value)[EpidParamName];
				if (epidParam != null)
				{
					return epidParam.Value;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcFromHeader() : base("F") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcFromHeader(string value) : base("F", value) { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="epid"></param>
		public SipcFromHeader(string uri, string epid)
			: base("F", string.Format("{0};epid={1}", uri, epid))
		{
		}

		/// <summary>
		/// Parse the header value to get header information.
		/// </summary>
		/// <param name="value"></param>
		public override void Parse(string value)
		{
			// The raw text is stored whole, since callers compare it with contact uris that carry
			// their own parameters; Epid splits its parameter out when read.
			Value = value;
		}
	}
}
