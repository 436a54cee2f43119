/*
 * Defines two contact kinds built on the client's contact base types: a mobile buddy, identified
 * only by a phone-number uri, and a stranger. A mobile buddy is deleted by sending an "S" SIP
 * request with a DeleteMobileBuddy event and an XML body naming its uri. The response handler then
 * checks the reply and, on success, removes the buddy from the owner's contact list, stores the
 * new list version and saves the list. Both kinds refuse presence subscription and portraits, and
 * rename themselves through PersonalInfo. StrangerManager has no members.
 */
using System;
using System.Xml;
using System.IO;
using Imps.Client.Base;
using Imps.Utils;
using Imps.Common;
using Imps.Base.Sipc;
using Imps.Client.Resource;
using System.Windows.Forms;
using System.IO.IsolatedStorage;

namespace Imps.Client.Core
{
    public class MobileBuddy : NonFederationContact
    {        
        public MobileBuddy(User owner, String uri)
            : base(owner, uri)
        {
            // Copies the phone number carried by the uri into PersonalInfo; the getInfo
            // constructor below does the same, so both construction paths set it.
            PersonalInfo.MobileNo = Uri.MobileNo;
        }

        public override bool CanSaveAndUseMyPortrait
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Backing field for Notes; nothing else here reads or writes it.
        /// </summary>
        private string _notes;


        public MobileBuddy(User owner, String uri, Boolean getInfo)
            : base(owner, uri, getInfo)
        {
            PersonalInfo.MobileNo = Uri.MobileNo;
        }

        /// <summary>
        /// 联系人类型：
        ///     移动好友
        /// </summary>
        public override ContactType Type
        {
            get
            {
                return ContactType.MobileBuddy;
            }
        }

        internal override bool CanSubscribedPresence
        {
            get
            {
                //非飞信好友都没有权限订阅presence
                return false;
            }
        }

        /// <summary>
        /// 检查当前 联系人对象 是否可获取联系人信息
        /// </summary>
        public override bool EnableGetContactInfo
        {
            get
            {
                return false;
            }
        }
        public override bool EnableEditUserSetProfile
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// 检查当前 联系人对象 是否允许发送短信
        /// </summary>
        public override bool EnableSMS
        {
            get
            {
                // SMS is allowed only when RelationStatus is exactly 1 and the buddy is not
                // blocked; for example, RelationStatus 0, or 1 with IsBlocked true, both give
                // false.
                return RelationStatus == 1 && IsBlocked == false;
            }
        }

        public override string DisplayName
        {
            get
            {                
                return this.PersonalInfo.DisplayName;
            }
            internal set
            {                                
                // The setter swaps in a clone of Name with the new user-set value and an empty
                // second argument, then calls UpdateDisplayName, because the getter reads
                // PersonalInfo.DisplayName rather than Name.
                PersonalInfo.Name = PersonalInfo.Name.CloneWithUserSetValue(value, string.Empty);                
                PersonalInfo.UpdateDisplayName();
            }
        }

        public String Notes
        {
            get
            {
                return _notes;
            }
            internal set
            {
                _notes = value;
            }
        }

        public override bool AsyncDelete(AsyncBizOperation op)
        {
            // The caller's op is stored in the request Context so
            // finalResponseReceived_AsyncDelete can get it back from response.Request.
            SipRequest request = Owner.CreateSipRequest("S");            
            request.Message.AddHeader(new SipcEventHeader("DeleteMobileBuddy"));
            request.Context = op;

            StringWriter strWriter = new StringWriter();
            // Builds the body as contacts/mobile-buddies/mobile-buddy with this buddy's raw uri;
            // the response handler later looks for the same path.
            XmlHelper.CreateXmlWriterForSipRequest(
                strWriter, 
                null, 
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("mobile-buddies");
                    writer.WriteStartElement("mobile-buddy");
                    writer.WriteAttributeString("uri", Uri.Raw);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });

            request.Message.Body = strWriter.ToString();
            // The writer is disposed only after its text has been copied into the message body.
            strWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(request);

            // The handler is attached before SendSipMessage, so a response cannot arrive before
            // anything is listening for it.
            request.FinalResponseReceived +=
                new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AsyncDelete);

            SendSipMessage(request);

