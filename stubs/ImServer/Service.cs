// Part of the IM service stand-in (see Program.cs): the SIP-C side. A Session is one client connection
// (raw TCP, or the HTTP tunnel); Service answers its requests from the accounts and the live state,
// routes IMs, hands SMS to the gateway and pushes presence notifies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Xml;
using Imps.Client.Core;

namespace Stubs.ImServer
{
	public abstract class Session
	{
		static int _count;
		public readonly int No = System.Threading.Interlocked.Increment(ref _count);
		public Account User;           // named by the F of the first REGISTER
		public bool Registered;
		public string Nonce;           // of the last challenge
		public HashSet<long> Watching = new HashSet<long>();   // accounts whose presence it subscribed to
		public Dictionary<string, long> CallIds = new Dictionary<string, long>();   // per peer, for server requests
		long _nextCallId = 1000000000; // far above the client's own call-ids, which count from 1
		int _cseq;

		public long NewCallId() { return _nextCallId++; }
		public int NextCSeq() { return ++_cseq; }

		public long CallIdFor(string peer)
		{
			long id;
			if (!CallIds.TryGetValue(peer, out id)) CallIds[peer] = id = NewCallId();
			return id;
		}

		public abstract string Kind { get; }
		public abstract void Send(SipcMsg m);
		public abstract void Close();
	}

	public class TcpSession : Session
	{
		readonly TcpClient _client;
		readonly Stream _stream;
		readonly object _write = new object();

		public TcpSession(TcpClient client, Stream stream)
		{
			_client = client;
			_stream = stream;
			client.SendTimeout = 10000;   // a client that stops reading must not hold up the others
		}

		public override string Kind { get { return "tcp"; } }

		public override void Send(SipcMsg m)
		{
			byte[] b = m.ToBytes();
			try {
				lock (_write) _stream.Write(b, 0, b.Length);
			}
			catch (Exception ex) {
				Console.WriteLine("#{0} send failed: {1}", No, ex.Message);
				Close();
			}
		}

		public override void Close()
		{
			try { _client.Close(); } catch { }
		}
	}

	// The HTTP tunnel: what the server sends waits here until the client's next POST collects it.
	public class TunnelSession : Session
	{
		readonly List<byte[]> _queue = new List<byte[]>();
		public bool Closed;

		public override string Kind { get { return "tunnel"; } }

		public override void Send(SipcMsg m)
		{
			lock (_queue) _queue.Add(m.ToBytes());
		}

		public byte[] Drain()
		{
			MemoryStream ms = new MemoryStream();
			lock (_queue) {
				foreach (byte[] b in _queue) ms.Write(b, 0, b.Length);
				_queue.Clear();
			}
			return ms.ToArray();
		}

		public override void Close() { Closed = true; }
	}

	public class Service
	{
		public const int RegisterExpires = 600;
		public const int SubscribeExpires = 25200;
		public const int SsiLifetime = 3600;

		public readonly object Sync = new object();
		public readonly AccountBook Book;
		public readonly SmsGateway Sms;
		readonly Dictionary<string, KeyValuePair<long, DateTime>> _ssic = new Dictionary<string, KeyValuePair<long, DateTime>>();
		int _messageNo;

		public Service(AccountBook book, SmsGateway sms) { Book = book; Sms = sms; }

		#region SSI credentials and the password digest

		// The SSI digest: hex(salt4 || SHA1(salt4 || SHA1(utf8(password)))), as the client hashes it.
		public static string HashPassword(string password, byte[] salt)
		{
			using (SHA1 sha1 = SHA1.Create()) {
				byte[] inner = sha1.ComputeHash(Encoding.UTF8.GetBytes(password));
				byte[] b2 = new byte[salt.Length + inner.Length];
				Buffer.BlockCopy(salt, 0, b2, 0, salt.Length);
				Buffer.BlockCopy(inner, 0, b2, salt.Length, inner.Length);
				byte[] outer = sha1.ComputeHash(b2);
				byte[] all = new byte[salt.Length + outer.Length];
				Buffer.BlockCopy(salt, 0, all, 0, salt.Length);
				Buffer.BlockCopy(outer, 0, all, salt.Length, outer.Length);
				return ComputeAuthResponse.BinaryToHex(all);
			}
		}

		// True when digest (48 hex chars: salt and hash) was made from the account's password.
		public static bool CheckDigest(Account a, string digest)
		{
			if (digest == null || digest.Length != 48) return false;
			byte[] salt;
			try { salt = ComputeAuthResponse.HexToBinary(digest.Substring(0, 8)); }
			catch (FormatException) { return false; }
			return string.Equals(HashPassword(a.Password, salt), digest, StringComparison.OrdinalIgnoreCase);
		}

