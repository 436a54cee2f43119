/*
 * Base for all headers: keeps an upper-cased, trimmed name, a trimmed value and an optional list
 * of ';' parameters. The two-argument constructor stores the raw text and then calls the virtual
 * Parse, so a derived override runs before the derived constructor body. ToString writes "NAME:
 * value" followed by ';' and each parameter.
 */
using System;
using System.Collections;
using System.Text;

namespace Imps.Base.Sipc
{
    public class SipcHeader
    {
        private string _name = string.Empty;
        private string _value = string.Empty;
        /// <summary>
        /// Set only by the two-argument constructor; later Parse calls or Value assignments leave
        /// it as first given.
        /// </summary>
        private string _rawValue = string.Empty;
        /// <summary>
        /// Created lazily by Parameters, so null means no parameter was ever added or parsed.
        /// </summary>
        private ArrayList _parameters;

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value == null ? string.Empty : value.Trim(); }
        }

        public string RawValue
        {
            get { return _rawValue; }
        }

        public ArrayList Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new ArrayList();
                }
                return _parameters;
            }
        }

        /// <summary>
        /// Returns the first parameter whose Name equals the lower-cased lookup name. Returns null
        /// when there is no match or the list was never created. name must not be null.
        /// </summary>
        public SipcParameter this[string name]
        {
            get
            {
                if (_parameters == null)
                {
                    return null;
                }
                foreach (SipcParameter param in _parameters)
                {
                    if (param.Name == name.ToLower())
                    {
                        return param;
                    }
                }
                return null;
            }
        }

        public SipcHeader(string name)
        {
            _name = name.Trim().ToUpper();
        }

        public SipcHeader(string name, string value)
        {
            _name = name.Trim().ToUpper();
            _rawValue = value;
            Parse(value);
        }

        public void AddParameter(string name, string value)
        {
            Parameters.Add(new SipcParameter(name, value));
        }

        /// <summary>
        /// Clears earlier parameters first so that re-parsing does not accumulate them; value must
        /// not be null. Blank text returns with Value untouched. Otherwise, text before the first
        /// ';' becomes Value and each later item becomes a parameter: "text/plain;
        /// Charset=\"utf-8\"" gives Value "text/plain" and parameter charset=utf-8.
        /// </summary>
        public virtual void Parse(string value)
        {
            if (_parameters != null && _parameters.Count > 0)
            {
                _parameters.Clear();
            }
            value = value.Trim();
            if (value.Length < 1)
            {
                return;
            }
            string[] pairs = value.Split(';');
            // Assigned to the field, bypassing the trimming setter, so a space just before the
            // first ';' stays in Value.
            _value = pairs[0];
            for (int i = 1; i < pairs.Length; i++)
            {
                string pair = pairs[i].Trim();
                if (pair.Length < 1)
                {
                    continue;
                }
                int p = pair.IndexOf('=');
                // An item without '=' keeps its text, not lower-cased, as the name, with an empty
                // value.
                if (p < 0)
                {
                    Parameters.Add(new SipcParameter(pair, string.Empty));
                    continue;
                }
                string name = pair.Substring(0, p).Trim().ToLower();
                //移除参数值两端的双引号
                string value2 = pair.Substring(p + 1).Trim().Trim(new char[] { '"' });
                Parameters.Add(new SipcParameter(name, value2));
            }
        }

        public override string ToString()
        {
            if (_parameters == null || _parameters.Count < 1)
            {
                return string.Format("{0}: {1}", _name, _value);
            }

            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("{0}: {1}", _name, _value);
            foreach (SipcParameter _parameter in _parameters)
            {
                builder.AppendFormat(";{0}", _parameter.ToString());
            }
            return builder.ToString();
        }


    }
}
