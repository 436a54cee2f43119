// Part of the IM service stand-in (see Program.cs): a small SIP-C message reader and writer of its own.
// Framing: a start line ("M im.example SIP-C/2.0" or "SIP-C/2.0 200 OK"), "NAME: value" header lines,
// an empty line, then L bytes of UTF-8 body. Lines end with CRLF; header values are trimmed; bare CRLFs
// between messages (heartbeats) are skipped. L is written only when there is a body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stubs.ImServer
{
	// Reads lines and byte runs from a stream through one buffer, so bytes after a line are not lost.
	public class ByteReader
	{
		readonly Stream _s;
		readonly byte[] _buf = new byte[8192];
		int _pos, _len;

		public ByteReader(Stream s) { _s = s; }

		bool Fill()
		{
			if (_pos < _len) return true;
			_pos = 0;
			_len = _s.Read(_buf, 0, _buf.Length);
			return _len > 0;
		}

		// One line without its line end, or null at the end of the stream.
		public string ReadLine()
		{
			MemoryStream line = new MemoryStream();
			while (true) {
				if (!Fill()) {
					if (line.Length == 0) return null;
					break;
				}
				byte b = _buf[_pos++];
				if (b == (byte)'\n') break;
				line.WriteByte(b);
			}
			byte[] bytes = line.ToArray();
			int n = bytes.Length;
			if (n > 0 && bytes[n - 1] == (byte)'\r') n--;
			return Encoding.UTF8.GetString(bytes, 0, n);
		}

		// Exactly count bytes, or null if the stream ends first.
		public byte[] ReadBytes(int count)
		{
			byte[] r = new byte[count];
			int got = 0;
			while (got < count) {
				if (!Fill()) return null;
				int n = Math.Min(count - got, _len - _pos);
				Buffer.BlockCopy(_buf, _pos, r, got, n);
				_pos += n;
				got += n;
			}
			return r;
		}
	}

	public class SipcMsg
	{
		public bool IsRequest;
		public string Method = "";   // request: upper case, e.g. "R"
		public string Uri = "";      // request: the start line's uri (the user's domain)
		public int Status;           // response
		public string Reason = "";   // response
		public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
		public byte[] Body = new byte[0];

		public static SipcMsg Request(string method, string uri)
		{
			return new SipcMsg { IsRequest = true, Method = method, Uri = uri };
		}

		// A response to req: F, I and Q copied, T copied only when the request had one.
		public static SipcMsg Response(SipcMsg req, int status, string reason)
		{
			SipcMsg r = new SipcMsg { IsRequest = false, Status = status, Reason = reason };
			foreach (string name in new[] { "F", "I", "Q", "T" }) {
				string v = req.Get(name);
				if (v != null) r.Add(name, v);
			}
			return r;
		}

		public string Get(string name)
		{
			foreach (KeyValuePair<string, string> h in Headers)
				if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
			return null;
		}

		public List<string> GetAll(string name)
		{
			List<string> r = new List<string>();
			foreach (KeyValuePair<string, string> h in Headers)
				if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) r.Add(h.Value);
			return r;
		}

		public SipcMsg Add(string name, string value)
		{
			Headers.Add(new KeyValuePair<string, string>(name, value));
			return this;
		}

		public string BodyText
		{
			get { return Encoding.UTF8.GetString(Body); }
			set { Body = Encoding.UTF8.GetBytes(value ?? ""); }
		}

		public string Event { get { return Get("N"); } }

		// The number of the Q (CSeq) header, 0 if absent or malformed.
		public int CSeqNumber
		{
			get {
				string q = Get("Q");
				int n = 0;
				if (q != null) int.TryParse(q.Split(' ')[0], out n);
				return n;
			}
		}

		public string StartLine
		{
			get { return IsRequest ? Method + " " + Uri + " SIP-C/2.0" : "SIP-C/2.0 " + Status + " " + Reason; }
		}

		public byte[] ToBytes()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(StartLine).Append("\r\n");
			foreach (KeyValuePair<string, string> h in Headers) {
				if (string.Equals(h.Key, "L", StringComparison.OrdinalIgnoreCase)) continue;
				sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
			}
			if (Body.Length > 0) sb.Append("L: ").Append(Body.Length).Append("\r\n");
			sb.Append("\r\n");
			byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
			byte[] all = new byte[head.Length + Body.Length];
			Buffer.BlockCopy(head, 0, all, 0, head.Length);
			Buffer.BlockCopy(Body, 0, all, head.Length, Body.Length);
			return all;
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(ToBytes());
		}

		// Reads the next message; null at the end of the stream. firstLine, when given, is a start line
		// already read. Throws FormatException on a start line that is neither request nor response.
		public static SipcMsg Read(ByteReader r, string firstLine)
		{
			string line = firstLine ?? r.ReadLine();
			while (line != null && line.Trim().Length == 0) line = r.ReadLine();
			if (line == null) return null;

			SipcMsg m = new SipcMsg();
			string[] parts = line.Trim().Split(new[] { ' ' }, 3);
			if (parts[0] == "SIP-C/2.0") {
				if (parts.Length < 2 || !int.TryParse(parts[1], out m.Status))
					throw new FormatException("bad status line: " + line);
				m.Reason = parts.Length > 2 ? parts[2] : "";
			}
			else {
				if (parts.Length != 3 || parts[2] != "SIP-C/2.0")
					throw new FormatException("bad start line: " + line);
				m.IsRequest = true;
				m.Method = parts[0].ToUpperInvariant();
				m.Uri = parts[1];
			}

			while (true) {
				string h = r.ReadLine();
				if (h == null) return null;
				if (h.Length == 0) break;
				int p = h.IndexOf(':');
				if (p <= 0) continue;
				m.Add(h.Substring(0, p).Trim(), h.Substring(p + 1).Trim());
			}

			string l = m.Get("L");
			int len = 0;
			if (l != null && !int.TryParse(l.Split(';')[0].Trim(), out len))
				throw new FormatException("bad L header: " + l);
			if (len > 0) {
				m.Body = r.ReadBytes(len);
				if (m.Body == null) return null;
			}
			return m;
		}
	}
}