		// A new ssic credential: base64 of [1, lifetime as little-endian int32, 16 random bytes].
		public string NewSsic(Account a)
		{
			byte[] b = new byte[21];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
			b[0] = 1;
			Buffer.BlockCopy(BitConverter.GetBytes(SsiLifetime), 0, b, 1, 4);
			string s = Convert.ToBase64String(b);
			lock (Sync) _ssic[s] = new KeyValuePair<long, DateTime>(a.Sid, DateTime.UtcNow.AddSeconds(SsiLifetime));
			return s;
		}

		public Account FindBySsic(string ssic)
		{
			KeyValuePair<long, DateTime> v;
			lock (Sync) {
				if (ssic == null || !_ssic.TryGetValue(ssic, out v)) return null;
				if (v.Value < DateTime.UtcNow) { _ssic.Remove(ssic); return null; }
				return Book.Find(v.Key);
			}
		}

		static readonly FieldInfo CNonceField = typeof(ComputeAuthResponse).GetField("_cnonce", BindingFlags.NonPublic | BindingFlags.Instance);

		// The REGISTER response the client computes (ComputeAuthResponse, the same file as the client's),
		// from the account's password, the salt and cnonce of the A header and the nonce of the challenge.
		string ExpectedResponse(Account a, string sid, string salt, string nonce, string cnonce)
		{
			string pwdhash = HashPassword(a.Password, ComputeAuthResponse.HexToBinary(salt));
			ComputeAuthResponse car = new ComputeAuthResponse(sid, pwdhash, Book.Domain, nonce, true);
			if (CNonceField == null) throw new MissingFieldException("ComputeAuthResponse._cnonce");
			CNonceField.SetValue(car, cnonce);
			return car.ComputeResponse();
		}

		#endregion

		#region dispatch

		public void Handle(Session s, SipcMsg m)
		{
			lock (Sync) {
				if (!m.IsRequest) {
					Console.WriteLine("#{0} <- {1} (I {2}, Q {3})", s.No, m.StartLine, m.Get("I"), m.Get("Q"));
					return;
				}
				Console.WriteLine("#{0} <- {1}{2}", s.No, m.StartLine, m.Event != null ? " N: " + m.Event : "");
				try {
					Dispatch(s, m);
				}
				catch (XmlException ex) {
					Console.WriteLine("#{0} unreadable body of {1}: {2}", s.No, m.StartLine, ex.Message);
					Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				}
				catch (Exception ex) {
					Console.WriteLine("#{0} error on {1}: {2}", s.No, m.StartLine, ex);
					Reply(s, SipcMsg.Response(m, 500, "Server Internal Error"));
				}
			}
		}

		void Reply(Session s, SipcMsg r)
		{
			Console.WriteLine("#{0} -> {1}", s.No, r.StartLine);
			s.Send(r);
		}

		void Dispatch(Session s, SipcMsg m)
		{
			if (m.Method == "R") { Register(s, m); return; }
			if (m.Method == "A") return;   // ACK of a 200 to INVITE: no reply
			if (!s.Registered) {
				Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
				return;
			}
			if (m.Get("F") != null && Book.FindAccount(m.Get("F")) != s.User) {
				Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
				return;
			}
			switch (m.Method) {
				case "S": ServiceRequest(s, m); return;
				case "SUB": Subscribe(s, m); return;
				case "M": Message(s, m); return;
				case "I": Invite(s, m); return;
				case "IN": Info(s, m); return;
				case "B":
				case "C":
				case "O":
					Reply(s, SipcMsg.Response(m, 200, "OK"));
					return;
			}
			Unknown(s, m);
		}

		void Unknown(Session s, SipcMsg m)
		{
			Console.WriteLine("#{0} not implemented:\n{1}", s.No, m);
			Reply(s, SipcMsg.Response(m, 501, "Not Implemented"));
		}

		void ServiceRequest(Session s, SipcMsg m)
		{
			switch (m.Event) {
				case "GetPersonalInfo": GetPersonalInfo(s, m); return;
				case "SetPersonalInfo": SetPersonalInfo(s, m); return;
				case "SetPersonalConfig": SetPersonalConfig(s, m); return;
				case "GetContactList": GetContactList(s, m); return;
				case "SetPresence": SetPresence(s, m); return;
				case "GetGlobalPermission":
				case "GetContactPermission": GetPermission(s, m); return;
				case "GetContactsInfo": GetContactsInfo(s, m); return;
				case "GetOfflineMessages": GetOfflineMessages(s, m); return;
				case "GetScore": GetScore(s, m); return;
				case "PGGetGroupList": PGGetGroupList(s, m); return;
				case "PGGetGroupInfo": PGGetGroupInfo(s, m); return;
				case "PGGetPersonalInfo": PGGetPersonalInfo(s, m); return;
				case "PGGetGroupMembers": PGGetGroupMembers(s, m); return;
				case "PGSetPresence": PGSetPresence(s, m); return;
			}
			Unknown(s, m);
		}

