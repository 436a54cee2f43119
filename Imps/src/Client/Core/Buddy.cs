/*
 * Represents a contact of the buddy kind. Deleting it sends an "S" request with a DeleteBuddy
 * event header and an XML body naming the buddy's uri. The final-response handler either reports
 * an error to the owner, re-fetches the contact list on status 0x194, or reads the returned
 * version and uri. When both are present, it unsubscribes presence, removes the contact, stores
 * the new version and saves the list. The class also writes itself as a buddy element of the
 * contact-list XML and answers the contact's capability checks.
 */
namespace Imps.Client.Core
{
    using Imps.Base.Sipc;
    using Imps.Client;
    using Imps.Client.Base;
    using Imps.Client.Resource;
    using Imps.Common;
    using Imps.Utils;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class Buddy : ImpsContact
    {
        public Buddy(User owner, string uri)
            : base(owner, uri)
        {
        }

        public Buddy(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {
        }

        // 删好友的操作
        public override bool AsyncDelete(AsyncBizOperation op)
        {
            // Always returns true once the request is sent; the real outcome arrives later in
            // finalResponse_AsyncDelete, which reads op back from request.Context.
            SipRequest request = Owner.CreateSipRequest("S");
            SipcEventHeader header2 = new SipcEventHeader("DeleteBuddy");
            request.Message.AddHeader(header2);
            request.Context = op;
            StringWriter writer = new StringWriter();
            // Builds contacts/buddies/buddy with a uri attribute; the three WriteEndElement calls
            // close buddy, buddies and contacts in that order.
            XmlHelper.CreateXmlWriterForSipRequest(writer, null, delegate(XmlWriter writer2, object context)
            {
                writer2.WriteStartElement("contacts");
                writer2.WriteStartElement("buddies");

                writer2.WriteStartElement("buddy");
                writer2.WriteAttributeString("uri", base.Uri.Raw);
                writer2.WriteEndElement();

                writer2.WriteEndElement();
                writer2.WriteEndElement();
            });
            request.Message.Body = writer.ToString();
            writer.Dispose();
            ErrorHelper.HandleSendRequestErrorAndTimeout(request);
            // Subscribed before SendSipMessage so the handler is already in place when the final
            // response arrives.
            request.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(this.finalResponse_AsyncDelete);
            this.SendSipMessage(request);
            return true;
        }

        // 删除订阅
        private void finalResponse_AsyncDelete(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            // The operation passed to AsyncDelete, used to route error events back to the caller.
            AsyncBizOperation context = (AsyncBizOperation)response.Request.Context;
            if (!response.IsOK)
            {
                LogHelper.LogReceivedSipMessage(response);
                // Codes 400 and 500 and any other code each fire a distinct UI error; 0x194 (404)
                // fires no error and instead re-fetches the whole contact list with a fresh
                // operation.
                switch (response.Message.StatusCode)
                {
                    case 400:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest), context);
                        return;

                    case 500:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError), context);
                        return;

                    case 0x194:
                        base.Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                        return;

                    default:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError), context);
                        return;
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.Message.Body);
            // An empty version means the delete is only logged and dropped: the contact stays in
            // the local list and no error event is fired.
            string attributeString = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");
            if (attributeString.Length == 0)
            {
                LogHelper.LogFatalError("AsyncDeleteBuddy,服务器返回节点错误");
                LogHelper.LogReceivedSipMessage(response);
                return;
            }
            string xpath = "contacts" + @"/" + "buddies" + @"/" + "buddy";
            // Only checks that a uri came back; it is not compared with this buddy's uri.
            string str3 = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode(xpath), "uri");
            if (str3.Length == 0)
            {
                LogHelper.LogFatalError("AsyncDeleteBuddy,服务器返回uri错误");
                LogHelper.LogReceivedSipMessage(response);
                return;
            }
            // 删除好友，被删除的好友还是会出现在列表中
            base.Owner.ContactList.AsyncSubscribePresence(false, this, new AsyncBizOperation(), null);
            // The contact is removed and the new version is set before SaveContactListXml runs, so
            // the save follows both changes.
            base.Owner.ContactList.RemoveContact(this);
            base.Owner.ContactList.Version = attributeString;
            base.Owner.ContactList.SaveContactListXml();
        }

        internal override bool CanSubscribedPresence
        {
            // Presence may be subscribed for every provision state except OFF.
            get { return PersonalInfo.Provision != ImpsProvisionState.OFF; }
        }

        public override bool CanSaveAndUseMyPortrait
        {
            get
            {
                string str = PersonalInfo.PortraitCrc;
                // A null, empty or "0" CRC means there is no portrait, so the result is false; any
                // other value, such as "1a2b", gives true.
                return (!string.IsNullOrEmpty(str) && (str != "0"));
            }
        }

        // 按照新规则：[修改个性化头像]和[修改个人分组]的功能不能放在特别好友上
        public override bool EnableEditUserSetProfile
        {
            get { return true; }
        }

        internal void WriterContactListInfoXml(XmlTextWriter writer)
        {
            // Each group id is joined with ";", so groups 2 and 5 give buddy-lists="2;5" and no
            // groups give an empty attribute.
            writer.WriteStartElement("buddy");
            writer.WriteAttributeString("uri", base.Uri.Raw);
            writer.WriteAttributeString("local-name", base.InnerLocalName);
            StringBuilder builder = new StringBuilder();
            foreach (int num in base.BelongToGroups)
            {
                if (builder.Length > 0)
                {
                    builder.Append(";");
                }
                builder.Append(num.ToString());
            }
            writer.WriteAttributeString("buddy-lists", builder.ToString());
            XmlTextWriter writer2 = writer;
            string localName = "relation-status";
            int? relationStatus = this.RelationStatus;
            // A null RelationStatus is written as "0".
            writer2.WriteAttributeString(localName, (relationStatus.HasValue ? relationStatus.GetValueOrDefault() : 0).ToString());
            // OnlineNotify is cast to bool and written as "1" or "0".
            writer.WriteAttributeString("online-notify", ((bool)base.OnlineNotify) ? "1" : "0");
            writer.WriteEndElement();
        }

        public override ContactType Type
        {
            get
            {
                return ContactType.Buddy;
            }
        }
    }
}
