namespace Imps.Utils
{
    /// <summary>
    /// One range of mobile numbers (bounds inclusive) and the carrier it belongs to.
    /// </summary>
    public class MobileNoLimited
    {
        private string _carrier = string.Empty;
        private long _startNo;
        private long _endNo;

        public string Carrier
        {
            get { return _carrier; }
            set { _carrier = value; }
        }

        public long StartNo
        {
            get { return _startNo; }
            set { _startNo = value; }
        }

        public long EndNo
        {
            get { return _endNo; }
            set { _endNo = value; }
        }
    }
}
