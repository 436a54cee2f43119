using System;
using System.IO;
using System.Text;

namespace Imps.Base.Sipc
{
    /// <summary>
    /// Turns a byte stream into Sip-C messages. Parse may be handed any piece of the stream: bytes
    /// are kept until a message is complete (head up to the empty line, then as many body bytes as
    /// the "L" header counts), and one call may complete several messages. Bare CRLFs between
    /// messages (heartbeats) are skipped. A start line or header that cannot be read raises
    /// MessageParsingFailed once; the unread bytes stay for GetUnderlyContent and nothing more is
    /// parsed until Clear.
    /// </summary>
    public class SipcParser
    {
        private const string Version = "SIP-C/2.0";
        private static readonly byte[] HeadEnd = new byte[] { 13, 10, 13, 10 };

        private MemoryStream _buffer = new MemoryStream();
        private bool _failed;

        public event SipcRequestReceivedEventHandler RequestReceived;
        public event SipcResponseReceivedEventHandler ResponseReceived;
        public event EventHandler MessageParsingFailed;

        public void Parse(byte[] buffer, int index, int len)
        {
            _buffer.Seek(0, SeekOrigin.End);
            _buffer.Write(buffer, index, len);
            if (_failed)
            {
                return;
            }
            while (true)
            {
                byte[] data = _buffer.GetBuffer();
                int length = (int)_buffer.Length;
                int begin = 0;
                // Heartbeats and blank lines between messages.
                while (begin + 1 < length && data[begin] == 13 && data[begin + 1] == 10)
                {
                    begin += 2;
                }
                if (begin > 0)
                {
                    Consume(begin);
                    continue;
                }
                int headEnd = IndexOf(data, length, HeadEnd);
                if (headEnd < 0)
                {
                    return;
                }
                SipcMessage msg;
                try
                {
                    msg = ParseHead(Encoding.UTF8.GetString(data, 0, headEnd));
                }
                catch (Exception)
                {
                    _failed = true;
                    RaiseMessageParsingFailed();
                    return;
                }
                int bodyStart = headEnd + HeadEnd.Length;
                SipcContentLengthHeader l = msg.ContentLength;
                int bodyLength = l == null ? 0 : l.Length;
                if (bodyLength < 0)
                {
                    _failed = true;
                    RaiseMessageParsingFailed();
                    return;
                }
                if (length - bodyStart < bodyLength)
                {
                    return;
                }
                byte[] body = new byte[bodyLength];
                Buffer.BlockCopy(data, bodyStart, body, 0, bodyLength);
                msg.BodyBuffer = body;
                Consume(bodyStart + bodyLength);

                if (msg is SipcRequest)
                {
                    SipcRequestReceivedEventHandler handler = RequestReceived;
                    if (handler != null)
                    {
                        handler(this, new SipcRequestReceivedEventArgs((SipcRequest)msg));
                    }
                }
                else
                {
                    SipcResponseReceivedEventHandler handler = ResponseReceived;
                    if (handler != null)
                    {
                        handler(this, new SipcResponseReceivedEventArgs((SipcResponse)msg));
                    }
                }
            }
        }

        /// <summary>
        /// Drops whatever is buffered and parses again from a fresh start.
        /// </summary>
        public void Clear()
        {
            _buffer = new MemoryStream();
            _failed = false;
        }

        /// <summary>
        /// The bytes not yet made into a message, as UTF-8 text.
        /// </summary>
        public string GetUnderlyContent()
        {
            return Encoding.UTF8.GetString(_buffer.GetBuffer(), 0, (int)_buffer.Length);
        }

        private void RaiseMessageParsingFailed()
        {
            EventHandler handler = MessageParsingFailed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Consume(int count)
        {
            MemoryStream rest = new MemoryStream();
            rest.Write(_buffer.GetBuffer(), count, (int)_buffer.Length - count);
            _buffer = rest;
        }

        private static int IndexOf(byte[] data, int length, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads "SIP-C/2.0 code reason" or "METHOD uri SIP-C/2.0", then "NAME: value" lines;
        /// throws on anything else.
        /// </summary>
        private static SipcMessage ParseHead(string head)
        {
            string[] lines = head.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string first = lines[0];
            SipcMessage msg;
            if (first.StartsWith(Version + " "))
            {
                string rest = first.Substring(Version.Length + 1);
                int p = rest.IndexOf(' ');
                string code = p < 0 ? rest : rest.Substring(0, p);
                SipcResponse response = new SipcResponse();
                response.StatusCode = int.Parse(code);
                response.ReasonPhrase = p < 0 ? string.Empty : rest.Substring(p + 1);
                msg = response;
            }
            else
            {
                int p1 = first.IndexOf(' ');
                int p2 = first.LastIndexOf(' ');
                if (p1 <= 0 || p2 <= p1 || first.Substring(p2 + 1) != Version)
                {
                    throw new FormatException("Invalid Sip-C start line: " + first);
                }
                msg = new SipcRequest(first.Substring(0, p1), first.Substring(p1 + 1, p2 - p1 - 1));
            }
            for (int i = 1; i < lines.Length; i++)
            {
                int p = lines[i].IndexOf(':');
                if (p <= 0)
                {
                    throw new FormatException("Invalid Sip-C header: " + lines[i]);
                }
                msg.AddHeader(CreateHeader(lines[i].Substring(0, p).Trim(), lines[i].Substring(p + 1).Trim()));
            }
            return msg;
        }

        private static SipcHeader CreateHeader(string name, string value)
        {
            switch (name.ToUpper())
            {
                case "F": return new SipcFromHeader(value);
                case "T": return new SipcToHeader(value);
                case "I": return new SipcCallIdHeader(value);
                case "Q": return new SipcCSeqHeader(value);
                case "N": return new SipcEventHeader(value);
                case "X": return new SipcExpiresHeader(value);
                case "C": return new SipcContentTypeHeader(value);
                case "L": return new SipcContentLengthHeader(value);
                case "D": return new SipcDateHeader(value);
                case "XI": return new SipcMessageIDHeader(value);
                case "SO": return new SipcSourceHeader(value);
                case "K": return new SipcSupportedHeader(value);
                case "RQ": return new SipcRequireHeader(value);
                case "UK": return new SipcUnsupportedHeader(value);
                case "W": return new SipcWWWAuthenticateHeader(value);
                case "A": return new SipcAuthorizationHeader(value);
                case "RM": return new SipcRosterManagerHeader(value);
                case "RT": return new SipcReferToHeader(value);
                case "RB": return new SipcReferredByHeader(value);
                case "EP": return new SipcEndPointsHeader(value);
                default: return new SipcHeader(name, value);
            }
        }
    }
}
