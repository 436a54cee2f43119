// Stand-in for the web sites the parts read over HTTP (the shop site, the IP-lookup page).
// A small HTTP server on 127.0.0.1, reached as an HTTP proxy: the code keeps its fixed URLs and
// the host points it here through the proxy setting (http_proxy, or defaultProxy in app.config).
// Each request line carries the absolute URL; the request goes to the handler of its host.
// Usage: mono WebStub.exe PORT      (prints "listening PORT" once ready; ends on stdin closing or "quit")
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Web
{
	// One request as the handler sees it.
	public class Request
	{
		public string Method;
		public string Host;          // lower case, without port
		public string Path;          // path without the query, e.g. "/ip2city.asp"
		public string Query = "";    // the text after '?', without it
		public string Url;           // the absolute URL of the request line
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];
		public string RemoteAddress; // the caller's address

		public string Header(string name)
		{
			string v;
			return Headers.TryGetValue(name, out v) ? v : null;
		}
	}

	// One answer.
	public class Response
	{
		public int Status = 200;
		public string Reason = "OK";
		public string ContentType = "text/html; charset=utf-8";
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public List<string> Cookies = new List<string>(); // each a Set-Cookie value
		public byte[] Body = new byte[0];

		public static Response Text(string text, Encoding enc)
		{
			Response r = new Response();
			r.Body = enc.GetBytes(text);
			r.ContentType = "text/html; charset=" + enc.WebName;
			return r;
		}

		public static Response Redirect(string location)
		{
			Response r = new Response();
			r.Status = 302;
			r.Reason = "Found";
			r.Headers["Location"] = location;
			return r;
		}

		public static Response NotFound()
		{
			Response r = Text("Not Found", Encoding.ASCII);
			r.Status = 404;
			r.Reason = "Not Found";
			r.ContentType = "text/plain";
			return r;
		}
	}

	// A handler answers the requests of one or more hosts; it returns null for a path it doesn't serve.
	public interface IHandler
	{
		bool Serves(string host);
		Response Handle(Request req);
	}

	public static class Server
	{
		// Handlers, one per site; add a new site's handler here.
		static readonly IHandler[] Handlers = {
			new IpLookup(),
			new Shop(),
		};

		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread t = new Thread(() => {
				while (true) {
					TcpClient c;
					try { c = listener.AcceptTcpClient(); } catch { return; }
					ThreadPool.QueueUserWorkItem(_ => Serve(c));
				}
			});
			t.IsBackground = true;
			t.Start();
			Console.WriteLine("listening " + port);
			Console.Out.Flush();
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
			listener.Stop();
			return 0;
		}

		static void Serve(TcpClient client)
		{
			try {
				using (client) {
					NetworkStream s = client.GetStream();
					string remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
					while (true) {
						Request req = Read(s, remote);
						if (req == null) return;
						Response resp = Dispatch(req);
						bool close = "close".Equals(req.Header("Connection"), StringComparison.OrdinalIgnoreCase)
							|| "close".Equals(req.Header("Proxy-Connection"), StringComparison.OrdinalIgnoreCase);
						Write(s, resp, close, req.Method == "HEAD");
						if (close) return;
					}
				}
			} catch (IOException) {
			} catch (SocketException) {
			} catch (Exception e) {
				Console.Error.WriteLine(e);
			}
		}

		static Response Dispatch(Request req)
		{
			foreach (IHandler h in Handlers) {
				if (h.Serves(req.Host)) {
					Response r = h.Handle(req);
					return r ?? Response.NotFound();
				}
			}
			return Response.NotFound();
		}

		static string ReadLine(Stream s)
		{
			StringBuilder sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) != -1) {
				if (b == '\n') return sb.ToString().TrimEnd('\r');
				sb.Append((char)b);
			}
			return sb.Length > 0 ? sb.ToString() : null;
		}

		static Request Read(Stream s, string remote)
		{
			string first = ReadLine(s);
			while (first == "") first = ReadLine(s);
			if (first == null) return null;
			string[] parts = first.Split(' ');
			if (parts.Length < 2) return null;
			Request req = new Request();
			req.Method = parts[0].ToUpperInvariant();
			req.Url = parts[1];
			req.RemoteAddress = remote;
			string line;
			while (!string.IsNullOrEmpty(line = ReadLine(s))) {
				int i = line.IndexOf(':');
				if (i > 0) req.Headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
			}
			string target = req.Url;
			string host = req.Header("Host") ?? "";
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {
				Uri u = new Uri(target);
				host = u.Host;
				target = u.PathAndQuery;
			}
			int colon = host.IndexOf(':');
			if (colon >= 0) host = host.Substring(0, colon);
			req.Host = host.ToLowerInvariant();
			int q = target.IndexOf('?');
			req.Path = q >= 0 ? target.Substring(0, q) : target;
			req.Query = q >= 0 ? target.Substring(q + 1) : "";
			if (!target.StartsWith("/")) req.Path = "/" + req.Path;
			if (!req.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
				req.Url = "http://" + req.Header("Host") + target;
			string len = req.Header("Content-Length");
			if (len != null) {
				int n = int.Parse(len);
				byte[] body = new byte[n];
				int got = 0;
				while (got < n) {
					int k = s.Read(body, got, n - got);
					if (k <= 0) break;
					got += k;
				}
				req.Body = body;
			}
			return req;
		}

		static void Write(Stream s, Response r, bool close, bool head)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("HTTP/1.1 ").Append(r.Status).Append(' ').Append(r.Reason).Append("\r\n");
			sb.Append("Content-Type: ").Append(r.ContentType).Append("\r\n");
			sb.Append("Content-Length: ").Append(r.Body.Length).Append("\r\n");
			foreach (KeyValuePair<string, string> h in r.Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
			foreach (string c in r.Cookies) sb.Append("Set-Cookie: ").Append(c).Append("\r\n");
			if (close) sb.Append("Connection: close\r\n");
			sb.Append("\r\n");
			byte[] hb = Encoding.ASCII.GetBytes(sb.ToString());
			s.Write(hb, 0, hb.Length);
			if (!head) s.Write(r.Body, 0, r.Body.Length);
			s.Flush();
		}
	}
}
