namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the MessageID Header.
	/// </summary>
	public class SipcMessageIDHeader : SipcHeader
	{
        /// <summary>
        /// No Parameter
        /// </summary>
        public SipcMessageIDHeader()
            : base("XI")
        {
        }

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="value">The header value.</param>
        public SipcMessageIDHeader(string value)
            : base("XI", value)
        {
        }

	}
}