            // Always returns true; success or failure is reported later through the response
            // handler.
            return true;
        }

        void finalResponseReceived_AsyncDelete(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;            
            AsyncBizOperation op = (AsyncBizOperation)response.Request.Context;
            
            if (!response.IsOK)                
            {
                LogHelper.LogReceivedSipMessage(response);
                // Status 400, 500 and any other code report an error to the UI against op. Status
                // 404 reports nothing and instead refetches the whole contact list with a fresh
                // operation, so the caller's op gets no error.
                switch (response.Message.StatusCode)
                {
                    case 400:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest), op);
                        break;
                    case 500:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError), op);
                        break;
                    case 404:
                        //联系人不存在
                        Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                        break;
                    default:
                        //这里不应该到达
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError), op);
                        break;
                }
                // On any failed response the local contact list is left unchanged.
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.Message.Body);
            // Reads the version attribute of the contacts element under the root; an empty result
            // is treated as a malformed reply, which is logged without notifying the UI.
            String newContactListVersion = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");

            if (newContactListVersion.Length == 0)
            {
                LogHelper.LogFatalError("AsyncDeleteBuddy,服务器返回节点错误");
                LogHelper.LogReceivedSipMessage(response);
                return;
            }

            String pathToCheckValid = "contacts" +
                "/" + "mobile-buddies" + "/" + "mobile-buddy";

            XmlNode mobileBuddyNode = doc.DocumentElement.SelectSingleNode(pathToCheckValid);
            String mobileBuddyUriRaw = XmlHelper.ReadXmlAttributeString(mobileBuddyNode, "uri");
            // The returned uri must both parse as valid and equal this buddy's raw uri; otherwise
            // the delete is reported as failed and the local list is kept.
            if (new IicUri(mobileBuddyUriRaw).IsValid == false || mobileBuddyUriRaw != Uri.Raw)
            {
                LogHelper.LogFatalError("AsyncDeleteMobileBuddy,服务器返回uri错误");
                LogHelper.LogReceivedSipMessage(response);

                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgDeleteMobileBuddyFailed), op);
                return;
            }

            // Removal, the version update and the save happen in this order, so the saved XML
            // holds both the removal and the new version.
            Owner.ContactList.RemoveContact(this);
            
            Owner.ContactList.Version = newContactListVersion;

            Owner.ContactList.SaveContactListXml();            
        }

        internal void WriteContactListInfoXml(XmlTextWriter writer)
        {
            String buddyLists = string.Empty;
            foreach (int groupId in BelongToGroups)
            {
                // Joins group ids with semicolons and then drops the trailing one; for groups 3
                // and 7 this gives "3;7;" and then "3;7", and with no groups the attribute is
                // written as an empty string.
                buddyLists = buddyLists + groupId + ";";
            }
            if (buddyLists.Length > 0)
            {
                buddyLists = buddyLists.Substring(0, buddyLists.Length - 1);
            }

            writer.WriteStartElement("mobile-buddy");
            writer.WriteAttributeString("uri", Uri.Raw);
            writer.WriteAttributeString("local-name", InnerLocalName);
            writer.WriteAttributeString("buddy-lists", buddyLists);
            writer.WriteAttributeString("relation-status", RelationStatus.ToString());
            writer.WriteEndElement();
        }
        internal override void WriteContactSetInfoXml(XmlTextWriter writer)
        {
            // Writes a contact element with a personal child holding the name version, the name's
            // contact-set data and the mobile number.
            writer.WriteStartElement("contact");
            writer.WriteAttributeString("uri", Uri.Raw);
            writer.WriteStartElement("personal");
            writer.WriteAttributeString("version", PersonalInfo.Version.ToString());
            writer.WriteAttributeString("name", PersonalInfo.Name.ContactSetData);
            writer.WriteAttributeString("mobile-no", MobileNo.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    public class Stranger : Contact
    {
        private IicUri _nextUri;
        /// <summary>
        /// Starts true and changes only through the CanDispose setter.
        /// </summary>
        private bool _canDispose = true;

        public Stranger(User owner, String uri)
            : base(owner, uri)
        {
        }

        public Stranger(User owner, String uri, Boolean getInfo)
            : base(owner, uri, getInfo)
        {
        }

        /// <summary>
        /// 联系人类型：陌生人
        /// </summary>
        public override ContactType Type
        {
            get
            {
                return ContactType.Stranger;
            }
        }

        public override bool CanSaveAndUseMyPortrait
        {
            get
            {
                return false;
            }
        }

        public override string DisplayName
        {
            get
            {
                //自己等于自己的话，那么名字是本地的
                if (Uri.Raw == Owner.Uri.Raw)
                {
                    return Owner.Nickname;
                }
                return this.PersonalInfo.DisplayName;
            }
            internal set
            {
                PersonalInfo.Name = PersonalInfo.Name.CloneWithUserSetValue(value, string.Empty);
                PersonalInfo.UpdateDisplayName();
            }
        }

        internal override bool CanSubscribedPresence
        {
            get
            {
                //陌生人都不能订阅Presence
                return false;
            }
        }

        /// <summary>
        /// Strangers write no contact element to the contact-set XML.
        /// </summary>
        internal override void WriteContactSetInfoXml(XmlTextWriter writer)
        {            
        }



        /// <summary>
        /// 下一个短号 or 手机号码
        /// </summary>
        internal IicUri NextUri
        {
            // Plain storage; nothing in this class reads NextUri itself.
            get { return _nextUri; }
            set { _nextUri = value; }
        }

        public bool IsFederationContact
        {
            get
            {
                // A stranger counts as a federation contact exactly when its uri reports
                // IsGalrotroUri.
                return Uri.IsGalrotroUri;
            }
        }

        public bool CanDispose
        {
            get { return _canDispose; }
            set { _canDispose = value; }
        }
    }

    /// <summary>
    /// Declares no members.
    /// </summary>
    public class StrangerManager
    {
    }    
}
