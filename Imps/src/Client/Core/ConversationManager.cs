/*
 * Keeps the user's list of conversations and routes incoming SIP requests into them. The
 * constructor subscribes to the owner's request and status events. Invites (method "I") and
 * messages ("M") are matched to an existing conversation by call id and sender, or get a new
 * conversation and dialog. Logging off or disconnecting closes every conversation. All
 * OpenConversation overloads funnel into one internal method that builds the conversation and its
 * first dialog and, when asked, sends the invite or creates a temporary group. Static helpers
 * build the share-content option string, the history file path and send-error text, and a
 * timer-driven keep-alive runs while any dialog has relay or P2P transfers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Imps.Client.Utils;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;
using Imps.Client.Base.Comm;
using Imps.Client.Base;
using Imps.Base.Sipc;

namespace Imps.Client.Core {
    /// <summary>
    /// 表示会话管理器
    /// </summary>
    public class ConversationManager : UserItemBase {

        /// <summary>
        /// Raised by RaiseFindConversationForm; the event args carry an AutoResetEvent that
        /// releases the thread waiting there.
        /// </summary>
        public event EventHandler<FindConversationFormEventArgs> FindConversationForm;

        /// <summary>
        /// Options字段.在接受邀请的时候需要添加到响应消息.
        /// </summary>
        private static string _scOptionString = null;
        /// <summary>
        /// 获取共享内容选项
        /// </summary>
        /// <returns></returns>
        public static string GetShareContentOptionString() {
            // Computed once from FixedClientSetting and then cached in a static field, so later
            // changes to the setting are not picked up in this process.
            if (_scOptionString == null) {
                ShareContentType type = FixedClientSetting.Instance.ShareContentType;
                // All yields the full list in a fixed order, which differs from the order the bit
                // tests below would produce.
                if (type == ShareContentType.All) {
                    _scOptionString = "block;relay;p2p;p2pV2;relayV2";
                } else {
                    // Example: a type with the RelayAndBlock bit but not the P2P bit gives
                    // "block;p2p;relay;relayV2"; a type with neither bit gives only "block;p2p".
                    StringBuilder sb = new StringBuilder();
                    sb.Append("block;p2p");
                    // Relay
                    if ((type & ShareContentType.RelayAndBlock) != (ShareContentType)0) {
                        sb.Append(";relay;relayV2");
                    }
                    // P2P V2
                    if ((type & ShareContentType.P2P) != (ShareContentType)0) {
                        sb.Append(";p2pV2");
                    }
                    _scOptionString = sb.ToString();
                }
            }
            return _scOptionString;
        }
        /// <summary>
        /// Raised on the UI thread with the raw body, and only for system messages whose content
        /// type is text/xml.
        /// </summary>
        public event EventHandler<ImpsNotifyEventArgs> ReceiveSystemMessage;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">隶属的用户</param>
        public ConversationManager(User owner)
            : base(owner) {
            _conversations = new List<Conversation>();
            // From here on, every SIP request the user receives passes through
            // Owner_MessageReceived.
            owner.SipRequestReceived += new EventHandler<Imps.Client.Base.SipRequestReceivedEventArgs>(Owner_MessageReceived);
            owner.StatusChanged += new EventHandler<UserSatusChangedEventArgs>(owner_StatusChanged);
        }

        private void owner_StatusChanged(object sender, UserSatusChangedEventArgs e) {
            // Only these three states clear conversations; any other status change, such as going
            // online, leaves them open.
            switch (e.NewStatus) {
                case UserAccountStatus.None:
                case UserAccountStatus.Logoff:
                case UserAccountStatus.Disconnected:
                    Clear();
                    break;
            }
        }

        private List<Conversation> _conversations;

        /// <summary>
        /// 当前管理的会话
        /// </summary>
        public List<Conversation> Conversations {
            get { return _conversations; }
        }

        #region SendInvite

        /// <summary>
        /// 打开到指定联系人指定的会话
        /// </summary>
        /// <param name="contact">联系人</param>
        public Conversation OpenConversation(Contact contact) {
            // Uses the contact's raw URI as the dialog target and asks for an invite to be sent.
            return OpenConversation(contact.Uri.Raw, contact);
        }

        /// <summary>
        /// 将多个联系人建突到一个会话中
        /// </summary>
        /// <param name="contactList"></param>
        public Conversation OpenConversation(List<Contact> contacts) {
            // The target is null here: with one contact the internal overload fills it from that
            // contact, and with several a temporary group is created instead.
            return OpenConversation(null, contacts);
        }

        /// <summary>
        /// 打开指定联系人的会话
        /// </summary>
        /// <param name="to">联系人的sip uri</param>
        public Conversation OpenConversation(string to, Contact contact) {
            List<Contact> list = new List<Contact>();
            list.Add(contact);
            return OpenConversation(to, null, true, list);
        }

        /// <summary>
        /// 打开到指定联系人的会话
        /// </summary>
        /// <param name="to"></param>
        /// <param name="contactList"></param>
        /// <returns></returns>
        public Conversation OpenConversation(string to, List<Contact> contacts) {
            return OpenConversation(to, null, true, contacts);
        }

        internal Conversation OpenConversation(string to, long? callId, bool invite, Contact contact) {
            List<Contact> list = new List<Contact>();
            list.Add(contact);
            return OpenConversation(to, callId, invite, list);
        }

        /// <summary>
        /// callId is null for conversations started locally and carries the received call id for
        /// incoming ones. When invite is false, as on the incoming paths, nothing is sent and only
        /// the local objects are built.
        /// </summary>
        internal Conversation OpenConversation(string to, long? callId, bool invite, List<Contact> contacts) {

            Conversation conversation = new Conversation(this.Owner, callId);
            // The conversation joins the managed list first; its dialog is attached only at the
            // end, after any invite has been started.
            Conversations.Add(conversation);
            Dialog dialog = new Dialog(conversation);
            dialog.To = to;

            // A participant is added only when exactly one contact was passed in; with several
            // contacts, this method adds none.
            if (contacts.Count == 1) {
                dialog.InnerAddParticipants(contacts[0]);
                dialog.IsMulitiConversation = false;
            }
            if (invite) {
                // With several contacts, those without EnableMultiIM are dropped, walking
                // backwards so removals do not shift unvisited entries; this changes the caller's
                // list. Example: if one of three contacts lacks the flag, two remain and a group
                // is created. If two of three lack it, the one left is invited directly, but no
                // participant was added for it above.
                if (contacts.Count > 1) {
                    for (int i = contacts.Count - 1; i >= 0; i--) {
                        if (!contacts[i].EnableMultiIM) {
                            contacts.Remove(contacts[i]);
                        }
                    }
                }
                // An empty list, as passed for incoming temporary-group invites, leaves the dialog
                // status untouched.
                if (contacts.Count != 0) {
                    dialog.Status = DialogStatus.Inviting;
                    if (contacts.Count == 1) {
                        dialog.To = contacts[0].Uri.Raw;
                        // A contact that cannot be invited puts the status back to None, so the
                        // dialog stays open with no outstanding invite.
                        if (contacts[0].EnableInvite) {
                            dialog.AsyncSendInvite();
                        } else {
                            dialog.Status = DialogStatus.None;
                        }
                    } else {
                        dialog.IsMulitiConversation = true;
                        conversation.AsyncCreateTemporaryGroup(contacts);
                    }
                }
            }
            // Adding through the collection also raises the conversation's add-dialog event.
            conversation.Dialogs.Add(dialog);
            return conversation;
        }

        #endregion

        /// <summary>
        /// Exceptions are logged and swallowed, so a failing request does not propagate into the
        /// owner's event dispatch.
        /// </summary>
        void Owner_MessageReceived(object sender, Imps.Client.Base.SipRequestReceivedEventArgs e) {
            try {
                switch (e.Request.Message.Method) {
                    case "I":
                        DoReceiveInvite(e.Request);
                        break;
                    case "M":
                        DoReceiveMessage(e.Request);
                        break;
                }
            }
            catch (Exception err) {
                ClientLogger.WriteException(err);
            }
        }

        internal void DoReceiveInvite(Imps.Client.Base.SipRequest req) {
            string body = req.Message.Body;

            // 如果是呼叫邀请
            if (body.IndexOf("m=message ") == -1) 
            {
                return;
            }

            // 该会话的接受方 注意：一个会话初始方 对应 多个接受方 
            string to = req.Message.From.Value;
            Conversation conv = null;
            // Temporary-group senders are recognised by a case-insensitive SIP:TG prefix on the
            // From value.
            bool fromIsTempGroup = to.ToUpper().StartsWith(@"SIP:TG");

            // Walks backwards because matches may be removed inside the loop. For a
            // temporary-group sender, an existing conversation with this call id is reused, and if
            // several match, the earliest in the list wins because it is visited last. For any
            // other sender, every conversation with the same call id is taken out of the list (not
            // closed here), and a new one is created below.
            for (int i = _conversations.Count - 1; i >= 0; i--)
            {
                Conversation c = _conversations[i];
                if (c.CallId == req.Message.CallId.CallId) 
                {
                    if (fromIsTempGroup) 
                    { // 如果邀请方来自临时组, 发来的INVITE CallID相同

                        //发来的消息就放在同一个会话窗口                        
                        conv = c;                        
                    } 
                    else 
                    {
                        _conversations.Remove(c);
                    }
                }
            }

            // 如果call id 是新的，产生新的conversation
            Dialog dialog = null;
            if (conv == null) {
                if (fromIsTempGroup) {
                    // A temporary group starts with no participants, while a person gets a contact
                    // found or created from the From value. Because invite is false, nothing is
                    // sent.
                    conv = OpenConversation(to, (long)req.Message.CallId.CallId, false, new List<Contact>());
                } else {
                    Contact contact = Owner.ContactList.FindOrCreateContact(req.Message.From.Value, new AsyncBizOperation());
                    conv = OpenConversation(to, (long)req.Message.CallId.CallId, false, contact);
                }
                dialog = conv.CurrentDialog;
            } else {
                // 如果call id是旧的
                if (conv.CurrentDialog != null && conv.CurrentDialog.CallId == req.Message.CallId.CallId) {
                    if (conv.CurrentDialog.To == null || conv.CurrentDialog.To == to) {
                        // 用当前的dialog
                        dialog = conv.CurrentDialog;
                        if (dialog.To == null)
                            dialog.To = to;
                    }
                }

                if (dialog == null) {
                    // 添加一个新的
                    dialog = new Dialog(conv);
                    dialog.To = to;
                    conv.Dialogs.Add(dialog);
                }
            }

            // Set on whichever dialog was chosen, reused or new, before the invite is handed to
            // it.
            dialog.IsMulitiConversation = fromIsTempGroup;
            dialog.DoReceiveInite(req);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        private void DoReceiveMessage(Imps.Client.Base.SipRequest req) {

            // A "be-matched" event falls through to normal message handling, while
            // "system-message" is handled separately and never reaches a conversation.
            if (req.Message.Event != null) {
                switch (req.Message.Event.Value) {
                    case "be-matched":
                        break;
                    case "system-message":
                        DoReceiveSystemMessage(req);
                        return;
                }
            }

            // 找到相应的conversation
            Conversation conv = FindConversationByCallId(req);
            // 如果找不到，则找相应联系人的最近会话
            if (conv == null) {
                // Fallback: the first conversation whose current dialog targets the sender,
                // regardless of call id, so an older conversation with the same person can take
                // the message.
                conv = FindConversationByUri(req);
                if (conv != null && conv.CurrentDialog != null) {
                    conv.CurrentDialog.DoReceiveMessage(req);
                    return;
                } else {
                    // With no conversation found, messages from temporary groups, personal groups,
                    // unknown URI types or the user's own URI are dropped. Anyone else gets a new
                    // conversation, which sends an invite only if the contact is currently online,
                    // and the message goes to its dialog.
                    string id = req.Message.From.Value;
                    IicUri uri = new IicUri(id);
                    if (uri.Type == IicUriType.TempGroup || uri.Type == IicUriType.Unknown || uri.Type == IicUriType.PersonalGroup) {
                        return;
                    }
                    if (id == Owner.Uri.Raw) {
                        return;
                    }
                    Contact contact = Owner.ContactList.FindOrCreateContact(req.Message.From.Value, new AsyncBizOperation());
                    // If FindOrCreateContact returns null, the message is dropped.
                    if (contact != null) {
                        bool isOnline = contact.Presence.IsOnline;
                        conv = OpenConversation(contact.Uri.Raw, req.Message.CallId.CallId, isOnline, contact);
                        conv.CurrentDialog.DoReceiveMessage(req);
                    }
                }
            }
        }

        /// <summary>
        /// The UI event fires only for text/xml bodies, but a 200 OK carrying the request's From,
        /// Call-ID and CSeq headers is built for every system message. With no live connection, a
        /// send-failed notice is raised instead, and any exception is swallowed.
        /// </summary>
        void DoReceiveSystemMessage(Imps.Client.Base.SipRequest req) {
            try {
                if ("text/xml" == req.Message.ContentType.Value) {
                    string body = req.Message.Body;
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ReceiveSystemMessage, new ImpsNotifyEventArgs("系统消息", body));
                }
                SipcRequest scReq = req.Message;
                SipcResponse scRes = new SipcResponse(200, "OK");
                if (scReq.From != null) { // 必须,参看微软文档
                    scRes.AddHeader(req.Message.From);
                }
                scRes.AddHeader(scReq.CallId);
                scRes.AddHeader(scReq.CSeq);
                SipResponse res = new SipResponse(scRes, req);
                ISipConnection sipConn = Owner.SipConnection;
                if (sipConn != null)
                    sipConn.Send(res);
                else
                    SipMessageHelper.RaiseSendMessageFailed(res, null, Imps.Client.Resource.StringTable.ClientCommLayerString.ConnectionClosed, null);
            } catch {
            }
        }

        void CancelInvite(Imps.Client.Base.SipRequest req) {
            Imps.Client.Base.SipRequest res = Owner.CreateSipRequest("C", req.Message.CallId.CallId, req.Message.CSeq.Number);
            res.Message.AddHeader(new SipcToHeader(req.Message.From.Value));
            SendSipMessage(res);
        }

        /// <summary>
        /// Both lookups lock the list while scanning and return the first match in list order. This
        /// one requires the same call id and a current dialog whose target equals the sender's raw
        /// From value.
        /// </summary>
        Conversation FindConversationByCallId(Imps.Client.Base.SipRequest req) {
            lock (_conversations) {
                foreach (Conversation conv in _conversations) {
                    if (conv.CallId == req.Message.CallId.CallId && conv.CurrentDialog != null && req.Message.From.RawValue == conv.CurrentDialog.To) {
                        return conv;
                    }
                }
                return null;
            }
        }

        Conversation FindConversationByUri(Imps.Client.Base.SipRequest req) {
            lock (_conversations) {
                foreach (Conversation conv in _conversations) {
                    if (conv.CurrentDialog != null && conv.CurrentDialog.To == req.Message.From.RawValue) {
                        return conv;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Acts only when the event has subscribers and the conversation has a current dialog. The
        /// dialog's request handling is paused, the event is raised on the UI thread with an
        /// unsignalled AutoResetEvent that a handler can set, and this thread waits up to 30
        /// seconds. The finally block resumes request handling even if raising the event throws.
        /// </summary>
        internal void RaiseFindConversationForm(Conversation conv, Contact contact, string message) {
            // conv可能为空
            if (FindConversationForm != null) {
                if (conv == null || conv.CurrentDialog == null)
                    return;
                conv.CurrentDialog.WaitReceiveRequest();
                try {
                    AutoResetEvent signal = new AutoResetEvent(false);
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, this.FindConversationForm, new FindConversationFormEventArgs(conv, signal, contact, message));
                    signal.WaitOne(30000, true);
                } finally {
                    conv.CurrentDialog.ResumeReceiveRequest();
                }
            }
        }

        #region IChildManager<Conversation> 成员

        public void Clear() {
            CloseAllConversation();
        }

        /// <summary>
        /// Conversations are closed before the operation is handed on.
        /// </summary>
        internal void AsyncDoLogout(AsyncBizOperation op) {
            Clear();
            User.TryCallReceiveMessageOnOp(op);
        }

        #endregion

        private void CloseAllConversation() {
            // Iterates from the end so indices stay valid if closing a conversation takes it out
            // of this list.
            for (int i = Conversations.Count - 1; i >= 0; i--)
            {
                Conversations[i].Close();
            }
        }
        /// <summary>
        /// Moves history to a file name prefixed with the user's sid. If only the unprefixed file
        /// exists, it is renamed; if both exist, the old one is left as it is and the prefixed path
        /// is returned. Example: sid 123 and unique string abc give 123_abc.xml under
        /// BaseDirForHistory.
        /// </summary>
        public static string GetContactMessageHistoryPath(User currentUser, Contact contact) {
            string path = Path.Combine(currentUser.PersistentManager.BaseDirForHistory, contact.Uri.ToUniqueString() + ".xml");
            string path2 = Path.Combine(currentUser.PersistentManager.BaseDirForHistory, currentUser.Sid + "_" + contact.Uri.ToUniqueString() + ".xml");
            if (!File.Exists(path2) && File.Exists(path)) { File.Move(path, path2); }
            return path2;
        }
        /// <summary>
        /// Gets the send message error des.
        /// </summary>
        /// <param name="e">The Imps.Client.Base.SipResponseReceivedEventArgs instance containing the event data.</param>
        /// <param name="isMulitiConversation">if set to <c>true</c> [is mulit conversation].</param>
        /// <returns></returns>
        public static string GetSendMessageErrorDes(Imps.Client.Base.SipResponseReceivedEventArgs e, bool isMulitiConversation) {
            // Any status code not listed below returns an empty string.
            string txt = string.Empty;
            switch (e.Response.Message.StatusCode) {
                case 404:
                    txt = "接收方不存在";
                    // The hint about the service possibly being unsubscribed is added only for
                    // one-to-one conversations.
                    if (isMulitiConversation == false) { txt += string.Format(",可能对方已经退订了{0}服务！", AppDictionary.ShortEnglishName); }
                    break;
                case 486:
                    txt = "您今天发送短信的数量超过限额！";
                    // For 486 the daily-limit text is the default. If the trimmed body is XML
                    // whose first child element has "sms-monthly-limit" as its first attribute
                    // value, the monthly text replaces it. Empty bodies skip parsing, and parse
                    // errors are logged while the daily text is kept.
                    try {
                        if (!string.IsNullOrEmpty(e.Response.Message.Body.Trim())) {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(e.Response.Message.Body.Trim());
                            if (doc.DocumentElement.ChildNodes[0].Attributes[0].Value == "sms-monthly-limit") {
                                txt = "您这个月发送短信的数量超过限额！";
                            }
                        }
                    } catch (Exception ex) {
                        ClientLogger.WriteException(ex);
                    }
                    break;
                case 520:
                    txt = "对方离线消息存储空间满！";
                    break;
                case 500:
                    txt = "服务器内部错误 请稍后重试！";
                    break;
                default:
                    break;
            }
            return txt;
        }
        /// <summary>
        /// 启动发送Keep-Alive线程
        /// </summary>
        internal void RegisterKeepAlive() {
            // Registers at most one handler. Because that handler unregisters itself once no
            // transfer needs it, this has to be called again when a new relay or P2P transfer
            // begins.
            if (!GlobalTimer.IsHandlerRegistered(AsyncSendKeepAlive))
                GlobalTimer.Register(new EventHandler(AsyncSendKeepAlive), 3000);
        }

        /// <summary>
        /// Asyncs the send keep alive.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AsyncSendKeepAlive(object sender, EventArgs e) {
            // Each dialog with at least one Relay or P2P share content gets one keep-alive per
            // tick, however many such items it holds. When none is found in any conversation, the
            // timer entry is removed; the new delegate equals the registered one because both bind
            // the same method and instance.
            try {
                bool isHaveKeepAlive = false;
                foreach (Conversation conv in _conversations) {
                    foreach (Dialog dialog in conv.Dialogs) {
                        bool isHave = false;
                        foreach (ShareContent item in dialog.ShareContents) {
                            if (item.Transmittype == ShareContentTransmitType.Relay || item.Transmittype == ShareContentTransmitType.P2P) {
                                isHaveKeepAlive = true;
                                isHave = true;
                                break;
                            }
                        }
                        if (isHave) {
                            dialog.AsyncKeepAlive();
                        }
                    }
                }
                if (!isHaveKeepAlive) {
                    Imps.Utils.GlobalTimer.Unregister(new EventHandler(AsyncSendKeepAlive));
                }
            }
            catch (Exception ex){
                Imps.Client.Utils.ClientLogger.WriteException(ex);
            }
        }
        /// <summary>
        /// 使用静态变量保存每个好友的PRESENCE的属性
        /// </summary>
        public static string[] ConversationNeedProperty=new string[] {"name","nickname","Portrait","mobile-no"};

        /// <summary>
        /// 各个Dialog在收发消息之前需要使用此对象作为线程锁以线程保护来控制并发问题
        /// </summary>
        public static Object MessageSyncObject = new object();
    }
}
