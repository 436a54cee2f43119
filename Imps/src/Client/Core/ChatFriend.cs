/*
 * Represents a contact of the chat-friend kind. Deleting it sends an "S" request with a
 * DeleteChatFriend event header and an XML body naming the contact's uri. On a successful reply,
 * the handler requires a non-empty version and a returned uri that is valid and equal to this
 * contact's raw uri. If both hold, it removes the contact, stores the version and saves the list.
 * Otherwise it reports a delete failure. Status errors are handled as for buddies. The contact
 * writes only its uri into contact-list XML, and all its capability flags are fixed.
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
    using System.Xml;

    public class ChatFriend : ImpsContact
    {
        public ChatFriend(User owner, string uri)
            : base(owner, uri)
        {
        }

        public ChatFriend(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {
        }

        // 删除特别好友
        public override bool AsyncDelete(AsyncBizOperation op)
        {
            // Returns true as soon as the request is sent; success or failure is decided in
            // finalResponse_AsyncDelete, which gets op back from request.Context.
            SipRequest request = Owner.CreateSipRequest("S");
            SipcEventHeader header = new SipcEventHeader("DeleteChatFriend");
            request.Message.AddHeader(header);
            request.Context = op;

            StringWriter writer = new StringWriter();
            // Builds contacts/chat-friends/chat-friend with a uri attribute; the closing calls end
            // the elements innermost first.
            XmlHelper.CreateXmlWriterForSipRequest(writer, null, delegate(XmlWriter writer2, object context)
            {
                writer2.WriteStartElement("contacts");
                writer2.WriteStartElement("chat-friends");

                writer2.WriteStartElement("chat-friend");
                writer2.WriteAttributeString("uri", base.Uri.Raw);
                writer2.WriteEndElement();

                writer2.WriteEndElement();
                writer2.WriteEndElement();
            });
            request.Message.Body = writer.ToString();
            writer.Dispose();
            ErrorHelper.HandleSendRequestErrorAndTimeout(request);
            // The handler is attached before sending so it is registered before any final response
            // can be raised.
            request.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(this.finalResponse_AsyncDelete);
            this.SendSipMessage(request);
            return true;
        }

        private void finalResponse_AsyncDelete(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            AsyncBizOperation context = (AsyncBizOperation)response.Request.Context;
            // Every failure on the success path fires MsgDeleteChatFriendFailed against the
            // caller's operation and leaves the local list untouched.
            if (response.IsOK)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response.Message.Body);
                string attributeString = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");
                if (attributeString.Length == 0)
                {
                    LogHelper.LogFatalError("AsyncDeleteChatFriend,服务器返回Version错误");
                    LogHelper.LogReceivedSipMessage(response);
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgDeleteChatFriendFailed), context);
                }
                else
                {
                    string xpath = "contacts" + @"/" + "chat-friends" + @"/" + "chat-friend";
                    string uri = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode(xpath), "uri");
                    IicUri uri2 = new IicUri(uri);
                    // Uses an ordinal, case-sensitive string comparison, so a returned uri that
                    // differs only in letter case from Uri.Raw is treated as a failure.
                    if (!uri2.IsValid || (uri != this.Uri.Raw))
                    {
                        LogHelper.LogFatalError("AsyncDeleteChatFriend,服务器返回uri错误");
                        LogHelper.LogReceivedSipMessage(response);
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgDeleteChatFriendFailed), context);
                    }
                    else
                    {
                        // Removal and the version update both happen before SaveContactListXml, so
                        // the save follows both changes.
                        Owner.ContactList.RemoveContact(this);
                        Owner.ContactList.Version = attributeString;
                        Owner.ContactList.SaveContactListXml();
                    }
                }
            }
            else
            {
                LogHelper.LogReceivedSipMessage(response);
                // Status 0x194 (404) fires no error and re-fetches the full contact list; 400, 500
                // and any other code each raise a UI error with their own message.
                switch (response.Message.StatusCode)
                {
                    case 0x194:
                        base.Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                        return;

                    case 400:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest), context);
                        return;

                    case 500:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError), context);
                        return;

                    default:
                        base.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError), context);
                        return;
                }
            }
        }

        internal void WriteContactListInfoXml(XmlTextWriter writer)
        {
            // Unlike a buddy entry, a chat-friend entry carries only the uri, with no name, groups
            // or status attributes.
            writer.WriteStartElement("chat-friend");
            writer.WriteAttributeString("uri", base.Uri.Raw);
            writer.WriteEndElement();
        }

        public override bool CanSaveAndUseMyPortrait
        {
            // Always false: a chat friend never saves or uses a portrait.
            get { return false; }
        }

        // 关系状态
        private int RelationStatus
        {
            get { return 1; }
        }

        internal override bool CanSubscribedPresence
        {
            // Always false, so presence is never subscribed for a chat friend.
            get { return false; }
        }

        // 特别好友不支持修改个人设置信息
        public override bool EnableEditUserSetProfile
        {
            get { return false; }
        }
       

        public override ContactType Type
        {
            get
            {
                return ContactType.ChatFriend;
            }
        }
    }
}
