/*
 * Represents one contact group of a User's contact list and sends the server requests that change
 * group membership, delete the group or rename it. Each operation checks its input locally and
 * then builds an XML body for a SIP "S" request with an event header. It then registers the shared
 * send-error and timeout handling, attaches a final-response handler and sends. The boolean result
 * only reports whether a request went out. On success, the response handlers parse the returned
 * contacts element, apply the change to the local Groups and Contacts collections, store the
 * returned list version and save the contact list XML.
 */
using System;
using System.IO;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client;
using Imps.Client.Base;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// Holds a group id and name given at construction. The id never changes afterwards, while the
    /// name changes only through the internal Name setter.
    /// </summary>
    public class ContactGroup : ContactGroupBase
    {
        private string _name;
        private int _id;

        public ContactGroup(User owner, int id, string name)
            : base(owner)
        {
            _id = id;
            _name = name;
        }

        public override int Id
        {
            get { return _id; }
        }
        public override string DisplayName
        {
            get
            {
                return this.Name;
            }
        }
        /// <summary>
        /// Id -1 marks the chat-friend group. AsyncDelete refuses to delete it, and
        /// DisplayContactCount shows only a total for it.
        /// </summary>
        public bool IsChatFriendGroup
        {
            get { return Id == -1; }
        }

        /// <summary>
        /// Builds the count label shown after the group name: an online/total pair for normal
        /// groups and a total alone for the chat-friend group.
        /// </summary>
        public string DisplayContactCount
        {
            get
            {
                // An empty group gets no label at all rather than a zero count.
                if (Contacts.Count == 0) return string.Empty;
                int i = 0;
                if (Id != -1)
                {
                    foreach (Contact contact in Contacts)
                    {
                        // Online is decided per contact from its main presence. For example, 2
                        // online out of 5 members formats the include-all string with 2 and 5.
                        if (contact.Presence.IsDisplayOnline(contact.Presence.MainPresence))
                            i++;
                    }

                    return string.Format(StringTable.ContactTree.ContactCountIncludeAll, i, Contacts.Count);
                }
                // Reached only for group -1, which shows just the member count.
                return string.Format(StringTable.ContactTree.ContactCount, Contacts.Count);
            }

        }

        public override string Name
        {
            get { return _name; }
            // Every assignment raises the info-changed notification at once, so the value set
            // should be the final one.
            internal set
            {
                _name = value;
                InnerOnInfoChanged();
            }
        }

        #region 异步操作

        /// <summary>
        /// Chooses how the new buddy-lists string is built. Copy keeps the source group and adds
        /// the target, Move drops the source and adds the target, and Delete drops the source and
        /// adds nothing.
        /// </summary>
        internal enum SetBuddyListsType
        {
            Copy,
            Move,
            Delete
        }


        /// <summary>
        /// Returns false without sending when the contact is missing, is not a buddy, mobile buddy
        /// or Galrotro type, or the needed group id is null or unknown. Otherwise the request goes
        /// out and true only means it was sent.
        /// </summary>
        internal static bool AsyncSetBuddyLists(User user, IicUri uri, SetBuddyListsType type, int? sourceGroupId, int? targetGroupId, AsyncBizOperation op)
        {
            // The contact is looked up by its raw URI in the owner's contact list.
            Contact contact = user.ContactList.Contacts[uri.Raw];
            if (contact == null) return false;
            if (contact.Type != ContactType.Buddy && contact.Type != ContactType.MobileBuddy && contact.Type != ContactType.Galrotro)
            {
                return false;
            }
            ContactGroup targetGroup;
            // Copy and Move only require the target group to exist locally, and Delete only
            // requires the source group. A Copy therefore goes ahead even with a null
            // sourceGroupId.
            if (type != SetBuddyListsType.Delete)
            {
                if (targetGroupId == null)
                    return false;
                targetGroup = user.ContactList.Groups.FindContactGroup(targetGroupId) as ContactGroup;
                if (targetGroup == null) return false;
            }
            else
            {
                if (sourceGroupId == null)
                    return false;
                ContactGroup sourceGroup = user.ContactList.Groups.FindContactGroup(sourceGroupId) as ContactGroup;
                if (sourceGroup == null) return false;
            }

            // Builds the full semicolon-separated membership the server should store, not a delta.
            // Example: a contact in groups 1 and 3 gives "3;5" for Move 1→5, "1;3;5" for Copy 1→5,
            // and "1;" for Delete from 3, whose trailing separator the response parser skips.
            string buddyList = string.Empty;
            foreach (int groupId in contact.BelongToGroups)
            {
                // Stops when the contact already belongs to the target group, so a copy or move
                // onto one of its current groups sends nothing. For Delete the target is null and
                // this comparison is false.
                if (targetGroupId == groupId) return false;
                if (type == SetBuddyListsType.Move || type == SetBuddyListsType.Delete)
                {
                    if (groupId == sourceGroupId)
                        continue;
                }
                buddyList += groupId + ";";
            }
            if (targetGroupId != null)
                buddyList += targetGroupId.ToString();

            SipRequest sipRequest = user.CreateSipRequest("S");
            #region 发送请求
            sipRequest.Message.AddHeader(new SipcEventHeader("SetBuddyLists"));

            ParamForBiz bizParameter = new ParamForBiz();
            bizParameter.User = user;
            // Only the target id travels to the response handler, which passes it on in the change
            // event.
            bizParameter.Int1 = targetGroupId;

            // The operation rides on the request context. The response handler casts it back to
            // AsyncBizOperation and casts its ContextForBiz to ParamForBiz, so both casts depend
            // on these two assignments.
            op.ContextForBiz = bizParameter;
            sipRequest.Context = op;
            #endregion
            StringWriter strWriter = new StringWriter();
            // The delegate captures contact and buddyList and writes the body into strWriter
            // before the request is sent.
            XmlHelper.CreateXmlWriterForSipRequest(strWriter, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("contacts");

                // Buddy and Galrotro contacts are written as buddies/buddy, and mobile buddies as
                // mobile-buddies/mobile-buddy. The type check above makes one branch run, so the
                // three end calls close the entry, its list element and contacts.
                if (contact.Type == ContactType.Buddy || contact.Type == ContactType.Galrotro)
                {
                    writer.WriteStartElement("buddies");
                    writer.WriteStartElement("buddy");
                }
                else if (contact.Type == ContactType.MobileBuddy)
                {
                    writer.WriteStartElement("mobile-buddies");
                    writer.WriteStartElement("mobile-buddy");
                }

                writer.WriteAttributeString("uri", contact.Uri.ToString());
                writer.WriteAttributeString("buddy-lists", buddyList);

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

            });
            sipRequest.Message.Body = strWriter.ToString();

            // Shared handling for send errors and timeouts is registered before the request goes
            // out.
            ErrorHelper.HandleSendRequestErrorAndTimeout(sipRequest);
            #region 回调处理
            // The handler is attached before SendSipMessage so the response cannot arrive before
            // anyone listens.
            sipRequest.FinalResponseReceived += finalResponse_AsyncSetBuddyLists;
            #endregion

            user.SendSipMessage(sipRequest);

            return true;
        }

        /// <summary>
        /// Applies a SetBuddyLists result. A failure raises a UI-thread error tied to the original
        /// operation and changes nothing locally. Success replaces the contact's local group
        /// memberships with the buddy-lists value returned by the server.
        /// </summary>
        private static void finalResponse_AsyncSetBuddyLists(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            AsyncBizOperation operation = (AsyncBizOperation)response.Request.Context;
            ParamForBiz bizParam = (ParamForBiz)operation.ContextForBiz;
            int? targetGroupId = bizParam.Int1;
            User user = bizParam.User;

            if (!response.IsOK)
            {
                LogHelper.LogReceivedSipMessage(response);

                // 400, 404 and 500 map to fixed messages, and any other code shows the raw
                // response text.
                switch (response.Message.StatusCode)
                {
                    case SipResponseCode.BadRequest:
                        user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest), operation);
                        break;
                    case 404:
                        user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgContactOrGroupNotExist), operation);
                        break;
                    case SipResponseCode.InternalServerError:
                        user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError), operation);
                        break;
                    default:
                        user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(response.Message.ToString()), operation);
                        break;
                }
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.Message.Body);
            XmlNode contacts = doc.DocumentElement.SelectSingleNode("contacts");
            // Parsing stops silently when the contacts element or a buddy entry is missing, or
            // when the URI is not a known contact. The local list and the saved XML then stay
            // unchanged.
            if (contacts == null) return;
            string version = XmlHelper.ReadXmlAttributeString(contacts, "version");
            // Tries the regular buddy path first, then the mobile buddy path.
            string nodePath = "buddies/buddy";
            XmlNode singleContact = contacts.SelectSingleNode(nodePath);
            if (singleContact == null)
            {
                nodePath = "mobile-buddies/mobile-buddy";
                singleContact = contacts.SelectSingleNode(nodePath);
                if (singleContact == null) return;
            }
            string uriStr = XmlHelper.ReadXmlAttributeString(singleContact, "uri");
            Contact contact = user.ContactList.Contacts[uriStr];
            if (contact == null)
                return;
            string buddyLists = XmlHelper.ReadXmlAttributeString(singleContact, "buddy-lists");

            #region 删除掉所有的组成员信息
            try
            {
                // Takes the contact out of every group it currently belongs to. It walks
                // BelongToGroups by index from the end, so the walk stays valid if a removal
                // shortens that list.
                for (int i = contact.BelongToGroups.Count - 1; i >= 0; i--)
                {
                    int groupId = contact.BelongToGroups[i];
                    ContactGroup cGroup = user.ContactList.Groups[groupId] as ContactGroup;
                    if (cGroup != null)
                        cGroup.Contacts.Remove(contact);
                }

                // Adds the contact back to each group named in the server's list. Blank pieces,
                // such as the one after a trailing ';', are skipped, and ids with no local group
                // are ignored. A non-numeric piece throws and lands in the catch below.
                foreach (string ss in buddyLists.Split(';'))
                {
                    if (ss.Trim().Length == 0)
                        continue;
                    int groupId = Convert.ToInt32(ss.Trim());
                    ContactGroup cGroup = user.ContactList.Groups[groupId] as ContactGroup;
                    if (cGroup != null)
                        cGroup.Contacts.Add(contact);
                }

                // The version is stored only after the memberships have been rebuilt.
                user.ContactList.Version = version;

                #region 触发通知事件
                // Listeners receive BelongGroupChanged with the target id sent in the request,
                // which is null for a delete.
                ContactChangedEventArgs args = new ContactChangedEventArgs(contact, ContactEventType.BelongGroupChanged);
                args.TargetGroupId = targetGroupId;
                user.ContactList.InnerOnContactChanged(args);
                #endregion
            }
            catch
            {
                // Any failure while rebuilding falls back to fetching the whole contact list again
                // with a fresh operation.
                user.ContactList.AsyncReGetContactList(new AsyncBizOperation(), true);
            }
            // Saved both after a successful rebuild and after falling back to the refetch.
            user.ContactList.SaveContactListXml();
            #endregion
        }

        /// <summary>
        /// 将联系人复制到指定组
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="uri"></param>
        /// <param name="sourceGroupId"></param>
        /// <param name="targetGroupId"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public static bool AsyncCopyContactTo(User owner, IicUri uri, int? sourceGroupId, int? targetGroupId, AsyncBizOperation op)
        {
            // Copy keeps the source group in the list, so the contact ends up in both groups.
            return AsyncSetBuddyLists(owner, uri, SetBuddyListsType.Copy, sourceGroupId, targetGroupId, op);
        }

        /// <summary>
        /// 将联系人从指定组中移除
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="uri"></param>
        /// <param name="sourceGroupId"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public static bool AsyncRemoveContact(User owner, IicUri uri, int? sourceGroupId, AsyncBizOperation op)
        {
            // The target is null, so the resulting list is the current groups minus the source
            // group.
            return AsyncSetBuddyLists(owner, uri, SetBuddyListsType.Delete, sourceGroupId, null, op);
        }

        /// <summary>
        /// 将联系人移动到指定组
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="uri"></param>
        /// <param name="sourceGroupID"></param>
        /// <param name="targetGroupID"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public static bool AsyncMoveContactTo(User owner, IicUri uri, int? sourceGroupID, int? targetGroupID, AsyncBizOperation op)
        {
            // Returns false without sending when the target is already one of the contact's
            // groups.
            return AsyncSetBuddyLists(owner, uri, SetBuddyListsType.Move, sourceGroupID, targetGroupID, op);
        }

        /// <summary>
        /// 删除本组
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool AsyncDelete(AsyncBizOperation op)
        {
            // The chat-friend group is refused with a false result and no error event.
            if (Id == -1)
            {
                return false;
            }

            // Refuses to delete the last ordinary group: with group -1 present there must be more
            // than two groups, and without it more than one. Example: groups -1 and 7 give Count
            // 2, so group 7 stays.
            if (Owner.ContactList.Groups[-1] != null && Owner.ContactList.Groups.Count == 2
                || Owner.ContactList.Groups[-1] == null && Owner.ContactList.Groups.Count == 1)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgCannotDelelte_OnlyOne), op);
                return false;
            }
            // Only an empty group may be deleted, so its contacts have to leave it first.
            if (Contacts.Count > 0)
            {//分组存在，且不为空
                // This error carries code 402, unlike the last-group error above.
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgCannotDelelte_HasContacts, 402), op);
                return false;
            }

            SipRequest sipRequest = Owner.CreateSipRequest("S");
            #region 发送请求
            sipRequest.Message.AddHeader(new SipcEventHeader("DeleteBuddyList"));
            #endregion

            StringWriter strWriter = new StringWriter();
            // The delete body names only this group's id.
            XmlHelper.CreateXmlWriterForSipRequest(strWriter, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("contacts");
                {
                    writer.WriteStartElement("buddy-lists");
                    {
                        writer.WriteStartElement("buddy-list");
                        writer.WriteAttributeString("id", Id.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

            });
            sipRequest.Message.Body = strWriter.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(sipRequest);
            #region 回调处理
            sipRequest.FinalResponseReceived += finalResponse_AsyncDelete;
            #endregion

            SendSipMessage(sipRequest);

            return true;
        }

        /// <summary>
        /// Applies a DeleteBuddyList result. On 404 the whole contact list is fetched again instead
        /// of showing an error, and 461 shows the has-contacts message. The error events here are
        /// raised without the caller's operation.
        /// </summary>
        public void finalResponse_AsyncDelete(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            if (!response.IsOK)
            {
                LogHelper.LogReceivedSipMessage(response);

                switch (response.Message.StatusCode)
                {
                    case SipResponseCode.BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest));
                        break;
                    case 404:
                        Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                        break;
                    case 461:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgCannotDelelte_HasContacts));
                        break;
                    case SipResponseCode.InternalServerError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError));
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgDeleteFailed));
                        break;
                }
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.Message.Body);
            string version = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");
            // An empty version is logged as fatal and reported as a failed delete, and the group
            // stays in the local list.
            if (version.Length == 0)
            {
                LogHelper.LogFatalError("DeleteGroup,返回版本号错误");
                LogHelper.LogReceivedSipMessage(response);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgDeleteFailed));
                return;
            }

            string nodePath = "contacts/buddy-lists/buddy-list";
            XmlNode buddyList = doc.DocumentElement.SelectSingleNode(nodePath);
            // The returned id must match this group's id. A missing id reads as 0 and fails this
            // check unless this group's id is 0.
            int buddListId = XmlHelper.ReadXmlAttributeInt32(buddyList, "id", 0);
            if (buddListId != Id)
            {
                LogHelper.LogFatalError("DeleteGroup,返回Id错误");
                LogHelper.LogReceivedSipMessage(response);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgDeleteFailed));
                return;
            }

            // The group leaves the local list only after both checks pass; the version update and
            // save follow.
            Owner.ContactList.Groups.Remove(this);
            Owner.ContactList.Version = version;

            Owner.ContactList.SaveContactListXml();
        }

        /// <summary>
        /// 修改群组分组名称
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool AsyncUpdate(string newName, AsyncBizOperation op)
        {
            // Checks are made on the trimmed name. An empty name is error 110 and more than 64
            // characters is too long. An unchanged name returns true without sending anything, and
            // the two fixed group names are refused.
            newName = newName.Trim();
            if (newName.Length == 0)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgNameNotAllowEmpty, 110), op);
                return false;
            }
            if (newName.Length > 64)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgAddGroupNameTooLong), op);
                return false;
            }
            if (newName == Name)
                return true;
            if (newName == StringTable.ContactGroup.ChatFriendGroup
                    || newName == StringTable.ContactGroup.UnGrouped)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.NotAllowFixedGroupName), op);
                return false;
            }
            // Uniqueness is checked while holding Groups.SyncRoot. The comparison is exact and
            // case-sensitive, and it includes this group's own current name.
            lock (Owner.ContactList.Groups.SyncRoot)
            {
                foreach (ContactGroup group in Owner.ContactList.Groups)
                {
                    if (group.Name == newName)
                    {
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.NotAllowSameName), op);
                        return false;
                    }
                }
            }
            SipRequest sipRequest = CreateSipRequest("S");
            #region 发送请求
            sipRequest.Message.AddHeader(new SipcEventHeader("SetBuddyListInfo"));
            #endregion

            StringWriter strWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(strWriter, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("contacts");
                {
                    writer.WriteStartElement("buddy-lists");
                    {
                        writer.WriteStartElement("buddy-list");
                        writer.WriteAttributeString("id", Id.ToString());
                        // The local Name is left as it is here; it changes only when the response
                        // arrives.
                        writer.WriteAttributeString("name", newName);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
            sipRequest.Message.Body = strWriter.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(sipRequest);
            #region 回调处理
            sipRequest.FinalResponseReceived += finalResponse_AsyncUpdate;
            #endregion

            SendSipMessage(sipRequest);

            return true;
        }

        /// <summary>
        /// Applies a SetBuddyListInfo result. A non-OK response is only logged, with no error event
        /// and no local change. On success the name is taken from the response, not from the value
        /// sent.
        /// </summary>
        private void finalResponse_AsyncUpdate(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            if (!response.IsOK)
            {
                LogHelper.LogReceivedSipMessage(response);
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.Message.Body);
            string version = XmlHelper.ReadXmlAttributeString(doc.DocumentElement.SelectSingleNode("contacts"), "version");
            if (version.Length == 0)
            {
                LogHelper.LogFatalError("修改用户组，返回版本号错误");
                LogHelper.LogReceivedSipMessage(response);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgUpdateFailed), e.Response.Request.Context as AsyncBizOperation);
                return;
            }

            string nodePath = "contacts/buddy-lists/buddy-list";
            XmlNode buddyList = doc.DocumentElement.SelectSingleNode(nodePath);
            // A missing buddy-list element returns silently, after the version has already been
            // checked but before it is stored.
            if (buddyList == null) return;

            int buddListId = XmlHelper.ReadXmlAttributeInt32(buddyList, "id", 0);
            if (buddListId != Id)
            {
                LogHelper.LogFatalError("修改用户组，返回Id错误");
                LogHelper.LogReceivedSipMessage(response);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.MsgUpdateFailed), e.Response.Request.Context as AsyncBizOperation);
                return;
            }

            string groupName = XmlHelper.ReadXmlAttributeString(buddyList, "name");
            // The setter already raises info-changed. The groups are then re-sorted, the version
            // is stored and the list is saved.
            Name = groupName;
            Owner.ContactList.Version = version;
            Owner.ContactList.Groups.ForceSort();

            InnerOnInfoChanged();
            Owner.ContactList.SaveContactListXml();
        }

        #endregion

        #region Multi-IM
        /// <summary>
        /// 获取Multi-IM功能开启的联系人
        /// </summary>
        /// <returns></returns>
        public string[] GetEnableImContacts()
        {
            // Collects the raw URIs of members with multi-IM enabled, in Contacts order. The array
            // is empty when no member qualifies.
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (Contact contact in Contacts)
            {
                if (contact.EnableMultiIM)
                {
                    list.Add(contact.Uri.Raw);
                }
            }

            return (string[])list.ToArray(typeof(string));
        }
        #endregion

        #region Multi-FileShare
        /// <summary>
        /// 获取Multi-FileShare功能开启的联系人
        /// </summary>
        /// <returns></returns>
        public string[] GetEnableFileShareContacts()
        {
            // Same pattern as above, filtered on multi-send-file support.
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (Contact contact in Contacts)
            {
                if (contact.EnableMultiSendFile)
                {
                    list.Add(contact.Uri.Raw);
                }
            }

            return (string[])list.ToArray(typeof(string));
        }
        #endregion

        #region IVR
        /// <summary>
        /// 获取开启语音功能的用户
        /// </summary>
        /// <returns></returns>
        public string[] GetEnableIvrContacts()
        {
            // Same pattern, filtered on EnableIvr.
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (Contact contact in Contacts)
            {
                if (contact.EnableIvr)
                {
                    list.Add(contact.Uri.Raw);
                }
            }

            return (string[])list.ToArray(typeof(string));
        }
        #endregion

        #region SMS
        /// <summary>
        /// 获取手机发送短信的联系人
        /// </summary>
        /// <returns></returns>
        public string[] GetEnableSmsContacts()
        {
            // Same pattern, filtered on EnableSMS.
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (Contact contact in Contacts)
            {
                if (contact.EnableSMS)
                {
                    list.Add(contact.Uri.Raw);
                }
            }

            return (string[])list.ToArray(typeof(string));
        }
        #endregion

        /// <summary>
        /// Writes this group as a single buddy-list element with id and name, the same shape the
        /// server responses use.
        /// </summary>
        internal void WriteRecordXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("buddy-list");
            writer.WriteAttributeString("id", Id.ToString());
            writer.WriteAttributeString("name", Name.ToString());
            writer.WriteEndElement();
        }
    }
}
