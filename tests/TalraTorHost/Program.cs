// Test-side host of the TalraTor SDK for tests/TalraTorTests.cs. TalraTor's state is process-wide
// (connection manager, current user), so each client of a test is one such process. It builds one
// TalraTor, prints what the start built, then carries out the commands read from stdin and prints
// the SDK's events and the results on stdout, one line each (fields separated by tabs):
//   login ID PASSWORD | logout | book | find ID | groups | im TO[,TO] TEXT | sms TO[,TO] TEXT
//   | bysms | smsstatus | quit
// The client finds the IM stand-in through Client.config beside this program.
using System;
using System.Collections.Generic;
using Imps.Client.Base;
using Imps.Client.Core;
using Imps.Client.Utils;
using SolleRel.TalraTor.Event;
using SolleRel.TalraTor.Group;

namespace TalraTorHost
{
    class Program
    {
        static void Print(params object[] fields)
        {
            Console.WriteLine(string.Join("\t", Array.ConvertAll(fields, f => Convert.ToString(f).Replace("\r", " ").Replace("\n", " "))));
        }

        static int Main()
        {
            SolleRel.TalraTor.TalraTor sdk = new SolleRel.TalraTor.TalraTor();
            Print("start", "persistent=" + (sdk.PersistentManager != null), "accounts=" + (sdk.AccountManager != null && sdk.AccountManager.CurrentUser != null),
                "contact=" + (sdk.ContactControl != null), "conversation=" + (sdk.ConversationControl != null),
                "connection=" + ConnectionFactory.HasRegisteredConnectionManager());
            sdk.SDK_Error += delegate(object sender, SDK_ErrorEventArgs e) { Print("error", e.ErrorType, e.Message.Message); };
            sdk.SDK_UserSatusChange += delegate(object sender, UserSatusChangedEventArgs e) { Print("status", e.OldStatus, e.NewStatus); };
            sdk.SDK_ReceiveMessage += delegate(object sender, SDK_ReceiveMessageEventArgs e)
            {
                Print("message", e.Contact != null ? e.Contact.Uri.Raw : "?", e.Message);
            };

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] a = line.Split(new char[] { ' ' }, 3);
                switch (a[0])
                {
                    case "login":
                        sdk.AccountManager.FillUserIdAndPassword(a[1], a[2], false);
                        Print("login", sdk.AccountManager.Login());
                        break;
                    case "logout":
                        bool cancel = false;
                        Print("logout", sdk.AccountManager.Logout(ref cancel));
                        break;
                    case "book":
                        foreach (ContactGroup g in sdk.ContactControl.getContactGroup())
                            foreach (Contact c in sdk.ContactControl.getContactList(g))
                                Print("contact", g.Name, c.DisplayName, c.Uri.Raw, c.PersonalInfo.MobileNo);
                        Contact me = sdk.ContactControl.getMyself();
                        Print("book", sdk.ContactControl.getAllContactList().Count, me.Uri.Raw, me.PersonalInfo.MobileNo);
                        break;
                    case "find":
                        Contact f = sdk.ContactControl.findContact(a[1]);
                        Print("found", a[1], f != null ? f.Uri.Raw : "-");
                        break;
                    case "groups":
                        List<object> groups = new List<object>();
                        foreach (PersonalGroup pg in new GroupBase(sdk).getPersonalGroupList())
                            groups.AddRange(new object[] { pg.Uri.Raw, pg.GroupInfo.Name.Value });
                        groups.Insert(0, groups.Count / 2);
                        groups.Insert(0, "groups");
                        Print(groups.ToArray());
                        break;
                    case "im":
                        Print("im", sdk.ContactControl.SendIM.SendIM(new List<string>(a[1].Split(',')), a[2]));
                        break;
                    case "sms":
                        Print("sms", sdk.ContactControl.SendSMS.SendSMS(new List<string>(a[1].Split(',')), a[2]));
                        break;
                    case "bysms":
                        sdk.AccountManager.miBySms_Click(null, EventArgs.Empty);
                        Print("bysms");
                        break;
                    case "smsstatus":
                        Print("smsstatus", sdk.AccountManager.CurrentUser.Presence.SmsStatus.OriginalValue);
                        break;
                    case "quit":
                        return 0;
                }
            }
            return 0;
        }
    }
}
