// Stand-in for the byte buffer of the NCindy network library that a packet's Content is: a byte
// array with a read position and a limit (the end of the valid data).
using System;

namespace NCindy.Buffer
{
    public class ByteBuffer
    {
        private readonly byte[] array;
        private readonly int limit;
        private int position;

        public ByteBuffer(byte[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            this.array = array;
            this.limit = array.Length;
        }

        /// <summary>
        /// The array behind the buffer; the valid data starts at index 0 and ends at Limit.
        /// </summary>
        public byte[] GetInnerByteArray()
        {
            return array;
        }

        public int Position
        {
            get { return position; }
            set
            {
                if (value < 0 || value > limit)
                    throw new ArgumentOutOfRangeException("value");
                position = value;
            }
        }

        public int Limit
        {
            get { return limit; }
        }
    }
}