		#endregion

		#region helpers

		static XmlDocument Body(SipcMsg m)
		{
			XmlDocument doc = new XmlDocument();
			string text = m.BodyText.Trim();
			if (text.Length > 0) doc.LoadXml(text);
			return doc;
		}

		static string Esc(string s) { return SecurityElement.Escape(s ?? ""); }

		static string Attr(XmlNode n, string name)
		{
			XmlAttribute a = n == null || n.Attributes == null ? null : n.Attributes[name];
			return a == null ? null : a.Value;
		}

		static SipcMsg Ok(SipcMsg req, string body)
		{
			SipcMsg r = SipcMsg.Response(req, 200, "OK");
			if (body != null) r.BodyText = body;
			return r;
		}

		// A server request to s, with a call-id of its own.
		SipcMsg NewRequest(Session s, string method, long callId)
		{
			return SipcMsg.Request(method, Book.Domain).Add("I", callId.ToString()).Add("Q", s.NextCSeq() + " " + method);
		}

		string Presence(Account a)
		{
			int value = a.Online ? a.Presence : 0;
			return "<presence uri=\"" + Esc(Book.UriOf(a)) + "\"><basic value=\"" + value + "\" desc=\"" + Esc(a.Online ? a.PresenceDesc : "")
				+ "\" device-type=\"PC\" device-caps=\"" + Esc(a.Online ? a.DeviceCaps : "") + "\"/>"
				+ "<personal nickname=\"" + Esc(a.Nickname) + "\" impresa=\"" + Esc(a.Impresa) + "\"/>"
				+ SmsStatus(a) + "</presence>";
		}

		// The SMS status: how long a still takes no SMS (0 = takes SMS).
		static string SmsStatus(Account a)
		{
			TimeSpan smsOff = a.SmsOffUntil > DateTime.UtcNow ? a.SmsOffUntil - DateTime.UtcNow : TimeSpan.Zero;
			smsOff = new TimeSpan(smsOff.Days, smsOff.Hours, smsOff.Minutes, smsOff.Seconds);
			return "<extended type=\"sms\">" + smsOff.ToString("c") + "</extended>";
		}

		// BN presence to s about the given accounts (the client does not answer BN).
		void NotifyPresence(Session s, List<Account> about)
		{
			if (about.Count == 0) return;
			StringBuilder sb = new StringBuilder("<events><event type=\"PresenceChanged\">");
			foreach (Account a in about) sb.Append(Presence(a));
			sb.Append("</event></events>");
			SipcMsg n = NewRequest(s, "BN", s.CallIdFor("notify")).Add("N", "presence");
			n.BodyText = sb.ToString();
			Console.WriteLine("#{0} -> BN presence ({1} contact(s))", s.No, about.Count);
			s.Send(n);
		}

		// BN presence to s about its own user: the client subscribes to its own extended presence only
		// (the SMS status).
		void NotifyOwnPresence(Session s)
		{
			SipcMsg n = NewRequest(s, "BN", s.CallIdFor("notify")).Add("N", "presence");
			n.BodyText = "<events><event type=\"PresenceChanged\"><presence uri=\"" + Esc(Book.UriOf(s.User)) + "\">" + SmsStatus(s.User) + "</presence></event></events>";
			Console.WriteLine("#{0} -> BN own presence", s.No);
			s.Send(n);
		}

		// Tells every session that subscribed to a's presence about it.
		void PresenceChanged(Account a)
		{
			foreach (Account b in Book.BySid.Values)
				if (b.Session != null && b.Session.Registered && b.Session.Watching.Contains(a.Sid))
					NotifyPresence(b.Session, new List<Account> { a });
		}

		void ReadPresence(Account a, XmlDocument body)
		{
			XmlNode basic = body.SelectSingleNode("//presence/basic");
			int v;
			if (basic != null && int.TryParse(Attr(basic, "value"), out v)) {
				a.Presence = v;
				a.PresenceDesc = Attr(basic, "desc") ?? "";
			}
			XmlNode sms = body.SelectSingleNode("//presence/extended[@type='sms']");
			TimeSpan ts;
			if (sms != null && TimeSpan.TryParse(sms.InnerText.Trim(), out ts))
				a.SmsOffUntil = ts > TimeSpan.Zero ? DateTime.UtcNow + ts : DateTime.MinValue;
		}

