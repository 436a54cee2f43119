// Part of the IM service stand-in (see Program.cs): the accounts, buddy lists and personal groups read
// from the accounts file, with each account's live state; and the stand-in SMS gateway.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Stubs.ImServer
{
	public class BuddyList
	{
		public int Id;
		public string Name;
	}

	public class BuddyEntry
	{
		public long Sid;          // an account's buddy (sip uri), or 0
		public string Mobile;     // a mobile buddy (tel uri) when Sid is 0
		public string LocalName = "";
		public List<int> Lists = new List<int>();
	}

	public class Member
	{
		public long Sid;
		public int Identity;      // 1 super manager (owner), 2 manager, 3 member
		public string Nickname = "";
		public int Presence;      // set by PGSetPresence
	}

	public class PersonalGroup
	{
		public long Id;
		public string Name = "";
		public string Introduce = "";
		public string Bulletin = "";
		public int Limit = 100;
		public List<Member> Members = new List<Member>();

		public Member Find(long sid)
		{
			foreach (Member m in Members) if (m.Sid == sid) return m;
			return null;
		}
	}

	public class Account
	{
		public long Sid;
		public string Mobile = "";
		public string Password = "";
		public string Nickname = "";
		public string Name = "";
		public string Impresa = "";
		public int Gender;
		public int Score, Level, LevelScore;
		public List<BuddyList> Lists = new List<BuddyList>();
		public List<BuddyEntry> Buddies = new List<BuddyEntry>();

		// live state
		public int PersonalVersion = 1;
		public int ConfigVersion = 1;
		public XmlElement Config;             // the last <config> of SetPersonalConfig
		public int Presence;                  // as set by REGISTER / SetPresence; reported 0 while offline
		public string PresenceDesc = "";
		public string DeviceCaps = "";
		public DateTime SmsOffUntil = DateTime.MinValue;   // SMS status: no SMS delivered before this time
		public Session Session;               // the registered connection, or null
		public List<OfflineMessage> Offline = new List<OfflineMessage>();

		public bool Online { get { return Session != null; } }

		public BuddyEntry FindBuddy(long sid)
		{
			foreach (BuddyEntry b in Buddies) if (b.Sid == sid) return b;
			return null;
		}
	}

	public class OfflineMessage
	{
		public string From;          // sender uri
		public string ContentType;
		public string Text;
		public DateTime Time;
		public string Id;
	}

	public class AccountBook
	{
		public string Domain = "im.example";
		public Dictionary<long, Account> BySid = new Dictionary<long, Account>();
		public Dictionary<string, Account> ByMobile = new Dictionary<string, Account>();
		public Dictionary<long, PersonalGroup> Groups = new Dictionary<long, PersonalGroup>();

		public static AccountBook Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			AccountBook d = new AccountBook();
			XmlElement root = doc.DocumentElement;
			if (root.GetAttribute("domain").Length > 0) d.Domain = root.GetAttribute("domain");

			foreach (XmlElement e in root.SelectNodes("account")) {
				Account a = new Account();
				a.Sid = long.Parse(e.GetAttribute("sid"));
				a.Mobile = e.GetAttribute("mobile");
				a.Password = e.GetAttribute("password");
				a.Nickname = e.GetAttribute("nickname");
				a.Name = e.GetAttribute("name");
				a.Impresa = e.GetAttribute("impresa");
				a.Gender = Int(e, "gender");
				a.Score = Int(e, "score");
				a.Level = Int(e, "level");
				a.LevelScore = Int(e, "level-score");
				if (e.GetAttribute("sms-off").Length > 0) a.SmsOffUntil = DateTime.UtcNow + TimeSpan.Parse(e.GetAttribute("sms-off"));
				foreach (XmlElement le in e.SelectNodes("buddy-list")) {
					BuddyList list = new BuddyList { Id = int.Parse(le.GetAttribute("id")), Name = le.GetAttribute("name") };
					a.Lists.Add(list);
					foreach (XmlElement be in le.SelectNodes("buddy")) {
						long sid = be.GetAttribute("sid").Length > 0 ? long.Parse(be.GetAttribute("sid")) : 0;
						string mobile = be.GetAttribute("mobile");
						BuddyEntry b = null;
						foreach (BuddyEntry x in a.Buddies)
							if (sid != 0 ? x.Sid == sid : (x.Sid == 0 && x.Mobile == mobile)) b = x;
						if (b == null) {
							b = new BuddyEntry { Sid = sid, Mobile = mobile, LocalName = be.GetAttribute("local-name") };
							a.Buddies.Add(b);
						}
						b.Lists.Add(list.Id);
					}
				}
				d.BySid.Add(a.Sid, a);
				if (a.Mobile.Length > 0) d.ByMobile.Add(a.Mobile, a);
			}

			foreach (XmlElement e in root.SelectNodes("group")) {
				PersonalGroup g = new PersonalGroup();
				g.Id = long.Parse(e.GetAttribute("id"));
				g.Name = e.GetAttribute("name");
				g.Introduce = e.GetAttribute("introduce");
				g.Bulletin = e.GetAttribute("bulletin");
				if (e.GetAttribute("limit").Length > 0) g.Limit = int.Parse(e.GetAttribute("limit"));
				foreach (XmlElement me in e.SelectNodes("member")) {
					Member m = new Member { Sid = long.Parse(me.GetAttribute("sid")), Nickname = me.GetAttribute("nickname") };
					m.Identity = me.GetAttribute("identity").Length > 0 ? int.Parse(me.GetAttribute("identity")) : 3;
					if (!d.BySid.ContainsKey(m.Sid)) throw new FormatException("group " + g.Id + ": no account " + m.Sid);
					g.Members.Add(m);
				}
				d.Groups.Add(g.Id, g);
			}

			foreach (Account a in d.BySid.Values)
				foreach (BuddyEntry b in a.Buddies)
					if (b.Sid != 0 && !d.BySid.ContainsKey(b.Sid))
						throw new FormatException("account " + a.Sid + ": buddy " + b.Sid + " is no account");
			return d;
		}

		static int Int(XmlElement e, string name)
		{
			string v = e.GetAttribute(name);
			return v.Length > 0 ? int.Parse(v) : 0;
		}

		public string UriOf(Account a) { return "sip:" + a.Sid + "@" + Domain + ";p=1"; }
		public string UriOf(PersonalGroup g) { return "sip:PG" + g.Id + "@" + Domain; }

		// The id part of a sip/tel uri: "sip:123@d;p=1" gives ("sip", "123"); "tel:138..." gives ("tel", "138...").
		static bool Split(string uri, out string scheme, out string id)
		{
			scheme = id = null;
			if (string.IsNullOrEmpty(uri)) return false;
			string u = uri.Trim().Split(';')[0];
			int c = u.IndexOf(':');
			if (c <= 0) return false;
			scheme = u.Substring(0, c).ToLowerInvariant();
			id = u.Substring(c + 1);
			int at = id.IndexOf('@');
			if (at >= 0) id = id.Substring(0, at);
			return id.Length > 0;
		}

		// The account a sip uri names (sip:<sid>@...), or the account of a bare sid; else null.
		public Account FindAccount(string uriOrSid)
		{
			string scheme, id;
			long sid;
			if (uriOrSid != null && long.TryParse(uriOrSid.Trim(), out sid)) return Find(sid);
			if (!Split(uriOrSid, out scheme, out id) || scheme != "sip") return null;
			return long.TryParse(id, out sid) ? Find(sid) : null;
		}

		public Account Find(long sid)
		{
			Account a;
			return BySid.TryGetValue(sid, out a) ? a : null;
		}

		public PersonalGroup FindGroup(string uri)
		{
			string scheme, id;
			long gid;
			if (!Split(uri, out scheme, out id) || scheme != "sip" || id.Length < 3) return null;
			if (!id.StartsWith("pg", StringComparison.OrdinalIgnoreCase)) return null;
			PersonalGroup g;
			return long.TryParse(id.Substring(2), out gid) && Groups.TryGetValue(gid, out g) ? g : null;
		}

		public bool IsGroupUri(string uri)
		{
			string scheme, id;
			return Split(uri, out scheme, out id) && scheme == "sip" && id.StartsWith("pg", StringComparison.OrdinalIgnoreCase);
		}

		// The mobile number of a tel uri, or null.
		public static string TelNumber(string uri)
		{
			string scheme, id;
			if (!Split(uri, out scheme, out id) || scheme != "tel") return null;
			if (id.StartsWith("+86")) id = id.Substring(3);
			long n;
			return id.Length == 11 && !id.StartsWith("0") && long.TryParse(id, out n) ? id : null;
		}
	}

	// The stand-in SMS gateway: every SMS handed to it is appended to its log file, one line each:
	// time (UTC, ISO 8601) TAB sender sid TAB recipient mobile number TAB text
	// with backslash, tab, CR and LF in the text written as \\, \t, \r, \n.
	public class SmsGateway
	{
		readonly string _path;
		readonly object _sync = new object();

		public SmsGateway(string path) { _path = path; }

		public string Path { get { return _path; } }

		public void Send(long fromSid, string toMobile, string text)
		{
			string t = (text ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
			string line = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\t" + fromSid + "\t" + toMobile + "\t" + t + "\n";
			lock (_sync) File.AppendAllText(_path, line, new UTF8Encoding(false));
			Console.WriteLine("sms gateway: {0} -> {1}: {2}", fromSid, toMobile, t);
		}
	}
}
