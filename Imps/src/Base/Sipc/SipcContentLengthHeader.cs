/*
 * Reads the body length for the header named "L", with an optional partial position written after
 * a semicolon as "p=N".
 */
using System;
using System.Diagnostics;

namespace Imps.Base.Sipc
{
    public class SipcContentLengthHeader : SipcHeader
    {
        private int _length;
        /// <summary>
        /// -1 means no partial position was given; ToString then leaves the "; p=" part out.
        /// </summary>
        private int _partial = -1;
        
        public int Length
        {
            get { return _length; }
        }

        public int PartialPosistion 
        {
            get { return _partial; }
        }

        public SipcContentLengthHeader()
            : base("L")
        {
        }

        public SipcContentLengthHeader(string length)
            : base("L", length)
        {
        }

        public SipcContentLengthHeader(int length)
            : base("L", length.ToString())
        {
        }

        /// <summary>
        /// Errors are caught and traced, and whatever was set before the failure is kept: "12;p=x"
        /// keeps length 12 and partial -1. "120; p=40" gives 120 and 40, because the character just
        /// before the first '=' after the semicolon must be 'p'. A semicolon at position 0 falls to
        /// the plain int.Parse branch, which fails and is traced.
        /// </summary>
        public override void Parse(string value)
        {
            this.Value = value;
            try
            {
                int p = value.IndexOf(';');
                if (p > 0)
                {
                    _length = int.Parse(value.Substring(0,p).Trim());
                    p = value.IndexOf('=', p);
                    if (p > 0 && value[p-1] == 'p')
                    {
                        _partial = int.Parse(value.Substring(++p));
                    }
                }
                else
                {
                    _length = int.Parse(value);
                }
            }
            catch(Exception e) 
            {
                Trace.WriteLine(e.ToString());
            }
        }

        public override string ToString()
        {
            if (_partial >= 0)
            {
                return string.Format("{0}: {1}; p={2}", Name, _length, _partial);
            }

            return string.Format("{0}: {1} ", Name, _length);
        }
    }
}
