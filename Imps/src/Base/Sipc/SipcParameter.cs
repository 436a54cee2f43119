using System;
using System.Diagnostics;

namespace Imps.Base.Sipc
{
	/// <summary>
	/// Represents a Sip-C parameter.
	/// </summary>
	public class SipcParameter
	{
        #region Fields
		private string _name = string.Empty;

		private string _value = string.Empty;

        #endregion

        #region Properties
		/// <summary>
		/// Get or set name of the parameter.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Names are stored trimmed and lowercased, and null becomes empty.
				_name = value == null ? string.Empty : value.Trim().ToLower();
			}
		}

		/// <summary>
		/// Get or set value of the parameter.
		/// </summary>
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Values are trimmed but keep their case.
				_value = value == null ? string.Empty : value.Trim();
			}
		}
        #endregion

        #region Constructor
        public SipcParameter() { }

        /// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		public SipcParameter(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public SipcParameter(string name, string value)
		{
			Name = name;
			Value = value;
		}

        #endregion
        #region Debug Interfaces

        public override string ToString()
		{
			// With no name the output is empty even if a value is set. A name alone gives "epid",
			// and a name with a value gives "epid=123".
			if (_name.Length < 1)
			{
				return string.Empty;
			}
			else if (_value.Length < 1)
			{
				return _name;
			}
			return string.Format("{0}={1}", _name, _value);
        }

        #endregion
    }
}
