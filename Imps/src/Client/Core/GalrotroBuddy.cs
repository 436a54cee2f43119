/*
 * Contact of type Galrotro that turns off portrait saving, contact-info fetching and SMS, but
 * allows presence subscription and profile edits. Deletion sends an "S" SIP request with a
 * DeleteBuddy event and an XML body naming the buddy's raw URI. On a successful final reply, the
 * handler reads the new contact-list version and the buddy URI, unsubscribes presence, removes the
 * contact and saves the list under the new version. Two writers serialize the contact: one for
 * set-info requests and one for contact-list XML.
 */
using System;
using Imps.Common;
using Imps.Client.Base;
using System.Xml;
using Imps.Base.Sipc;
using System.IO;
using Imps.Utils;

namespace Imps.Client.Core
{
    public class GalrotroBuddy : FederationContact
    {
        public GalrotroBuddy(User owner, string uri): base(owner, uri)
        {
        }

        public GalrotroBuddy(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {
        }

        public override bool CanSaveAndUseMyPortrait
        {
            get
            {
                return false;
            }
        }

        public override ContactType Type
        {
            get
            {
                return ContactType.Galrotro;
            }
        }

        public override bool EnableGetContactInfo
        {
            get
            {
                return false;
            }
        }

        internal override bool CanSubscribedPresence
        {
            get { return true; }
        }

        public override bool EnableEditUserSetProfile
        {
            get
            {
                return true;
            }
        }

        public override bool EnableSMS
        {
            get
            {
                return false;
            }
        }

        public override  string DisplayName
        {
            get
            {
                return PersonalInfo.DisplayName;
            }
            // The name is replaced as a user-set value before UpdateDisplayName runs, so the
            // recomputed display name reflects the new value.
            internal set
            {
                PersonalInfo.Name = PersonalInfo.Name.CloneWithUserSetValue(value, string.Empty);
                PersonalInfo.UpdateDisplayName();
            }
        }

        /// <summary>
        /// Returns true as soon as the request is handed off; the real outcome is only known in
        /// finalResponse_AsyncDelete.
        /// </summary>
        public override bool AsyncDelete(AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("DeleteBuddy"));

            StringWriter sw = new StringWriter();
            // Builds the body <contacts><buddies><buddy uri="..."/></buddies></contacts> in the
            // StringWriter; the three end calls close the elements in reverse order.
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("contacts");
                writer.WriteStartElement("buddies");
                writer.WriteStartElement("buddy");
                writer.WriteAttributeString("uri", this.Uri.Raw);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            );
            // The body is copied out before the writer is disposed.
            req.Message.Body = sw.ToString();
            sw.Dispose();

            // The error/timeout handling and the final-response handler are attached before
            // SendSipMessage, so a quick reply cannot be missed.
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponse_AsyncDelete);
            SendSipMessage(req);
            return true;
        }

        private void finalResponse_AsyncDelete(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            // On any non-OK status the contact stays in the list; only 404 triggers a list
            // refresh, and every other code is just logged.
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                switch (resp.Message.StatusCode)
                {
                    case 404:   //列表版本冲突，SIP-C会推送订阅列表，客户端在收到推送后刷新，就不会出现该错误；此处的处理仅为补充。
                        Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                        break;
                    case 400:
                    case 500:
                    default:
                        break;
                }
                return;
            }

            XmlDocument doc = new XmlDocument();
            // No resolver is set, so parsing the server body never fetches external entities.
            doc.XmlResolver = null;
            doc.LoadXml(resp.Message.Body);
            // An empty string here means the contacts element or its version attribute was
            // missing, which aborts the delete locally.
            string contactListVersion = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");
            if (contactListVersion.Length == 0)
            {
                LogHelper.LogFatalError("AsyncDeleteBuddy,服务器返回节点错误");
                LogHelper.LogReceivedSipMessage(resp);
                return;
            }
            // Same path as the request body, so the reply is expected to echo the deleted buddy.
            string path = "contacts" + "/" + "buddies" + "/" + "buddy";
            string uri = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode(path), "uri");
            if (uri.Length == 0)
            {
                LogHelper.LogFatalError("AsyncDeleteBuddy,服务器返回uri错误");
                LogHelper.LogReceivedSipMessage(resp);
                return;
            }

            // The list is changed only after both checks pass, and the version is stored before
            // saving so the saved XML matches the list without this buddy.
            Owner.ContactList.AsyncSubscribePresence(false, this, new AsyncBizOperation(), null);
            Owner.ContactList.RemoveContact(this);
            Owner.ContactList.Version = contactListVersion;
            Owner.ContactList.SaveContactListXml();
        }

        /// <summary>
        /// Writes only the URI and nickname, e.g. &lt;contact uri="..."&gt;&lt;personal
        /// nickname="..."/&gt;&lt;/contact&gt;.
        /// </summary>
        internal override void WriteContactSetInfoXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("contact");
            writer.WriteAttributeString("uri", Uri.Raw);

            writer.WriteStartElement("personal");

            writer.WriteAttributeString("nickname", PersonalInfo.Nickname);

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        internal void WriteContactListInfoXml(XmlTextWriter writer)
        {
            // Joins group indices with ';', e.g. groups 1, 3 and 7 give "1;3;7"; with no groups
            // the attribute is an empty string.
            string value = string.Empty;
            foreach (int index in BelongToGroups)
            {
                if (value.Length > 0)
                {
                    value += ";";
                }
                value += index.ToString();
            }

            writer.WriteStartElement("buddy");
            writer.WriteAttributeString("uri", Uri.Raw);
            writer.WriteAttributeString("local-name", InnerLocalName);
            writer.WriteAttributeString("buddy-lists", value);
            // A null RelationStatus is written as 0.
            writer.WriteAttributeString("relation-status", ((null != RelationStatus) ? RelationStatus.Value : 0).ToString());
            // OnlineNotify is cast to bool and written as "1" or "0".
            writer.WriteAttributeString("online-notify", ((bool)OnlineNotify ? "1" : "0"));
            writer.WriteEndElement();
        }

    }
}