		#endregion

		#region REGISTER

		void Register(Session s, SipcMsg m)
		{
			Account a = Book.FindAccount(m.Get("F"));
			if (a == null) {
				Reply(s, SipcMsg.Response(m, 404, "Not Found"));
				return;
			}
			string x = m.Get("X");
			if (s.Registered) {
				if (s.User != a) {
					Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
					return;
				}
				if (x == "0") {   // sign-out
					Reply(s, SipcMsg.Response(m, 200, "OK").Add("X", "0"));
					Unregister(s);
					return;
				}
				Reply(s, SipcMsg.Response(m, 200, "OK").Add("X", RegisterExpires.ToString()));   // keep-alive
				return;
			}
			if (x == "0") {
				Reply(s, SipcMsg.Response(m, 200, "OK").Add("X", "0"));
				return;
			}

			string auth = m.Get("A");
			if (auth == null || s.Nonce == null || s.User != a) {
				byte[] nb = new byte[16];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(nb);
				s.Nonce = ComputeAuthResponse.BinaryToHex(nb);
				s.User = a;
				Reply(s, SipcMsg.Response(m, 401, "Unauthorized").Add("W", "Digest algorithm=\"SHA1-sess\",nonce=\"" + s.Nonce + "\""));
				return;
			}

			// A: Digest algorithm="SHA1-sess",response="..",cnonce="..",salt=".."
			Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			int sp = auth.IndexOf(' ');
			foreach (string part in auth.Substring(sp + 1).Split(',')) {
				int eq = part.IndexOf('=');
				if (eq > 0) p[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim().Trim('"');
			}
			string response, cnonce, salt;
			p.TryGetValue("response", out response);
			p.TryGetValue("cnonce", out cnonce);
			p.TryGetValue("salt", out salt);
			if (string.IsNullOrEmpty(response) || string.IsNullOrEmpty(cnonce) || salt == null || salt.Length != 8) {
				Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				return;
			}
			string expected;
			try { expected = ExpectedResponse(a, m.Get("F"), salt, s.Nonce, cnonce); }
			catch (FormatException) { expected = null; }
			s.Nonce = null;
			if (!string.Equals(expected, response, StringComparison.OrdinalIgnoreCase)) {
				Console.WriteLine("#{0} REGISTER of {1}: the digest response does not match", s.No, a.Sid);
				Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
				return;
			}

			Session old = a.Session;
			if (old != null && old != s) {   // the account signed in elsewhere: the old connection is told so
				SipcMsg n = NewRequest(old, "BN", old.CallIdFor("notify")).Add("N", "registration");
				n.BodyText = "<events><event type=\"deregistered\"/></events>";
				Console.WriteLine("#{0} -> BN registration deregistered", old.No);
				old.Send(n);
				old.Registered = false;
				old.Watching.Clear();
			}

			XmlDocument body = Body(m);
			ReadPresence(a, body);
			XmlNode caps = body.SelectSingleNode("//caps");
			a.DeviceCaps = Attr(caps, "value") ?? "";
			s.Registered = true;
			s.User = a;
			a.Session = s;

			SipcMsg r = Ok(m, "<results><client>" + ConfigXml(a) + "</client><user-info personal-info-version=\"" + a.PersonalVersion
				+ "\" contact-version=\"1\" permission-version=\"1\"/><presence result=\"200\"/></results>");
			r.Add("X", RegisterExpires.ToString());
			Reply(s, r);
			Console.WriteLine("#{0} {1} registered ({2})", s.No, a.Sid, s.Kind);
			PresenceChanged(a);
		}

		public void Unregister(Session s)
		{
			lock (Sync) {
				Account a = s.User;
				bool was = s.Registered && a != null && a.Session == s;
				s.Registered = false;
				s.Watching.Clear();
				if (was) {
					a.Session = null;
					Console.WriteLine("#{0} {1} signed out", s.No, a.Sid);
					PresenceChanged(a);
				}
			}
		}

		string ConfigXml(Account a)
		{
			if (a.Config == null) return "<config version=\"" + a.ConfigVersion + "\" save-message=\"1\"/>";
			a.Config.SetAttribute("version", a.ConfigVersion.ToString());
			if (!a.Config.HasAttribute("save-message")) a.Config.SetAttribute("save-message", "1");
			return a.Config.OuterXml;
		}

		#endregion

		#region personal info, config, presence

		string PersonalXml(Account a)
		{
			return "<personal version=\"" + a.PersonalVersion + "\" nickname=\"" + Esc(a.Nickname) + "\" name=\"" + Esc(a.Name)
				+ "\" mobile-no=\"" + Esc(a.Mobile) + "\" impresa=\"" + Esc(a.Impresa) + "\" gender=\"" + a.Gender
				+ "\" portrait-crc=\"0\" provisioning=\"1\"/>";
		}

		void GetPersonalInfo(Session s, SipcMsg m)
		{
			Reply(s, Ok(m, "<results>" + PersonalXml(s.User) + ConfigXml(s.User) + "</results>"));
		}

		void SetPersonalInfo(Session s, SipcMsg m)
		{
			XmlNode personal = Body(m).SelectSingleNode("//personal");
			if (personal == null) {
				Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				return;
			}
			Account a = s.User;
			a.Nickname = Attr(personal, "nickname") ?? a.Nickname;
			a.Name = Attr(personal, "name") ?? a.Name;
			a.Impresa = Attr(personal, "impresa") ?? a.Impresa;
			int g;
			if (int.TryParse(Attr(personal, "gender"), out g)) a.Gender = g;
			a.PersonalVersion++;
			Reply(s, Ok(m, "<results>" + PersonalXml(a) + "</results>"));
			PresenceChanged(a);
		}

		void SetPersonalConfig(Session s, SipcMsg m)
		{
			XmlElement config = Body(m).SelectSingleNode("//config") as XmlElement;
			if (config == null) {
				Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				return;
			}
			s.User.Config = config;
			s.User.ConfigVersion++;
			Reply(s, Ok(m, "<results>" + ConfigXml(s.User) + "</results>"));
		}

		void SetPresence(Session s, SipcMsg m)
		{
			XmlDocument body = Body(m);
			if (body.SelectSingleNode("//presence") == null) {
				Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				return;
			}
			ReadPresence(s.User, body);
			Reply(s, Ok(m, "<results>" + Presence(s.User) + "</results>"));
			PresenceChanged(s.User);
		}

		#endregion

		#region contact list, contacts' info, permissions, subscription

		string BuddyUri(BuddyEntry b)
		{
			return b.Sid != 0 ? Book.UriOf(Book.Find(b.Sid)) : "tel:" + b.Mobile;
		}

		void GetContactList(Session s, SipcMsg m)
		{
			Account a = s.User;
			string version = "1";   // the lists never change while the stand-in runs
			XmlNode contacts = Body(m).SelectSingleNode("//contacts");
			if (contacts != null && Attr(contacts, "version") == version) {   // the client's list is current
				Reply(s, Ok(m, "<results><contacts version=\"" + version + "\"/></results>"));
				return;
			}
			StringBuilder sb = new StringBuilder("<results><contacts version=\"" + version + "\"><buddy-lists>");
			foreach (BuddyList l in a.Lists)
				sb.Append("<buddy-list id=\"" + l.Id + "\" name=\"" + Esc(l.Name) + "\"/>");
			sb.Append("</buddy-lists><buddies>");
			foreach (BuddyEntry b in a.Buddies)
				if (b.Sid != 0)
					sb.Append("<buddy uri=\"" + Esc(BuddyUri(b)) + "\" local-name=\"" + Esc(b.LocalName) + "\" buddy-lists=\""
						+ string.Join(";", b.Lists.ConvertAll(i => i.ToString()).ToArray()) + "\" relation-status=\"1\"/>");
			sb.Append("</buddies><mobile-buddies>");
			foreach (BuddyEntry b in a.Buddies)
				if (b.Sid == 0)
					sb.Append("<mobile-buddy uri=\"" + Esc(BuddyUri(b)) + "\" local-name=\"" + Esc(b.LocalName) + "\" buddy-lists=\""
						+ string.Join(";", b.Lists.ConvertAll(i => i.ToString()).ToArray()) + "\" relation-status=\"1\"/>");
			sb.Append("</mobile-buddies><chat-friends/><blacklist/></contacts></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		void GetContactsInfo(Session s, SipcMsg m)
		{
			StringBuilder sb = new StringBuilder("<results><contacts>");
			foreach (XmlNode c in Body(m).SelectNodes("//contacts/contact")) {
				string uri = Attr(c, "uri") ?? "";
				Account a = Book.FindAccount(uri);
				string tel = AccountBook.TelNumber(uri);
				if (a != null)
					sb.Append("<contact uri=\"" + Esc(uri) + "\" status-code=\"200\">" + PersonalXml(a)
						+ "<extended score-level=\"" + a.Level + "\"/></contact>");
				else if (tel != null)
					sb.Append("<contact uri=\"" + Esc(uri) + "\" status-code=\"200\"><personal provisioning=\"1\" mobile-no=\"" + tel + "\"/></contact>");
				else
					sb.Append("<contact uri=\"" + Esc(uri) + "\" status-code=\"404\"/>");
			}
			sb.Append("</contacts></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		// No account here has permissions set apart from the defaults: the answer carries the version only.
		void GetPermission(Session s, SipcMsg m)
		{
			if (Body(m).SelectSingleNode("//permissions") == null) {
				Reply(s, SipcMsg.Response(m, 400, "Bad Request"));
				return;
			}
			Reply(s, Ok(m, "<results><permissions version=\"1\"/></results>"));
		}

		void Subscribe(Session s, SipcMsg m)
		{
			XmlDocument body = Body(m);
			bool sub = m.Get("X") != "0";
			if (m.Event == "PGPresence") {
				StringBuilder gs = new StringBuilder("<results><groups>");
				foreach (XmlNode g in body.SelectNodes("//groups/group")) {
					PersonalGroup pg = Book.FindGroup(Attr(g, "uri"));
					int code = pg == null ? 404 : pg.Find(s.User.Sid) == null ? 403 : 200;
					gs.Append("<group uri=\"" + Esc(Attr(g, "uri")) + "\" status-code=\"" + code + "\"/>");
				}
				gs.Append("</groups></results>");
				Reply(s, Ok(m, gs.ToString()).Add("X", sub ? SubscribeExpires.ToString() : "0"));
				return;
			}
			if (m.Event != "presence") {
				Unknown(s, m);
				return;
			}
			List<Account> about = new List<Account>();
			bool own = false;
			StringBuilder sb = new StringBuilder("<results><subscription><contacts>");
			foreach (XmlNode c in body.SelectNodes("//subscription/contacts/contact")) {
				string uri = Attr(c, "uri") ?? "";
				Account a = Book.FindAccount(uri);
				sb.Append("<contact uri=\"" + Esc(uri) + "\"" + (a == null && AccountBook.TelNumber(uri) == null ? " status-code=\"404\"" : "") + "/>");
				if (a == s.User) own = sub;
				if (a == null || a == s.User) continue;
				if (sub) {
					s.Watching.Add(a.Sid);
					about.Add(a);
				}
				else s.Watching.Remove(a.Sid);
			}
			sb.Append("</contacts></subscription></results>");
			Reply(s, Ok(m, sb.ToString()).Add("X", sub ? SubscribeExpires.ToString() : "0"));
			if (sub) NotifyPresence(s, about);
			if (own) NotifyOwnPresence(s);
		}

		#endregion

		#region messages and SMS

		void Message(Session s, SipcMsg m)
		{
			string ev = m.Event;
			if (ev == "SendSMS" || ev == "SendCatSMS" || ev == "PGSendSMS" || ev == "PGSendCatSMS") {
				SendSms(s, m);
				return;
			}
			if (ev != null && ev != "CatMsg" && ev != "auto-reply") {
				Unknown(s, m);
				return;
			}
			string to = m.Get("T");
			string text = m.BodyText;
			string contentType = m.Get("C") ?? "text/plain";
			string id = NewMessageId();
			DateTime now = DateTime.UtcNow;

			PersonalGroup g = Book.FindGroup(to);
			if (g != null) {
				if (g.Find(s.User.Sid) == null) {
					Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
					return;
				}
				foreach (Member mem in g.Members) {
					Account r = Book.Find(mem.Sid);
					if (r == s.User || r.Session == null) continue;
					SipcMsg d = NewRequest(r.Session, "M", r.Session.CallIdFor(Book.UriOf(g))).Add("F", Book.UriOf(g))
						.Add("SO", Book.UriOf(s.User)).Add("C", contentType).Add("D", now.ToString("R")).Add("XI", id);
					d.BodyText = text;
					Console.WriteLine("#{0} -> M from {1} in {2}", r.Session.No, s.User.Sid, Book.UriOf(g));
					r.Session.Send(d);
				}
				Reply(s, SipcMsg.Response(m, 200, "OK").Add("D", now.ToString("R")).Add("XI", id));
				return;
			}

			Account to_ = Book.FindAccount(to);
			if (to_ == null) {
				Reply(s, SipcMsg.Response(m, 404, "Not Found"));
				return;
			}
			OfflineMessage msg = new OfflineMessage { From = Book.UriOf(s.User), ContentType = contentType, Text = text, Time = now, Id = id };
			if (to_.Session != null) Deliver(to_.Session, msg);
			else {
				to_.Offline.Add(msg);
				Console.WriteLine("kept for {0} (offline): message {1} from {2}", to_.Sid, id, s.User.Sid);
			}
			Reply(s, SipcMsg.Response(m, 200, "OK").Add("D", now.ToString("R")).Add("XI", id));
		}

		string NewMessageId()
		{
			return DateTime.UtcNow.ToString("yyyyMMddHHmmss") + (++_messageNo).ToString("D6");
		}

		void Deliver(Session to, OfflineMessage msg)
		{
			SipcMsg d = NewRequest(to, "M", to.CallIdFor(msg.From)).Add("F", msg.From).Add("C", msg.ContentType)
				.Add("D", msg.Time.ToString("R")).Add("XI", msg.Id);
			d.BodyText = msg.Text;
			Console.WriteLine("#{0} -> M from {1}", to.No, msg.From);
			to.Send(d);
		}

		void GetOfflineMessages(Session s, SipcMsg m)
		{
			Reply(s, SipcMsg.Response(m, 200, "OK"));
			List<OfflineMessage> list = new List<OfflineMessage>(s.User.Offline);
			s.User.Offline.Clear();
			foreach (OfflineMessage msg in list) Deliver(s, msg);
		}

		void SendSms(Session s, SipcMsg m)
		{
			string to = m.Get("T");
			string text = m.BodyText;
			List<string> numbers = new List<string>();
			if (m.Event.StartsWith("PG")) {
				PersonalGroup g = Book.FindGroup(to);
				if (g == null) {
					Reply(s, SipcMsg.Response(m, 404, "Not Found"));
					return;
				}
				if (g.Find(s.User.Sid) == null) {
					Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
					return;
				}
				foreach (Member mem in g.Members) {
					Account r = Book.Find(mem.Sid);
					if (r != s.User && r.Mobile.Length > 0 && r.SmsOffUntil <= DateTime.UtcNow) numbers.Add(r.Mobile);
				}
			}
			else {
				Account r = Book.FindAccount(to);
				string number = r != null ? r.Mobile : AccountBook.TelNumber(to);
				if (string.IsNullOrEmpty(number)) {
					Reply(s, SipcMsg.Response(m, 404, "Not Found"));
					return;
				}
				if (r != null && r.SmsOffUntil > DateTime.UtcNow) {   // the recipient does not take SMS now
					Reply(s, SipcMsg.Response(m, 480, "Temporarily Unavailable"));
					return;
				}
				numbers.Add(number);
			}
			foreach (string n in numbers) Sms.Send(s.User.Sid, n, text);
			Reply(s, SipcMsg.Response(m, 200, "OK").Add("D", DateTime.UtcNow.ToString("R")).Add("XI", NewMessageId()));
		}

		void Invite(Session s, SipcMsg m)
		{
			string to = m.Get("T");
			PersonalGroup g = Book.FindGroup(to);
			Account a = g == null ? Book.FindAccount(to) : null;
			if (g == null && a == null) {
				Reply(s, SipcMsg.Response(m, 404, "Not Found"));
				return;
			}
			if (g != null && g.Find(s.User.Sid) == null) {
				Reply(s, SipcMsg.Response(m, 403, "Forbidden"));
				return;
			}
			SipcMsg r = SipcMsg.Response(m, 200, "OK");
			foreach (string k in m.GetAll("K")) r.Add("K", k);   // the session offers what the inviter supports
			Reply(s, r);
		}

		void Info(Session s, SipcMsg m)
		{
			string to = m.Get("T");
			if (to != null && Book.FindGroup(to) == null && Book.FindAccount(to) == null) {
				Reply(s, SipcMsg.Response(m, 404, "Not Found"));
				return;
			}
			Reply(s, SipcMsg.Response(m, 200, "OK"));
		}

		#endregion

		#region score and personal groups

		void GetScore(Session s, SipcMsg m)
		{
			Account a = s.User;
			Reply(s, Ok(m, "<results><score value=\"" + a.Score + "\" level=\"" + a.Level + "\" level-score=\"" + a.LevelScore + "\"/></results>"));
		}

		List<PersonalGroup> GroupsOf(Account a)
		{
			List<PersonalGroup> r = new List<PersonalGroup>();
			foreach (PersonalGroup g in Book.Groups.Values) if (g.Find(a.Sid) != null) r.Add(g);
			return r;
		}

		void PGGetGroupList(Session s, SipcMsg m)
		{
			List<PersonalGroup> groups = GroupsOf(s.User);
			List<string> ids = groups.ConvertAll(g => g.Id.ToString());
			string version = ids.Count == 0 ? "0" : string.Join("-", ids.ToArray());
			StringBuilder sb = new StringBuilder("<results><group-list version=\"" + version + "\">");
			foreach (PersonalGroup g in groups)
				sb.Append("<group uri=\"" + Esc(Book.UriOf(g)) + "\" name=\"" + Esc(g.Name) + "\" identity=\"" + g.Find(s.User.Sid).Identity + "\"/>");
			sb.Append("</group-list></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		void PGGetGroupInfo(Session s, SipcMsg m)
		{
			StringBuilder sb = new StringBuilder("<results><groups>");
			foreach (XmlNode n in Body(m).SelectNodes("//groups/group")) {
				string uri = Attr(n, "uri") ?? "";
				PersonalGroup g = Book.FindGroup(uri);
				if (g == null || g.Find(s.User.Sid) == null)
					sb.Append("<group uri=\"" + Esc(uri) + "\" status-code=\"404\"/>");
				else
					sb.Append("<group uri=\"" + Esc(uri) + "\" status-code=\"200\" attributes-version=\"1\" name=\"" + Esc(g.Name)
						+ "\" introduce=\"" + Esc(g.Introduce) + "\" bulletin=\"" + Esc(g.Bulletin) + "\" current-member-count=\"" + g.Members.Count
						+ "\" limit-member-count=\"" + g.Limit + "\"/>");
			}
			sb.Append("</groups></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		void PGGetPersonalInfo(Session s, SipcMsg m)
		{
			StringBuilder sb = new StringBuilder("<results><personal-properties>");
			foreach (XmlNode n in Body(m).SelectNodes("//personal-properties/personal-property")) {
				string uri = Attr(n, "group-uri") ?? "";
				PersonalGroup g = Book.FindGroup(uri);
				Member me = g == null ? null : g.Find(s.User.Sid);
				if (me == null)
					sb.Append("<personal-property group-uri=\"" + Esc(uri) + "\" status-code=\"404\" group-nickname=\"\" sms-recv-policy=\"1\" msg-recv-policy=\"1\"/>");
				else
					sb.Append("<personal-property group-uri=\"" + Esc(uri) + "\" status-code=\"200\" group-nickname=\""
						+ Esc(me.Nickname.Length > 0 ? me.Nickname : s.User.Nickname) + "\" sms-recv-policy=\"1\" msg-recv-policy=\"1\"/>");
			}
			sb.Append("</personal-properties></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		void PGGetGroupMembers(Session s, SipcMsg m)
		{
			StringBuilder sb = new StringBuilder("<results><groups>");
			foreach (XmlNode n in Body(m).SelectNodes("//groups/group")) {
				string uri = Attr(n, "uri") ?? "";
				PersonalGroup g = Book.FindGroup(uri);
				if (g == null || g.Find(s.User.Sid) == null) {
					sb.Append("<group uri=\"" + Esc(uri) + "\" status-code=\"404\" member-list-major-version=\"\" member-list-minor-version=\"\"/>");
					continue;
				}
				sb.Append("<group uri=\"" + Esc(uri) + "\" status-code=\"200\" member-list-major-version=\"1\" member-list-minor-version=\"" + g.Members.Count + "\">");
				foreach (Member mem in g.Members) {
					Account a = Book.Find(mem.Sid);
					sb.Append("<member uri=\"" + Esc(Book.UriOf(a)) + "\" nickname=\"" + Esc(mem.Nickname) + "\" iicnickname=\"" + Esc(a.Nickname)
						+ "\" identity=\"" + mem.Identity + "\"/>");
				}
				sb.Append("</group>");
			}
			sb.Append("</groups></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		void PGSetPresence(Session s, SipcMsg m)
		{
			StringBuilder sb = new StringBuilder("<results><groups>");
			foreach (XmlNode n in Body(m).SelectNodes("//groups/group")) {
				string uri = Attr(n, "uri") ?? "";
				PersonalGroup g = Book.FindGroup(uri);
				Member me = g == null ? null : g.Find(s.User.Sid);
				int v;
				if (me != null && int.TryParse(Attr(n.SelectSingleNode("presence/basic"), "value"), out v)) me.Presence = v;
				sb.Append("<group uri=\"" + Esc(uri) + "\" status-code=\"" + (me == null ? 404 : 200) + "\"/>");
			}
			sb.Append("</groups></results>");
			Reply(s, Ok(m, sb.ToString()));
		}

		#endregion
	}
}
