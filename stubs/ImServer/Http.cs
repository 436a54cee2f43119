// Part of the IM service stand-in (see Program.cs): the HTTP side, on the same port as SIP-C.
//   POST /nav/getsystemconfig.aspx   navigation: the <config> with the servers, all pointing here
//   GET  /ssi/signin.aspx            SSI sign-in (?sid= or ?mobileno=, &digest=), or keep-alive with the ssic cookie
//   POST /nav/geturi.aspx            the uri and mobile number of a sid (body Sid=..)
//   GET  /hds/getportrait.aspx       portraits (none are kept: 404)
//   POST /ht/sd.aspx                 the HTTP tunnel for SIP-C (?t=i init, t=s send and poll, t=d close)
//   GET  /nav/tc.aspx, .../tc.htm    connection tests
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;

namespace Stubs.ImServer
{
	public class HttpRequest
	{
		public string Method, Target, Version;
		public string Path = "", Query = "";
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		public string Header(string name)
		{
			string v;
			return Headers.TryGetValue(name, out v) ? v : null;
		}

		public Dictionary<string, string> QueryArgs()
		{
			return Form(Query);
		}

		public static Dictionary<string, string> Form(string s)
		{
			Dictionary<string, string> r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in s.Split('&')) {
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string k = eq < 0 ? pair : pair.Substring(0, eq);
				string v = eq < 0 ? "" : pair.Substring(eq + 1);
				r[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
			}
			return r;
		}

