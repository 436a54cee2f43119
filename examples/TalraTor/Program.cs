// Example host of the TalraTor SDK (Imps): logs in, prints the address book and the personal
// groups, sends an IM and an SMS, prints what it receives for a while, then logs out.
// Before running: the IM service stand-in on port 8090 (the Navigator of Client.config); see README.md.
// Usage: mono TalraTorExample.exe ID PASSWORD [IM-TO [SMS-TO [SECONDS]]]
//        IM-TO, SMS-TO: recipients (sid or mobile number) separated by ',', or - for none.
using System;
using System.Collections.Generic;
using System.Threading;
using Imps.Client;
using Imps.Client.Core;
using Imps.Client.Utils;
using SolleRel.TalraTor.Group;

namespace TalraTorExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono TalraTorExample.exe ID PASSWORD [IM-TO [SMS-TO [SECONDS]]]");
                return 2;
            }
            string imTo = args.Length > 2 ? args[2] : "-";
            string smsTo = args.Length > 3 ? args[3] : "-";
            int seconds = args.Length > 4 ? int.Parse(args[4]) : 10;

            SolleRel.TalraTor.TalraTor sdk = new SolleRel.TalraTor.TalraTor();
            ManualResetEvent loginEnded = new ManualResetEvent(false);
            ManualResetEvent logoff = new ManualResetEvent(false);
            sdk.SDK_Error += delegate(object sender, SolleRel.TalraTor.Event.SDK_ErrorEventArgs e)
            {
                Console.WriteLine("SDK_Error {0}: {1}", e.ErrorType, e.Message.Message);
            };
            sdk.SDK_UserSatusChange += delegate(object sender, UserSatusChangedEventArgs e)
            {
                Console.WriteLine("SDK_UserSatusChange {0} -> {1}", e.OldStatus, e.NewStatus);
                if (e.OldStatus == UserAccountStatus.Loginning) loginEnded.Set();
                if (e.NewStatus == UserAccountStatus.Logoff && e.OldStatus != UserAccountStatus.None) logoff.Set();
            };
            sdk.SDK_ReceiveMessage += delegate(object sender, SolleRel.TalraTor.Event.SDK_ReceiveMessageEventArgs e)
            {
                Console.WriteLine("SDK_ReceiveMessage from {0}: {1}", e.Contact != null ? e.Contact.DisplayName : "?", e.Message);
            };

            sdk.AccountManager.FillUserIdAndPassword(args[0], args[1], false);
            if (!sdk.AccountManager.Login())
            {
                Console.WriteLine("id or password refused");
                return 1;
            }
            loginEnded.WaitOne(60000);
            if (sdk.AccountManager.CurrentUser.Status != UserAccountStatus.Logon)
            {
                Console.WriteLine("not logged in");
                return 1;
            }
            // The contacts' details and the personal groups arrive just after logon.
            Thread.Sleep(3000);

            foreach (ContactGroup group in sdk.ContactControl.getContactGroup())
            {
                Console.WriteLine("Group {0}:", group.Name);
                foreach (Contact c in sdk.ContactControl.getContactList(group))
                    Console.WriteLine("  {0}  {1}  {2}", c.DisplayName, c.Uri.Raw, c.PersonalInfo.MobileNo);
            }
            foreach (PersonalGroup pg in new GroupBase(sdk).getPersonalGroupList())
                Console.WriteLine("Personal group {0}  {1}", pg.GroupInfo.Name.Value, pg.Uri.Raw);

            if (imTo != "-")
                sdk.ContactControl.SendIM.SendIM(new List<string>(imTo.Split(',')), "Hello from " + args[0]);
            if (smsTo != "-")
                sdk.ContactControl.SendSMS.SendSMS(new List<string>(smsTo.Split(',')), "SMS from " + args[0]);

            Thread.Sleep(seconds * 1000);
            bool cancel = false;
            sdk.AccountManager.Logout(ref cancel);
            logoff.WaitOne(10000);
            return 0;
        }
    }
}
