namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents the Expires Header.
	/// </summary>
	public class SipcExpiresHeader : SipcHeader
	{
		private int _seconds;

		/// <summary>
		/// Get or set the value in seconds.
		/// </summary>
		public int Seconds
		{
			get { return _seconds; }
			set { _seconds = value; }
		}

		/// <summary>
		/// Create an instance.
		/// </summary>
		public SipcExpiresHeader() : base("X") { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The header value.</param>
		public SipcExpiresHeader(string value) : base("X", value) { }

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="value">The value in seconds.</param>
		public SipcExpiresHeader(int value) : base("X")
		{
			Value = value.ToString();
			_seconds = value;
		}

		/// <summary>
		/// Parse the header value to get header information.
		/// </summary>
		/// <param name="value"></param>
		public override void Parse(string value)
		{
			Value = value;
			// int.Parse throws on text that is not a whole number or is out of Int32 range. Value
			// is assigned first, so a failed parse leaves the new Value with the old Seconds.
			_seconds = int.Parse(value);
		}

		/// <summary>
		/// Get This string described value.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The output is built from _seconds, not Value. Setting Seconds does not touch Value,
			// so the two can differ after construction.
			return string.Format("{0}: {1} ", "X", _seconds);
		}
	}
}
