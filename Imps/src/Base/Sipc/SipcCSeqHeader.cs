/*
 * Holds a sequence number and a method for the header named "Q", parsed from or written as text
 * like "3 R".
 */
namespace Imps.Base.Sipc
{
    public class SipcCSeqHeader : SipcHeader
    {
        private int _number;
        private string _method = string.Empty;

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string Method
        {
            get { return _method; }
            set { _method = value == null ? string.Empty : value.Trim(); }
        }

        
        public SipcCSeqHeader()
            : base("Q")
        {
        }

        public SipcCSeqHeader(string value)
            : base("Q", value)
        {
        }

        public SipcCSeqHeader(int number, string method)
            : base("Q")
        {
            _number = number;
            Method = method;
        }


        /// <summary>
        /// Splits on single spaces, so the number must come first with no leading blank. Fewer than
        /// two items leaves Number and Method unchanged. A non-numeric first item throws
        /// FormatException from int.Parse. "3 r" gives 3 and "R", since Parse upper-cases the
        /// method while the setter only trims.
        /// </summary>
        public override void Parse(string value)
        {
            this.Value = value;
            string[] items = value.Split(' ');
            if (items.Length < 2)
            {
                return;
            }

            _number = int.Parse(items[0]);
            _method = items[1].Trim().ToUpper();
        }

        /// <summary>
        /// Built from the fields, not from Value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} {2}", Name, _number, _method);
        }

        /// <summary>
        /// Compares number and method ordinally; header must not be null.
        /// </summary>
        public bool Equals(SipcCSeqHeader header)
        {
            return (Number == header.Number && Method == header.Method);
        }

        public override bool Equals(object obj)
        {
            return obj is SipcCSeqHeader && Equals((SipcCSeqHeader) obj);
        }
    }
}
