/*
 * Keeps a numeric call id for the header named "I", given as a long or parsed from its decimal
 * text.
 */
namespace Imps.Base.Sipc
{
    public class SipcCallIdHeader : SipcHeader
    {
        private long _callId;

        public long CallId
        {
            get { return _callId; }
            set { _callId = value; }
        }

        public SipcCallIdHeader()
            : base("I")
        {
        }

        public SipcCallIdHeader(string callId)
            : base("I", callId)
        {
        }

        public SipcCallIdHeader(long callId) : base("I")
        {
            Value = callId.ToString();
            _callId = callId;
        }

        /// <summary>
        /// long.Parse throws on empty, non-numeric or out-of-range text, and the base constructor
        /// that calls this does not catch it.
        /// </summary>
        public override void Parse(string value)
        {
            this.Value = value;
            _callId = long.Parse(value);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ", Name, _callId);
        }
    }
}
