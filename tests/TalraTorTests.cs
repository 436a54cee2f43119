using System.Collections.Generic;
using Xunit;

namespace Tests
{
	// The TalraTor SDK's jobs as a host does them, against the IM stand-in: each client is a
	// TalraTorHost process (see ImStand). The stand-in runs once for the class; the tests of a class
	// run one after another.
	public class TalraTorTests : IClassFixture<ImStand>
	{
		const string Alice = "sip:900001@im.example;p=1", Bob = "sip:900002@im.example;p=1", Carol = "sip:900003@im.example;p=1", Mum = "tel:13700000009";
		readonly ImStand stand;

		public TalraTorTests(ImStand stand)
		{
			this.stand = stand;
		}

		// The contacts' details (mobile numbers, provisioning) arrive just after logon.
		static void WaitForContactsInfo(TalraTorClient c, string mobile, string uri)
		{
			c.Poll("find " + mobile, "found", f => f[2] == uri);
		}

		[Fact]
		public void StartBuildsManagersAndRegistersConnectionManager()
		{
			using (TalraTorClient c = stand.Client())
				Assert.Equal(new[] { "start", "persistent=True", "accounts=True", "contact=True", "conversation=True", "connection=True" }, c.Expect("start"));
		}

		[Fact]
		public void LoginRefusesMalformedIdFailsOnWrongPasswordAndLogsOnByMobileNumber()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Send("login 12ab5 alice-pass");
				c.Expect("login", "False");

				c.Send("login 900001 wrong-pass");
				c.Expect("login", "True");
				c.Expect("status", "Loginning", "None");

				c.Login("13900000001", "alice-pass");
				c.Send("book");
				Assert.Equal(Alice, c.Expect("book")[2]);
			}
		}

		[Fact]
		public void AddressBook()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Login("900001", "alice-pass");
				WaitForContactsInfo(c, "13900000002", Bob);
				c.Send("book");
				Assert.Equal(new[] { "contact", "Friends", "Bob", Bob, "13900000002" }, c.Expect("contact", "Friends", "Bob"));
				Assert.Equal(new[] { "contact", "Friends", "Carol", Carol, "13900000003" }, c.Expect("contact", "Friends", "Carol"));
				Assert.Equal(new[] { "contact", "Family", "Mum", Mum, "13700000009" }, c.Expect("contact", "Family", "Mum"));
				string[] book = c.Expect("book");
				Assert.Equal("4", book[1]);   // the user first, then the three contacts
				Assert.Equal(Alice, book[2]);
				c.Send("find 900003");
				Assert.Equal(Carol, c.Expect("found")[2]);
				c.Send("find 13700000009");
				Assert.Equal(Mum, c.Expect("found")[2]);
				c.Send("find 900009");
				Assert.Equal("-", c.Expect("found")[2]);
			}
		}

		[Fact]
		public void InstantMessagesReachTheOtherClient()
		{
			using (TalraTorClient alice = stand.Client())
			using (TalraTorClient bob = stand.Client()) {
				alice.Login("900001", "alice-pass");
				bob.Login("900002", "bob-pass");
				alice.Send("im 900002 hello bob");
				alice.Expect("im", "1");
				bob.Expect("message", Alice, "hello bob");
				bob.Send("im 900001 hello alice");
				alice.Expect("message", Bob, "hello alice");
			}
		}

		[Fact]
		public void InstantMessageToUnknownRecipientRaisesError()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Login("900001", "alice-pass");
				// not in the address book
				c.Send("im 900009 hello");
				Assert.EndsWith("900009", c.Expect("error", "SendSMS")[2]);
				c.Expect("im", "0");
				// in the address book, but the service has no such user (404)
				c.Send("im 13700000009 hello mum");
				string text = c.Expect("error", "SendIM")[2];
				Assert.Contains("Lornelix", text);
				Assert.Contains("hello mum", text);
			}
		}

		[Fact]
		public void SmsToTwoContactsReachTheGateway()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Login("900001", "alice-pass");
				WaitForContactsInfo(c, "13900000002", Bob);
				c.Send("sms 900002,13700000009 two sms");
				c.Expect("sms", "1");
				c.Expect("error", "SendSMS", "短信发送完毕！");
				List<string> to = new List<string>();
				foreach (string[] f in stand.Sms())
					if (f[1] == "900001" && f[3] == "two sms") to.Add(f[2]);
				to.Sort();
				Assert.Equal(new[] { "13700000009", "13900000002" }, to);
			}
		}

		[Fact]
		public void PersonalGroups()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Login("900001", "alice-pass");
				// the list arrives just after logon, and each group's name with it
				Assert.Equal(new[] { "groups", "1", "sip:PG5001@im.example", "Hiking club" }, c.Poll("groups", "groups", f => f.Length > 3 && f[3] != ""));
			}
		}

		[Fact]
		public void SwitchToReceivingBySms()
		{
			using (TalraTorClient c = stand.Client()) {
				// Carol's account takes no SMS for a week from the stand-in's start.
				c.Login("900003", "carol-pass");
				Assert.NotEqual("00:00:00", c.Poll("smsstatus", "smsstatus", f => f[1] != "00:00:00")[1]);
				c.Send("bysms");
				c.Expect("bysms");
				Assert.Equal("00:00:00", c.Poll("smsstatus", "smsstatus", f => f[1] == "00:00:00")[1]);
			}
		}

		[Fact]
		public void Logout()
		{
			using (TalraTorClient c = stand.Client()) {
				c.Login("900002", "bob-pass");
				// A logout before the login's last steps have run makes the login retry (LoginFramework.DoLogin).
				WaitForContactsInfo(c, "13900000001", Alice);
				c.Send("logout");
				c.Expect("logout", "True");
				c.Expect("status", "Logon", "Logouting");
				c.Expect("status", "Logouting", "Logoff");
			}
		}
	}
}
