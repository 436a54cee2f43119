// Stand-in for the IM service that the Imps client core and the TalraTor SDK log in to (it can't be had
// here). One console program on 127.0.0.1, one port for both sides, told apart by the first line a
// connection sends:
//  - HTTP: the navigation config (pointing every server at this port), SSI sign-in (checks the
//    password digest, sets the ssic cookie), the HTTP tunnel for SIP-C, get-uri, portraits (Http.cs);
//  - SIP-C over TCP: REGISTER with the digest challenge, keep-alive and sign-out, the requests of the
//    login and after it, presence notifies, IM routing and offline messages, SMS (Service.cs).
// Accounts, buddy lists and personal groups come from an XML file (Accounts.cs, accounts.xml); SMS go to
// a stand-in gateway that appends each to a log file.
// Usage: mono ImServer.exe PORT [ACCOUNTS-FILE [SMS-LOG-FILE]]
//        (defaults: accounts.xml and sms.log beside ImServer.exe; prints "listening PORT" once ready;
//        ends on stdin closing or "quit")
// The client finds it through Client.config beside the host program:
//        <x key="Navigator" value="http://127.0.0.1:PORT/nav/getsystemconfig.aspx"/>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.ImServer
{
	public static class Program
	{
		static Service _svc;
		static HttpSide _http;

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port)) {
				Console.Error.WriteLine("usage: mono ImServer.exe PORT [ACCOUNTS-FILE [SMS-LOG-FILE]]");
				return 2;
			}
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			string accounts = args.Length > 1 ? args[1] : Path.Combine(dir, "accounts.xml");
			string smsLog = args.Length > 2 ? args[2] : Path.Combine(dir, "sms.log");

			AccountBook book = AccountBook.Load(accounts);
			_svc = new Service(book, new SmsGateway(Path.GetFullPath(smsLog)));
			_http = new HttpSide(_svc, port);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accept = new Thread(() => {
				while (true) {
					TcpClient c;
					try { c = listener.AcceptTcpClient(); }
					catch (Exception) { return; }
					Thread t = new Thread(() => Serve(c));
					t.IsBackground = true;
					t.Start();
				}
			});
			accept.IsBackground = true;
			accept.Start();

			Console.WriteLine("accounts: {0} ({1} accounts, {2} groups, domain {3})", Path.GetFullPath(accounts), book.BySid.Count, book.Groups.Count, book.Domain);
			Console.WriteLine("sms gateway log: {0}", _svc.Sms.Path);
			Console.WriteLine("listening " + port);

			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
			listener.Stop();
			return 0;
		}

		static void Serve(TcpClient c)
		{
			TcpSession session = null;
			try {
				NetworkStream stream = c.GetStream();
				ByteReader r = new ByteReader(stream);
				string first = r.ReadLine();
				while (first != null && first.Trim().Length == 0) first = r.ReadLine();
				if (first == null) return;

				if (HttpSide.IsRequestLine(first)) {
					_http.Serve(stream, r, first);
					return;
				}

				session = new TcpSession(c, stream);
				Console.WriteLine("#{0} SIP-C connection from {1}", session.No, c.Client.RemoteEndPoint);
				SipcMsg m;
				while ((m = SipcMsg.Read(r, first)) != null) {
					first = null;
					_svc.Handle(session, m);
				}
			}
			catch (FormatException ex) {
				Console.WriteLine("#{0} unreadable SIP-C, closing: {1}", session != null ? session.No : 0, ex.Message);
			}
			catch (IOException ex) {
				Console.WriteLine("#{0} connection lost: {1}", session != null ? session.No : 0, ex.Message);
			}
			catch (ObjectDisposedException) { }
			catch (Exception ex) {
				Console.WriteLine("connection error: {0}", ex);
			}
			finally {
				if (session != null) {
					_svc.Unregister(session);
					Console.WriteLine("#{0} connection closed", session.No);
				}
				try { c.Close(); } catch { }
			}
		}
	}
}
