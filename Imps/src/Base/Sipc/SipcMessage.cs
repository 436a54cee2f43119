using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Imps.Base.Sipc
{
    /// <summary>
    /// Base of the Sip-C request and response: the first line, the headers in their order, and a
    /// body kept as UTF-8 bytes. Written as the first line, one "NAME: value" line per header, an
    /// "L" line with the body's byte count when there is a body, an empty line and the body, every
    /// line ending with CRLF.
    /// </summary>
    public abstract class SipcMessage
    {
        #region Fields
        private List<SipcHeader> _headers = new List<SipcHeader>();
        private byte[] _body = new byte[0];
        #endregion

        #region Properties
        /// <summary>
        /// The headers in the order they were added or received.
        /// </summary>
        public List<SipcHeader> Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// The body as UTF-8 text; null sets an empty body.
        /// </summary>
        public string Body
        {
            get { return Encoding.UTF8.GetString(_body); }
            set { _body = value == null ? new byte[0] : Encoding.UTF8.GetBytes(value); }
        }

        /// <summary>
        /// The body bytes; null sets an empty body.
        /// </summary>
        public byte[] BodyBuffer
        {
            get { return _body; }
            set { _body = value ?? new byte[0]; }
        }

        public SipcCallIdHeader CallId
        {
            get { return GetHeader("I") as SipcCallIdHeader; }
        }

        public SipcCSeqHeader CSeq
        {
            get { return GetHeader("Q") as SipcCSeqHeader; }
        }

        public SipcFromHeader From
        {
            get { return GetHeader("F") as SipcFromHeader; }
        }

        public SipcToHeader To
        {
            get { return GetHeader("T") as SipcToHeader; }
        }

        public SipcEventHeader Event
        {
            get { return GetHeader("N") as SipcEventHeader; }
        }

        public SipcExpiresHeader Expires
        {
            get { return GetHeader("X") as SipcExpiresHeader; }
        }

        public SipcContentTypeHeader ContentType
        {
            get { return GetHeader("C") as SipcContentTypeHeader; }
        }

        public SipcContentLengthHeader ContentLength
        {
            get { return GetHeader("L") as SipcContentLengthHeader; }
        }

        public SipcDateHeader DateHeader
        {
            get { return GetHeader("D") as SipcDateHeader; }
        }

        public SipcMessageIDHeader MessageIDHeader
        {
            get { return GetHeader("XI") as SipcMessageIDHeader; }
        }

        public SipcSourceHeader SourceHeader
        {
            get { return GetHeader("SO") as SipcSourceHeader; }
        }

        public SipcSupportedHeader SupportedHeader
        {
            get { return GetHeader("K") as SipcSupportedHeader; }
        }

        public SipcRequireHeader RequireHeader
        {
            get { return GetHeader("RQ") as SipcRequireHeader; }
        }

        public SipcWWWAuthenticateHeader WWWAuthenticate
        {
            get { return GetHeader("W") as SipcWWWAuthenticateHeader; }
        }
        #endregion

        #region Methods
        public void AddHeader(SipcHeader header)
        {
            _headers.Add(header);
        }

        /// <summary>
        /// The first header with the given name (case ignored), or null.
        /// </summary>
        private SipcHeader GetHeader(string name)
        {
            foreach (SipcHeader header in _headers)
            {
                if (string.Compare(header.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return header;
                }
            }
            return null;
        }

        /// <summary>
        /// Every header with the given name (case ignored), in order; empty when there is none.
        /// </summary>
        public List<SipcHeader> GetHeaders(string name)
        {
            List<SipcHeader> list = new List<SipcHeader>();
            foreach (SipcHeader header in _headers)
            {
                if (string.Compare(header.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    list.Add(header);
                }
            }
            return list;
        }

        protected abstract string GetFirstLine();

        /// <summary>
        /// The start line and headers, with the "L" line made from the body, and the empty line.
        /// A received "L" header is not repeated, because the body may have been replaced since.
        /// </summary>
        private string GetHead()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetFirstLine()).Append("\r\n");
            foreach (SipcHeader header in _headers)
            {
                if (header == null || header.Name == "L")
                {
                    continue;
                }
                sb.Append(header.ToString()).Append("\r\n");
            }
            if (_body.Length > 0)
            {
                sb.Append(new SipcContentLengthHeader(_body.Length).ToString()).Append("\r\n");
            }
            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// The bytes that go on the wire.
        /// </summary>
        public byte[] ToBinary()
        {
            byte[] head = Encoding.UTF8.GetBytes(GetHead());
            byte[] buffer = new byte[head.Length + _body.Length];
            Buffer.BlockCopy(head, 0, buffer, 0, head.Length);
            Buffer.BlockCopy(_body, 0, buffer, head.Length, _body.Length);
            return buffer;
        }

        public string ToString(ToStringMode mode)
        {
            if (mode == ToStringMode.Default)
            {
                return GetHead() + Body;
            }
            return GetHead();
        }

        public override string ToString()
        {
            return ToString(ToStringMode.Default);
        }
        #endregion
    }
}
