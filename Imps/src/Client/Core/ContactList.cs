/*
 * Keeps the signed-in user's contact list in memory and keeps it in step with the server. The list
 * covers groups, buddies, mobile buddies, chat friends, strangers and the owner's blacklist.
 * Public Async methods check their input, build an XML body for an "S" or "SUB" SIP-C request,
 * attach a final-response handler and send. The handlers parse the reply, update the collections
 * and Version, and most of them then call SaveContactListXml to rewrite the local cache. Server
 * notifications enter through Owner_SipNotifyReceived and are sent by event type to notify methods
 * that follow the same parse, update and save path. Batch info fetches and presence subscriptions
 * run in chunks, where each chunk's Successed or ImpsError handler starts the next one, and
 * contact change events are queued until the suspend count falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.IO;

using Imps.Base.Sipc;
using Imps.Utils;
using Imps.Common;
using Imps.Client.Base;
using Imps.Client.Utils;
using Imps.Client.Resource;
using Imps.Client.Core.Login;

namespace Imps.Client.Core
{
    /// <summary>
    /// 联系人列表
    /// </summary>
    public class ContactList
       : UserItemBase, ISuspendable
    {
        #region Fields & Constructor
        /// <summary>
        /// The cap applies only when subscribing; AsyncSubscribePresenceBatchAll checks it only
        /// when isSub is true, so an unsubscribe pass gathers every subscribed contact into a
        /// single request.
        /// </summary>
        private const int SUBCOUNT = 100;//订阅取消订阅的时候最多只允许100个联系人

        /// <summary>
        /// Chunk size for AsyncGetContactsInfoBatchAll. For example, 45 contacts needing info go
        /// out as requests of 20, 20 and 5, each one started from the previous request's completion
        /// handler.
        /// </summary>
        private const int GETCONTACTSINFO_COUNT = 20;

        /// <summary>
        /// Upper bound for RecentBuddies. When a new buddy arrives and the list is full,
        /// UpdateRecentBuddies drops the entry at index 0, which is the oldest.
        /// </summary>
        private const int RECENTBUDDIES_MAXCOUNT = 3;
        /// <summary>
        /// Allows one automatic re-fetch when a versioned GetContactList reply parses to zero
        /// contacts. The response handler clears it before re-fetching, and AsyncReGetContactList
        /// sets it back to true. The re-fetch is sent without a version, so its own reply cannot
        /// trigger another re-fetch.
        /// </summary>
        private bool _canReGetContactList = true;

        /// <summary>
        /// Backing field of SubscribeExpiredSeconds. Zero means the keep-subscribe timer has been
        /// unregistered.
        /// </summary>
        private int _expiredSeconds;

        /// <summary>
        /// Version string of the last contact list parsed or received from the server. It stays
        /// empty until the first parse, is sent in GetContactList when withVersion is set, and is
        /// written into the local cache so the next parse can skip an unchanged list.
        /// </summary>
        private string _version = string.Empty;

        /// <summary>
        /// Groups keyed by id. The id -1 is reserved for the local chat-friend group, which is
        /// created on demand and never written to the cache's buddy-lists.
        /// </summary>
        private ContactGroupCollection _groups;
        /// <summary>
        /// Holds every contact on the list except strangers. AddContact returns early for the
        /// Stranger type, so strangers live only in _strangers.
        /// </summary>
        private ContactCollection _contacts;
        /// <summary>
        /// Holds contacts known to the client but not on the list, including contacts demoted by
        /// RemoveContact. FindContact and FindOrCreateContact search here after _contacts.
        /// </summary>
        private ContactCollection _strangers;
        /// <summary>
        /// Typed subsets of _contacts. AddContact and RemoveContact keep them in step with
        /// _contacts according to Contact.Type, and Galrotro contacts are kept in _buddies as well.
        /// </summary>
        private ContactCollection _buddies;
        private ContactCollection _mobileBuddies;
        private ContactCollection _chatFriends;
        /// <summary>
        /// Contacts whose add request used a mobile number. Each entry holds the number the user
        /// typed until the matching UpdateBuddy or UpdateMobileBuddy notification consumes it and
        /// removes it.
        /// </summary>
        private ContactCollection _newContactsAddByMobileNo;
        /// <summary>
        /// Ordered oldest first; UpdateRecentBuddies appends the newest entry at the end and
        /// persists the list after every change.
        /// </summary>
        private List<Contact> _recentBuddies;

        /// <summary>
        /// Call-ID and CSeq of the last SUB request. The value -1 means no SUB has been sent yet,
        /// so the next one opens a new dialog; after that, each SUB reuses the Call-ID with the
        /// CSeq increased by one. Clear resets both fields.
        /// </summary>
        private long _subCallId = -1;
        private int _subCSeq = -1;
        /// <summary>
        /// Nesting depth of SuspendUpdate. While it is above zero, InnerOnContactChanged only
        /// queues events; Clear and ForceUpdate set it straight back to zero.
        /// </summary>
        private int _suspendCount;

        /// <summary>
        /// Uris of add-buddy requests that have been sent but not yet answered. They count toward
        /// MaxBuddyNum, so several adds in flight cannot pass the limit. Each uri is removed on the
        /// final response, on a timeout or on a send failure.
        /// </summary>
        private List<IicUri> _penddingAddBuddyRequestUri;

        /// <summary>
        /// 从本地缓存中取得的联系人数量。
        /// </summary>
        private int _contactsCountFromLocal;

        /// <summary>
        /// Null -- 未加载
        /// True -- 本地加载成功
        /// False -- 本地加载失败
        /// </summary>
        private bool? _hasLoadLocalStroage;

        /// <summary>
        /// Queued contact change events waiting to be released as one ContactsChanged batch.
        /// InnerOnContactChanged locks on the list itself whenever it adds to or drains it.
        /// </summary>
        private List<ContactChangedEventArgs> _contactChangedEventArgsCol;

        /// <summary>
        /// Only the group collection and the three typed subsets receive this list as their owner;
        /// _contacts and _strangers are built without one. Every server notification for the user
        /// reaches this class through the SipNotifyReceived subscription made here.
        /// </summary>
        public ContactList(User owner)
            : base(owner)
        {
            _groups = new ContactGroupCollection(this);
            _buddies = new ContactCollection(this);
            _mobileBuddies = new ContactCollection(this);
            _chatFriends = new ContactCollection(this);

            _contacts = new ContactCollection();
            _strangers = new ContactCollection();
            _contactChangedEventArgsCol = new List<ContactChangedEventArgs>();

            owner.SipNotifyReceived += new EventHandler<SipRequestReceivedEventArgs>(Owner_SipNotifyReceived);
        }

        /// <summary>
        /// Created on first access. Clear sets the field back to null, so the next session starts
        /// with an empty pending list.
        /// </summary>
        internal List<IicUri> PenddingAddBuddyRequestUri
        {
            get
            {
                if (_penddingAddBuddyRequestUri == null)
                {
                    _penddingAddBuddyRequestUri = new List<IicUri>();
                }
                return _penddingAddBuddyRequestUri;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// 联系人组集
        /// </summary>
        public ContactGroupCollection Groups
        {
            get
            {
                // Sets Sorted on every read, so each caller gets a sorted collection even if some
                // code turned sorting off in between.
                _groups.Sorted = true;
                return _groups;
            }
        }

        /// <summary>
        /// 联系人集
        /// </summary>
        public ContactCollection Contacts
        {
            get { return _contacts; }
        }

        public ContactCollection Strangers
        {
            get { return _strangers; }
        }

        /// <summary>
        /// 联系人列表版本号
        /// </summary>
        /// <remarks>该属性仅当ContactList有更新后才有意义。备份该属性，稍后可根据该属性判断ContactList是否更新过</remarks>
        public string Version
        {
            get { return _version; }
            internal set { _version = value; }
        }

        /// <summary>
        /// 普通联系人集
        /// </summary>
        public ContactCollection Buddies
        {
            get { return _buddies; }
        }

        /// <summary>
        /// 聊聊好友集
        /// </summary>
        public ContactCollection ChatFriends
        {
            get { return _chatFriends; }
        }

        /// <summary>
        /// M联系人集
        /// </summary>
        public ContactCollection MobileBuddies
        {
            get { return _mobileBuddies; }
        }

        /// <summary>
        /// Created lazily by the null-coalescing assignment; Clear sets the field to null again.
        /// </summary>
        private ContactCollection newContactsAddByMobileNo
        {
            get
            {
                return _newContactsAddByMobileNo
                    = (_newContactsAddByMobileNo ?? new ContactCollection());
            }
        }

        /// <summary>
        /// 最近联系的联系人
        /// </summary>
        public List<Contact> RecentBuddies
        {
            // Created on first access. The list is never replaced after that, so callers that keep
            // the reference still see later updates.
            get
            {
                if (_recentBuddies == null)
                {
                    _recentBuddies = new List<Contact>();
                }
                return _recentBuddies;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// 联系人列表更新
        /// </summary>
        public event EventHandler<ContactListEventArgs> Changed;

        /// <summary>
        /// 收到添加好友申请的时候发生
        /// </summary>
        public event EventHandler<AddBuddyApplicationEventArgs> AddBuddyRequest;

        /// <summary>
        /// 添加好友结果时发生①
        /// </summary>
        public event EventHandler<AddBuddyResultEventArgs> AddBuddyResult;

        /// <summary>
        /// 收到添加手机好友回应时发生
        /// </summary>
        public event EventHandler AddMobileBuddyReply;

        /// <summary>
        /// 联系人集合更新
        /// </summary>
        public event EventHandler<ContactsChangedEventArgs> ContactsChanged;

        /// <summary>
        /// 联系人组更新
        /// </summary>
        public event EventHandler<ContactGroupChangedEventArgs> ContactGroupChanged;

        /// <summary>
        /// 统一输出免费短信邀请结果
        /// </summary>
        public event EventHandler SmsInviteSucceeded;

        /// <summary>
        /// 联系人类型转换的时候发生
        /// </summary>
        public event EventHandler<ContactTypeChangedEventArgs> ContactTypeChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// 异步添加联系人①
        /// </summary>
        /// <param name="isByMobileNo">true-使用手机号添加联系人, false-使用Sid添加联系人</param>
        /// <param name="id">标识， isByMobileNo为true时代表手机号， false是Sid</param>
        /// <param name="domain"></param>
        /// <param name="targetGroupId">添加到哪一个群组-1为未分组</param>
        /// <param name="localName">在本地的备份姓名，手机添加时对方可以看到</param>
        /// <param name="extraData">extra的数据，添加时需要显示自己的姓名，可以填写到extra中额外使用</param>
        /// <param name="op"></param>
        /// <param name="sendRequestAgain">是否发送ADDBUDDY请求，在点击一次按钮情况下不发送，其他情况就会发送</param>
        /// <param name="copyWhenExist">如果联系人已经存在，是否拷贝该联系人到指定分组，见CopyContactTo接口，本参数将被丢弃</param>
        /// <returns></returns>
        public bool AsyncAddBuddy(bool isByMobileNo, string id, string domain,
            int? targetGroupId, string localName, AddBuddyExtraData extraData,
            bool sendRequestAgain, bool copyWhenExist, bool? invite, AsyncBizOperation op)
        {
            // Long local names are cut to the first 64 characters rather than rejected. A null
            // localName throws at this point because Length is read before any null check.
            if (localName.Length > 64) { localName = localName.Substring(0, 64); }

            // A null targetGroupId means no group and skips this check. A given id must already
            // exist in Groups; otherwise the error is raised through op and nothing is sent.
            if (targetGroupId != null && Groups.FindContactGroup(targetGroupId) == null)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgNotExist), op);
                return false;
            }

            IicUri uri;

            // For a mobile number, an id that starts with '+' skips the IsSelmelinMobileNo check
            // and goes straight to uri creation; every other id must pass that check. An empty id
            // throws an IndexOutOfRangeException at id[0].
            if (isByMobileNo)
            {
                if (id[0] != '+')
                {
                    if (!ImpsHelper.IsSelmelinMobileNo(id))
                    {
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.Contact.InvalidMobileNo), op);
                        return false;
                    }
                }


                // Only "galrotro" selects a different uri domain. Empty, "lornelix" and any other
                // value build the default uri.
                if (string.IsNullOrEmpty(domain) || domain == "lornelix")
                {
                    // An empty domain, "lornelix" and any other unknown value all build the
                    // default tel uri; only "galrotro" passes a domain to CreateTelUri.
                    uri = IicUri.CreateTelUri(id);
                }
                else
                    if (domain == "galrotro")
                    {
                        uri = IicUri.CreateTelUri(id, "galrotro");
                    }
                    else
                    {
                        uri = IicUri.CreateTelUri(id);
                    }
            }
            else
            {
                // A sid that does not parse as a long returns false without firing op, so the
                // caller gets no error event for input such as "abc".
                long sid;
                if (!long.TryParse(id, out sid))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(domain) || domain == "lornelix")
                {
                    uri = IicUri.CreateSidUri(sid);
                }
                else
                    if (domain == "galrotro")
                    {
                        uri = IicUri.CreateSidUri(sid, "galrotro");
                    }
                    else
                    {
                        uri = IicUri.CreateSidUri(sid);
                    }

                // Only the sid branch checks IsValid here; tel uris depend on the mobile number
                // check made above.
                if (!uri.IsValid)
                {
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.MsgAddBuddyFailed), op);
                    return false;
                }
            }

            //Sid 和 手机号，可以保证都是Valid的。

            Contact contact = FindContact(false, uri.Id);

            // The lookup passes false as includeStranger, so a contact found here is one of
            // Contacts; strangers fall through to the limit check below as new contacts.
            if (contact != null)
            {
                // The copy to another group runs on its own operation with IsImpsErrorHandled set.
                // Its result does not affect this add, and the request below is still sent.
                if (copyWhenExist)
                {
                    //不关心完成没完成，如果Copy失败了，ContactGroup里面会提示的
                    AsyncBizOperation copyOp = new AsyncBizOperation();
                    copyOp.IsImpsErrorHandled = true;
                    ContactGroup.AsyncCopyContactTo(Owner, contact.Uri, null, targetGroupId, copyOp);
                }

                // RelationStatus 1 is treated as an accepted buddy. Such a contact only gets a new
                // local name pushed through PersonalInfo.CommitChanges when the name differs. An
                // unaccepted contact that is not a ChatFriend returns false without sending when
                // sendRequestAgain is false; op is not fired in that case.
                if (contact.RelationStatus == 1)
                {
                    //如果已经在好友名单里面，把姓名重新设置一下
                    if (localName.Length != 0 && localName != contact.PersonalInfo.Name.Value)
                    {
                        contact.PersonalInfo.Name.UserSetData.ProposedValue = localName;
                        contact.PersonalInfo.CommitChanges(new AsyncBizOperation());
                    }
                }
                else if (!sendRequestAgain && contact.Type != ContactType.ChatFriend)
                {
                    return false;
                }


                // When the caller gives no name, the contact's proposed user-set name is reused so
                // the request does not clear the name on the server.
                if (string.IsNullOrEmpty(localName))
                {
                    localName = contact.PersonalInfo.Name.UserSetDataProposedValue;
                }
            }

            // The limit applies only to contacts not yet on the list. For example, with
            // MaxBuddyNum 300, 290 buddies, 8 mobile buddies and 2 pending requests, 290 + 8 + 2 =
            // 300 reaches the limit and the add is rejected. Otherwise the uri is recorded as
            // pending, once.
            if (contact == null)
            {
                if (Buddies.Count + MobileBuddies.Count + PenddingAddBuddyRequestUri.Count >= Owner.Configuration.SystemSetting.BuddyListSetting.MaxBuddyNum)
                {
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.MsgAddMobileBuddyLimitExceeded), op);
                    return false;
                }

                if (!PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Add(uri);
                } 
            }

            // ParamForBiz carries the uri and the invite flag to
            // finalResponseReceived_AddBuddyRequest, which reads them back from op.ContextForBiz.
            // It needs the uri to clear the pending entry, and the invite flag to resend as a
            // mobile buddy after status 522.
            SipRequest req = CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("AddBuddy"));

            ParamForBiz param = new ParamForBiz();
            param.IicUri = uri;
            param.Bool1 = invite;
            op.ContextForBiz = param;

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            // Writes contacts/buddies/buddy with uri, local-name only when non-empty, and
            // buddy-lists as an empty string when ungrouped. It adds desc when extraData is given,
            // and expose-mobile-no and expose-name set to "1" only for adds by mobile number.
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("buddies");
                    writer.WriteStartElement("buddy");
                    writer.WriteAttributeString("uri", uri.Raw);
                    if (!string.IsNullOrEmpty(localName))
                    {
                        writer.WriteAttributeString("local-name", localName);
                    }
                    writer.WriteAttributeString("buddy-lists", targetGroupId == null ? string.Empty : targetGroupId.ToString());
                    if (extraData != null)
                    {
                        writer.WriteAttributeString("desc", extraData.WhoAmI);
                    }

                    if (isByMobileNo)
                    {
                        writer.WriteAttributeString("expose-mobile-no", "1");
                        writer.WriteAttributeString("expose-name", "1");
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();

            // The shared error and timeout handling is attached first; the handlers below add the
            // work specific to this request.
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            // A timeout and a send failure both remove the pending uri, so it no longer counts
            // against MaxBuddyNum, and both raise an error with an empty message on op.
            req.WaitResponseTimeout += delegate(object sender, EventArgs e)
            {
                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
            };

            req.SendMessageFailed += delegate(object sender, FailedEventArgs e)
            {
                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
            };

            // A return value of true means only that the request was sent; the add succeeds or
            // fails later in finalResponseReceived_AddBuddyRequest.
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AddBuddyRequest);

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 异步处理好友申请②
        /// </summary>
        /// <param name="uri">uri</param>
        /// <param name="result">0：拒绝，1：同意，2：重试</param>
        /// <param name="isBlock">对于result=0，需要设置该参数。该参数表示是否屏蔽对方信息</param>
        /// <param name="targetGroupId">对于result=1，需要设置该参数。表示和对方建立关系之后，应该将该好友加入到哪一个分组</param>
        /// <param name="requestByMobile">对于result=1，需要设置该参数。如果对方是通过手机加你，该参数=true，否则=false</param>
        /// <param name="localName">对于result=1，需要设置该参数。本地好友显示名，将上传到服务器。当requestByMobile=true的时候，遵守以下规则，如果希望姓名显示为空的，请设置为NullName"&lt;Empty&gt;"</param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool AsyncHandleContactRequest(string uri, int result, bool? isBlock, int? targetGroupId, bool requestByMobile, string localName, AsyncBizOperation op)
        {
            // Trim runs before any check, so a null localName throws here.
            localName = localName.Trim();

            // An invalid uri or a result outside 0, 1 and 2 is logged and returns false without
            // sending and without firing op.
            if (!new IicUri(uri).IsValid)
            {
                LogHelper.LogFatalError("Uri不合法");
                return false;
            }

            if (result != 0 && result != 1 && result != 2)
            {
                LogHelper.LogFatalError("result参数不合法");
                return false;
            }

            // A refusal with no blocking choice is treated as a refusal without blocking.
            if (result == 0)
            {
                if (isBlock == null)
                {
                    isBlock = false;
                }
            }
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("HandleContactRequest"));
            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("buddies");
                    writer.WriteStartElement("buddy");
                    writer.WriteAttributeString("uri", uri);
                    writer.WriteAttributeString("result", result.ToString());

                    // On accept, targetGroupId.ToString() gives an empty string when the id is
                    // null, and both expose flags follow requestByMobile. On refusal with
                    // blocking, instant messages and basic presence are turned off for the
                    // requester. A result of 2 sends only uri and result.
                    if (result == 1)
                    {
                        writer.WriteAttributeString("buddy-lists", targetGroupId.ToString());
                        writer.WriteAttributeString("expose-mobile-no", requestByMobile ? "1" : "0");
                        writer.WriteAttributeString("expose-name", requestByMobile ? "1" : "0");
                        if (localName.Length > 0)
                        {
                            writer.WriteAttributeString("local-name", localName);
                        }
                    }
                    else
                        if (result == 0)
                        {
                            if (isBlock == true)
                            {
                                writer.WriteAttributeString("accept-instant-message", "0");
                                writer.WriteAttributeString("expose-basic-presence", "0");
                            }
                        }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            // The reply is parsed as ParseBuddyType.AddBuddyReply, which adds the requester
            // locally only when the server reports relation-status 1.
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_HandleAddBuddyRequest);

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 异步添加手机好友
        /// </summary>
        /// <param name="mobileNo">手机号（不能有“86”前缀）</param>
        /// <param name="localName">姓名</param>
        /// <param name="targetGroupIdArr">分组</param>
        /// <param name="invite">是否邀请</param>
        /// <param name="extraData">额外数据</param>
        /// <param name="op">操作结果处理函数</param>
        private bool AsyncAddMobileBuddy(string mobileNo, string localName, string targetGroupIdArr, bool invite,
            AddBuddyExtraData extraData, AsyncBizOperation op)
        {
            // Reached only from the status 522 fallback of AddBuddy. The number must pass
            // IsSelmelinMobileNo, and the error goes to op so the original add operation sees it.
            if (!ImpsHelper.IsSelmelinMobileNo(mobileNo))
            {
                LogHelper.LogFatalError("手机号不正确");
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgInvalidMobileNo), op);
                return false;
            }

            IicUri uri = IicUri.CreateTelUri(mobileNo);

            // The lookup uses the raw tel uri in Contacts only. A contact with RelationStatus 1 is
            // reported as already a buddy; any other found contact lends its proposed name when
            // none is given.
            Contact contact = Contacts.FindContact(uri.Raw);
            if (contact != null)
            {
                if (contact.RelationStatus == 1)
                {
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Format(StringTable.Contact.ContactAlreadyExistInBuddy, contact.DisplayName)), op);
                    return false;
                }

                if (string.IsNullOrEmpty(localName))
                {
                    localName = contact.PersonalInfo.Name.UserSetDataProposedValue;
                }
            }

            // The same MaxBuddyNum check as AsyncAddBuddy; a new uri is added to the pending list
            // once.
            if (contact == null)
            {
                if (Buddies.Count + MobileBuddies.Count + PenddingAddBuddyRequestUri.Count >= Owner.Configuration.SystemSetting.BuddyListSetting.MaxBuddyNum)
                {
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.MsgAddMobileBuddyLimitExceeded), op);
                    return false;
                }

                if (!PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Add(uri);
                }
            }

            // No Context is set on this request; the handlers below reach op and uri through the
            // closure.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("AddMobileBuddy"));
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("mobile-buddies");
                    writer.WriteStartElement("mobile-buddy");
                    writer.WriteAttributeString("uri", uri.ToString());
                    if (localName != string.Empty)
                    {
                        writer.WriteAttributeString("local-name", localName);
                    }

                    // buddy-lists is copied through unchanged, for example "3;7" taken from the
                    // failed AddBuddy body. desc reads extraData.WhoAmI.Trim(), so both extraData
                    // and WhoAmI must be non-null here.
                    writer.WriteAttributeString("buddy-lists", targetGroupIdArr);
                    writer.WriteAttributeString("desc", extraData.WhoAmI.Trim());
                    writer.WriteAttributeString("invite", invite ? "1" : "0");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            // The timeout and send-failure handlers only clear the pending uri; unlike
            // AsyncAddBuddy, they do not fire op themselves.
            req.WaitResponseTimeout += delegate(object sender, EventArgs e)
            {
                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }

            };
            req.SendMessageFailed += delegate(object sender, FailedEventArgs e)
            {
                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }
            };
            // The pending uri is removed before the status is read, so it is released on both
            // success and failure.
            req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                SipResponse rsp = e.Response;
                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }

                // On success the body is parsed as AddMobileBuddyResponse with a null op, and op's
                // Successed fires after the contact has been added.
                if (rsp.IsOK)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(rsp.Message.Body);
                    XmlNode nodeContacts = xmlDoc.DocumentElement.SelectSingleNode("contacts");
                    parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContacts, ParseBuddyType.AddMobileBuddyResponse, null);
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }
                else
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    switch (rsp.Message.StatusCode)
                    {
                        case (int)SIPResponseCode.Client_BadRequest:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest, (int)BizErrorCode.RequestBadRequest), op);
                            break;
                        case (int)SIPResponseCode.Server_InternalError:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError, (int)BizErrorCode.RequestInternalServerError), op);
                            break;
                        // For status 521, after the already-exists message a full contact-list
                        // re-fetch without version is started so the local list catches up with
                        // the server.
                        case 521:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddMobileBuddyAlreadyExist, (int)BizErrorCode.RequestAddMobileBuddyAlreadyExist), op);
                            Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                            break;
                        case (int)SIPResponseCode.Server_Busy:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddMobileBuddyLimitExceeded, (int)BizErrorCode.RequestAddMobileBuddyLimitExceeded), op);
                            break;
                        case (int)SIPResponseCode.Client_TooManyConcurrentRequest:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyTooMuch, (int)BizErrorCode.RequestAddBuddyTooMuch), op);
                            break;
                        default:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError, (int)BizErrorCode.AddBuddyUnknown), op);
                            break;
                    }
                }
            };

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 异步添加群组①
        /// </summary>
        /// <param name="name">群组名称</param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool AsyncAddGroup(string name, AsyncBizOperation op)
        {
            // The name is trimmed first, so a name of only spaces counts as empty.
            name = name.Trim();

            if (name.Length == 0)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupNameEmpty), op);
                return false;
            }

            // Unlike local names in AsyncAddBuddy, group names longer than 64 characters are
            // rejected, not cut.
            if (name.Length > 64)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupNameTooLong), op);
                return false;
            }

            // The two fixed group names cannot be used by user groups.
            if (name == StringTable.ContactGroup.ChatFriendGroup
                || name == StringTable.ContactGroup.UnGrouped)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.NotAllowFixedGroupName), op);
                return false;
            }

            // The duplicate check is an exact, case-sensitive comparison made while
            // Groups.SyncRoot is locked.
            lock (Owner.ContactList.Groups.SyncRoot)
            {
                foreach (ContactGroup group in Owner.ContactList.Groups)
                {
                    if (group.Name == name)
                    {
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactGroup.NotAllowSameName), op);
                        return false;
                    }
                }
            }

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("CreateBuddyList"));
            // The name is stored in ContextForBiz because finalResponseReceived_AsyncAddGroup
            // needs it to build the local group, and the reply supplies only the new id and
            // version.
            op.ContextForBiz = name;

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("buddy-lists");
                    writer.WriteStartElement("buddy-list");
                    writer.WriteAttributeString("name", name);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AsyncAddGroup);

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// The new group is added locally only after the reply has a contacts node, a
        /// buddy-lists/buddy-list node, an id not already in Groups and a non-empty version.
        /// </summary>
        private void finalResponseReceived_AsyncAddGroup(object sender, SipResponseReceivedEventArgs e)
        {
            #region
            SipResponse rsp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;
            string groupName = (string)op.ContextForBiz;

            // Every failure status shows the same add-failed message except Server_Busy, which
            // shows the reach-limit message.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                switch (rsp.Message.StatusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactGroup.MsgAddGroupFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactGroup.MsgAddGroupFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_Busy:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactGroup.MsgAddGroupFailed_ReachLimit), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactGroup.MsgAddGroupFailed), op);
                        break;
                }

                return;
            }

            // Successed fires before the body is checked, so the validation failures below raise
            // ImpsError on the same op afterwards.
            op.FireSuccessedInUiThread(EventArgs.Empty);


            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(rsp.Message.Body.Trim());

            XmlNode nodeContacts = xmlDoc.DocumentElement.SelectSingleNode("contacts");
            if (nodeContacts == null)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回Contacts节点过多");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            XmlNode nodeBuddyLists = nodeContacts.SelectSingleNode("buddy-lists");
            if (nodeBuddyLists == null)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回NN_Buddy_Lists错误");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            XmlNode nodeBuddyList = nodeBuddyLists.SelectSingleNode("buddy-list");
            if (nodeBuddyList == null)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回NN_Buddy_List错误");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            // A missing or unreadable id attribute falls back to 0.
            int groupId = XmlHelper.ReadXmlAttributeInt32(nodeBuddyList, "id", 0);
            if (groupId.ToString().Length == 0)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回id不合法");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            // An id that is already present stops processing, so the existing group is not
            // overwritten.
            if (Groups.FindContactGroup(groupId) != null)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回的组ID已经存在");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            string version = XmlHelper.ReadXmlAttributeString(xmlDoc.DocumentElement.SelectSingleNode("contacts"), "version");
            if (version.Length == 0)
            {
                LogHelper.LogFatalError("AsyncAddGroup,返回的version非法");
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactGroup.MsgAddGroupFailed), op);
                return;
            }

            // The group is added and _version updated, but SaveContactListXml is not called here;
            // the cache picks up the new group on the next save.
            ContactGroup group = new ContactGroup(Owner, groupId, groupName);

            Groups.Add(group);

            _version = version;

            #endregion
        }

        /// <summary>
        /// 将好友添加到黑名单⑲
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="op"></param>
        public void AsyncAddToBlackList(IicUri uri, AsyncBizOperation op)
        {
            // Wraps the raw uri in a one-element array for the batch overload.
            AsyncAddToBlackList(new string[] { uri.Raw }, op);
        }

        /// <summary>
        /// 将好友添加到黑名单⑲-批量
        /// </summary>
        /// <param name="uriArray"></param>
        /// <param name="op"></param>
        public void AsyncAddToBlackList(string[] uriArray, AsyncBizOperation op)
        {
            // An empty array returns at once with no request and no event on op.
            if (uriArray.Length == 0) return;

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("AddToBlacklist"));

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    // Writes one blocked element per uri in array order; uris are not checked or
                    // de-duplicated here.
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("blacklist");
                    foreach (string uri in uriArray)
                    {
                        writer.WriteStartElement("blocked");
                        writer.WriteAttributeString("uri", uri);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AddToBlackList);

            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// The local blacklist changes only from the uris the server echoes back, not from the uris
        /// that were sent.
        /// </summary>
        private void finalResponseReceived_AddToBlackList(object sender, SipResponseReceivedEventArgs e)
        {
            #region 结果处理
            SipResponse rsp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            // Every failure status maps to the same add-to-blacklist failure message.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                switch (rsp.Message.StatusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_AddToFailed), op);
                        break;
                    case (int)SIPResponseCode.Client_NotFound:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_AddToFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_AddToFailed), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_AddToFailed), op);
                        break;
                }
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(rsp.Message.Body);

            // A reply without a contacts node returns silently, with no error and no local change.
            XmlNode xmlContacts = xmlDoc.DocumentElement.SelectSingleNode("contacts");
            if (xmlContacts == null)
            {
                //应该是没有解析，不处理
                return;
            }

            string version = XmlHelper.ReadXmlAttributeString(xmlContacts, "version");
            if (version.Length == 0)
            {
                LogHelper.LogReceivedSipMessage(rsp);

                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.BlackList.Msg_AddToFailed), op);
                return;
            }

            //end处理完返回码

            XmlNodeList blockedNodeList = xmlContacts.SelectNodes("blacklist/blocked");

            // Empty uris and uris already blocked are skipped. Each new uri is added to
            // Owner.BlackList and its block-changed notice goes to the matching Contact, or else
            // to the matching Stranger. The response version is checked but not stored, and
            // nothing is saved here.
            foreach (XmlNode blocked in blockedNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(blocked, "uri");

                if (string.IsNullOrEmpty(uri)) { continue; }

                IicUri iicUri = new IicUri(uri);

                if (Owner.BlackList.Contains(iicUri))
                {
                    continue;
                }

                Owner.BlackList.Add(iicUri);

                Contact contact = Owner.ContactList.Contacts[uri];
                if (contact != null)
                {
                    contact.InnerOnContactIsBlockChanged(new BlockEventArgs(true));
                }
                else
                {
                    Stranger stranger = Owner.ContactList.Strangers[uri] as Stranger;
                    if (stranger != null)
                    {
                        stranger.InnerOnContactIsBlockChanged(new BlockEventArgs(true));
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// 将联系人从黑名单移除⑳
        /// </summary>
        public void AsyncRemoveFromBlackList(IicUri uri, AsyncBizOperation op)
        {
            // Wraps the raw uri in a one-element array for the batch overload.
            AsyncRemoveFromBlackList(new string[] { uri.Raw }, op);    
        }

        /// <summary>
        /// 将联系人从黑名单移除-批量②④
        /// </summary>
        public void AsyncRemoveFromBlackList(string[] uriArray, AsyncBizOperation op)
        {
            // An empty array returns at once with no request and no event on op.
            if (uriArray.Length == 0) return;

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("RemoveFromBlacklist"));

            req.Context = op;

            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("blacklist");
                    foreach (string uri in uriArray)
                    {
                        writer.WriteStartElement("blocked");
                        writer.WriteAttributeString("uri", uri);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_RemoveFromBlackList);

            Owner.SendSipMessage(req);

        }

        /// <summary>
        /// The local blacklist changes only from the uris the server echoes back.
        /// </summary>
        private void finalResponseReceived_RemoveFromBlackList(object sender, SipResponseReceivedEventArgs e)
        {
            #region 结果处理
            SipResponse rsp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            // Every failure status maps to the same remove-from-blacklist failure message.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                switch (rsp.Message.StatusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_RemoveFromFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_RemoveFromFailed), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.BlackList.Msg_RemoveFromFailed), op);
                        break;
                }
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(rsp.Message.Body);

            // Unlike the add handler, there is no null check on the contacts node before its
            // version is read.
            XmlNode xmlContacts = xmlDoc.DocumentElement.SelectSingleNode("contacts");

            string version = XmlHelper.ReadXmlAttributeString(xmlContacts, "version");
            if (version.Length == 0)
            {
                LogHelper.LogReceivedSipMessage(rsp);

                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.BlackList.Msg_AddToFailed), op);
                return;
            }
            XmlNodeList blockedNodeList = xmlContacts.SelectNodes("blacklist/blocked");



            // Only uris that are currently blocked are removed and get a block-changed notice with
            // false; empty and unknown uris are skipped.
            foreach (XmlNode blocked in blockedNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(blocked, "uri");
                if (uri.Length == 0) { continue; }

                IicUri iicUri = new IicUri(uri);

                if (!Owner.BlackList.Contains(iicUri))
                {
                    continue;
                }

                Owner.BlackList.Remove(iicUri);

                Contact contact = Owner.ContactList.Contacts[uri];
                if (contact != null)
                {
                    contact.InnerOnContactIsBlockChanged(new BlockEventArgs(false));
                }
                else
                {
                    Stranger stranger = Owner.ContactList.Strangers[uri] as Stranger;
                    if (stranger != null)
                    {
                        stranger.InnerOnContactIsBlockChanged(new BlockEventArgs(false));
                    }
                }
            }

            #endregion
        }
        #endregion
        #region Internal Method

        /// <summary>
        /// Reading this property can load data. When the local cache has not been loaded, or the
        /// last load failed, it loads the contact list and recent buddies first. It returns true
        /// only when at least one contact exists and the count matches the cached contacts-count;
        /// for example, 12 loaded against a cached 12 gives true, and 0 against 0 gives false.
        /// </summary>
        internal bool IsLocalCacheHit
        {
            get
            {
                if (_hasLoadLocalStroage == null || _hasLoadLocalStroage == false)
                {
                    loadContactListFromLocalStorage();
                    loadRecentBuddiesLocal();
                }

                return Contacts.Count > 0 && Contacts.Count == _contactsCountFromLocal;
            }
        }

        /// <summary>
        /// 执行注销前的操作
        /// </summary>
        internal void AsyncDoLogout(AsyncBizOperation op)
        {
            // Logout unsubscribes every subscribed contact through the batch path, with op passed
            // along as the final operation.
            ClientLogger.WriteLoginSuccessed("退订联系人状态", 2);
            AsyncSubscribePresenceBatchAll(false, op);
            User.TryCallReceiveMessageOnOp(op);
        }

        /// <summary>
        /// 异步获取联系人列表
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        /// <param name="withVersion">指示本次取得ContactList是带有version的，还是不带version的</param>
        internal bool AsyncGetContactList(AsyncBizOperation op, bool withVersion)
        {
            // The short overload always asks for the simplified list.
            return AsyncGetContactList(op, withVersion, true);
        }

        /// <summary>
        /// 异步获取联系人列表
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        /// <param name="withVersion">指示本次取得ContactList是带有version的，还是不带version的</param>
        /// <param name="isSimplicity">指示本次取得ContactList是简化版的【仅取得联系人名单ID和其它一些基本属性】。
        /// 如果isSimplicity=false，那么无论withVersion如何所有的简化属性项都会被获取。</param>
        /// <returns></returns>
        internal bool AsyncGetContactList(AsyncBizOperation op, bool withVersion, bool isSimplicity)
        {
            // A null op is replaced so the response handler can always read Paramforbiz back from
            // ContextForBiz.
            SipRequest req = CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetContactList"));

            if (op == null) { op = new AsyncBizOperation(); }
            Paramforbiz para = new Paramforbiz();
            para.isSimplicity = isSimplicity;
            para.withVersion = withVersion;
            op.ContextForBiz = para;

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            // withVersion is passed as the writer context and read back in the delegate. A version
            // is sent only when requested and known, so an empty Version always asks for the full
            // list. isSimplicity does not change the body; it only changes what the response
            // handler does afterwards.
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                withVersion,
                delegate(XmlWriter writer, object context)
                {
                    bool withVerson = (bool)context;

                    writer.WriteStartElement("contacts");
                    if (withVerson && Version.Length > 0)
                    {
                        //加上版本就OK了。
                        writer.WriteAttributeString("version", Version);
                    }

                    writer.WriteStartElement("buddy-lists");
                    writer.WriteEndElement();

                    // Buddies and mobile buddies ask for all attributes; groups, chat friends and
                    // blacklist are sent as empty elements.
                    writer.WriteStartElement("buddies");
                    writer.WriteAttributeString("attributes", "all");
                    writer.WriteEndElement();

                    writer.WriteStartElement("mobile-buddies");
                    writer.WriteAttributeString("attributes", "all");
                    writer.WriteEndElement();

                    writer.WriteStartElement("chat-friends");
                    writer.WriteEndElement();

                    writer.WriteStartElement("blacklist");
                    writer.WriteEndElement();

                    writer.WriteEndElement();//contacts

                });
            req.Message.Body = textWriter.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AsyncGetContactList);

            SendSipMessage(req);

            return true;
        }

        /// <summary>
        /// Turns a GetContactList reply into local state, raises Changed, and may chain an info
        /// fetch, a permission fetch or one re-fetch.
        /// </summary>
        private void finalResponseReceived_AsyncGetContactList(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse rsp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)e.Response.Request.Context;
            Paramforbiz para = (Paramforbiz)op.ContextForBiz;
            bool isSimplicity = para.isSimplicity;
            // Every failure status maps to the same GetContactListFailed message.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                int statusCode = rsp.Message.StatusCode;
                switch (statusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactList.GetContactListFailed), op);
                        break;

                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactList.GetContactListFailed), op);
                        break;

                    case (int)SIPResponseCode.Client_NotFound:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactList.GetContactListFailed), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactList.GetContactListFailed), op);
                        break;
                }
            }
            else
            {
                // oldVersion is captured before parsing so the save below runs only when the
                // version moved or a full fetch was made. ParseContactListXml is called without
                // forceUpdate, so an unchanged version leaves the collections as they were, but
                // Changed with Initialized and Successed still fire.
                try
                {
                    string oldVersion = Version;
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(e.Response.Message.Body.Trim());
                    XmlNode xmlContact = xmlDoc.DocumentElement.SelectSingleNode("contacts");

                    ParseContactListXml(xmlContact, false);

                    ClientLogger.WriteGeneral("解析联系人列表Sip Response完成", Contacts.Count.ToString());

                    FuncDispatcher.InvokeEventHandlerInUiThread(
                        this,
                        Changed,
                        new ContactListEventArgs(ContactListEvent.Initialized));
                    op.FireSuccessedInUiThread(EventArgs.Empty);

                    if (oldVersion != Version || !isSimplicity)
                    {
                        SaveContactListXml();
                    }
                    // A full fetch also pulls personal info for every contact in chunks; once all
                    // chunks finish, contact permissions for "all" are requested.
                    if (!isSimplicity)
                    {
                        AsyncBizOperation opBox = new AsyncBizOperation();
                        opBox.Successed += delegate(object param0, EventArgs param1)
                        {
                            AsyncBizOperation getPermission = new AsyncBizOperation();
                            Owner.PermissionManager.AsyncGetAllContactPermission
                                ("all", getPermission);
                        };
                        AsyncGetContactsInfoBatchAll(opBox);
                    }

                    //当发现“一无所获”的时候，重新获取一次ContactList
                    if (_canReGetContactList && Contacts.Count == 0 && para.withVersion)
                    {
                        // The flag is cleared before the call so that no other empty versioned
                        // reply can start a second re-fetch.
                        _canReGetContactList = false;
                        AsyncReGetContactList(new AsyncBizOperation(), false);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions while parsing go to ErrorHelper, and op receives neither
                    // Successed nor ImpsError in that case.
                    ErrorHelper.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// 当初次获取为空联系人时，调用此方法
        /// 再次获取联系人列表
        /// </summary>
        /// <param name="op"></param>
        /// <param name="withVersion"></param>
        public void AsyncReGetContactList(AsyncBizOperation op, bool withVersion)
        {
            // Always a full, unsimplified fetch with error display suppressed; withVersion decides
            // whether the current Version is sent.
            if (op == null)
            {
                op = new AsyncBizOperation();
            }

            op.IsImpsErrorHandled = true;
            AsyncGetContactList(op, withVersion, false);
            // A further info batch is chained on op's success, in addition to the batch the
            // response handler starts for full fetches.
            op.Successed += delegate(object param0, EventArgs param1)
            {
                AsyncGetContactsInfoBatchAll(new AsyncBizOperation());
            };
            // Re-arms the one-time empty-list re-fetch.
            _canReGetContactList = true;
        }

        /// <summary>
        /// 异步添加聊聊好友①
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        internal bool AsyncAddChatFriend(IicUri uri, AsyncBizOperation op)
        {
            // Blacklisted, invalid, non-sip, galrotro, existing or own uris return false and send
            // no request. op is not fired.
            if (Owner.BlackList.Contains(uri))
            {
                return false;
            }

            if (!uri.IsValid || !uri.Belongs(IicUriType.Sip) || uri.IsGalrotroUri)
            {
                return false;
            }

            if (Contacts[uri] != null)
            {
                return false;
            }

            // The owner's own sid cannot become a chat friend.
            if (uri.Sid == Owner.Uri.Sid)
            {
                return false;
            }//防止出现SE

            // Sends one chat-friend element with the raw uri. The local contact is created only
            // from the uri in the reply.
            SipRequest req = CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("AddChatFriend"));

            req.Context = op;

            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("chat-friends");
                    writer.WriteStartElement("chat-friend");
                    writer.WriteAttributeString("uri", uri.Raw);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AddChatFriend);

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 处理添加聊天好友的响应
        /// </summary>
        private void finalResponseReceived_AddChatFriend(object sender, SipResponseReceivedEventArgs e)
        {
            #region
            // A null response is ignored without firing op.
            SipResponse rsp = e.Response; if (rsp == null) return;
            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            if (rsp.IsOK)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(rsp.Message.Body);
                XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("contacts");
                if (node == null)
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.ChatFriend.AddFailed), op);
                    return;
                }

                string version = XmlHelper.ReadXmlAttributeString(node, "version");

                if (version.Length == 0)
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.ChatFriend.AddFailed), op);
                    return;
                }

                string path = "chat-friends" + "/" + "chat-friend";
                XmlNode nodeChatFriend = node.SelectSingleNode(path);
                if (nodeChatFriend == null)
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.ChatFriend.AddFailed), op);
                    return;
                }

                string uri = XmlHelper.ReadXmlAttributeString(nodeChatFriend, "uri");
                if (uri.Length == 0)
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.ChatFriend.AddFailed), op);
                    return;
                }

                // A uri already in Contacts ends handling quietly: no error, no version update and
                // no save.
                Contact contact = Contacts.FindContact(uri);
                if (contact != null)
                {
                    return;
                }

                //检查聊天好友组是否已经创建

                ContactGroup group = Groups[-1] as ContactGroup;
                // The chat-friend group with id -1 is created on demand the first time a chat
                // friend is added.
                if (group == null)
                {
                    group = new ContactGroup(Owner, -1, StringTable.ContactGroup.ChatFriendGroup);
                    Groups.Add(group);
                }

                // The new chat friend goes through AddContact, which updates Contacts and
                // ChatFriends and turns any matching stranger into this contact, and is also added
                // to the -1 group. Version and the cache are updated only after the Added event
                // has been queued or raised.
                ChatFriend cf = new ChatFriend(Owner, uri);
                AddContact(cf);
                group.Contacts.Add(cf);

                InnerOnContactChanged(new ContactChangedEventArgs(
                    cf,
                    ContactEventType.Added));

                Version = version;
                SaveContactListXml();
            }
            else
            {
                LogHelper.LogReceivedSipMessage(rsp);
                switch (rsp.Message.StatusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ChatFriend.AddFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ChatFriend.AddFailed), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ChatFriend.AddFailed), op);
                        break;
                }
            }

            #endregion
        }

        #region 用户设定信息
        /// <summary>
        /// 异步获取昵称⑭ 
        /// </summary>
        /// <param name="contacts">联系人集合</param>
        /// <param name="getWithVersion"></param>
        /// <param name="op"></param>
        /// <param name="attr">需要获取的属性</param>
        public void AsyncGetUserSetContactsInfo(ContactCollection contacts, bool getWithVersion, AsyncBizOperation op, params string[] attr)
        {
            // Galrotro contacts are skipped and duplicates are removed. An empty input returns
            // without firing op.
            if (contacts.Count == 0)
            {
                // Returns before any request when there is nothing to query.
                return;
            }

            // De-duplicates by raw uri with a linear FindContact per contact, keeping the first
            // occurrence. If every contact is Galrotro, the request is still sent with no contact
            // elements.
            ContactCollection noRepeatContacts = new ContactCollection();
            foreach (Contact contact in contacts)
            {
                if (contact.Type == ContactType.Galrotro) { continue; } //galrotro暂时不处理呼叫设置效率搜索栏等信息。

                if (noRepeatContacts.FindContact(contact.Uri.Raw) == null)
                {
                    noRepeatContacts.Add(contact);
                }
            }

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetLocalContactsInfo"));

            {
                // The passed op becomes the request context so
                // finalResponseReceived_GetUserSetContactsInfo can report to it.
                req.Context = op;

                // Joins attribute ids with ';', for example ("a", "b") becomes "a;b". With no ids
                // the attributes value is an empty string, and is not replaced by "all".
                string attrs = string.Empty;
                foreach (string s in attr)
                {
                    if (attrs.Length > 0)
                    {
                        attrs += ";";
                    }
                    attrs += s;
                }

                req.Message.Body = generateGetUserSetContactsInfoString(noRepeatContacts, getWithVersion, attrs);

                ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_GetUserSetContactsInfo);
                Owner.SendSipMessage(req);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="contacts"></param>
        /// <param name="getWithVersion"></param>
        /// <param name="attrs">属性的id号用分号分割</param>
        /// <returns></returns>
        private static string generateGetUserSetContactsInfoString(ContactCollection contacts, bool getWithVersion, string attrs)
        {
            // Adds a version only when getWithVersion is set and the stored user-set version is
            // neither empty nor "0", so contacts never loaded, or loaded without a version, always
            // get a full answer.
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteAttributeString("attributes", attrs);

                    foreach (Contact contact in contacts)
                    {
                        writer.WriteStartElement("contact");
                        writer.WriteAttributeString("uri", contact.Uri.Raw);
                        if (getWithVersion && !string.IsNullOrEmpty(contact.PersonalInfo.UserSetVersion) && contact.PersonalInfo.UserSetVersion != "0")
                        {
                            //如过version为空，会返回错误码152
                            writer.WriteAttributeString("version", contact.PersonalInfo.UserSetVersion);
                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                });

            string ret = textWriter.ToString();
            textWriter.Dispose();
            return ret;
        }

        /// <summary>
        /// 异步获取昵称，批量
        /// </summary>
        /// <param name="contacts">联系人集合</param>
        /// <param name="getWithVersion"></param>
        /// <param name="op">处理结果</param>
        public void AsyncGetUserSetContactsInfo(ContactCollection contacts, bool getWithVersion, AsyncBizOperation op)
        {
            // Same de-duplication and Galrotro filter as the overload with attributes, but always
            // asks for all attributes and builds the body inline.
            if (contacts.Count == 0)
            {
                return;
            }

            ContactCollection noRepeatContacts = new ContactCollection();
            foreach (Contact contact in contacts)
            {
                if (contact.Type == ContactType.Galrotro) { continue; } //galrotro暂时不处理呼叫设置效率搜索栏等信息。

                if (noRepeatContacts.FindContact(contact.Uri.Raw) == null)
                {
                    noRepeatContacts.Add(contact);
                }
            }

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetLocalContactsInfo"));

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteAttributeString("attributes", "all");

                    foreach (Contact contact in noRepeatContacts)
                    {
                        writer.WriteStartElement("contact");
                        writer.WriteAttributeString("uri", contact.Uri.Raw);
                        if (getWithVersion && !string.IsNullOrEmpty(contact.PersonalInfo.UserSetVersion) && contact.PersonalInfo.UserSetVersion != "0")
                        {
                            //如过version为空，会返回错误码152
                            writer.WriteAttributeString("version", contact.PersonalInfo.UserSetVersion);
                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_GetUserSetContactsInfo);

            Owner.SendSipMessage(req);
        }


        /// <summary>
        /// Loads user-set info into known contacts and saves the cache once at the end.
        /// </summary>
        private void finalResponseReceived_GetUserSetContactsInfo(object sender, SipResponseReceivedEventArgs e)
        {
            #region 解析返回的回应
            SipResponse rsp = e.Response; if (rsp == null) return;

            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            // While the user is still logging in, failures are logged only and op is not fired.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);

                //Logon的过程中出现Error先不处理
                if (Owner.Status == UserAccountStatus.Loginning)
                {
                    return;
                }

                switch (rsp.Message.StatusCode)
                {

                    case (int)SIPResponseCode.Client_BadRequest:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                        break;
                    case (int)SIPResponseCode.Client_NotFound:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                        break;
                    default:
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                        break;
                }
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(rsp.Message.Body);

            XmlNode nodeContacts = xmlDoc.DocumentElement.SelectSingleNode("contacts");

            if (nodeContacts == null)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                return;
            }

            XmlNodeList xmlNodeList = nodeContacts.SelectNodes("contact");
            if (xmlNodeList == null)
            {
                LogHelper.LogReceivedSipMessage(rsp);
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.ContactProfile.UpdateProfileFailed), op);
                return;
            }

            // The loop runs inside a Suspender over this list.
            using (Suspender susp = new Suspender(this))
            {
                foreach (XmlNode node in xmlNodeList)
                {
                    // A node without a version ends the whole handler with an error. Contacts
                    // processed before it keep their new data, but the SaveContactListXml call
                    // below is skipped.
                    string version = XmlHelper.ReadXmlAttributeString(node, "version");
                    if (version.Length <= 0)
                    {
                        LogHelper.LogReceivedSipMessage(rsp);
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.GetUserSetContactInfoFailed), op);
                        //退出
                        return;
                    }

                    string uri = XmlHelper.ReadXmlAttributeString(node, "uri");
                    if (uri.Length == 0)
                    {
                        LogHelper.LogReceivedSipMessage(rsp);
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                            StringTable.ContactProfile.UpdateProfileFailed), op);
                        //退出
                        return;
                    }

                    // A uri no longer in Contacts is skipped; the contact may have been removed
                    // while the request was in flight.
                    Contact contact = Contacts[uri];
                    if (contact == null) { continue; } //很可能在执行本次操作的中间用户，把发起好友请求的联系人删掉了

                    contact.PersonalInfo.LoadUserSetXmlNode(node);
                    contact.PersonalInfo.UserSetVersion = version;
                }
            }
            //全部处理完成保存。
            SaveContactListXml();
            #endregion
        }

        /// <summary>
        /// 获取添加好友历史
        /// </summary>
        public bool AsyncGetAddBuddyHistory(DateTime startTime, DateTime endTime, AsyncBizOperation op)
        {
            // Start and end times are written with ToLongDateString, so their text depends on the
            // current culture and carries no time of day.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetAddBuddyHistory"));

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("history");
                    writer.WriteAttributeString("start-time", startTime.ToLongDateString());
                    writer.WriteAttributeString("end-time", endTime.ToLongDateString());
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                if (e.Response == null) { return; }

                SipResponse rsp = e.Response;
                // op comes back from the request context; the closure's op is not used in the
                // handler.
                AsyncBizOperation tmpOp = rsp.Request.Context as AsyncBizOperation;

                if (rsp.IsOK)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(rsp.Message.Body);

                    // Each history/buddies and history/mobile-buddies node with a uri sets
                    // AddedTime on the matching contact in Contacts; unknown uris are ignored.
                    string path = "history/buddies";
                    XmlNodeList buddiesNodes = xmlDoc.DocumentElement.SelectNodes(path);

                    if (buddiesNodes != null)
                    {
                        foreach (XmlNode buddyNode in buddiesNodes)
                        {
                            string uri = XmlHelper.ReadXmlAttributeString(buddyNode, "uri");
                            if (uri.Length == 0) { continue; }

                            Contact contact = Owner.ContactList.Contacts[uri];
                            if (contact != null)
                            {
                                contact.AddedTime = XmlHelper.ReadXmlAttributeDateTime(buddyNode, "added-time");
                            }
                        }
                    }

                    path = "history/mobile-buddies";
                    XmlNodeList mobileBuddyNodeList = xmlDoc.DocumentElement.SelectNodes(path);

                    if (mobileBuddyNodeList != null)
                    {
                        foreach (XmlNode mobileNode in mobileBuddyNodeList)
                        {
                            string uri = XmlHelper.ReadXmlAttributeString(mobileNode, "uri");
                            if (uri.Length == 0) { continue; }

                            Contact contact = Owner.ContactList.Contacts[uri];
                            if (contact != null)
                            {
                                contact.AddedTime = XmlHelper.ReadXmlAttributeDateTime(mobileNode, "added-time");
                            }
                        }
                    }
                }
                else
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    switch (rsp.Message.StatusCode)
                    {
                        case (int)SIPResponseCode.Client_BadRequest:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                                StringTable.GetAddBuddyHistoryFailed), tmpOp);
                            break;
                        case (int)SIPResponseCode.Client_NotFound:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                                StringTable.GetAddBuddyHistoryFailed), tmpOp);
                            break;
                        case (int)SIPResponseCode.Server_InternalError:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                                StringTable.GetAddBuddyHistoryFailed), tmpOp);
                            break;
                        default:
                            Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                                StringTable.GetAddBuddyHistoryFailed), tmpOp);
                            break;
                    }
                }
            };

            Owner.SendSipMessage(req);
            return true;
        }
        #endregion
        #region 批量的获取联系人信息及处理结果
        /// <summary>
        /// 批量获取联系人信息
        /// </summary>
        /// <param name="srcContacts">起初联系人表</param>
        /// <param name="op">操作</param>
        /// <param name="properties">属性表</param>
        /// <returns>成功发出请求返回真</returns>
        internal bool AsyncGetContactsInfoBatchAll(ContactCollection srcContacts, AsyncBizOperation op, params string[] properties)
        {
            // Works through the source in rounds. Each round claims up to 20 contacts whose info
            // has not been requested, and the round's completion starts the next round. The final
            // round finds nothing left and fires op's Successed.
            try
            {
                // An empty source counts as done, and Successed fires at once.
                if (srcContacts.Count == 0)
                {
                    if (op != null)
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                    return true;
                }


                ContactCollection tempContacts = new ContactCollection();

                // Contacts are marked BeenGetContactInfo while the source is locked and before the
                // request goes out, so the next round picks different ones. For example, with 45
                // contacts the rounds take 20, 20 and 5, and a fourth round finds none.
                lock (srcContacts.SyncRoot)
                {
                    foreach (Contact contact in srcContacts)
                    {
                        if (contact.BeenGetContactInfo == false)
                        {
                            tempContacts.Add(contact);
                            contact.BeenGetContactInfo = true;
                            if (tempContacts.Count >= GETCONTACTSINFO_COUNT)
                            {
                                break;
                            }
                        }
                    }
                }

                // No contact still needs info, so the chain ends here with Successed on op.
                if (tempContacts.Count == 0)
                {
                    //所有的都已经获取成功阿了，不需要重新获取了
                    if (op != null)
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                    return true;
                }

                // The chain continues after both success and error, but only while the user is
                // logged on. If the status changes, no further round is started.
                AsyncBizOperation opBox = new AsyncBizOperation();
                opBox.ImpsError += delegate(object sender, ImpsErrorEventArgs e)
                {
                    if (Owner.Status == UserAccountStatus.Logon)
                        AsyncGetContactsInfoBatchAll(op);
                };
                opBox.Successed += delegate(object param0, EventArgs param1)
                {
                    if (Owner.Status == UserAccountStatus.Logon)
                        AsyncGetContactsInfoBatchAll(op);
                };

                // Asks with no mobile device attributes and with versions, so contacts whose info
                // version is unchanged may come back without details.
                AsyncGetContactsInfo(tempContacts, opBox, null, true, properties);

                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// 批量获取联系人信息
        /// </summary>
        /// <param name="op">操作</param>
        internal bool AsyncGetContactsInfoBatchAll(AsyncBizOperation op)
        {
            // The default property set fetched for every contact in the list.
            return AsyncGetContactsInfoBatchAll(this.Contacts, op, "provisioning", "impresa", "mobile-no", "nickname", "name", "gender", "portrait-crc", "ivr-enabled");
        }
        #endregion

        #region 订阅联系人的个人信息的变更
        /// <summary>
        /// 异步获取联系人名称
        /// </summary>
        /// <param name="contact">需要获取名称的联系人</param>
        /// <param name="op"></param>
        /// <param name="mobileDeviceAttrs"></param>
        /// <param name="getInfoWithCurrentVersion"></param>
        /// <param name="contactInfoItems"></param>
        /// <returns></returns>
        public bool AsyncGetContactsInfo(Contact contact, AsyncBizOperation op, string mobileDeviceAttrs, bool getInfoWithCurrentVersion, params string[] contactInfoItems)
        {
            // A null contact or one with EnableGetContactInfo false returns false without firing
            // op.
            if (contact == null) { return false; }
            if (!contact.EnableGetContactInfo) { return false; }

            ContactCollection contacts = new ContactCollection();

            contacts.Add(contact);

            return AsyncGetContactsInfo(contacts, op, mobileDeviceAttrs, getInfoWithCurrentVersion, contactInfoItems);
        }

        /// <summary>
        /// 异步获取联系人信息
        /// </summary>
        /// <param name="contacts">需要更新信息的联系人集合。集合内每个联系人都需要调用过【AsyncSubscribePresenceBatchAll】订阅过个人信息变更。</param>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool AsyncGetContactsInfo(ContactCollection contacts, AsyncBizOperation op, string mobileDeviceAttrs, bool getInfoWithCurrentVersion, params string[] contactInfoItems)
        {
            // Nothing to fetch counts as success.
            if (contacts == null || contacts.Count == 0)
            {
                if (op != null)
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                return true;
            }

            // A null op is replaced because the response handler reads ContextForBiz from it.
            if (op == null) { op = new AsyncBizOperation(); }

            ContactCollection noRepeatContacts = new ContactCollection();

            lock (contacts.SyncRoot)
            {
                foreach (Contact contact in contacts)
                {
                    // Contacts with EnableGetContactInfo false are dropped, and duplicate uris are
                    // kept once. If none remain, the request is still sent with an empty contact
                    // list.
                    if (contact.EnableGetContactInfo && noRepeatContacts[contact.Uri] == null)
                    {
                        noRepeatContacts.Add(contact);
                    }
                }
            }

            // Joins the item names with ';'; no items, or only empty ones, gives "all".
            string attrs = string.Empty;
            if (contactInfoItems != null && contactInfoItems.Length > 0)
            {
                for (int i = 0; i < contactInfoItems.Length; i++)
                {
                    if (attrs.Length > 0)
                    {
                        attrs += ";";
                    }
                    attrs += contactInfoItems[i];
                }
            }

            //如果没有指定，那么request全部信息
            if (string.IsNullOrEmpty(attrs))
            {
                attrs = "all";
            }

            // The requested attribute list is kept for the response handler, which passes it to
            // ParseContactInfoNode.
            op.ContextForBiz = attrs;

            // The Ex request also carries op, and the failure branches of the handler raise errors
            // through that reference.
            SipRequestEx req = Owner.CreateSipRequestEx("S", op);
            req.Message.AddHeader(new SipcEventHeader("GetContactsInfo"));

            req.Context = op;
            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteStartElement("contacts");
                    writer.WriteAttributeString("attributes", attrs);
                    // The score-level extended attribute is always requested.
                    writer.WriteAttributeString("extended-attributes", "score-level");
                    if (!string.IsNullOrEmpty(mobileDeviceAttrs))
                    {
                        writer.WriteAttributeString("mobile-device-attrs", mobileDeviceAttrs);
                    }

                    foreach (Contact contact in noRepeatContacts)
                    {
                        writer.WriteStartElement("contact");
                        writer.WriteAttributeString("uri", contact.Uri.Raw);
                        // A version is sent only when requested and the contact already has a
                        // non-empty info version.
                        if (getInfoWithCurrentVersion && !string.IsNullOrEmpty(contact.PersonalInfo.Version))
                        {
                            writer.WriteAttributeString("version", contact.PersonalInfo.Version);
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();
            textWriter.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AsyncGetContactsInfo);

            Owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 获取联系人信息request响应处理
        /// </summary>
        private void finalResponseReceived_AsyncGetContactsInfo(object sender, SipResponseReceivedEventArgs e)
        {
            // Parses results/contacts, marks each contact's info as fetched, fires Successed and
            // saves.
            SipResponse rsp = e.Response;
            AsyncBizOperation op = e.Response.Request.Context as AsyncBizOperation;

            // During login a failure is logged only, and op goes to User.TryCallReceiveMessageOnOp
            // instead of receiving an error.
            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(rsp);

                //Logon的过程中 ，async获取好友信息出错时不进行错误处理
                if (Owner.Status == UserAccountStatus.Loginning)
                {
                    User.TryCallReceiveMessageOnOp(op);
                }
                else
                {
                    switch (rsp.Message.StatusCode)
                    {
                        case (int)SIPResponseCode.Client_BadRequest:
                            ((SipRequestEx)rsp.Request).AsyncBizOp.FireImpsErrorInUiThread(
                                new ImpsErrorEventArgs(StringTable.MsgBadRequest));
                            break;
                        case (int)SIPResponseCode.Client_NotFound:
                            ((SipRequestEx)rsp.Request).AsyncBizOp.FireImpsErrorInUiThread(
                                 new ImpsErrorEventArgs(StringTable.MsgContactNotFound));
                            break;
                        case (int)SIPResponseCode.Server_InternalError:
                            ((SipRequestEx)rsp.Request).AsyncBizOp.FireImpsErrorInUiThread(
                                new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError));
                            break;
                        default:
                            ((SipRequestEx)rsp.Request).AsyncBizOp.FireImpsErrorInUiThread(
                                new ImpsErrorEventArgs(StringTable.MsgUnknownError));
                            break;
                    }
                }

                return;
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(rsp.Message.Body);

                string path = "results/contacts";
                // The path is resolved from the document node rather than from the
                // DocumentElement, so the reply's root element must be results.
                XmlNode nodecontacts = xmlDoc.SelectSingleNode(path);

                if (nodecontacts == null)
                {
                    LogHelper.LogReceivedSipMessage(rsp);
                    ((SipRequestEx)rsp.Request).AsyncBizOp.FireImpsErrorInUiThread(
                        new ImpsErrorEventArgs(StringTable.MsgUnknownError));
                    return;
                }

                // isSip true sets GetContactsInfoOK on every parsed contact, which
                // RetryGetContactsInfo later reads.
                ParseContactInfoNode(nodecontacts, true, op.ContextForBiz.ToString());

                if (op != null)
                {
                    //不管发生了什么情况，反正是成功的，执行Success
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }
                SaveContactListXml();
            }
        }

        #endregion

        #region 批量的Presence订阅操作
        /// <summary>
        /// 批量的订阅/取消
        /// </summary>
        /// <param name="isSub">是否订阅</param>
        /// <param name="op">预算</param>
        internal bool AsyncSubscribePresenceBatchAll(bool isSub, AsyncBizOperation op)
        {
            // Works in rounds like the info batch. Each round picks contacts whose
            // BeenSubscribedPresence differs from isSub and flips the flag at once so the next
            // round skips them. Subscribing stops at 100 per round; unsubscribing takes all of
            // them. For example, 250 subscribable contacts go out as rounds of 100, 100 and 50,
            // and a fourth round fires op's Successed.
            try
            {
                ContactCollection noSubContacts = new ContactCollection();
                lock (Contacts.SyncRoot)
                {
                    foreach (Contact c in Contacts)
                    {
                        if (c.CanSubscribedPresence && c.BeenSubscribedPresence != isSub)
                        {
                            noSubContacts.Add(c);
                            c.BeenSubscribedPresence = isSub;
                            if (isSub && noSubContacts.Count >= SUBCOUNT)
                            {
                                break;
                            }
                        }
                    }
                }

                // The chain ends only when no contact is left and the owner's own subscription
                // flag already matches isSub.
                if (noSubContacts.Count == 0 && Owner.BeenSubscribedPresence == isSub)
                {
                    if (op != null)
                    {
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                    }
                    return true;
                }

                AsyncBizOperation opBox = new AsyncBizOperation();

                // The owner's uri is added only while its flag differs. AsyncSubscribePresence
                // then sets that flag, so the owner goes into the first round only. When no
                // contact needs the change, the request carries just the owner.
                AsyncSubscribePresence(
                    isSub,
                    noSubContacts,
                    Owner.BeenSubscribedPresence == isSub ? false : true,
                    opBox);
                // After an error the chain continues only while logged on; after success it always
                // continues. The subscribe response handler fires Successed even for failure
                // statuses, so failed rounds still move on.
                opBox.ImpsError += delegate(object sender, ImpsErrorEventArgs e)
                {
                    if (Owner.Status == UserAccountStatus.Logon)
                        AsyncSubscribePresenceBatchAll(isSub, op);
                };
                opBox.Successed += delegate(object param0, EventArgs param1)
                {
                    AsyncSubscribePresenceBatchAll(isSub, op);
                };

                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// 订阅或取消订阅，具体由<paramref name="isSub"/>指定
        /// </summary>
        internal bool AsyncSubscribePresence(bool isSub, Contact contact, AsyncBizOperation op, params string[] subExtendedContent)
        {
            // Subscribes or unsubscribes a single contact without touching the owner's own
            // subscription.
            ContactCollection contacts = new ContactCollection();
            contacts.Add(contact);

            return AsyncSubscribePresence(isSub, contacts, false, op, subExtendedContent);
        }

        /// <summary>
        /// 订阅联系人集合，注意：异步动作完成后，SubscribePresenceOK为true
        /// </summary>
        /// <param name="isSub">true-订阅，false-取消订阅</param>
        internal bool AsyncSubscribePresence(bool isSub, ContactCollection contacts, bool subUser, AsyncBizOperation op, params string[] subExtendedContent)
        {
            // Only contacts with CanSubscribedPresence are sent, and each one's
            // BeenSubscribedPresence is set before any reply arrives.
            List<string> uriList = null;
            if (contacts != null && contacts.Count > 0)
            {
                foreach (Contact contact in contacts)
                {
                    if (contact.CanSubscribedPresence)
                    {
                        if (uriList == null)
                        {
                            uriList = new List<string>(contacts.Count);
                        }
                        uriList.Add(contact.Uri.Raw);
                        contact.BeenSubscribedPresence = isSub;
                    }
                }
            }

            // With no subscribable contact and no owner subscription, returns false without
            // sending and without firing op.
            if (uriList == null && subUser == false)
            {
                return false;
            }

            // Without explicit types, the four default extended presence types are joined with
            // ';'; explicit types are joined the same way.
            string value = string.Empty;
            if (subExtendedContent == null || subExtendedContent.Length == 0)
            {
                value = string.Join(";", new string[] {
                        "sms",
                        "location",
                        "listening",
                        "ring-back-tone"
                    }
                    );
            }
            else
            {
                for (int i = 0; i < subExtendedContent.Length; i++)
                {
                    if (value.Length > 0)
                    {
                        value += ";";
                    }
                    value += subExtendedContent[i];
                }
            }

            // The body is written with XmlTextWriter directly rather than
            // CreateXmlWriterForSipRequest, and its root is args.
            StringWriter stringWriter = new StringWriter();

            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.WriteStartElement("args");
            // For an unsubscribe only the contact list is sent. For a subscribe, a presence
            // element asks for all basic and personal attributes plus the extended types.
            if (uriList != null)
            {
                writer.WriteStartElement("subscription");
                writer.WriteStartElement("contacts");

                foreach (string uri in uriList)
                {
                    writer.WriteStartElement("contact");
                    writer.WriteAttributeString("uri", uri);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();//contacts
                //当需要订阅的时候，立即发送订阅请求，并且由本机去订阅presence已经变成一个可选操作了。
                if (isSub)
                {
                    writer.WriteStartElement("presence");
                    writer.WriteStartElement("basic");
                    writer.WriteAttributeString("attributes", "all");
                    writer.WriteEndElement();//basic
                    writer.WriteStartElement("personal");
                    writer.WriteAttributeString("attributes", "all");
                    writer.WriteEndElement();//personal
                    writer.WriteStartElement("extended");
                    writer.WriteAttributeString("types", value);
                    writer.WriteEndElement();//extended
                    writer.WriteEndElement();//presence
                }
                writer.WriteEndElement();//subscription
            }

            // The owner's own subscription asks only for the extended types, and
            // Owner.BeenSubscribedPresence is set as soon as the body is built.
            if (subUser)
            {
                writer.WriteStartElement("subscription");
                writer.WriteStartElement("contacts");
                writer.WriteStartElement("contact");
                writer.WriteAttributeString("uri", Owner.Uri.Raw);
                writer.WriteEndElement();//contact
                writer.WriteEndElement();//contacts
                //当需要订阅的时候，立即发送订阅请求，并且由本机去订阅presence已经变成一个可选操作了。
                if (isSub)
                {
                    writer.WriteStartElement("presence");
                    writer.WriteStartElement("extended");
                    writer.WriteAttributeString("types", value);
                    writer.WriteEndElement();//extended
                    writer.WriteEndElement();//presence
                }
                writer.WriteEndElement();//subscription
                Owner.BeenSubscribedPresence = isSub;
            }

            writer.WriteEndElement();//args
            writer.Flush();
            writer.Close();

            SipRequest req;

            // The first SUB opens a dialog. Later ones reuse its Call-ID with the next CSeq; for
            // example, after CSeq 1 the next SUB uses 2.
            if (_subCallId == -1)
            {
                req = CreateSipRequest("SUB");
            }
            else
            {
                req = CreateSipRequest("SUB", _subCallId, _subCSeq += 1);
            }
            req.Message.AddHeader(new SipcEventHeader("presence"));

            // An unsubscribe carries Expires: 0, and the response handler reads this header back
            // to tell unsubscribe from subscribe.
            if (!isSub)
            {
                req.Message.AddHeader(new SipcExpiresHeader(0));
            }

            // Records the ids actually used so the next SUB continues the same dialog.
            _subCallId = req.Message.CallId.CallId;
            _subCSeq = req.Message.CSeq.Number;

            req.Message.Body = stringWriter.ToString();
            req.Context = op;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req, Owner, op, "获取好友状态失败");
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponseReceived_AsyncSubscribePresence);

            SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Decides from the request whether this was a subscribe, refreshes the keep-subscribe
        /// timer, releases the batch chain, then marks confirmed contacts.
        /// </summary>
        private void finalResponseReceived_AsyncSubscribePresence(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse rsp = e.Response;

            AsyncBizOperation op = e.Response.Request.Context as AsyncBizOperation;

            // No Expires header means a subscribe; any value other than "0" also means a
            // subscribe.
            bool isSub;
            if (e.Response.Request.Message.Expires == null)
            {
                isSub = true;
            }
            else
            {
                isSub = e.Response.Request.Message.Expires.Value != "0";
            }
            if (op == null) LogHelper.LogWarning("订阅参数op为null！");

            // The timer is set only when it is at or below 120 seconds, that is stopped or just
            // forced by KeepSubscribe_Tick. It takes the response's Expires seconds, or 25200 when
            // the header is absent.
            if (isSub && SubscribeExpiredSeconds <= 120)
            {
                SubscribeExpiredSeconds = rsp.Message.Expires == null ? 25200 : rsp.Message.Expires.Seconds;
            }

            // Successed fires before the status is checked, so AsyncSubscribePresenceBatchAll
            // moves on after failures too.
            if (op != null)
                op.FireSuccessedInUiThread(EventArgs.Empty);

            if (!rsp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(e.Response);
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(rsp.Message.Body);

            string path = "subscription/contacts/contact";
            XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes(path);

            // Each echoed uri sets SubscribePresenceOK on the matching contact, or on the owner
            // when it is the owner's raw uri.
            foreach (XmlNode node in nodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri", true);
                Contact contact = Contacts[uri];
                if (contact != null)
                {
                    contact.SubscribePresenceOK = isSub;
                }
                else if (Owner.Uri.Raw == uri)
                {
                    Owner.SubscribePresenceOK = isSub;
                }
            }
        }

        /// <summary>
        /// 订阅保持定时器的秒定时，当为0的时候，说明计时器停止。
        /// </summary>
        public int SubscribeExpiredSeconds
        {
            // Setting the current value again does nothing. Zero or less unregisters the tick. Any
            // other value registers KeepSubscribe_Tick with an interval made by subtracting 120
            // when over 120 and then multiplying by 10; for example, 25200 gives 25080 and then
            // 250800, and 120 gives 1200.
            get { return _expiredSeconds; }
            set
            {
                if (_expiredSeconds == value)
                {
                    return;
                }

                _expiredSeconds = value;

                if (_expiredSeconds <= 0)
                {
                    GlobalTimer.Unregister(KeepSubscribe_Tick);
                    return;
                }

                int ms = _expiredSeconds;
                if (ms > 120)
                {
                    ms -= 120;
                }
                ms *= 10;

                GlobalTimer.Register(KeepSubscribe_Tick, ms, TimerHandlerPriority.Highest);
            }
        }

        /// <summary>
        /// Forces a renewal. The interval is set to 120, every contact's subscription flags are
        /// cleared, and a full subscribe batch runs. When it answers, the response handler sees 120
        /// or less and installs the server's expiry again.
        /// </summary>
        private void KeepSubscribe_Tick(object sender, EventArgs e)
        {
            try
            {
                //若超过120秒，那么强制续订
                SubscribeExpiredSeconds = 120;//等效于 _expiredSeconds = 120;
                //先将所有联系人的状态改成没有完成
                foreach (Contact contact in Contacts)
                {
                    contact.BeenSubscribedPresence = false;
                    contact.SubscribePresenceOK = false;
                }

                // Exceptions from the renewal are swallowed so the timer callback never throws.
                AsyncSubscribePresenceBatchAll(true, new AsyncBizOperation());
            }
            catch
            {
            }
        }
        #endregion


        #region 处理服务器发过来的SipRequest消息
        /// <summary>
        /// Notifications without an event header or name are ignored. The event value "contact"
        /// goes to the contact handlers and "presence" to the presence handlers; any other value is
        /// dropped.
        /// </summary>
        private void Owner_SipNotifyReceived(object sender, SipRequestReceivedEventArgs e)
        {
            SipRequest req = e.Request;

            if (req.Message.Event == null || req.Message.Event.Name == null)
            {
                return;
            }

            switch (req.Message.Event.Value)
            {
                case "contact":
                    notify_EventContact(req);
                    break;
                case "presence":
                    notify_EventPresence(req);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 处理系统信息
        /// </summary>
        private void notify_EventContact(SipRequest req)
        {
            // Handles every events/event element in one notification body in order, dispatching on
            // its type attribute.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(req.Message.Body);

            string path = "events" + "/" + "event";
            XmlNodeList eventList = xmlDoc.SelectNodes(path);

            foreach (XmlNode eventNode in eventList)
            {
                string eventType = XmlHelper.ReadXmlAttributeString(eventNode, "type");

                // Each event must have exactly one child node; otherwise it is logged and skipped.
                if (eventNode.ChildNodes.Count != 1)
                {
                    ClientLogger.WriteBizOperation("notify_ContactEvent", "node childcount>1" + eventNode);
                    continue;
                }

                switch (eventType)
                {
                    case "AddBuddy":
                        notify_EventContact_AddBuddy(eventNode, req);
                        break;
                    case "AddBuddyApplication":
                        notify_EventContact_AddBuddyApplication(eventNode, req);
                        break;
                    case "AddMobileBuddy":
                        notify_EventContact_AddMobileBuddy(eventNode, req);
                        break;
                    case "DeleteBuddy":
                        notify_EventContact_DeleteBuddy(eventNode, req);
                        break;
                    case "DeleteChatFriend":
                        notify_EventContact_DeleteChatFriend(eventNode, req);
                        break;
                    case "DeleteMobileBuddy":
                        notify_EventContact_DeleteMobileBuddy(eventNode, req);
                        break;
                    case "AddToBlacklist":
                        notify_EventContact_AddToBlacklist(eventNode, req);
                        break;
                    case "RemoveFromBlacklist":
                        notify_EventContact_RemoveFromBlacklist(eventNode, req);
                        break;
                    case "SmsInviteSucceeded":
                        notify_EventContact_SmsInviteSucceeded(eventNode, req);
                        break;
                    case "UpdateBuddy":
                        notify_EventContact_UpdateBuddy(eventNode, req);
                        break;
                    case "UpdateMobileBuddy":
                        notify_EventContact_UpdateMobileBuddy(eventNode, req);
                        break;
                    case "ServiceResult":
                        // The ServiceResult handler parses the whole request body again instead of
                        // using eventNode.
                        notify_EventContact_GetContactsInfo(req);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Add and update notifications for buddies and mobile buddies all go through
        /// parseAddBuddyResponseOrNotifyNode_UpdateBuddy with a null op.
        /// </summary>
        private void notify_EventContact_AddBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContact, ParseBuddyType.AddBuddyNotify, null);
        }

        private void notify_EventContact_UpdateBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContact, ParseBuddyType.UpdateBuddyNotify, null);
        }

        /// <summary>
        /// Requires a version. Each valid uri found in Contacts is demoted to a stranger; when
        /// next-uri is present, the new stranger carries it as NextUri. Invalid uris are logged
        /// while the rest still run, and Version is stored and the cache saved even if nothing
        /// matched.
        /// </summary>
        private void notify_EventContact_DeleteBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");

            if (version.Length == 0)
            {
                LogHelper.LogFatalError("返回ContactList的Version<=0");
                LogHelper.LogReceivedSipMessage(req);
                return;
            }

            string path = "buddies" + "/" + "buddy";
            XmlNodeList xmlNodeList = nodeContact.SelectNodes(path);

            foreach (XmlNode node in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri");

                if (!new IicUri(uri).IsValid)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                }
                else
                {
                    Contact contact = Contacts.FindContact(uri);

                    if (contact != null)
                    {
                        //移除的同时,变成陌生人联系人
                        string nextUri = XmlHelper.ReadXmlAttributeString(node, "next-uri");
                        if (!string.IsNullOrEmpty(nextUri))
                            RemoveContact(contact, new IicUri(nextUri));
                        else
                            RemoveContact(contact);
                    }
                }
            }
            //version && ContactList
            Version = version;
            SaveContactListXml();
        }

        private void notify_EventContact_AddMobileBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContact, ParseBuddyType.AddMobileBuddyNotify, null);
        }
        private void notify_EventContact_UpdateMobileBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContact, ParseBuddyType.UpdateMobileBuddyNotify, null);
        }

        /// <summary>
        /// Same flow as buddy deletion, applied to mobile-buddies nodes; contacts not found are
        /// skipped.
        /// </summary>
        private void notify_EventContact_DeleteMobileBuddy(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");

            if (version.Length == 0)
            {
                LogHelper.LogFatalError("返回ContactList的Version<=0");
                LogHelper.LogReceivedSipMessage(req);
                return;
            }

            string path = "mobile-buddies" + "/" + "mobile-buddy";
            XmlNodeList xmlNodeList = nodeContact.SelectNodes(path);

            foreach (XmlNode node in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri");

                if (!new IicUri(uri).IsValid)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                }
                else
                {
                    Contact contact = Contacts.FindContact(uri);
                    if (contact == null) { continue; }
                    string nextUri = XmlHelper.ReadXmlAttributeString(node, "next-uri");
                    if (!string.IsNullOrEmpty(nextUri))
                        //复合操作，我执行了，自己变成Stranger，且next-uri中的成了M联系人
                        RemoveContact(contact, new IicUri(nextUri));
                    else
                        RemoveContact(contact);
                }
            }
            //列表，ContactList发生变化。
            Version = version;
            SaveContactListXml();
        }

        /// <summary>
        /// Same flow as buddy deletion for chat friends, without next-uri. Removing the last chat
        /// friend also removes the -1 group inside RemoveContact.
        /// </summary>
        private void notify_EventContact_DeleteChatFriend(XmlNode xmlNode, SipRequest req)
        {
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");
            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");

            if (version.Length == 0)
            {
                LogHelper.LogFatalError("返回ContactList的Version<=0");
                LogHelper.LogReceivedSipMessage(req);
                return;
            }

            string path = "chat-friends" + "/" + "chat-friend";
            XmlNodeList xmlNodeList = nodeContact.SelectNodes(path);

            foreach (XmlNode node in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri");

                if (!new IicUri(uri).IsValid)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                }
                else
                {
                    Contact contact = Contacts.FindContact(uri);
                    if (contact != null)
                    {
                        RemoveContact(contact);
                    }
                }
            }
            //列表中的Version更换了，需要保存。
            Version = version;
            SaveContactListXml();
        }

        /// <summary>
        /// Raises AddBuddyRequest for each application node and records it in history.
        /// </summary>
        private void notify_EventContact_AddBuddyApplication(XmlNode xmlNode, SipRequest req)
        {
            #region
            XmlNodeList xmlNodeList = xmlNode.SelectNodes("application");
            foreach (XmlNode application in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(application, "uri");
                if (uri.Length == 0)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                    continue;
                }

                IicUri iicUri = new IicUri(uri);

                // A blacklisted requester, or one whose contact permission FinalValue is 2, ends
                // handling of the whole event, so any later applications in it are dropped as
                // well.
                if (Owner.BlackList.Contains(iicUri))//黑名单中存在
                {
                    return;
                }

                if (Owner.ContactList.Contacts[uri] != null
                    && Owner.ContactList.Contacts[uri].Permissions.PermissionPointContact.FinalValue == 2)//设置为不接受添加请求
                {
                    return;
                }

                string desc = XmlHelper.ReadXmlAttributeString(application, "desc");

                int type = XmlHelper.ReadXmlAttributeInt32(application, "type", 0);

                DateTime dateTime = DateTime.Now;

                // A missing or unparsable time attribute falls back to the local current time.
                try
                {
                    dateTime = DateTime.Parse(XmlHelper.ReadXmlAttributeString(application, "time"));
                }
                catch { }

                AsyncBizOperation op = new AsyncBizOperation();
                op.IsImpsErrorHandled = true;
                // FindOrCreateContact returns an existing contact or stranger, or registers a new
                // stranger, so history always has a contact to record against.
                Contact contact = FindOrCreateContact(uri, op);

                if (contact != null)
                {
                    Owner.HistoryManager.SaveMessage(
                        ContactHistoryMessage.RecordReceiveAddBuddyApplication(Owner, contact)
                        );
                    // Type 1 marks an application sent by mobile number.
                    bool isByMobileNo = type == 1;
                    FuncDispatcher.InvokeEventHandlerInUiThread(
                        this,
                        AddBuddyRequest,
                        new AddBuddyApplicationEventArgs(uri, isByMobileNo, dateTime, desc));
                }
            }
            #endregion
        }

        /// <summary>
        /// 短信邀请邀成功
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="req"></param>
        private void notify_EventContact_SmsInviteSucceeded(XmlNode xmlNode, SipRequest req)
        {
            // Each contact node's tel-uri and sip-uri are passed to SmsInviteSucceeded; a node
            // without tel-uri is logged and skipped.
            XmlNodeList xmlNodeList = xmlNode.SelectNodes("contact");
            foreach (XmlNode xmlNodeContact in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(xmlNodeContact, "tel-uri");
                if (uri.Length == 0)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                    continue;
                }

                string relationsip = XmlHelper.ReadXmlAttributeString(xmlNodeContact, "sip-uri");

                FuncDispatcher.InvokeEventHandlerInUiThread(this, SmsInviteSucceeded, new SmsInviteSucceededEventArgs(uri, relationsip));
            }
        }

        /// <summary>
        /// For each event the matching handler receives the whole request and parses the body again
        /// itself.
        /// </summary>
        private void notify_EventPresence(SipRequest req)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(req.Message.Body.ToString());

            string path = "events" + "/" + "event";
            XmlNodeList eventList = xmlDoc.SelectNodes(path);

            foreach (XmlNode eventNode in eventList)
            {
                string eventType = XmlHelper.ReadXmlAttributeString(eventNode, "type");

                switch (eventType)
                {
                    case "PresenceChanged":
                        notify_EventPresence_PresenceChanged(req);
                        break;
                    case "SubscribeResult":
                        notify_EventPresence_SubscribeResult(req);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the first PresenceChanged event in the body. Each presence node updates the owner's
        /// own presence, or the matching contact's presence and personal fields.
        /// </summary>
        private void notify_EventPresence_PresenceChanged(SipRequest req)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(req.Message.Body.Trim());

            XmlNode xmlNode = xmlDoc.SelectSingleNode("//event[@type='PresenceChanged']");
            if (xmlNode == null)
            {
                return;
            }
            XmlNodeList xmlNodeList = xmlNode.SelectNodes("presence");

            using (Suspender susp = new Suspender(this))
            {
                foreach (XmlNode node in xmlNodeList)
                {
                    string uri = XmlHelper.ReadXmlAttributeString(node, "uri");
                    IicUri iicUri = new IicUri(uri);

                    if (!iicUri.IsValid)
                    {
                        LogHelper.LogFatalError("Notify_PresenceChanged,uri不合法");
                        LogHelper.LogReceivedSipMessage(req);
                        continue;
                    }

                    // The owner's uri is matched with EqualsSmartly and loads into Owner.Presence,
                    // skipping the contact lookup.
                    if (Owner.Uri.EqualsSmartly(iicUri))
                    {
                        Owner.Presence.LoadXmlNode(node);
                        continue;
                    }

                    Contact contact = Contacts.FindContact(iicUri);

                    if (contact == null)
                    {
                        LogHelper.LogFatalError("Notify_PresenceChanged,根据uri 找不到联系人");
                        LogHelper.LogReceivedSipMessage(req);
                        continue;
                    }
                    else
                    {
                        // Personal info updates are suspended while presence and the personal
                        // attributes are applied, and resumed afterwards.
                        contact.PersonalInfo.SuspendUpdate();

                        contact.Presence.LoadXmlNode(node);

                        XmlNode personalNode = node.SelectSingleNode("personal");
                        if (personalNode != null)
                        {
                            XmlAttribute attr = personalNode.Attributes["nickname"];
                            if (attr != null)
                            {
                                // A nickname refreshes the display name at once. An impresa
                                // becomes the mood phrase with CR and LF replaced by spaces. A
                                // portrait-crc stores the new value and queues a portrait download
                                // at Normal priority.
                                contact.PersonalInfo.Nickname = new ContactInfoItem<string>(attr.Value);
                                contact.PersonalInfo.UpdateDisplayName();
                            }

                            attr = personalNode.Attributes["impresa"];
                            if (attr != null)
                            {
                                contact.Presence.MoodPhrase =
                                    (string)new ContactInfoItem<string>(
                                        StringHelper.ReplaceCrLfToSpace(attr.Value));
                            }

                            attr = personalNode.Attributes["portrait-crc"];
                            if (attr != null)
                            {
                                contact.PersonalInfo.PortraitCrc = attr.Value;
                                Owner.PortraitDownloader.AsyncGetPortrait(contact.PersonalInfo, DownloadPortraitPriority.Normal);
                            }
                        }

                        contact.PersonalInfo.ResumeUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe state is taken from this notification's own Expires header: absent or not "0"
        /// means subscribed. It is then applied to each echoed contact, or to the owner.
        /// </summary>
        private void notify_EventPresence_SubscribeResult(SipRequest req)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(req.Message.Body.Trim());

            XmlNode xmlEvent = xmlDoc.SelectSingleNode("//event[@type='SubscribeResult']");
            if (xmlEvent == null)
            {
                return;
            }

            bool isSub = false;
            if (req.Message.Expires == null)
            {
                isSub = true;
            }
            else
            {
                isSub = req.Message.Expires.Value != "0";
            }

            XmlNodeList xmlContactList = xmlEvent.SelectNodes("results/subscription/contacts/contact");

            foreach (XmlNode xmlNode in xmlContactList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                if (uri.Length != 0)
                {
                    Contact contact = Contacts[uri];
                    if (contact != null)
                    {
                        contact.SubscribePresenceOK = isSub;
                    }
                    else if (Owner.Uri.Raw == uri)
                    {
                        Owner.SubscribePresenceOK = isSub;
                    }
                }
            }
        }

        /// <summary>
        /// Service results are parsed like a GetContactsInfo reply, with isSip true and an empty
        /// requested-property string.
        /// </summary>
        private void notify_EventContact_GetContactsInfo(SipRequest req)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(req.Message.Body.Trim());

            XmlNode xmlEvent = xmlDoc.SelectSingleNode("//event[@type='ServiceResult']");
            if (xmlEvent == null)
            {
                return;
            }

            XmlNode nodeContacts = xmlEvent.SelectSingleNode("results/contacts");
            ParseContactInfoNode(nodeContacts, true, string.Empty);
        }

        /// <summary>
        /// 添加到黑名单
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="req"></param>
        internal void notify_EventContact_AddToBlacklist(XmlNode xmlNode, SipRequest req)
        {
            #region
            // Requires a version. Uris without a local contact are only added to the blacklist.
            // Contacts not already blocked are added and get a block-changed notice; contacts
            // already blocked are skipped. Version and the cache are updated afterwards.
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");

            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");

            if (version.Length == 0)
            {
                LogHelper.LogFatalError("返回ContactList的Version<=0");
                LogHelper.LogReceivedSipMessage(req);
                return;
            }

            XmlNodeList xmlNodeList = nodeContact.SelectNodes("blacklist/blocked");

            foreach (XmlNode node in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri");

                if (!new IicUri(uri).IsValid)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                    continue;
                }
                else
                {
                    Contact contact = Contacts.FindContact(uri);
                    if (contact == null)
                    {
                        IicUri tmpuri = new IicUri(uri);
                        if (!Owner.BlackList.Contains(tmpuri))
                        {
                            Owner.BlackList.Add(tmpuri);
                        }
                    }
                    else
                    {
                        if (Owner.BlackList.Contains(contact.Uri))
                        {
                            continue;
                        }

                        Owner.BlackList.Add(contact.Uri);

                        contact.InnerOnContactIsBlockChanged(new BlockEventArgs(true));
                    }
                }
            }
            Version = version;
            SaveContactListXml();
            #endregion
        }
        /// <summary>
        /// 从黑名单中移除
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="req"></param>
        internal void notify_EventContact_RemoveFromBlacklist(XmlNode xmlNode, SipRequest req)
        {
            #region
            // Requires a version. Only uris currently blocked are removed, and only contacts, not
            // strangers, get the block-changed notice. Version and the cache are updated
            // afterwards.
            XmlNode nodeContact = xmlNode.SelectSingleNode("contacts");

            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");

            if (version.Length == 0)
            {
                LogHelper.LogFatalError("返回ContactList的Version<=0");
                LogHelper.LogReceivedSipMessage(req);
                return;
            }

            XmlNodeList xmlNodeList = nodeContact.SelectNodes("blacklist/blocked");

            foreach (XmlNode node in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(node, "uri");

                if (!new IicUri(uri).IsValid)
                {
                    LogHelper.LogFatalError("uri不合法");
                    LogHelper.LogReceivedSipMessage(req);
                    continue;
                }

                Contact contact = Contacts.FindContact(uri);

                if (contact == null)
                {
                    IicUri tmpUri = new IicUri(uri);
                    if (Owner.BlackList.Contains(tmpUri))
                    {
                        Owner.BlackList.Remove(tmpUri);
                    }
                }
                else
                {
                    if (Owner.BlackList.Contains(contact.Uri))
                    {
                        Owner.BlackList.Remove(contact.Uri);
                        contact.InnerOnContactIsBlockChanged(new BlockEventArgs(false));
                    }

                }
            }
            Version = version;
            SaveContactListXml();
            #endregion
        }

        #endregion

        #region 操作联系人集合

        /// <summary>
        /// Resets the list for a new session. _hasLoadLocalStroage returns to not-loaded so
        /// IsLocalCacheHit reads the cache again. Setting SubscribeExpiredSeconds to 0 unregisters
        /// the renewal timer. Queued change events and any suspension are dropped without being
        /// raised. The next SUB starts a new dialog.
        /// </summary>
        internal void Clear()
        {
            Groups.Clear();
            _hasLoadLocalStroage = null;
            ClearContacts();
            Version = "";
            _contactChangedEventArgsCol.Clear();
            SubscribeExpiredSeconds = 0;
            _suspendCount = 0;
            _subCallId = -1;
            _subCSeq = -1;
            _newContactsAddByMobileNo = null;
            _penddingAddBuddyRequestUri = null;
            RecentBuddies.Clear();
        }

        /// <summary>
        /// Contacts are disposed first, and any exception from that is swallowed so the collections
        /// are still cleared. Strangers are removed without being disposed.
        /// </summary>
        internal void ClearContacts()
        {
            try
            {
                foreach (Contact contact in Contacts)
                {
                    contact.Dispose();
                }
            }
            catch
            {
            }
            Contacts.Clear();
            Buddies.Clear();
            MobileBuddies.Clear();
            ChatFriends.Clear();
            Strangers.Clear();
        }

        /// <summary>
        /// A null prevUri makes the stranger match below use the contact's own uri.
        /// </summary>
        internal void AddContact(Contact contact)
        {
            AddContact(contact, null);
        }

        internal void AddContact(Contact contact, IicUri prevUri)
        {
            // Null contacts and strangers are ignored; strangers never enter Contacts.
            if (contact == null || contact.Type == ContactType.Stranger) { return; }

            Contacts.Add(contact);
            // Galrotro contacts are kept with ordinary buddies. A ChatFriend whose uri is already
            // a Buddy stays out of ChatFriends but still joins the -1 group, which is created on
            // demand.
            if (contact.Type == ContactType.Buddy || contact.Type == ContactType.Galrotro)
            {
                Buddies.Add(contact);
            }
            else
                if (contact.Type == ContactType.MobileBuddy)
                {
                    MobileBuddies.Add(contact);
                }
                else
                    if (contact.Type == ContactType.ChatFriend)
                    {
                        //如果一个ChatFriend也是一个Buddy那么，不加入聊聊好友群组
                        if (Buddies.FindContact(contact.Uri) == null)
                        {
                            ChatFriends.Add(contact);
                        }

                        ContactGroup group = Groups[-1] as ContactGroup;
                        if (group == null)
                        {
                            group = new ContactGroup(Owner, -1, StringTable.ContactGroup.ChatFriendGroup);
                            Groups.Add(group);
                        }

                        group.Contacts.Add(contact);
                    }
            Owner.Presence.update_buddy_crbttobuddy(contact);


            //在插入新类型之前，先找到原始类型【为目的是为了避免使用sid-uri重建的F好友被错误判定是原来的陌生人】
            if (prevUri != null)
            {
                // A matched stranger gets a type-changed notice carrying the new contact, the list
                // raises ContactTypeChanged, and the stranger is removed from Strangers.
                Stranger stranger = Owner.ContactList.Strangers[prevUri] as Stranger;
                if (stranger != null)
                {
                    ContactTypeChangedEventArgs args
                        = new ContactTypeChangedEventArgs(contact, stranger);

                    stranger.InnerOnContactTypeChanged(args);
                    InnerOnContactTypeChanged(args);
                    Strangers.Remove(stranger);
                }
            }
            else
            {
                Stranger stranger = Owner.ContactList.Strangers.FindContact(contact.Uri) as Stranger;
                if (stranger != null)
                {
                    ContactTypeChangedEventArgs args
                        = new ContactTypeChangedEventArgs(contact, stranger);

                    stranger.InnerOnContactTypeChanged(args);
                    InnerOnContactTypeChanged(args);
                    Strangers.Remove(stranger);
                }
            }
        }

        /// <summary>
        /// An unknown uri is ignored.
        /// </summary>
        internal void RemoveContact(IicUri uri)
        {
            Contact contact = Contacts[uri];
            if (contact == null)
            {
                return;
            }
            RemoveContact(contact);
        }

        internal void RemoveContact(Contact contact)
        {
            RemoveContact(contact, null);
        }

        internal void RemoveContact(Contact contact, IicUri nextUri)
        {
            // The typed subset to remove from is chosen by Contact.Type, the same rule AddContact
            // uses.
            Contacts.Remove(contact);
            if (contact.Type == ContactType.Buddy || contact.Type == ContactType.Galrotro)
            {
                Buddies.Remove(contact);
            }
            else
                if (contact.Type == ContactType.MobileBuddy)
                {
                    MobileBuddies.Remove(contact);
                }
                else
                    if (contact.Type == ContactType.ChatFriend)
                    {
                        ChatFriends.Remove(contact);
                    }

            contact.RemoveFromGroups();

            //被移除的同时，加到了Strangers中
            InnerOnContactChanged(new ContactChangedEventArgs(
                contact,
                ContactEventType.Deleted));

            // An existing stranger with the same uri is reused; otherwise a new one is registered.
            // NextUri is always overwritten, so a null nextUri clears an older value.
            Stranger newContact = Owner.ContactList.Strangers.FindContact(contact.Uri) as Stranger;
            if (newContact == null)
            {
                newContact = new Stranger(Owner, contact.Uri.Raw);
                Owner.ContactList.Strangers.Add(newContact);
            }

            newContact.NextUri = nextUri;

            ContactTypeChangedEventArgs args
                = new ContactTypeChangedEventArgs(newContact, contact);

            contact.InnerOnContactTypeChanged(args);
            InnerOnContactTypeChanged(args);

            //移除的同时，解除订阅
            if (contact.Type == ContactType.Buddy)
            {
                // Only Buddy contacts are unsubscribed from presence; Galrotro and mobile buddies
                // are not.
                AsyncSubscribePresence(false, contact, new AsyncBizOperation());
            }
            else
            {
                // The -1 group is removed once the last chat friend is gone.
                if (contact.Type == ContactType.ChatFriend)
                {
                    if (Owner.ContactList.ChatFriends.Count == 0 && Owner.ContactList.Groups[-1] != null)
                    {
                        Owner.ContactList.Groups.Remove(Owner.ContactList.Groups[-1]);
                    }
                }
            }
        }
        #endregion

        #region 保存为XML文件/从XML文件中读取

        /// <summary>
        /// 将ContactList是否有更新，决定更新本地XML文件。
        /// </summary>
        internal void SaveContactListXml()
        {
            // Rewrites the cache node's content with the full generated XML. Exceptions are logged
            // only, so callers continue as if the save had worked.
            try
            {
                Owner.PersistentManager.SaveContacts(
                    delegate(XmlNode node)
                    {
                        if (node.HasChildNodes) { node.RemoveAll(); }
                        node.InnerXml = generateContactListXmlString();
                    });
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// 从本地存储加载联系人列表
        /// </summary>
        private void loadContactListFromLocalStorage()
        {
            // The order matters. The verify node sets _contactsCountFromLocal, the contact-list
            // section creates contacts, and the contact-info and user-set sections can only fill
            // in contacts that already exist. A null node returns without setting the flag, so the
            // next IsLocalCacheHit read tries again.
            try
            {
                Owner.PersistentManager.LoadContacts(
                    delegate(XmlNode node)
                    {
                        if (node == null) { return; }

                        XmlNode verifyNode = node.SelectSingleNode("verify-contact");
                        ParseVerifyNode(verifyNode);

                        XmlNode contactListNode = node.SelectSingleNode("contact-list");
                        ParseContactListXml(contactListNode, false);

                        ClientLogger.WriteGeneral("解析ContactList本地存储完成", Contacts.Count.ToString());

                        XmlNode contactsNode = node.SelectSingleNode("contacts");
                        ParseContactInfoNode(contactsNode, false, "all");

                        XmlNode userSetNode = node.SelectSingleNode("usersetinfo");
                        ParseUserSetContactInfoNode(userSetNode);

                        _hasLoadLocalStroage = true;
                    });
            }
            catch (Exception ex)
            {
                // A failed load is recorded as false, which also makes IsLocalCacheHit try again
                // on its next read.
                _hasLoadLocalStroage = false;
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// 保存最近联系人到本地
        /// </summary>
        private void saveRecentBuddiesLocal()
        {
            // Writes recent-buddies/buddy elements in list order, oldest first, matching the order
            // loadRecentBuddiesLocal adds them back.
            try
            {
                Owner.PersistentManager.SaveRecentBuddies(
                    delegate(XmlNode node)
                    {
                        if (node.HasChildNodes) { node.RemoveAll(); }

                        string xml;
                        using (StringWriter stringWriter = new StringWriter())
                        {
                            using (XmlTextWriter textWriter = new XmlTextWriter(stringWriter))
                            {
                                textWriter.Formatting = Formatting.None;
                                textWriter.WriteStartElement("recent-buddies");
                                for (int i = 0; i < RecentBuddies.Count; i++)
                                {
                                    textWriter.WriteStartElement("buddy");
                                    textWriter.WriteAttributeString("uri", RecentBuddies[i].Uri.ToString());
                                    textWriter.WriteEndElement();
                                }
                                textWriter.WriteEndElement();//recent-buddies
                                xml = stringWriter.ToString();
                            }
                        }
                        node.InnerXml = xml;
                    });
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// 从本地加载最近联系人
        /// </summary>
        private void loadRecentBuddiesLocal()
        {
            try
            {
                // Only uris of contacts already in Contacts are restored, which is why
                // IsLocalCacheHit loads recent buddies after the contact list. A missing
                // recent-buddies node throws, and the catch marks the local load as failed.
                Owner.PersistentManager.LoadRecentBuddies(
                    delegate(XmlNode node)
                    {
                        if (node == null) { return; }

                        XmlNode recentNode = node.SelectSingleNode("recent-buddies");
                        XmlNodeList buddyNodes = recentNode.SelectNodes("buddy");
                        foreach (XmlNode buddyNode in buddyNodes)
                        {
                            string uri = XmlHelper.ReadXmlAttributeString(buddyNode, "uri");
                            Contact contact = Contacts[uri];
                            if (contact != null)
                            {
                                RecentBuddies.Add(contact);
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                _hasLoadLocalStroage = false;
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Builds the cache as sibling sections: contact-list (version, groups, buddies, mobile
        /// buddies, chat friends, blacklist), then contacts, usersetinfo and verify-contact.
        /// loadContactListFromLocalStorage reads back the same section names.
        /// </summary>
        private string generateContactListXmlString()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter textWriter = new XmlTextWriter(stringWriter))
                {
                    textWriter.Formatting = Formatting.None;
                    textWriter.WriteStartElement("contact-list");

                    textWriter.WriteAttributeString("version", _version);

                    textWriter.WriteStartElement("buddy-lists");
                    // Each collection is locked on its SyncRoot while it is written; the blacklist
                    // loop takes no lock.
                    lock (Groups.SyncRoot)
                    {
                        foreach (ContactGroup group in Groups)
                        {
                            if (group.Id != -1)//聊聊好友的Groupd是独立的，增删时都不能通知服务器
                            {
                                group.WriteRecordXml(textWriter);
                            }
                        }
                    }
                    textWriter.WriteEndElement();//buddy-lists

                    textWriter.WriteStartElement("buddies");

                    lock (Buddies.SyncRoot)
                    {
                        // Buddies holds both Buddy and Galrotro contacts, so each is cast to its
                        // own class to write its record.
                        foreach (Contact contact in Buddies)
                        {
                            if (contact.Type == ContactType.Buddy)
                            {
                                ((Buddy)contact).WriterContactListInfoXml(textWriter);
                            }
                            else
                                if (contact.Type == ContactType.Galrotro)
                            {
                                ((GalrotroBuddy)contact).WriteContactListInfoXml(textWriter);
                            }
                        }
                    }
                    textWriter.WriteEndElement();//buddies

                    textWriter.WriteStartElement("mobile-buddies");

                    lock (MobileBuddies.SyncRoot)
                    {
                        foreach (MobileBuddy contact in MobileBuddies)
                        {
                            contact.WriteContactListInfoXml(textWriter);
                        }
                    }

                    textWriter.WriteEndElement();//mobile-buddies

                    textWriter.WriteStartElement("chat-friends");
                    lock (ChatFriends.SyncRoot)
                    {
                        foreach (ChatFriend contact in ChatFriends)
                        {
                            contact.WriteContactListInfoXml(textWriter);
                        }
                    }
                    textWriter.WriteEndElement();//chat-friends

                    textWriter.WriteStartElement("blacklist");
                    foreach (IicUri uri in Owner.BlackList)
                    {
                        textWriter.WriteStartElement("blocked");
                        textWriter.WriteAttributeString("uri", uri.Raw);
                        // Each blocked uri keeps a local name: the contact's, else the stranger's,
                        // else an empty string.
                        if (Contacts[uri.Raw] != null)
                        {
                            textWriter.WriteAttributeString("local-name", Contacts[uri.Raw].InnerLocalName);
                        }
                        else
                        {
                            if (Strangers[uri.Raw] != null)
                            {
                                textWriter.WriteAttributeString("local-name", Strangers[uri.Raw].InnerLocalName);
                            }
                            else
                            {
                                textWriter.WriteAttributeString("local-name", "");
                            }
                        }
                        textWriter.WriteEndElement();
                    }

                    textWriter.WriteEndElement();//blacklist

                    textWriter.WriteEndElement();//contact-list

                    // Every contact's personal info and user-set info are stored apart from the
                    // list records, each contact once per section.
                    textWriter.WriteStartElement("contacts");

                    lock (Contacts.SyncRoot)
                    {
                        foreach (Contact contact in Contacts)
                        {
                            contact.WriteContactSetInfoXml(textWriter);
                        }
                    }
                    textWriter.WriteEndElement();//contacts

                    //个人信息和联系人信息放到一起保存.
                    textWriter.WriteStartElement("usersetinfo");

                    lock (Contacts.SyncRoot)
                    {
                        foreach (Contact contact in Contacts)
                        {
                            contact.WriteUserSetContactInfoXml(textWriter);
                        }
                    }

                    textWriter.WriteEndElement();//usersetinfo

                    //联系人数量验证节点。
                    textWriter.WriteStartElement("verify-contact");
                    // verify-contact stores the count that IsLocalCacheHit compares against after
                    // the next load.
                    textWriter.WriteAttributeString("version", Version);
                    textWriter.WriteAttributeString("contacts-count", Contacts.Count.ToString());
                    textWriter.WriteEndElement();

                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// 从一个<contact-list>节点中解析出联系人组.
        /// </summary>
        internal void ParseContactListXml(XmlNode node, bool forceUpdate)
        {
            // A null node or a missing version does nothing. The same version skips parsing unless
            // forceUpdate is set. Version is stored before parsing, so it is set even if a later
            // step throws.
            if (node == null) { return; }

            string version = XmlHelper.ReadXmlAttributeString(node, "version");

            if (version.Length == 0)
            {
                return;
            }

            if (Version == version && !forceUpdate)
            {
                //版本相同，没有必要解析
                return;
            }

            //版本不等，需保存当前版本
            Version = version;

            // Groups are reconciled first so the buddy passes can find groups by id. Then buddies,
            // mobile buddies and chat friends are refreshed in turn, and the blacklist is rebuilt
            // last.
            using (Suspender susp = new Suspender(this))
            {
                #region 1.Buddy-Lists
                string path = "buddy-lists" + "/" + "buddy-list";
                XmlNodeList xmlNodeList = node.SelectNodes(path);

                List<int> existGroupIdCollection
                    = new List<int>(Groups.Count);

                List<KeyValuePair<int, string>> serverGroupIdNameCollection
                    = new List<KeyValuePair<int, string>>(xmlNodeList.Count);
                //<KeyValuePair<id, name>>

                //遍历组群
                foreach (ContactGroupBase group in Groups)
                {
                    // The current group ids, compared against the server's id and name pairs by
                    // CollectionHelper.RefreshCollection.
                    existGroupIdCollection.Add(group.Id);
                }

                //从服务器加载服务列表到serverGroupIdNameCollection
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // A missing id reads as 0. Server entries with id -1 are dropped so the local
                    // chat-friend group is never taken from the server.
                    string groupName = XmlHelper.ReadXmlAttributeString(xmlNode, "name");
                    int groupId = XmlHelper.ReadXmlAttributeInt32(xmlNode, "id", 0);
                    if (groupId != -1)
                    {
                        KeyValuePair<int, string> kv = new KeyValuePair<int, string>(groupId, groupName);
                        serverGroupIdNameCollection.Add(kv);
                    }
                }

                CollectionHelper.RefreshResult<int, string> refreshResult
                    = CollectionHelper.RefreshCollection(
                    existGroupIdCollection.ToArray(),
                    serverGroupIdNameCollection.ToArray(),
                    true);

                //删除需要删除的Groups
                foreach (int remove_Id in refreshResult.ToDelete)
                {
                    // ToDelete ids are removed, ToUpdate entries only rename existing groups, and
                    // ToAdd entries create new ContactGroup objects.
                    Groups.Remove(remove_Id);
                }

                //更新需要更新的Groups的信息
                foreach (KeyValuePair<int, string> toUpdate in refreshResult.ToUpdate)
                {
                    int toUpdateId = toUpdate.Key;

                    ContactGroupBase group = Groups[toUpdateId];
                    if (group != null)
                    {
                        group.Name = toUpdate.Value;
                    }
                }

                //增加Groups
                foreach (KeyValuePair<int, string> toAdd in refreshResult.ToAdd)
                {
                    Groups.Add(new ContactGroup(Owner, toAdd.Key, toAdd.Value));
                }
                #endregion

                #region 2.parse contact type:Buddy
                ParseContactListXmlPartially(node, ContactType.Buddy);
                #endregion

                #region 3.parse contact type:M
                ParseContactListXmlPartially(node, ContactType.MobileBuddy);
                #endregion

                #region 4.parse contact type: ChatFriend
                ParseContactListXmlPartially(node, ContactType.ChatFriend);
                #endregion

                #region 5.parse contact type: blacklist
                // The blacklist is cleared and rebuilt from the node. Empty uris and the owner's
                // own sid are skipped.
                Owner.BlackList.Clear();

                path = "blacklist" + "/" + "blocked";
                XmlNodeList xmlBlockedNodeList = node.SelectNodes(path);

                foreach (XmlNode xmlNode in xmlBlockedNodeList)
                {
                    string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");

                    if (uri.Length == 0) { continue; }

                    IicUri iicUri = new IicUri(uri);
                    if (iicUri.Sid != Owner.Uri.Sid)//不允许自己把自己屏蔽
                    {
                        Owner.BlackList.Add(iicUri);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// 局部刷新联系人列表XML
        /// </summary>
        /// <param name="node"></param>
        /// <param name="contactType"></param>
        private void ParseContactListXmlPartially(XmlNode node, ContactType contactType)
        {
            // The -1 group is looked up once and created only if an existing chat friend needs it.
            ContactGroupBase chatFriendGroup = Groups[-1];

            string path;
            ContactCollection listContacts;
            // Each supported type maps to its XML path and its typed subset; any other type
            // returns without change.
            if (contactType == ContactType.Buddy)
            {
                path = "buddies" + "/" + "buddy";
                listContacts = Buddies;
            }
            else if (contactType == ContactType.MobileBuddy)
            {
                path = "mobile-buddies" + "/" + "mobile-buddy";
                listContacts = MobileBuddies;
            }
            else if (contactType == ContactType.ChatFriend)
            {
                path = "chat-friends" + "/" + "chat-friend";
                listContacts = ChatFriends;
            }
            else return;

            // The uris currently in the subset are compared against the server's uri and node
            // pairs.
            XmlNodeList xmlNodeList = node.SelectNodes(path);
            List<IicUri> existContactUriCollection = new List<IicUri>(listContacts.Count);
            List<KeyValuePair<IicUri, XmlNode>> serverContactUriCollection
                = new List<KeyValuePair<IicUri, XmlNode>>(xmlNodeList.Count);

            foreach (Contact contact in listContacts)
            {
                existContactUriCollection.Add(contact.Uri);
            }

            foreach (XmlNode xmlNode in xmlNodeList)
            {
                string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");

                KeyValuePair<IicUri, XmlNode> kv =
                    new KeyValuePair<IicUri, XmlNode>(new IicUri(uri), xmlNode);
                serverContactUriCollection.Add(kv);
            }

            CollectionHelper.RefreshResult<IicUri, XmlNode> refreshResult
                    = CollectionHelper.RefreshCollection(
                    existContactUriCollection.ToArray(),
                    serverContactUriCollection.ToArray(),
                    true);

            //删除需要删除的联系人
            foreach (IicUri iicUri in refreshResult.ToDelete)
            {
                // Contacts missing from the server go through RemoveContact, so they become
                // strangers and raise Deleted and type-changed events.
                RemoveContact(iicUri);
            }

            //更新需要更新的联系人
            foreach (KeyValuePair<IicUri, XmlNode> toUpdate in refreshResult.ToUpdate)
            {
                // Existing chat friends are only added to the -1 group again. Buddies refresh
                // online-notify, which defaults to true, and buddies and mobile buddies refresh
                // the trimmed local name, the relation status (default 1) and group membership.
                Contact contact = Contacts[toUpdate.Key];
                if (contact != null)
                {
                    //需要在已有的好友集合Contacts中，更新属性
                    if (contactType == ContactType.ChatFriend)
                    {
                        #region 更新聊聊好友
                        if (chatFriendGroup == null)
                        {
                            chatFriendGroup = new ContactGroup(Owner, -1, StringTable.ContactGroup.ChatFriendGroup);
                            Groups.Add(chatFriendGroup);
                        }

                        chatFriendGroup.Contacts.Add(contact);
                        #endregion
                    }
                    else
                    {
                        if (contactType == ContactType.Buddy)
                        {
                            ProposedData<bool> onlineNotify =
                                new ProposedData<bool>(XmlHelper.ReadXmlAttributeBoolean(
                                toUpdate.Value,
                                "online-notify",
                                true));
                            contact.OnlineNotify = onlineNotify;
                        }
                        string localName =
                            XmlHelper.ReadXmlAttributeString(toUpdate.Value, "local-name").Trim();

                        int relationStatus =
                            XmlHelper.ReadXmlAttributeInt32(toUpdate.Value, "relation-status", 1);//初始化的时候Agree

                        string buddyLists = XmlHelper.ReadXmlAttributeString(toUpdate.Value, "buddy-lists");

                        contact.DisplayName = localName;
                        contact.RelationStatus = relationStatus;

                        //需要重新判断联系人属于哪一个组群
                        updateBelongToGroups(contact, buddyLists);
                    }
                }
            }

            //增加需要增加的联系人
            foreach (KeyValuePair<IicUri, XmlNode> toAdd in refreshResult.ToAdd)
            {
                // The owner's own sid is never added.
                if (toAdd.Key.Sid != Owner.Sid)
                {
                    Contact contact = null;

                    if (contactType == ContactType.ChatFriend)
                    {
                        contact = new ChatFriend(Owner, toAdd.Key.Raw, false);
                    }
                    else
                    {
                        string localName = XmlHelper.ReadXmlAttributeString(toAdd.Value, "local-name").Trim();

                        int relationStatus = XmlHelper.ReadXmlAttributeInt32(toAdd.Value, "relation-status", 1);
                        string buddyLists = XmlHelper.ReadXmlAttributeString(toAdd.Value, "buddy-lists");

                        // A buddy is created only for the normal or the Galrotro contact-sip uri
                        // types; other uri types are skipped. Mobile buddies are created without
                        // that check.
                        if (contactType == ContactType.Buddy)
                        {
                            // Buddies whose uri type is neither the normal nor the galrotro
                            // contact sip type are skipped.
                            if (toAdd.Key.Type == IicUriType.ImpsContactSip)
                            {
                                contact = new Buddy(Owner, toAdd.Key.Raw, false);
                            }
                            else if (toAdd.Key.Type == IicUriType.GalrotroContactSip)
                            {
                                contact = new GalrotroBuddy(Owner, toAdd.Key.Raw, false);
                            }
                            else
                            {
                                continue;
                            }

                            ProposedData<bool> onlineNotify =
                                new ProposedData<bool>(XmlHelper.ReadXmlAttributeBoolean(
                                toAdd.Value,
                                "online-notify",
                                true));
                            contact.OnlineNotify = onlineNotify;
                        }
                        else if (contactType == ContactType.MobileBuddy)
                        {
                            contact = new MobileBuddy(Owner, toAdd.Key.Raw, false);
                        }
                        else
                        {
                            continue;
                        }

                        // Name, relation status and groups are set before AddContact, so the
                        // contact is complete when it enters Contacts.
                        contact.DisplayName = localName;
                        contact.RelationStatus = relationStatus;

                        updateBelongToGroups(contact, buddyLists);
                    }
                    AddContact(contact);
                }
            }
        }

        /// <summary>
        /// Makes the contact's groups match a ';'-separated id list. Ids no longer listed are
        /// removed first, then listed ids that exist in Groups are joined. For example, a contact
        /// in groups 3 and 5 with "3;7" leaves 5 and joins 7 if group 7 exists.
        /// </summary>
        private void updateBelongToGroups(Contact contact, string buddyLists)
        {
            if (contact == null) { return; }
            if (buddyLists == null) { buddyLists = string.Empty; }

            //这是存储各个组群信息的数组，接下来会不断进行检查
            string[] buddyListIds = buddyLists.Split(';');

            //从contact的组群里面“倒着”删除那些已经不再属于该联系人的组群
            for (int i = contact.BelongToGroups.Count - 1; i >= 0; i--)
            {
                // groupNoExist becomes true when the id is still listed, so only ids missing from
                // the string are removed.
                bool groupNoExist = false;
                int thisGroupId = contact.BelongToGroups[i];

                //检查是否属于哪一个组群的循环体
                foreach (string b in buddyListIds)
                {
                    int anotherGroupId;
                    // A token that does not parse becomes 0, so an empty list string, which splits
                    // to one empty token, matches group id 0.
                    int.TryParse(b, out anotherGroupId);

                    if (thisGroupId == anotherGroupId)
                    {
                        groupNoExist = true;
                        break;
                    }
                }

                if (!groupNoExist)
                {
                    // The loop runs backwards so that removals from BelongToGroups leave the
                    // remaining indexes valid. A listed id with no ContactGroup behind it is
                    // dropped from BelongToGroups directly.
                    ContactGroup groupToRemove = Groups[thisGroupId] as ContactGroup;
                    if (groupToRemove != null)
                    {
                        //移除该联系人
                        groupToRemove.Contacts.Remove(contact);
                    }
                    else//在缓存的列表里面，不是ContactGroup
                    {
                        contact.BelongToGroups.Remove(thisGroupId);
                    }
                }
            }

            //“正着”将联系人加入到自己之前没有加入的组群中
            foreach (string b in buddyListIds)
            {
                // Ids without a matching ContactGroup are ignored, so a contact can only join
                // groups that exist locally.
                int currGroupId;
                int.TryParse(b, out currGroupId);

                bool groupHaveJoined = false;

                for (int j = 0; j < contact.BelongToGroups.Count; j++)
                {
                    if (currGroupId == contact.BelongToGroups[j])
                    {
                        groupHaveJoined = true;
                        break;
                    }
                }

                if (!groupHaveJoined)
                {
                    ContactGroup groupToAdd = Groups[currGroupId] as ContactGroup;
                    if (groupToAdd != null)
                    {
                        groupToAdd.Contacts.Add(contact);
                    }
                }
            }
        }

        #endregion

        #region Add Buddy

        #region intenal definition
        /// <summary>
        /// 添加好友时服务器返回的处理函数.
        /// </summary>
        private void finalResponseReceived_AddBuddyRequest(object sender, SipResponseReceivedEventArgs e)
        {
            #region 解析返回信息
            // The pending uri is removed before anything else, so it is released whatever the
            // outcome.
            try
            {
                SipResponse rsp = e.Response;
                AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;
                ParamForBiz para = (ParamForBiz)op.ContextForBiz;

                IicUri uri = para.IicUri;
                bool? invite = para.Bool1;

                if (PenddingAddBuddyRequestUri.Contains(uri))
                {
                    PenddingAddBuddyRequestUri.Remove(uri);
                }

                // On success the body is parsed as AddBuddyResponse with the same op, so the
                // parser can see the uri that was requested.
                if (rsp.IsOK)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(rsp.Message.Body);

                    XmlNode nodeContact = xmlDoc.DocumentElement.SelectSingleNode("contacts");
                    parseAddBuddyResponseOrNotifyNode_UpdateBuddy(nodeContact, ParseBuddyType.AddBuddyResponse, op);
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }
                else
                {
                    #region 5xx
                    // For status 522 the request body that was sent, not the reply, is parsed
                    // again. XPath /args/contacts/buddies/buddy expects the body to be rooted at
                    // args.
                    if (rsp.Message.StatusCode == 522)
                    {
                        string body = rsp.Request.Message.Body;
                        if (body.Length == 0)
                        {
                            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("添加好友失败。"));
                            return;
                        }

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(body);

                        XmlNode xmlNode = xmlDoc.DocumentElement
                            .SelectSingleNode("/args/contacts/buddies/buddy");

                        if (xmlNode == null)
                        {
                            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
                            return;
                        }

                        string uriString = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                        if (uriString.Length == 0)
                        {
                            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
                            return;
                        }

                        // Only a tel uri can be retried, and it is resent as AddMobileBuddy with
                        // the same local name, groups, desc and invite flag (null becomes false)
                        // under the same op. A sip uri ends with an error.
                        IicUri iicUri = new IicUri(uriString);

                        if (!iicUri.Belongs(IicUriType.Tel))
                        {
                            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("添加好友失败，可能原因是对方已经关闭服务。"));
                            return;
                        }

                        //执行“添加好友失败，通过手机号添加”！
                        string localName = XmlHelper.ReadXmlAttributeString(xmlNode, "local-name").Trim();
                        string buddyLists = XmlHelper.ReadXmlAttributeString(xmlNode, "buddy-lists");
                        string whoAmI = XmlHelper.ReadXmlAttributeString(xmlNode, "desc");

                        AddBuddyExtraData extraData = new AddBuddyExtraData();
                        extraData.WhoAmI = whoAmI;

                        AsyncAddMobileBuddy(
                            iicUri.MobileNo,
                            localName,
                            buddyLists,
                            invite ?? false, /*按照原来的邀请状态发送AddMobileBuddy*/
                            extraData,
                            op);
                    }
                    #endregion
                    else
                    {
                        LogHelper.LogReceivedSipMessage(rsp);
                        switch (rsp.Message.StatusCode)
                        {
                            case (int)SIPResponseCode.Client_BadRequest:
                                Owner.FireImpsErrorInUiThread(
                                    new ImpsErrorEventArgs(StringTable.MsgBadRequest, (int)BizErrorCode.RequestBadRequest), op);
                                break;
                            // Not found gets a different message depending on whether the add used
                            // a mobile number or a sid.
                            case (int)SIPResponseCode.Client_NotFound:
                                if (uri.Belongs(IicUriType.Tel))
                                {
                                    Owner.FireImpsErrorInUiThread(
                                       new ImpsErrorEventArgs(StringTable.MsgMoibleNoNotExist, (int)BizErrorCode.RequestMoibleNoNotExist), op);
                                }
                                else
                                {
                                    Owner.FireImpsErrorInUiThread(
                                        new ImpsErrorEventArgs(StringTable.MsgSidNotExist, (int)BizErrorCode.RequestMoibleNoNotExist), op);
                                }
                                break;
                            case (int)SIPResponseCode.Server_InternalError:
                                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError, (int)BizErrorCode.RequestInternalServerError), op);
                                break;
                            // After the already-exists message the list is fetched again without
                            // version so the local copy catches up.
                            case 521:
                                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyAlreadyExist, (int)BizErrorCode.RequestAddBuddyAlreadyExist), op);

                                Owner.ContactList.AsyncReGetContactList(new AsyncBizOperation(), false);
                                break;
                            case (int)SIPResponseCode.Server_Busy:
                                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddMobileBuddyLimitExceeded, (int)BizErrorCode.RequestAddMobileBuddyLimitExceeded), op);
                                break;
                            case (int)SIPResponseCode.Client_TooManyConcurrentRequest:
                                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyTooMuch, (int)BizErrorCode.RequestAddBuddyTooMuch), op);
                                break;
                            default:
                                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError, (int)BizErrorCode.AddBuddyUnknown), op);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                #region
                // Exceptions are only logged; op receives no event in that case.
                LogHelper.LogException(ex);
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// 处理好友申请时服务器返回的处理函数.
        /// </summary>
        private void finalResponseReceived_HandleAddBuddyRequest(object sender, SipResponseReceivedEventArgs e)
        {
            // Processes the server's answer to accepting, refusing or retrying a friend request.
            SipResponse rsp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            if (rsp.IsOK)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(rsp.Message.Body);
                // On success the reply is parsed as AddBuddyReply. op's Successed is not fired
                // here.
                parseAddBuddyResponseOrNotifyNode_UpdateBuddy(xmlDoc.DocumentElement.SelectSingleNode("contacts"), ParseBuddyType.AddBuddyReply, op);
                return;
            }

            LogHelper.LogReceivedSipMessage(rsp);
            switch (rsp.Message.StatusCode)
            {
                case (int)SIPResponseCode.Client_BadRequest:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgBadRequest), op);
                    break;
                case (int)SIPResponseCode.Client_NotFound:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgContactNotExist), op);
                    break;
                case 403:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddy403), op);
                    break;
                // Status 521 shows no message and only re-fetches the list with version.
                case 521:
                    AsyncReGetContactList(new AsyncBizOperation(), true);
                    break;
                case (int)SIPResponseCode.Server_InternalError:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError), op);
                    break;
                case 522:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddy522), op);
                    break;
                case (int)SIPResponseCode.Server_Busy:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddMobileBuddyLimitExceeded), op);
                    break;
                default:
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgUnknownError), op);
                    break;
            }
        }

        /// <summary>
        /// The shared parser for add and update replies and notifications. It reads one buddy or
        /// mobile-buddy node, then either updates an existing buddy, records a refusal, or creates
        /// a new contact, and in the last two cases finishes by storing Version and saving.
        /// </summary>
        private void parseAddBuddyResponseOrNotifyNode_UpdateBuddy(XmlNode nodeContact, ParseBuddyType type, AsyncBizOperation op)
        {
            #region 检查节点数据
            if (nodeContact == null)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyFailed), op);
                return;
            }

            // A missing node or version raises the add-failed error through op; callers for
            // notifications pass a null op.
            string version = XmlHelper.ReadXmlAttributeString(nodeContact, "version");
            if (version.Length == 0)
            {
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyFailed), op);
                return;
            }
            #endregion
            #region 读取用户uri

            IicUri iicUri;
            bool isAddMobileNoBuddy = false;
            // A buddies/buddy node is tried first; when absent, mobile-buddies/mobile-buddy is
            // used and isAddMobileNoBuddy is set.
            XmlNode nodeBuddy = nodeContact.SelectSingleNode("buddies" + "/" + "buddy");
            if (nodeBuddy == null)
            {
                nodeBuddy = nodeContact.SelectSingleNode("mobile-buddies" + "/" + "mobile-buddy");
                if (nodeBuddy == null)
                {
                    LogHelper.LogFatalError("RequestAddBuddy_FinalResponseReceicved,服务器返回uri非法");
                    Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddMobileBuddyFailed), op);
                    return;
                }
                else
                {
                    isAddMobileNoBuddy = true;
                }
            }

            string uriString = XmlHelper.ReadXmlAttributeString(nodeBuddy, "uri");
            iicUri = new IicUri(uriString);

            if (!iicUri.IsValid)
            {
                LogHelper.LogFatalError("RequestAddBuddy_FinalResponseReceicved,服务器返回uri非法");
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgAddBuddyFailed), op);
                return;
            }

            // A null local-name attribute means the current display name is kept.
            XmlAttribute xmlNameAttr = nodeBuddy.Attributes["local-name"];
            string buddyLists = XmlHelper.ReadXmlAttributeString(nodeBuddy, "buddy-lists");

            //有且仅当加好友的时候才有效：relation-status=0，1或者2
            int relationStatus = XmlHelper.ReadXmlAttributeInt32(nodeBuddy, "relation-status", -1);
            bool onlineNotify = XmlHelper.ReadXmlAttributeBoolean(nodeBuddy, "online-notify", false);

            //判断当前uri是否是sid-uri重建的好友，sid-uri类型往往发生在进行了手机换号的操作之后，
            //旧号换给了其他人，其他人用旧号向我发起过好友请求
            string prevUriString = XmlHelper.ReadXmlAttributeString(nodeBuddy, "prev-uri");
            // prev-uri, when present, lets AddContact turn the stranger stored under that earlier
            // uri into this new contact.
            IicUri prevUri = null;
            if (!string.IsNullOrEmpty(prevUriString))
            {
                prevUri = new IicUri(prevUriString);
            }

            //找到该联系人
            Contact contact = FindContact(iicUri.Raw);
            // The lookup also searches strangers, so a stranger can reach the creation branch
            // below.
            var isMobileNoAdd = false;//是否通过手机号添加，根据点击确定按钮时的状态确定的
            var mobileNo = string.Empty;

            #region 获取最先的文本框内容，判断是以何种方式添加的
            // Update notifications for contacts not in Contacts end here without saving. For known
            // contacts, a pending entry in newContactsAddByMobileNo gives back the mobile number
            // the user typed, and the entry is removed.
            if (type == ParseBuddyType.UpdateBuddyNotify || type == ParseBuddyType.UpdateMobileBuddyNotify)
            {
                if (Contacts[iicUri] == null)
                {
                    return;
                }


                var c = newContactsAddByMobileNo[iicUri];

                if (c != null)
                {
                    isMobileNoAdd = true;
                    mobileNo = c.PersonalInfo.MobileNoUserSet;
                    newContactsAddByMobileNo.Remove(c);
                }
            }
            else if (type == ParseBuddyType.AddBuddyResponse
            && op != null
            && op.ContextForBiz != null)
            {
                // op.ContextForBiz may hold a bare IicUri or a ParamForBiz. A tel uri marks the
                // add as done by mobile number, and the typed number is stored on the contact, or
                // on a placeholder Stranger that is kept only in newContactsAddByMobileNo.
                // Exceptions in this block are swallowed.
                try
                {
                    IicUri tmpIicUri = null;

                    if (op.ContextForBiz is IicUri)
                    {
                        tmpIicUri = (IicUri)op.ContextForBiz;
                    }
                    else if (op.ContextForBiz is ParamForBiz)
                    {
                        ParamForBiz tmpParam = (ParamForBiz)op.ContextForBiz;

                        if (tmpParam.IicUri != null)
                        {
                            tmpIicUri = tmpParam.IicUri;
                        }
                    }

                    if (tmpIicUri != null && tmpIicUri.Belongs(IicUriType.Tel))
                    {
                        isMobileNoAdd = true;
                        mobileNo = tmpIicUri.MobileNo;
                        if (contact != null)
                        {
                            contact.PersonalInfo.MobileNo = mobileNo;
                            contact.PersonalInfo.MobileNoUserSet = mobileNo;

                            if (!newContactsAddByMobileNo.Contains(contact))
                            {
                                newContactsAddByMobileNo.Add(contact);
                            }
                        }
                        else
                        {
                            contact = new Stranger(Owner, iicUri.Raw);
                            contact.PersonalInfo.MobileNo = mobileNo;
                            contact.PersonalInfo.MobileNoUserSet = mobileNo;

                            if (!newContactsAddByMobileNo.Contains(contact))
                            {
                                newContactsAddByMobileNo.Add(contact);
                            }
                        }
                    }

                    // Records the sent application in history.
                    if (contact != null)
                    {
                        Owner.HistoryManager.SaveMessage(
                            ContactHistoryMessage.RecordSendAddBuddyApplication(Owner, contact, isMobileNoAdd)
                            );
                    }

                }
                catch
                {
                    //在添加手机好友的时候会执行此处的逻辑
                }
            }
            #endregion



            //如果之前就是一个好友了

            if (contact != null
                && (contact.Type == ContactType.Buddy || contact.Type == ContactType.MobileBuddy))
            {
                // An existing buddy or mobile buddy gets its name, groups, online-notify and
                // mobile number refreshed. parseContactGroupAssociate only adds groups here and
                // never removes any.
                if (xmlNameAttr != null)
                {
                    contact.DisplayName = xmlNameAttr.Value.Trim();
                }
                if (buddyLists.Length != 0)
                {
                    parseContactGroupAssociate(contact, buddyLists);
                }
                contact.OnlineNotify = new ProposedData<bool>(onlineNotify);
                if (string.IsNullOrEmpty(mobileNo) == false)
                {
                    contact.PersonalInfo.MobileNoUserSet = mobileNo;
                    if (string.IsNullOrEmpty(contact.PersonalInfo.MobileNo))
                    {
                        contact.PersonalInfo.MobileNo = mobileNo;
                    }
                }
                // A reported status other than 0 raises AddBuddyResult; mobile buddies are always
                // flagged as added by mobile number. With no status reported, a null status
                // becomes 0.
                if (relationStatus != -1)
                {
                    contact.RelationStatus = relationStatus;
                    if (contact.RelationStatus != 0)
                    {
                        if (contact.Type == ContactType.Buddy)
                        {
                            //由于是先发订阅，所以只能在这里发出通知
                            FuncDispatcher.InvokeEventHandlerInUiThread(
                                this,
                                AddBuddyResult,
                                new AddBuddyResultEventArgs(contact, isMobileNoAdd));
                        }
                        else if (contact.Type == ContactType.MobileBuddy)
                        {
                            //区分Buddy和M联系人已经没有任何意义
                            FuncDispatcher.InvokeEventHandlerInUiThread(
                                this,
                                AddBuddyResult,
                                new AddBuddyResultEventArgs(contact, true));
                        }
                    }
                }
                else
                {
                    if (contact.RelationStatus == null)
                    {
                        contact.RelationStatus = 0;
                    }
                }

                //这说明是对方拒绝或者重试请求
                if (type == ParseBuddyType.UpdateBuddyNotify
                || type == ParseBuddyType.UpdateMobileBuddyNotify)
                {
                    // For update notifications the status is recorded in history as the other
                    // side's reply.
                    Owner.HistoryManager.SaveMessage(
                        ContactHistoryMessage.RecordReceiveAddBuddyResponse(Owner, contact, (ContactRelationStatus)relationStatus)
                        );
                }
            }
            else
            {
                //对方拒绝加本方为好友，在本地不加对方到本地列表，在历史记录中保留
                if (type == ParseBuddyType.AddBuddyReply && relationStatus != 1)
                {
                    //对方拒绝或者重试		
                    if (relationStatus == 2)
                    {
                        // A refusal (status 2) or no response (status 0) to our reply is recorded
                        // in history only, and the method returns without adding the contact or
                        // touching Version.
                        Owner.HistoryManager.SaveMessage(
                            ContactHistoryMessage.RecordSendAddBuddyResponse(Owner, iicUri.Sid.ToString(), iicUri.Sid.ToString(), ContactRelationStatus.Reject)
                            );
                    }
                    else if (relationStatus == 0)
                    {
                        Owner.HistoryManager.SaveMessage(
                            ContactHistoryMessage.RecordSendAddBuddyResponse(Owner, iicUri.Sid.ToString(), iicUri.Sid.ToString(), ContactRelationStatus.NoResponse)
                            );
                    }

                    return;
                }

                //插入到Contacts、BuddyCollection、ContactGroup及相应的XML文件
                if (!isAddMobileNoBuddy)
                {
                    // Galrotro sip or tel uris create a GalrotroBuddy; all others create a Buddy
                    // with IsLogonPresence off.
                    Contact newContact;

                    if (iicUri.Type == IicUriType.GalrotroContactSip ||
                        iicUri.Type == IicUriType.GalrotroContactTel)
                    {
                        newContact = new GalrotroBuddy(Owner, iicUri.Raw);
                    }
                    else
                    {
                        newContact = new Buddy(Owner, iicUri.Raw);
                        newContact.Presence.IsLogonPresence = false;
                    }

                    // An empty info version makes the next info fetch return full details for the
                    // new contact.
                    newContact.PersonalInfo.Version = string.Empty;//使用强制刷新的机制重新获取个性信息

                    newContact.OnlineNotify = new ProposedData<bool>(onlineNotify);

                    if (xmlNameAttr != null)
                    {
                        newContact.DisplayName = xmlNameAttr.Value.Trim();
                    }

                    if (relationStatus != -1)
                    {
                        newContact.RelationStatus = relationStatus;
                    }
                    else
                    {
                        if (newContact.RelationStatus == null)
                        {
                            newContact.RelationStatus = 0;
                        }
                    }

                    // int.Parse throws for any non-numeric group token, so group ids in the reply
                    // must be numeric.
                    foreach (string bli in buddyLists.Split(';'))
                    {
                        if (bli.Length != 0)
                        {
                            int groupId = int.Parse(bli.Trim());
                            ContactGroup group = Groups[groupId] as ContactGroup;

                            if (group != null)
                            {
                                group.Contacts.Add(newContact);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(mobileNo) == false)
                    {
                        newContact.PersonalInfo.MobileNoUserSet = mobileNo;
                        if (string.IsNullOrEmpty(newContact.PersonalInfo.MobileNo))
                        {
                            newContact.PersonalInfo.MobileNo = mobileNo;
                        }
                    }

                    // AddContact turns a matching stranger into this buddy, and the buddy is then
                    // subscribed for presence. New mobile buddies below are not subscribed.
                    AddContact(newContact, prevUri);
                    AsyncSubscribePresence(true, newContact, new AsyncBizOperation());

                    InnerOnContactChanged(new ContactChangedEventArgs(
                        newContact,
                        ContactEventType.Added));

                    // AddBuddyResult is raised only for the response and update types, which fall
                    // into the default case, and only when the relation status is not 0.
                    switch (type)
                    {
                        case ParseBuddyType.AddBuddyNotify:
                            break;
                        case ParseBuddyType.AddMobileBuddyNotify:
                            break;
                        case ParseBuddyType.AddBuddyReply:
                            break;
                        default:
                            if (newContact.RelationStatus != 0)
                            {
                                //区分Buddy和M联系人已经没有任何意义
                                FuncDispatcher.InvokeEventHandlerInUiThread(
                                    this,
                                    AddBuddyResult,
                                    new AddBuddyResultEventArgs(newContact, isMobileNoAdd));
                            }
                            break;
                    }

                    //这说明刚接受了一个请求
                    if (type == ParseBuddyType.AddBuddyReply)
                    {
                        // Accepting a request records the agreement in history.
                        Owner.HistoryManager.SaveMessage(
                            ContactHistoryMessage.RecordSendAddBuddyResponse(Owner, newContact, ContactRelationStatus.Agree)
                            );
                    }
                }
                else
                {
                    // Same steps for a new mobile buddy, without a presence subscription, and with
                    // AddBuddyResult always flagged as added by mobile number.
                    MobileBuddy newContact = new MobileBuddy(Owner, iicUri.Raw);

                    newContact.PersonalInfo.Version = string.Empty;

                    newContact.OnlineNotify = new ProposedData<bool>(onlineNotify);

                    if (xmlNameAttr != null)
                    {
                        newContact.DisplayName = xmlNameAttr.Value.Trim();
                    }

                    if (relationStatus != -1)
                    {
                        newContact.RelationStatus = relationStatus;
                    }
                    else
                    {
                        if (newContact.RelationStatus == null)
                        {
                            newContact.RelationStatus = 0;
                        }
                    }

                    foreach (string bli in buddyLists.Split(';'))
                    {
                        if (bli.Length != 0)
                        {
                            int groupId = int.Parse(bli.Trim());
                            ContactGroup group = Groups[groupId] as ContactGroup;
                            if (group != null)
                            {
                                group.Contacts.Add(newContact);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(mobileNo) == false)
                    {
                        newContact.PersonalInfo.MobileNoUserSet = mobileNo;
                        if (string.IsNullOrEmpty(newContact.PersonalInfo.MobileNo))
                        {
                            newContact.PersonalInfo.MobileNo = mobileNo;
                        }
                    }

                    AddContact(newContact, prevUri);

                    InnerOnContactChanged(new ContactChangedEventArgs(
                        newContact,
                        ContactEventType.Added));

                    switch (type)
                    {
                        case ParseBuddyType.AddBuddyNotify:
                            break;
                        case ParseBuddyType.AddMobileBuddyNotify:
                            break;
                        case ParseBuddyType.AddBuddyReply:
                            break;
                        default:
                            if (newContact.RelationStatus != 0)
                            {
                                //区分Buddy和M联系人已经没有任何意义
                                FuncDispatcher.InvokeEventHandlerInUiThread(
                                    this,
                                    AddBuddyResult,
                                    new AddBuddyResultEventArgs(newContact, true));
                            }
                            break;
                    }

                    //这说明刚接受了一个请求
                    if (type == ParseBuddyType.AddBuddyReply)
                    {
                        Owner.HistoryManager.SaveMessage(
                            ContactHistoryMessage.RecordSendAddBuddyResponse(Owner, newContact, ContactRelationStatus.Agree)
                            );
                    }
                }
            }

            //无论加了一个新的好友，还是在原来的好友基础上还加了新的类型。所有的处理都会执行到这里。
            Version = version;
            // Every path that reaches here stores the reply's version and saves the cache.
            SaveContactListXml();

            #endregion
        }

        /// <summary>
        /// Joins the listed groups that exist and never leaves any group. When both the contact's
        /// groups and the list are empty it does nothing.
        /// </summary>
        private void parseContactGroupAssociate(Contact contact, string newBuddyLists)
        {
            if (contact == null) { return; }

            //当本地和服务器端都为空的话，那么退出
            if (contact.BelongToGroups.Count == 0 && newBuddyLists.Length == 0) { return; }

            //用于存储加入的组群Id
            string oldBuddyLists = string.Empty;

            // oldBuddyLists collects the ids actually joined, for example "3;7;". int.Parse throws
            // for a non-numeric token.
            if (newBuddyLists.Length != 0)
            {
                //加入到新的组群里面
                string[] groups = newBuddyLists.Split(';');
                foreach (string g in groups)
                {
                    if (g.Length != 0)
                    {
                        int id = int.Parse(g.Trim());
                        ContactGroup group = Groups[id] as ContactGroup;
                        if (group != null)
                        {
                            group.Contacts.Add(contact);
                            oldBuddyLists = oldBuddyLists + id + ";";
                        }
                    }
                }
            }
            //发生了组群的变化，引发ContactGroupChanged
            if (oldBuddyLists.Length == 0) { return; }

            // BelongGroupChanged is raised only when at least one listed group existed.
            Owner.ContactList.InnerOnContactChanged(new ContactChangedEventArgs(contact, ContactEventType.BelongGroupChanged));
        }

        #endregion


        #region Encapsulated function
        /// <summary>
        /// 异步向手机号码1对应的设备发送开通IPMS无线信箱的SMS短信
        /// </summary>
        /// <param name="mobileNo">唯一，用于表示短信收件者的中国移动手机号（宽带和cmnet套餐的手机号有区别）</param>
        /// <param name="description">短信内容</param>
        /// <param name="op">开通请求的异步操作</param>
        /// <returns></returns>
        public bool AsyncInviteMobileOpenIMPSService(string mobileNo, string description, AsyncBizOperation op)
        {
            // An invalid number raises the error without op, so op sees no event in that case.
            if (!ImpsHelper.IsSelmelinMobileNo(mobileNo))
            {
                LogHelper.LogFatalError("手机号不正确");
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.MsgInvalidMobileNo));
                return false;
            }

            String uri = IicUri.CreateTelUri(mobileNo).Raw;

            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("InviteMobileUser"));

            req.Context = op;

            StringWriter textWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(
                textWriter,
                null,
                delegate(XmlWriter writer, object context)
                {
                    // Sends the tel uri and the message text as desc in one contacts/contact
                    // element.
                    writer.WriteStartElement("contacts");
                    writer.WriteStartElement("contact");
                    writer.WriteAttributeString("uri", uri);
                    writer.WriteAttributeString("desc", description);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            req.Message.Body = textWriter.ToString();

            // The shared timeout and error message includes the mobile number.
            ErrorHelper.HandleSendRequestErrorAndTimeout(req, Owner, op, string.Format(StringTable.Contact.InviteOpenIMPSServiceFailed, mobileNo));

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(finalResponse_AsyncInviteMobileOpenIMPSService);

            Owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// 用于验证处理邀请信息的回应是否正确
        /// </summary>
        private void finalResponse_AsyncInviteMobileOpenIMPSService(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse rsp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)rsp.Request.Context;

            if (!rsp.IsOK)
            {
                #region 出错处理
                LogHelper.LogReceivedSipMessage(rsp);
                switch (rsp.Message.StatusCode)
                {
                    case (int)SIPResponseCode.Client_BadRequest:
                        op.FireImpsErrorInUiThread(
                            new ImpsErrorEventArgs(StringTable.MsgBadRequest));
                        break;
                    case (int)SIPResponseCode.Server_InternalError:
                        op.FireImpsErrorInUiThread(
                            new ImpsErrorEventArgs(StringTable.MsgSipRespInternalServerError));
                        break;
                    // Status 460 gets its own message; other statuses use the generic ones.
                    case 460:
                        op.FireImpsErrorInUiThread(
                            new ImpsErrorEventArgs(StringTable.MsgBuddyAlreadyOpenIIC));
                        break;
                    default:
                        op.FireImpsErrorInUiThread(
                            new ImpsErrorEventArgs(StringTable.MsgUnknownError));
                        break;
                }

                #endregion
                return;
            }
            else
            {
                //如果成功，仅弹出通知。
                op.FireSuccessedInUiThread(EventArgs.Empty);
                return;
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// A null argument only tries to flush the queue. While suspended, events wait in the
        /// queue. When the count is zero or less, the queue is copied and cleared under the lock
        /// and one ContactsChanged carries all of it; an empty queue raises nothing. For example,
        /// three Added events queued between SuspendUpdate and ResumeUpdate arrive as one event
        /// with three entries.
        /// </summary>
        internal void InnerOnContactChanged(ContactChangedEventArgs e)
        {
            if (e != null)
            {
                lock (_contactChangedEventArgsCol)
                {
                    _contactChangedEventArgsCol.Add(e);
                }
            }

            if (_suspendCount <= 0)
            {
                ContactsChangedEventArgs args = new ContactsChangedEventArgs();
                lock (_contactChangedEventArgsCol)
                {
                    if (_contactChangedEventArgsCol.Count <= 0) { return; }

                    args.ContactChangedEventArgsCollection.AddRange(_contactChangedEventArgsCol);
                    _contactChangedEventArgsCol.Clear();
                }
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ContactsChanged, args);
            }
        }

        internal void InnerOnContactGroupChanged(ContactGroupChangedEventArgs e)
        {
            FuncDispatcher.InvokeEventHandlerInUiThread(this, ContactGroupChanged, e);
        }

        /// <summary>
        /// Raised on the UI thread only when someone has subscribed.
        /// </summary>
        private void InnerOnContactTypeChanged(ContactTypeChangedEventArgs e)
        {
            if (ContactTypeChanged != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ContactTypeChanged, e);
            }
        }

        /// <summary>
        /// Internal use only，重试订阅已经失败的好友
        /// </summary>
        /// <param name="result"></param>
        internal void RetrySubscribe(Imps.Client.Core.Login.RetryResult result)
        {
            // Contacts whose subscription is not yet confirmed get BeenSubscribedPresence cleared,
            // so the batch picks them up again. IsCompleted is true only when all are confirmed,
            // and IsSucceed is false only when an exception occurs.
            try
            {
                bool completed = true;
                lock (Contacts.SyncRoot)
                {
                    foreach (Contact contact in Contacts)
                    {
                        if (contact.SubscribePresenceOK == false)
                        {
                            contact.BeenSubscribedPresence = false;
                            completed = false;
                        }
                    }
                }
                result.IsCompleted = completed;
                if (result.IsCompleted == false)
                {
                    AsyncBizOperation op = new AsyncBizOperation();
                    AsyncSubscribePresenceBatchAll(true, op);
                }
                result.IsSucceed = true;
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Internal use only，重试订阅已经失败的好友属性（Mobileno&Nickname)
        /// </summary>
        /// <param name="result"></param>
        internal void RetryGetContactsInfo(Imps.Client.Core.Login.RetryResult result)
        {
            // Same retry pattern for contact info, driven by GetContactsInfoOK and
            // BeenGetContactInfo.
            try
            {
                bool completed = true;
                lock (Contacts.SyncRoot)
                {
                    foreach (Contact contact in Contacts)
                    {
                        if (contact.GetContactsInfoOK == false)
                        {
                            contact.BeenGetContactInfo = false;
                            completed = false;
                        }
                    }
                }
                result.IsCompleted = completed;
                if (result.IsCompleted == false)
                {
                    AsyncBizOperation op = new AsyncBizOperation();
                    AsyncGetContactsInfoBatchAll(op);
                }
                result.IsSucceed = true;
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Only Buddy contacts are tracked. A known buddy moves to the end; a new one drops the
        /// oldest when the list is full. For example, [A, B, C] plus D gives [B, C, D], and [A, B,
        /// C] plus B gives [A, C, B]. The list is saved after every change.
        /// </summary>
        internal void UpdateRecentBuddies(Contact contact)
        {
            if (contact == null || contact.Type != ContactType.Buddy)
            {
                return;
            }

            if (RecentBuddies.Contains(contact))
            {
                RecentBuddies.Remove(contact);
            }
            else
            {
                if (RecentBuddies.Count >= RECENTBUDDIES_MAXCOUNT)
                {
                    RecentBuddies.RemoveAt(0);
                }
            }
            RecentBuddies.Add(contact);
            saveRecentBuddiesLocal();
        }

        /// <summary>
        /// Contacts are searched first, then Strangers. An unknown uri becomes a new Stranger
        /// registered in Strangers, so the result is never null.
        /// </summary>
        public Contact FindOrCreateContact(string uri, AsyncBizOperation op)
        {
            Contact c = Contacts[uri];
            if (c != null) { return c; }
            c = Strangers[uri];
            if (c != null) { return c; }

            Stranger s = new Stranger(Owner, uri);
            Strangers.Add(s);
            return s;
        }

        public Contact FindOrCreateContact(long sid, AsyncBizOperation op)
        {
            string phoneReturnNo, sipReturnUri;
            // The sid is resolved through Owner.GetUri, and the returned number is used as the
            // lookup uri.
            Owner.GetUri(sid.ToString(), out phoneReturnNo, out sipReturnUri);
            return FindOrCreateContact(phoneReturnNo, op);
        }


        /// <summary>
        /// 从服务器端获取URI
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="op"></param>
        public void AsyncGetUri(long sid, AsyncBizOperation op)
        {
            // The sid goes out in ContextForBiz, and the work runs on a thread-pool thread.
            op.ContextForBiz = sid.ToString();
            ThreadPool.QueueUserWorkItem(GetUriInThread, op);
        }
        private void GetUriInThread(object context)
        {
            AsyncBizOperation op = context as AsyncBizOperation;
            string sid = op.ContextForBiz.ToString();

            try
            {
                string pn;
                string sip;
                // On success ContextForBiz is replaced with the resolved number before Successed
                // fires. An empty result raises an error with an empty message, and an exception
                // raises one with the exception's full text.
                Owner.GetUri(sid, out pn, out sip);
                if (!string.IsNullOrEmpty(pn))
                {
                    op.ContextForBiz = pn;
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }
                else
                {
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
                }
            }
            catch (Exception ex)
            {
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(ex.ToString()));
            }
        }

        /// <summary>
        /// 从<see cref="Contacts"/>中按照<b>ImpsUri</b>的完整字串查找指定的<see ref="Contact"/>对象
        /// </summary>
        /// <param name="uri">待查找联系人的ImpsUri</param>
        /// <returns></returns>
        public Contact FindContact(string uri)
        {
            // Strangers are included by default.
            return FindContact(uri, true);
        }

        public Contact FindContact(string uri, bool includeStranger)
        {
            Contact c = Contacts[uri];
            if (c == null)
            {
                if (includeStranger)
                {
                    return Strangers[uri];
                }
            }
            return c;
        }

        /// <summary>
        /// 按联系人的Sid查找指定的联系人
        /// </summary>
        public Contact FindContactBySid(int sid)
        {
            // Sid 0 never matches. Otherwise this is a linear scan of Contacts that returns the
            // first contact with that sid.
            if (sid == 0) return null;
            foreach (Contact contact in Contacts)
            {
                if (contact.Uri.Sid == sid)
                {
                    return contact;
                }
            }

            return null;
        }

        /// <summary>
        /// 按联系人的手机号查找指定的Stranger对象
        /// 该方法用于向联系订阅回执组件提供查询服务，根据回执报文给出的number属性查找对应的联系人对象
        /// </summary>
        /// <remarks>如果本地保存的uri是手机号的形式，那么查询的参数<paramref name="mobileNo"/>可以为11为数字，
        /// <br/>如果本地保存的uri是sid的形式，那么参数<paramref name="mobileNo"/> 需要是加了 +86 前缀的完整号码
        /// </remarks>
        /// <param name="mobileNo"></param>
        /// <returns></returns>
        public Stranger FindStrangerByMobileNo(string mobileNo)
        {
            if (string.IsNullOrEmpty(mobileNo))
            {
                return null;
            }

            // Each stranger is checked in turn by its tel uri number, then PersonalInfo.MobileNo,
            // then MobileNoUserSet; the first match wins.
            foreach (Stranger contact in Strangers)
            {
                if (contact.Uri.Belongs(IicUriType.Tel)
                    && contact.Uri.MobileNo == mobileNo)
                {
                    return contact;
                }

                if (contact.PersonalInfo.MobileNo == mobileNo)
                {
                    return contact;
                }

                if (contact.PersonalInfo.MobileNoUserSet == mobileNo)
                {
                    return contact;
                }
            }

            return null;
        }

        public Contact FindContactByMsisdnEx(string mobileNo)
        {
            if (string.IsNullOrEmpty(mobileNo))
            {
                return null;
            }
            // The collection's own number lookup is tried first, then a scan of MobileNo and
            // MobileNoUserSet.
            Contact contact = Contacts.FindContactByMsisdn(mobileNo);
            if (contact != null)
                return contact;
            foreach (Contact contact1 in Contacts)
            {
                if ((contact1.PersonalInfo.MobileNo == mobileNo) || (contact1.PersonalInfo.MobileNoUserSet == mobileNo))
                {
                    return contact1;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据一个sid或者手机号查找一个联系人【手机号必须含86】
        /// </summary>
        /// <param name="includeStranger">是否包含陌生人</param>
        /// <param name="sidOrMobileNo"></param>
        /// <returns></returns>
        public Contact FindContact(bool includeStranger, string sidOrMobileNo)
        {
            Contact contact = null;
            long l;
            // Input that is not a long returns null. A value that is a sid searches by sid, and a
            // mobile number searches by number; anything else returns null. Strangers are searched
            // only when the list has no match and includeStranger is set.
            if (!long.TryParse(sidOrMobileNo, out l))
            {
                return null;
            }

            if (ImpsHelper.IsSid(l))
            {
                contact = FindContactBySid((int)l);

                if (contact == null)
                {
                    if (includeStranger)
                    {
                        contact = Strangers.FindContactBySid((int)l);
                    }
                }
            }
            else if (ImpsHelper.IsSelmelinMobileNo(l))
            {
                contact = FindContactByMsisdnEx(l.ToString());

                if (contact == null)
                {
                    if (includeStranger)
                    {
                        contact = Strangers.FindContactByMsisdn(l.ToString());
                    }
                }
            }

            return contact;
        }

        /// <summary>
        /// 加载本地联系人列表缓存，验证服务器端缓存联系人ID和以及联系人数量得到不同级别的联系人列表加载结果。
        /// </summary>
        /// <param name="node"></param>
        internal void ParseVerifyNode(XmlNode node)
        {
            // Only the cached contact count is stored. A missing version leaves it unchanged, and
            // a count that does not parse becomes 0, which makes IsLocalCacheHit false.
            if (node == null) return;

            using (Suspender susp = new Suspender(this))
            {
                try
                {
                    string version = XmlHelper.ReadXmlAttributeString(node, "version");
                    if (version.Length == 0) { return; }

                    string contactCountString = XmlHelper.ReadXmlAttributeString(node, "contacts-count");
                    int.TryParse(contactCountString, out _contactsCountFromLocal);
                }
                catch { }
            }//using
        }

        /// <summary>
        /// 解析得到用户设定信息
        /// </summary>
        /// <param name="node"></param>
        internal void ParseUserSetContactInfoNode(XmlNode node)
        {
            // A missing version becomes "0", which the user-set request builder treats as having
            // no version. Uris not in Contacts and nodes that throw are skipped.
            if (node == null)
            {
                return;
            }

            using (Suspender susp = new Suspender(this))
            {
                XmlNodeList xmlNodeList = node.SelectNodes("contact");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    try
                    {
                        string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                        if (uri.Length == 0) { continue; }

                        string version = XmlHelper.ReadXmlAttributeString(xmlNode, "version");
                        if (version.Length == 0) { version = "0"; }

                        Contact contact = Contacts[uri];
                        //由于G联系人暂时不需要支持用户设定信息，如果服务器告之有，也会被这句整个剔除。
                        if (contact == null) { continue; }

                        contact.PersonalInfo.LoadUserSetXmlNode(xmlNode);
                        contact.PersonalInfo.UserSetVersion = version;
                    }
                    catch
                    {
                    }
                }
            }//using
        }

        /// <summary>
        /// 解析得到联系人信息
        /// </summary>
        /// <param name="node"></param>
        internal void ParseContactInfoNode(XmlNode node, bool isSip, string requestedProperties)
        {
            // Strangers are included in the lookup. Mobile buddies take their number from the uri,
            // and status-code "404" sets Provision to 0 before the node is parsed. isSip true
            // marks the info as fetched, which RetryGetContactsInfo checks.
            if (node == null) { return; }

            using (Suspender susp = new Suspender(this))
            {
                XmlNodeList xmlNodeList = node.SelectNodes("contact");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    try
                    {
                        string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                        if (uri.Length == 0) { continue; }

                        Contact contact = FindContact(uri);
                        if (contact == null) { continue; }

                        if (contact.Type == ContactType.MobileBuddy)
                        {
                            contact.PersonalInfo.MobileNo = contact.Uri.MobileNo;
                        }

                        string statusCode = XmlHelper.ReadXmlAttributeString(xmlNode, "status-code");
                        if (statusCode == "404")
                        {
                            contact.PersonalInfo.Provision = 0;
                        }

                        contact.ParseInfoNode(xmlNode, DownloadPortraitPriority.Normal, requestedProperties);

                        if (isSip)
                        {
                            contact.GetContactsInfoOK = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.WriteException("ParseContactInfoNode", ex);
                    }
                }
            }
        }

        /// <summary>
        /// 解析得到联系人信息
        /// </summary>
        /// <param name="node"></param>
        internal void ParseContactInfoNode_Need(XmlNode node, DownloadPortraitPriority priority)
        {
            // Tel uris copy their mobile number into personal info, and the node is then parsed
            // with the caller's portrait priority.
            if (node == null) { return; }

            using (Suspender susp = new Suspender(this))
            {
                XmlNodeList xmlNodeList = node.SelectNodes("contact");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    try
                    {
                        string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                        if (uri.Length == 0) { continue; }

                        Contact contact = FindContact(uri);
                        if (contact == null) { continue; }

                        IicUri tmpUri = new IicUri(uri);
                        if (tmpUri.Belongs(IicUriType.Tel))
                        {
                            contact.PersonalInfo.MobileNo = tmpUri.MobileNo;
                        }

                        contact.ParseInfoNode_Need(xmlNode, priority);
                    }

                    catch (Exception ex)
                    {
                        ClientLogger.WriteException("ParseContactInfoNode_Need", ex);
                    }
                }
            }
        }

        /// <summary>
        /// 解析得到联系人信息
        /// </summary>
        /// <param name="node"></param>
        internal void ParseUserSetContactInfoNode_Need(XmlNode node)
        {
            // Same as ParseUserSetContactInfoNode but loads through LoadUserSetXmlNode_Need.
            if (node == null)
            {
                return;
            }

            using (Suspender susp = new Suspender(this))
            {
                XmlNodeList xmlNodeList = node.SelectNodes("contact");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    try
                    {
                        string uri = XmlHelper.ReadXmlAttributeString(xmlNode, "uri");
                        if (uri.Length == 0) { continue; }

                        string version = XmlHelper.ReadXmlAttributeString(xmlNode, "version");
                        if (version.Length == 0) { version = "0"; }

                        Contact contact = Contacts[uri];
                        //由于G联系人暂时不需要支持用户设定信息，如果服务器告之有，也会被这句整个剔除。
                        if (contact == null) { continue; }

                        contact.PersonalInfo.LoadUserSetXmlNode_Need(xmlNode);
                        contact.PersonalInfo.UserSetVersion = version;
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region ISuspendable
        /// <summary>
        /// Calls nest: each SuspendUpdate needs one ResumeUpdate before queued events are released.
        /// </summary>
        public void SuspendUpdate()
        {
            _suspendCount++;
        }

        public void ResumeUpdate()
        {
            // Each resume tries a flush, but InnerOnContactChanged raises only once the count is
            // zero or less. Extra resumes push the count below zero, which still counts as not
            // suspended.
            _suspendCount--;
            InnerOnContactChanged(null);
        }

        public void ForceUpdate()
        {
            // Drops any nesting and releases the queue at once.
            _suspendCount = 0;
            InnerOnContactChanged(null);
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Carries the two GetContactList flags from the request to its response handler through
        /// op.ContextForBiz.
        /// </summary>
        private class Paramforbiz
        {
            private bool _isSimplicity;
            private bool _withVersion;

            public bool isSimplicity
            {
                get { return _isSimplicity; }
                internal set { _isSimplicity = value; }
            }

            public bool withVersion
            {
                get { return _withVersion; }
                internal set { _withVersion = value; }
            }
        }

        /// <summary>
        /// 添加好友时的额外数据
        /// </summary>
        public class AddBuddyExtraData
        {
            /// <summary>
            /// WhoAmI is sent as the desc attribute of add requests; the mobile path trims it
            /// first.
            /// </summary>
            private string _whoAmI;

            public string WhoAmI
            {
                get { return _whoAmI; }
                set { _whoAmI = value; }
            }
        }

        /// <summary>
        /// Chooses branches in parseAddBuddyResponseOrNotifyNode_UpdateBuddy. The two update types
        /// ignore unknown contacts and consume pending mobile-number records, AddBuddyResponse
        /// reads the requested uri from op, and AddBuddyReply records refusals and agreements in
        /// history. Only the update and response types raise AddBuddyResult for newly created
        /// contacts.
        /// </summary>
        private enum ParseBuddyType
        {
            AddBuddyNotify = 0,
            UpdateBuddyNotify = 1,
            AddBuddyResponse = 2,
            AddMobileBuddyNotify = 3,
            AddMobileBuddyResponse = 4,
            AddBuddyReply = 5,
            UpdateMobileBuddyNotify = 6,
        }
        #endregion
    }
}