		public string Cookie(string name)
		{
			string c = Header("Cookie");
			if (c == null) return null;
			foreach (string part in c.Split(';')) {
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim() == name) return part.Substring(eq + 1).Trim();
			}
			return null;
		}
	}

	public class HttpResponse
	{
		public int Status = 200;
		public string Reason = "OK";
		public string ContentType = "text/xml; charset=utf-8";
		public List<string> SetCookies = new List<string>();
		public byte[] Body = new byte[0];

		public static HttpResponse Xml(int status, string reason, string xml)
		{
			return new HttpResponse { Status = status, Reason = reason, Body = Encoding.UTF8.GetBytes(xml) };
		}
	}

	public class HttpSide
	{
		readonly Service _svc;
		readonly int _port;
		readonly Dictionary<string, TunnelSession> _tunnels = new Dictionary<string, TunnelSession>();
		readonly Dictionary<TunnelSession, DateTime> _tunnelSeen = new Dictionary<TunnelSession, DateTime>();

		public HttpSide(Service svc, int port) { _svc = svc; _port = port; }

		public static bool IsRequestLine(string line)
		{
			string[] p = line.Split(' ');
			return p.Length == 3 && (p[2] == "HTTP/1.1" || p[2] == "HTTP/1.0");
		}

		// Serves the requests of one connection, the first request line already read.
		public void Serve(Stream stream, ByteReader r, string first)
		{
			string line = first;
			while (line != null) {
				HttpRequest req = Read(r, line);
				if (req == null) return;
				HttpResponse resp;
				try {
					resp = Handle(req);
				}
				catch (Exception ex) {
					Console.WriteLine("http error on {0} {1}: {2}", req.Method, req.Target, ex);
					resp = HttpResponse.Xml(500, "Internal Server Error", "<results status-code=\"500\"/>");
				}
				Console.WriteLine("http {0} {1} -> {2}", req.Method, req.Path, resp.Status);
				bool close = req.Version == "HTTP/1.0" || string.Equals(req.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase);
				Write(stream, resp, close);
				if (close) return;
				line = r.ReadLine();
				while (line != null && line.Length == 0) line = r.ReadLine();
			}
		}

		static HttpRequest Read(ByteReader r, string first)
		{
			HttpRequest req = new HttpRequest();
			string[] p = first.Split(' ');
			req.Method = p[0];
			req.Target = p[1];
			req.Version = p[2];
			string target = req.Target;
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {   // absolute form
				int slash = target.IndexOf('/', 7);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int q = target.IndexOf('?');
			req.Path = q < 0 ? target : target.Substring(0, q);
			req.Query = q < 0 ? "" : target.Substring(q + 1);
			string h;
			while (!string.IsNullOrEmpty(h = r.ReadLine())) {
				int c = h.IndexOf(':');
				if (c > 0) req.Headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
			}
			if (h == null) return null;
			if (string.Equals(req.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase)) {
				MemoryStream body = new MemoryStream();
				while (true) {
					string size = r.ReadLine();
					if (size == null) return null;
					int n = Convert.ToInt32(size.Split(';')[0].Trim(), 16);
					if (n == 0) {
						while (!string.IsNullOrEmpty(r.ReadLine())) { }
						break;
					}
					byte[] chunk = r.ReadBytes(n);
					if (chunk == null) return null;
					body.Write(chunk, 0, n);
					r.ReadLine();
				}
				req.Body = body.ToArray();
			}
			else if (req.Header("Content-Length") != null) {
				int n = int.Parse(req.Header("Content-Length"));
				req.Body = n > 0 ? r.ReadBytes(n) : new byte[0];
				if (req.Body == null) return null;
			}
			return req;
		}

		static void Write(Stream s, HttpResponse resp, bool close)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("HTTP/1.1 ").Append(resp.Status).Append(' ').Append(resp.Reason).Append("\r\n");
			sb.Append("Date: ").Append(DateTime.UtcNow.ToString("R")).Append("\r\n");
			sb.Append("Content-Type: ").Append(resp.ContentType).Append("\r\n");
			foreach (string c in resp.SetCookies) sb.Append("Set-Cookie: ").Append(c).Append("\r\n");
			sb.Append("Content-Length: ").Append(resp.Body.Length).Append("\r\n");
			if (close) sb.Append("Connection: close\r\n");
			sb.Append("\r\n");
			byte[] head = Encoding.ASCII.GetBytes(sb.ToString());
			s.Write(head, 0, head.Length);
			s.Write(resp.Body, 0, resp.Body.Length);
			s.Flush();
		}

		HttpResponse Handle(HttpRequest req)
		{
			string path = req.Path.ToLowerInvariant();
			if (path == "/nav/getsystemconfig.aspx" && req.Method == "POST") return Nav(req);
			if (path == "/ssi/signin.aspx" && req.Method == "GET") return SsiSignIn(req);
			if (path == "/nav/geturi.aspx" && req.Method == "POST") return GetUri(req);
			if (path == "/hds/getportrait.aspx" && req.Method == "GET") return Portrait(req);
			if (path == "/ht/sd.aspx" && req.Method == "POST") return Tunnel(req);
			if (path == "/nav/tc.aspx" || path.EndsWith("/tc.htm")) {
				HttpResponse ok = HttpResponse.Xml(200, "OK", "<results status-code=\"200\"/>");
				return ok;
			}
			Console.WriteLine("http: no such page {0} {1}", req.Method, req.Target);
			return HttpResponse.Xml(404, "Not Found", "<results status-code=\"404\"/>");
		}

		#region navigation

		const string SectionVersion = "1";

		// The address the client used to reach this stand-in (its Host header), for every URL of the answer.
		string HostOf(HttpRequest req)
		{
			string host = req.Header("Host");
			return string.IsNullOrEmpty(host) ? "127.0.0.1:" + _port : host;
		}

		HttpResponse Nav(HttpRequest req)
		{
			XmlDocument doc = new XmlDocument();
			try {
				doc.LoadXml(Encoding.UTF8.GetString(req.Body));
			}
			catch (XmlException) {
				return HttpResponse.Xml(400, "Bad Request", "<results status-code=\"400\"/>");
			}
			if (doc.DocumentElement.Name != "config")
				return HttpResponse.Xml(400, "Bad Request", "<results status-code=\"400\"/>");

			string host = HostOf(req);
			string http = "http://" + host;
			string hostName = host.Split(':')[0];
			int port = host.Contains(":") ? int.Parse(host.Substring(host.IndexOf(':') + 1)) : 80;
			Dictionary<string, string> sections = new Dictionary<string, string>();
			sections["servers"] =
				"<sipc-proxy>" + hostName + ":" + port + "</sipc-proxy>"
				+ "<ssi-app-sign-in>" + http + "/ssi/signin.aspx</ssi-app-sign-in>"
				+ "<http-tunnel>" + http + "/ht/sd.aspx</http-tunnel>"
				+ "<get-uri>" + http + "/nav/geturi.aspx</get-uri>"
				+ "<server-version>1.0.0.0</server-version>";
			sections["service-no"] = "";
			sections["parameters"] =
				"<max-buddies>300</max-buddies><max-buddy-list>20</max-buddy-list><max-blacklist>100</max-blacklist>"
				+ "<max-msg-length>800</max-msg-length><max-sms-length>180</max-sms-length>";
			sections["hints"] = "";
			sections["http-applications"] = "<get-portrait>" + http + "/hds/getportrait.aspx</get-portrait>";
			sections["client-config"] = "";

			// Each section the client asks for comes back when the client's version differs from the stand-in's.
			StringBuilder sb = new StringBuilder("<config>");
			foreach (XmlNode n in doc.DocumentElement.ChildNodes) {
				string content;
				if (!(n is XmlElement) || !sections.TryGetValue(n.Name, out content)) continue;
				if (((XmlElement)n).GetAttribute("version") == SectionVersion) continue;
				sb.Append("<" + n.Name + " version=\"" + SectionVersion + "\">" + content + "</" + n.Name + ">");
			}
			sb.Append("</config>");
			return HttpResponse.Xml(200, "OK", sb.ToString());
		}

		HttpResponse GetUri(HttpRequest req)
		{
			if (_svc.FindBySsic(req.Cookie("ssic")) == null)
				return HttpResponse.Xml(401, "Unauthorized", "<results status-code=\"401\"/>");
			string sid;
			Form(req).TryGetValue("Sid", out sid);
			Account a = _svc.Book.FindAccount(sid);
			if (a == null) return HttpResponse.Xml(404, "Not Found", "<results status-code=\"404\"/>");
			return HttpResponse.Xml(200, "OK", "<results status-code=\"200\"><uri value=\"" + SecurityElement.Escape(_svc.Book.UriOf(a))
				+ "\"/><mobile-no value=\"" + a.Mobile + "\"/></results>");
		}

		static Dictionary<string, string> Form(HttpRequest req)
		{
			return HttpRequest.Form(Encoding.UTF8.GetString(req.Body));
		}

		#endregion

		#region SSI

		HttpResponse SsiSignIn(HttpRequest req)
		{
			Dictionary<string, string> q = req.QueryArgs();
			Account a;
			if (!q.ContainsKey("sid") && !q.ContainsKey("mobileno")) {
				// keep-alive: a fresh credential for a valid one
				a = _svc.FindBySsic(req.Cookie("ssic"));
				if (a == null) return HttpResponse.Xml(401, "Unauthorized", "<results status-code=\"401\"/>");
			}
			else {
				long sid;
				if (q.ContainsKey("sid"))
					a = long.TryParse(q["sid"], out sid) ? _svc.Book.Find(sid) : null;
				else
					_svc.Book.ByMobile.TryGetValue(q["mobileno"], out a);
				if (a == null) {
					Console.WriteLine("ssi: no account {0}", req.Query);
					return HttpResponse.Xml(404, "Not Found", "<results status-code=\"404\"/>");
				}
				string digest;
				q.TryGetValue("digest", out digest);
				if (!Service.CheckDigest(a, digest)) {
					Console.WriteLine("ssi: wrong password for {0}", a.Sid);
					return HttpResponse.Xml(401, "Unauthorized", "<results status-code=\"401\"/>");
				}
			}
			HttpResponse r = HttpResponse.Xml(200, "OK", "<results status-code=\"200\"><user uri=\"" + SecurityElement.Escape(_svc.Book.UriOf(a))
				+ "\" mobile-no=\"" + a.Mobile + "\" user-status=\"101\"/></results>");
			r.SetCookies.Add("ssic=" + _svc.NewSsic(a) + "; path=/");
			return r;
		}

		HttpResponse Portrait(HttpRequest req)
		{
			if (_svc.FindBySsic(req.QueryArgs().ContainsKey("c") ? req.QueryArgs()["c"] : null) == null)
				return HttpResponse.Xml(401, "Unauthorized", "<results status-code=\"401\"/>");
			return HttpResponse.Xml(404, "Not Found", "<results status-code=\"404\"/>");   // no account has a portrait here
		}

		#endregion

		#region HTTP tunnel

		static readonly byte[] Sipp = Encoding.ASCII.GetBytes("SIPP");

		HttpResponse Tunnel(HttpRequest req)
		{
			string op;
			req.QueryArgs().TryGetValue("t", out op);
			string key = req.Header("Pragma");
			if (string.IsNullOrEmpty(key))
				return HttpResponse.Xml(400, "Bad Request", "<results status-code=\"400\"/>");
			ExpireTunnels();
			TunnelSession s;
			lock (_tunnels) _tunnels.TryGetValue(key, out s);

			if (op == "i") {
				if (_svc.FindBySsic(req.Cookie("ssic")) == null)
					return HttpResponse.Xml(401, "Unauthorized", "<results status-code=\"401\"/>");
				if (s == null) {
					s = new TunnelSession();
					lock (_tunnels) _tunnels[key] = s;
					Console.WriteLine("#{0} tunnel opened", s.No);
				}
			}
			else if (s == null || s.Closed) {
				return HttpResponse.Xml(404, "Not Found", "<results status-code=\"404\"/>");
			}
			lock (_tunnels) _tunnelSeen[s] = DateTime.UtcNow;

			// The reply carries what was queued before this POST: the client matches a response only to a
			// request it has finished sending, so the replies to this body wait for its next poll.
			byte[] queued = s.Drain();
			if (op == "s") {
				byte[] body = req.Body;
				int len = body.Length;
				if (len >= 4 && Encoding.ASCII.GetString(body, len - 4, 4) == "SIPP") len -= 4;
				ByteReader r = new ByteReader(new MemoryStream(body, 0, len));
				try {
					SipcMsg m;
					while ((m = SipcMsg.Read(r, null)) != null) _svc.Handle(s, m);
				}
				catch (FormatException ex) {
					Console.WriteLine("#{0} tunnel: {1}", s.No, ex.Message);
					return HttpResponse.Xml(400, "Bad Request", "<results status-code=\"400\"/>");
				}
			}
			else if (op == "d") {
				Drop(key, s);
			}
			else if (op != "i") {
				return HttpResponse.Xml(400, "Bad Request", "<results status-code=\"400\"/>");
			}

			HttpResponse resp = new HttpResponse { ContentType = "application/oct-stream" };
			resp.Body = new byte[queued.Length + Sipp.Length];
			Buffer.BlockCopy(queued, 0, resp.Body, 0, queued.Length);
			Buffer.BlockCopy(Sipp, 0, resp.Body, queued.Length, Sipp.Length);
			return resp;
		}

		void Drop(string key, TunnelSession s)
		{
			lock (_tunnels) {
				_tunnels.Remove(key);
				_tunnelSeen.Remove(s);
			}
			s.Close();
			_svc.Unregister(s);
			Console.WriteLine("#{0} tunnel closed", s.No);
		}

		// A tunnel the client stopped polling (it polls at least every 15 s) counts as a lost connection.
		void ExpireTunnels()
		{
			List<KeyValuePair<string, TunnelSession>> old = new List<KeyValuePair<string, TunnelSession>>();
			lock (_tunnels) {
				foreach (KeyValuePair<string, TunnelSession> kv in _tunnels) {
					DateTime seen;
					if (_tunnelSeen.TryGetValue(kv.Value, out seen) && seen < DateTime.UtcNow.AddSeconds(-120)) old.Add(kv);
				}
			}
			foreach (KeyValuePair<string, TunnelSession> kv in old) Drop(kv.Key, kv.Value);
		}

		#endregion
	}
}
