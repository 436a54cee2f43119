/*
 * Holds a comma-separated list of endpoints for the header named "EP", kept both as Value text and
 * as a trimmed string array. The string constructor fills the array through Parse. The collection
 * constructor copies the items and joins them itself.
 */
using System.Collections;
using System.Text;

namespace Imps.Base.Sipc
{
    public class SipcEndPointsHeader : SipcHeader
    {
        /// <summary>
        /// Null until Parse or the collection constructor runs, so the default constructor leaves
        /// EndPoints null.
        /// </summary>
        private string[] _endpoints;

        public string[] EndPoints
        {
            get { return _endpoints; }
        }

        public SipcEndPointsHeader() : base("EP")
        {
        }

        public SipcEndPointsHeader(string value) : base("EP", value)
        {
        }

        /// <summary>
        /// Each element is cast to string, so a non-string item throws InvalidCastException. Items
        /// are joined with ", ", e.g. {"a", "b"} gives "a, b".
        /// </summary>
        public SipcEndPointsHeader(ICollection endpoints) : base("RM")
        {
            StringBuilder builder = new StringBuilder();
            _endpoints = new string[endpoints.Count];
            int i = 0;
            foreach (string endpoint in endpoints)
            {
                _endpoints[i++] = endpoint;
                if (i == 1)
                {
                    builder.Append(endpoint);
                }
                else
                {
                    builder.AppendFormat(", {0}", endpoint);
                }
            }
            Value = builder.ToString();
        }

        /// <summary>
        /// Trims each comma-separated item, so "a ,b" gives ["a", "b"]; empty items stay as empty
        /// strings.
        /// </summary>
        public override void Parse(string value)
        {
            Value = value;
            _endpoints = value.Split(',');
            for (int i = 0; i < _endpoints.Length; i++)
            {
                _endpoints[i] = _endpoints[i].Trim();
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0}: ", "EP");
            for (int i = 0; i < _endpoints.Length; i++)
            {
                if (i == 0)
                {
                    builder.AppendFormat("{0}", _endpoints[i]);
                }
                else
                {
                    builder.AppendFormat(", {0}", _endpoints[i]);
                }
            }

            return builder.ToString();
        }
    }
}
