/*
 * Runs one signalling dialog of a conversation. Requests are built by InnerCreateSipRequest from a
 * shared CSeq counter and sent with SendSipMessage, and their outcomes come back through handlers
 * attached to each request. Incoming requests arrive through the owner-wide SipRequestReceived and
 * SipNotifyReceived events. They are filtered by call id and From/To, serialized under
 * recvSyncRoot, and dispatched by method token to the DoReceive* handlers. Outgoing instant
 * messages are queued while Status is Inviting and flushed by the Status setter once it changes.
 * Content type, multiparty, nudge and save-history capabilities are set from "K" headers on both
 * the invite and options paths, and UI events go out through the Raise* helpers, most of which
 * fire only when the conversation's window exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Threading;
using Imps.Client.Base;
using Imps.Base.Sipc;
using System.IO;
using Imps.Utils.TagParser;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Common;
namespace Imps.Client.Core
{
    /// <summary>
    /// One instance per call id of the owning Conversation. Close removes it from
    /// CurrentConversation.Dialogs and detaches the owner event handlers that the constructor
    /// attaches.
    /// </summary>
    public class Dialog : UserItemBase
    {
        MessageType _messateType = Core.MessageType.IM;
        /// <summary>
        /// Back-reference to the owning conversation, which supplies CallId, BizOperation,
        /// OwnerFormCreated and the Dialogs list this dialog removes itself from.
        /// </summary>
        Conversation _conv;
        /// <summary>
        /// Explicit multiparty flag. IsMulitiConversation can also report true from the To value
        /// alone, so read the property rather than this field.
        /// </summary>
        bool _isMulitiConversation;
        ParticipantCollection _participants;
        DialogStatus _status;
        /// <summary>
        /// Created lazily by InnerSendIm while Status is Inviting. DoDialogStatusChanged drains and
        /// clears it on the first status change away from Inviting.
        /// </summary>
        List<Message> _temporaryMessages;
        string _to = "";
        /// <summary>
        /// Set by DoReceiveInite. AsyncUpgradeConversation reads it to choose between creating the
        /// temporary group locally and asking the other side to do it.
        /// </summary>
        bool _isBeInvite;
        ShareContentCollection _shareContents;
        /// <summary>
        /// Written only under lock(this) in Close, so the closing sequence after the check runs at
        /// most once.
        /// </summary>
        bool _isClosed;
        MessageManager _msgManager;
        bool _enableSaveHistory = true;
        /// <summary>
        /// Pending marker for a save-history change: set when this side sends its "O" request,
        /// cleared on a 200, on send failure or timeout, or when the peer's "K" save-history answer
        /// arrives.
        /// </summary>
        bool _hasSetEnableSaveMessage = false;
        /// <summary>
        /// Starts at 1. The first invite uses 1 without incrementing, and every NextCSeq read
        /// pre-increments, so the request after it carries 2.
        /// </summary>
        int _cSeq = 1;
        int _nextTagId = 1;
        /// <summary>
        /// Created signalled, so DoReceiveMessageRequest passes straight through until
        /// WaitReceiveRequest resets it; ResumeReceiveRequest sets it again.
        /// </summary>
        ManualResetEvent _receiveRequestEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set only by DoReceiveBye, letting observers tell a peer-initiated close from a local
        /// one.
        /// </summary>
        bool _closeByBye = false;
        /// <summary>
        /// Highest CSeq seen on an incoming "M" while Invited on this call id; used only to log
        /// requests that arrive with a lower or equal number.
        /// </summary>
        int _lastReceiveCesq = 0;
        MessageContentType _contentType;
        bool _allowMultiparty;
        /// <summary>
        /// Raw URIs already passed to AsyncAddChatFriend by AddChatFriends, so each stranger is
        /// added at most once per dialog.
        /// </summary>
        List<String> _hasAddCharFrients;
        /// <summary>
        /// One-shot flag: UpdateRecentBuddies does its work only on its first call.
        /// </summary>
        bool _hasAddRecentBuddys = false;
        /// <summary>
        /// True while Close(true) has been deferred because message responses are still
        /// outstanding.
        /// </summary>
        bool _waitingClose;
        /// <summary>
        /// Number of "M" requests sent and not yet answered, failed or timed out. Close(true)
        /// consults it before closing.
        /// </summary>
        int _waitingMessageResponseCount = 0;

        /// <summary>
        /// Set from the peer's "K" nudge header; OtherSupportNudge overrides it for multiparty
        /// dialogs.
        /// </summary>
        bool _otherSupportNudge;
        /// <summary>
        /// Serializes DoReceiveMessageRequest so incoming requests for this dialog are handled one
        /// at a time.
        /// </summary>
        readonly object recvSyncRoot = new object();

        
        /// <summary>
        /// Subscribes to owner-wide events, so every open dialog sees every request and the
        /// handlers must filter by call id and From/To. Close unsubscribes both.
        /// </summary>
        public Dialog(Conversation conv)
            : base(conv.Owner)
        {
            _conv = conv;
            _shareContents = new ShareContentCollection(this);
            _participants = new ParticipantCollection(this);
            _msgManager = new MessageManager(this);
            this.Owner.SipRequestReceived += new EventHandler<SipRequestReceivedEventArgs>(Owner_SipRequestReceived);
            this.Owner.SipNotifyReceived += new EventHandler<SipRequestReceivedEventArgs>(Owner_SipNotifyReceived);
        }

        internal bool WaitingClose
        {
            get { return _waitingClose; }
            set { _waitingClose = value; }
        }
        /// <summary>
        /// 等待回应的消息个数
        /// </summary>
        internal int WaitingMessageResponseCount
        {
            get { return _waitingMessageResponseCount; }
            // When the count reaches 0 while a close is pending, the flag is cleared and the
            // deferred Close() runs, but only if no window exists for the conversation. Example:
            // two messages in flight, Close() defers; the two response handlers decrement 2→1→0,
            // and the second one closes the dialog.
            set
            {
                this._waitingMessageResponseCount = value;
                if (_waitingClose && _waitingMessageResponseCount == 0)
                {
                    this._waitingClose = false;
                    if (!this.CurrentConversation.OwnerFormCreated)
                    {
                        this.Close();
                    }
                }
            }
        }

        public bool OtherSupportNudge
        {
            get
            {
                // Multiparty dialogs always report nudge support. One-to-one dialogs report
                // whatever the peer's "K" headers set during invite negotiation.
                if(IsMulitiConversation )
                    return true;
                return _otherSupportNudge;
            }
            set { _otherSupportNudge = value; }
        }

        /// <summary>
        /// it is a virutal prop. we need it to distinguish Conversation and PersonGroup.
        /// </summary>
        public virtual MessageType MessageType
        {
            // Fixed to IM in this class; derived dialogs can override the property.
            get { return MessageType.IM; }
        }

        public bool AllowMultiparty
        {
            get
            {
                return _allowMultiparty;
            }
            set
            {
                _allowMultiparty = value;
            }
        }

        public string ContentTypeString
        {
            get
            {
                // Maps ContentType to the content-type header value used by AsyncSendMessage.
                // Every value other than HtmlFragment maps to plain text.
                if (this.ContentType == MessageContentType.HtmlFragment)
                    return "text/html-fragment";
                else
                    return "text/plain";
            }
        }
        
        public MessageContentType ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public bool CloseByBye
        {
            get { return _closeByBye; }
        }


        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
        }

        public Conversation CurrentConversation
        {
            get { return _conv; }
            internal set { _conv = value; }
        }

        public string To
        {
            get { return _to; }
            internal set { _to = value; }
        }

        internal int NextTagId
        {
            // Pre-increments on every read, so the first read returns 2 and no value is handed out
            // twice.
            get { return ++_nextTagId; }
        }


        internal int NextCSeq
        {
            // Each read advances the counter. Read it once per request and keep the value; a
            // second read would skip a number.
            get { return ++_cSeq; }
        }


        public AsyncBizOperation BizOperation
        {
            // Shared with the conversation; used for contact lookups, chat-friend additions and
            // error reporting in the UI thread.
            get { return this.CurrentConversation.BizOperation; }
        }

        public ParticipantCollection Participants
        {
            get { return _participants; }
        }

        public long CallId
        {
            get
            {
                // Read from the current conversation on each access, so reassigning
                // CurrentConversation changes the call id the request filters compare against.
                return this.CurrentConversation.CallId;
            }
        }

        public DialogStatus Status
        {
            get { return _status; }
            // Acts only on a real change. DoDialogStatusChanged runs first, flushing messages
            // queued during Inviting, and then StatusChange is raised with the old and new values.
            set
            {
                DialogStatus old = _status;
                _status = value;
                if (old != _status)
                {
                    DoDialogStatusChanged(old);
                    RaiseStatusChange(new DialogStatusChangeEventArgs(old, _status));
                }
            }
        }

        public bool IsMulitiConversation
        {
            get
            {
                // Case-insensitive prefix test via ToUpper. A To of "sip:TG…" in any casing makes
                // the dialog multiparty even if the explicit flag was never set.
                if (To != null && To.ToUpper().StartsWith("SIP:TG"))
                    return true;
                return _isMulitiConversation;
            }
            internal set { _isMulitiConversation = value; }
        }

        public bool IsBeInvite
        {
            get { return _isBeInvite; }
            internal set { _isBeInvite = value; }
        }

        public ShareContentCollection ShareContents { get { return _shareContents; } }

        public bool SaveMessage
        {
            // Reflects the user's global conversation setting, separate from the per-dialog
            // EnableSaveHistory negotiated with the peer.
            get { return this.Owner.Configuration.UserSetting.ConversationSetting.SaveMessages; }
        }

        public bool EnableSaveHistory
        {
            get
            {
                return _enableSaveHistory;
            }
            set
            {
                // Raises EnableSaveHistoryChange only when the value actually changes, so repeated
                // 200 responses or repeated peer answers do not refire it.
                if (_enableSaveHistory != value)
                {
                    _enableSaveHistory = value;
                    RaiseEnableSaveHistoryChange(EventArgs.Empty);
                }
            }
        }

        public bool HasSetEnableSaveMessage
        {
            get { return _hasSetEnableSaveMessage; }
            set { _hasSetEnableSaveMessage = value; }
        }

        public MessageManager MsgManager { get { return _msgManager; } }


        /// <summary>
        /// 只有多方会话中，才会被修改
        /// </summary>
        internal virtual string MyDisplayName
        {
            // Uses the account nickname here; subclasses can override it, and the value becomes
            // the sender name on outgoing messages built by GetSendMessage and AsyncSendSms.
            get
            {
                return Owner.Nickname;
            }
        }

        #region public virtual void AsyncSendInvite()
        /// <summary>
        /// Starts the dialog. Status becomes Inviting first, so any AsyncSendIm call until the
        /// answer arrives is queued rather than sent.
        /// </summary>
        public void AsyncSendInvite()
        {
            this.Status = DialogStatus.Inviting;
            // The first invite reuses CSeq 1 without advancing the counter; a repeated invite
            // takes NextCSeq. Example: first invite CSeq 1, the next "M" gets 2, and a second
            // invite after that gets 3.
            SipRequest req = InnerCreateSipRequest("I", this.CallId, _cSeq == 1 ? _cSeq : this.NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            // Advertises the three capabilities this client handles; the peer's 200 echoes back
            // those it also supports in "K" headers.
            req.Message.AddHeader(new SipcSupportedHeader("text/html-fragment"));
            req.Message.AddHeader(new SipcSupportedHeader("multiparty"));
            req.Message.AddHeader(new SipcSupportedHeader("nudge"));
            
            // The body is the session description from GetInviteSDP, built from the connection's
            // local endpoint.
            req.Message.Body = GetInviteSDP();
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(invite_req_FinalResponseReceived);
            // Failure or timeout returns Status to None. Because the old status was Inviting, the
            // setter flushes queued messages through AsyncSendMessage anyway.
            req.SendMessageFailed += (param0, param1) => this.Status = DialogStatus.None;
            req.WaitResponseTimeout += (param0, param1) => this.Status = DialogStatus.None;
            SendSipMessage(req);
        }

        /// <summary>
        /// Final response to the invite. Every branch except 100 moves Status out of Inviting, and
        /// 200 is the only one that adopts capabilities and sends an acknowledgement.
        /// </summary>
        void invite_req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            int status = response.Message.StatusCode;
            switch (status)
            {
                case 200:
                    // Only the three known values are acted on; any other "K" value is ignored.
                    // Capabilities absent from the response keep their previous values.
                    foreach (SipcHeader header in response.Message.GetHeaders("K"))
                    {
                        if (header.Value == "text/html-fragment")
                            ContentType = MessageContentType.HtmlFragment;
                        else if (header.Value == "multiparty")
                            AllowMultiparty = true;
                        else if (header.Value == "nudge")
                            OtherSupportNudge = true;
                    }
                    // Acknowledges the 200 with the peer as To and the own sid as From, before
                    // switching to Invited.
                    SipAckRequest ack = new SipAckRequest(e.Response as SipInviteResponse, Owner.Domain);

                    ack.Message.AddHeader(new SipcToHeader(To));
                    ack.Message.AddHeader(new SipcFromHeader(Owner.Sid.ToString()));
                    SendSipMessage(ack);
                    // Switching to Invited flushes queued messages, and these now go out with the
                    // negotiated ContentType.
                    this.Status = DialogStatus.Invited;
                    break;
                // 403 is the only code that reports an error to the user, through the BizOperation
                // in the UI thread.
                case 403:
                    this.Status = DialogStatus.None;
                    this.BizOperation.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Resource.StringTable.Conversation.MsgAcceptContactNotFound));
                    break;
                case 504:
                    this.Status = DialogStatus.None;
                    break;
                case 480:
                    this.Status = DialogStatus.None;
                    break;
                // 100 leaves Status at Inviting, so queued messages stay queued.
                case 100:
                    break;
                default:
                    this.Status = DialogStatus.None;

                    break;
            }

        }
        #endregion

        /// <summary>
        /// Convenience overload: not an auto-reply, sent on this dialog's own call id.
        /// </summary>
        private void AsyncSendMessage(Message msg)
        {
            AsyncSendMessage(msg, false);
        }

        private void AsyncSendMessage(Message msg, bool autoReplay)
        {
            AsyncSendMessage(msg, autoReplay, this.CallId); 
        }

        /// <summary>
        /// Builds and sends one "M" request on the given call id with a fresh CSeq. Success,
        /// failure and timeout each resolve through a handler that decrements
        /// WaitingMessageResponseCount.
        /// </summary>
        protected void AsyncSendMessage(Message msg, bool autoReplay, long callID)
        {
            SipRequest req = InnerCreateSipRequest("M", callID, NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            req.Message.AddHeader(new SipcContentTypeHeader(ContentTypeString));
            req.Message.AddHeader(new SipcSupportedHeader("SaveHistory"));
            // The CatMsg event header is added only while the dialog is not Invited and the
            // long-SMS setting is enabled.
            if (this.Status != DialogStatus.Invited && this.Owner.Configuration.UserSetting.LongSmsSetting == LongSMSSetting.Enable)
            {
                req.Message.AddHeader(new SipcEventHeader("CatMsg"));
            }


            // HTML-fragment dialogs send the content reparsed by TagParser; plain-text dialogs
            // send it unchanged.
            if (ContentType == MessageContentType.HtmlFragment)
            {
                req.Message.Body = TagParser.Create(msg.Content, true).Text;
            }
            else
            {
                req.Message.Body = msg.Content;
            }
            // The Message travels as the request context so the response, failure and timeout
            // handlers can recover it for saving or error reporting.
            req.Context = msg;
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(sendMessage_req_FinalResponseReceived);
            req.SendMessageFailed += new EventHandler<FailedEventArgs>(req_SendMessageFailed);
            req.WaitResponseTimeout += new EventHandler(req_WaitResponseTimeout);
            // Marks the message as an auto-reply; DoAutoReplay on the receiving side checks this
            // header and does not answer it with another auto-reply.
            if (autoReplay)
            {
                req.Message.Headers.Add(new SipcEventHeader("auto-reply"));
            }
            SendSipMessage(req);
            // Counted after SendSipMessage returns; each of the three handlers attached above
            // decrements it in a finally block.
            this.WaitingMessageResponseCount++;
            // Sending is also what registers strangers as chat friends and records the recent
            // buddy; both helpers guard against repeats.
            AddChatFriends();
            this.UpdateRecentBuddies();
        }
        /// <summary>
        /// The flag is set before the update, so a failing update is logged and never retried for
        /// this dialog. Multiparty dialogs set the flag but skip the update.
        /// </summary>
        protected virtual void UpdateRecentBuddies()
        {
            try
            {
                if (_hasAddRecentBuddys)
                {
                    return;
                }
                _hasAddRecentBuddys = true;
                if (!this.IsMulitiConversation)
                {
                    // One-to-one dialogs take the peer as the first participant.
                    this.Owner.ContactList.UpdateRecentBuddies(this.Participants[0].Contact);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException("更新最近的联系好友失败", ex);
            }
            
        }
        /// <summary>
        /// Transport failure of an "M" request: the message and exception are reported to the UI.
        /// The finally block keeps the outstanding count correct even if reporting throws.
        /// </summary>
        void req_SendMessageFailed(object sender, FailedEventArgs e)
        {
            try
            {
                SipRequest request = sender as SipRequest;
                RaiseSendMessageFailed(new MessageSendFailedEventArgs(request.Context as Message, request, e.FailedException, string.Empty));

                ClientLogger.WriteGeneral("消息发送失败", (request.Context as Message).Content + "\r\n" + e.Explain);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            finally
            {
                this.WaitingMessageResponseCount--;
            }
        }

        /// <summary>
        /// Timeout of an "M" request, reported like a failure but with the timeout text instead of
        /// an exception.
        /// </summary>
        void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            try
            {
                SipRequest request = sender as SipRequest;

                RaiseSendMessageFailed(new MessageSendFailedEventArgs(request.Context as Message, request, null, Resource.StringTable.MsgWaitResponseTimeout));

                ClientLogger.WriteGeneral("消息发送超时,没有响应!", (request.Context as Message).Content);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            finally
            {
                this.WaitingMessageResponseCount--;
            }
        }

        /// <summary>
        /// Adds stranger participants as chat friends. At most 20 new additions per call, and URIs
        /// already added in earlier calls are skipped.
        /// </summary>
        protected void AddChatFriends()
        {
            
            int count=0;
            foreach (ConversationParticipant p in Participants)
            {
                if (p.Contact is Stranger)
                {
                    // The limit is checked when a stranger is met, before the duplicate check, so
                    // once 20 have been added in this call the loop stops at the next stranger,
                    // new or not.
                    if(count>=20)
                        break;
                    if (_hasAddCharFrients == null)
                        _hasAddCharFrients = new List<string>();
                    if (_hasAddCharFrients.Contains(p.Contact.Uri.Raw))
                        continue;
                    count++;    
                    _hasAddCharFrients.Add(p.Contact.Uri.Raw);
                    this.Owner.ContactList.AsyncAddChatFriend(p.Contact.Uri, this.BizOperation);
                    
                }
            }
        }

        /// <summary>
        /// Recovers the originating request as sender and hands off to the overridable
        /// DoSendMessageResponse.
        /// </summary>
        void sendMessage_req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipRequest request = sender as SipRequest;
            
            DoSendMessageResponse(e,request);
        }

        /// <summary>
        /// Handles the final response to an "M". 2xx stamps the server time and id on the message
        /// and saves it. 3xx and above either reroutes on 481 or raises SendMessageFailed. The
        /// finally decrement runs on every path, including the early returns.
        /// </summary>
        protected virtual void DoSendMessageResponse(SipResponseReceivedEventArgs e, SipRequest request)
        {
            try
            {
                Message msg = request.Context as Message;
                if (e.Response.Message.StatusCode < 300)
                {

                    // Codes below 200 return here, with no save and no failure event.
                    if (e.Response.Message.StatusCode < 200)
                    {
                        return;
                    }

                    SipResponse response = e.Response;
                    // The server Date header replaces the message time only if it parses;
                    // otherwise the message keeps its existing Time.
                    if (response.Message.DateHeader != null)
                    {
                        DateTime now = DateTime.Now;
                        try
                        {
                            if (DateTime.TryParse(response.Message.DateHeader.Value, out now))
                                msg.Time = now;
                        }
                        catch { }
                    }
                    if (response.Message.MessageIDHeader != null)
                    {
                        msg.MessageId = response.Message.MessageIDHeader.Value;
                    }
                    // Saved only after a 2xx, so history holds messages the server accepted.
                    msg.SaveMessage();
                }
                else
                {
                    // On 481 in a one-to-one dialog that is not a PersonalGroupDialog and has a
                    // peer, the text is resent through the conversation opened for that peer. This
                    // dialog then closes without sending "B", and returns before any failure
                    // event.
                    if (e.Response.Message.StatusCode == 481 && !this.IsMulitiConversation
                        && !(this is PersonalGroupDialog)
                        && this.Participants.Count > 0)
                    {
                        Conversation conv = this.Owner.ConversationManager.OpenConversation(this.Participants[0].Contact);
                        conv.CurrentDialog.AsyncSendIm((request.Context as Message).Content);
                        this.Close(false);
                        return;
                    }
                    // Other error codes are translated by ConversationManager, with multiparty
                    // taken into account, and reported with the original message so the UI can
                    // show which one failed.
                    string errorMessage = ConversationManager.GetSendMessageErrorDes(e, this.IsMulitiConversation);
                    RaiseSendMessageFailed(new MessageSendFailedEventArgs(request.Context as Message, request, null, errorMessage));
                    ClientLogger.WriteGeneral(string.Format("消息发送失败:{0} {1} 【{2}】", e.Response.Message.StatusCode.ToString(),e.Response.Message.ReasonPhrase,(request.Context as Message).Content));
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            finally
            {
                this.WaitingMessageResponseCount--;
            }
        }

        /// <summary>
        /// Ends an established dialog with a "B" request on the same call id; called only from
        /// Close(true) when Status is Invited.
        /// </summary>
        private void AsyncSendBye()
        {
            SipRequest req = InnerCreateSipRequest("B", this.CallId, NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(req);
        }

        private void AsyncSendCancel()
        {
        }

        /// <summary>
        /// Replies with the default response that CreateSipResponse builds for the request.
        /// </summary>
        protected void AsyncSendResponse(SipRequest req)
        {
            SipResponse response = CreateSipResponse(req);
            SendSipMessage(response);
        }

        /// <summary>
        /// Sends a response with an explicit code and reason; DoReceiveSaveHistoryOption uses it to
        /// answer 202 Accepted.
        /// </summary>
        private void AsyncSendResponse(int statusCode, string reasonPhrase, SipRequest req)
        {
            SipResponse response = new SipResponse(statusCode, reasonPhrase, req);
            response.Message.AddHeader(new SipcFromHeader(Owner.Uri.Raw));
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(response);
        }

        #region AsyncInviteParticipants(IEnumerable<Contact> contacts)
        /// <summary>
        /// One-to-one dialogs cannot add people directly and are upgraded instead. Multiparty
        /// dialogs send one "S" request per contact, each asking the group at To to add that
        /// participant.
        /// </summary>
        public void AsyncInviteParticipants(List<Contact> contacts)
        {
            if (!IsMulitiConversation)
            {
                AsyncUpgradeConversation(contacts);
                return;
            }
            foreach (Contact contact in contacts)
            {
                // Each contact gets its own request and CSeq, so one rejection does not affect the
                // others.
                SipRequest req = InnerCreateSipRequest("S", CallId, NextCSeq);
                req.Message.AddHeader(new SipcToHeader(To));
                req.Message.AddHeader(new SipcEventHeader("AddParticipant"));
                StringWriter sw = new StringWriter();
                XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
                                                                     {
                                                                         //<temporary-group uri="tel:5087" > 
                                                                         //  <participant uri="tel:111" /> 
                                                                         //</temporary-group>
                                                                         writer.WriteStartElement("temporary-group");
                                                                         writer.WriteAttributeString("uri", To);
                                                                         writer.WriteStartElement("participant");
                                                                         writer.WriteAttributeString("uri", contact.Uri.Raw);
                                                                         writer.WriteEndElement();
                                                                         writer.WriteEndElement();
                                                                     });
                req.Message.Body = sw.ToString();

                req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
                                                 {
                                                     SipResponse response = e.Response;
                                                     // 520 is surfaced as the participant-limit error and
                                                     // nothing is added.
                                                     if (response.Message.StatusCode == 520)
                                                     {
                                                         this.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(Resource.StringTable.Conversation.MsgLimitExceeded),
                                                                                            this.BizOperation);
                                                         return;
                                                     }
                                                     if (response.Message.StatusCode == 200)
                                                     {
                                                         string body = e.Response.Message.Body;
                                                         XmlDocument doc = new XmlDocument();
                                                         // Clearing the resolver stops XmlDocument from
                                                         // fetching external DTDs or entities while parsing
                                                         // the response body.
                                                         doc.XmlResolver = null;
                                                         doc.LoadXml(body);
                                                         // The path is relative to the document, so it
                                                         // matches only when the root element itself is
                                                         // participant; the participant is added locally from
                                                         // its uri attribute.
                                                         XmlNode node = doc.SelectSingleNode("participant");
                                                         if (node != null)
                                                         {
                                                             Contact c = this.Owner.ContactList.FindOrCreateContact(node.Attributes["uri"].Value, this.BizOperation);
                                                             InnerAddParticipants(c);
                                                         }
                                                     }
                    
                                                 };
                ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                SendSipMessage(req);
            }

        }
        #endregion

        #region AsyncUpgradeConversation(List<Contact> contacts)
        /// <summary>
        /// 普通会话升级为多方会话
        /// </summary>
        /// <param name="contacts"></param>
        private void AsyncUpgradeConversation(List<Contact> contacts)
        {
            // Empty lists do nothing. An inviter creates the temporary group itself through the
            // conversation. An invitee sends the list to the other side, whose DoReceiveReferInfo
            // calls AsyncInviteParticipants and so reaches this method with IsBeInvite false.
            if (contacts.Count == 0)
                return;
            if (!IsBeInvite)
            {
                // The current peer is appended to the caller's own list object so the new group
                // also contains them; callers see the list grow.
                if (Participants.Count > 0 && !contacts.Contains(this.Participants[0].Contact))
                    contacts.Add(Participants[0].Contact);
                this.CurrentConversation.AsyncCreateTemporaryGroup(contacts);
                return;
            }
            AsyncReferUpgradeConversation(contacts);
        }
        /// <summary>
        /// Sends an "IN" whose upgrade-session body lists the requested participant URIs; the other
        /// side handles it in DoReceiveReferInfo.
        /// </summary>
        private void AsyncReferUpgradeConversation(List<Contact> contacts)
        {
            //<?xml version="1.0" encoding="utf-8"?>
            //<args>
            //  <upgrade-session type="new-temporary-group">
            //    <participants>
            //      <participant uri="tel:8912" /> 
            //      <participant uri="tel:8913" /> 
            //    </participants>
            //  </upgrade-session>
            //</args>
            
            SipRequest req = InnerCreateSipRequest("IN", this.CallId, NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            StringWriter sw = new StringWriter();

            // The delegate writes the participants element with one participant child per contact,
            // and the helper is given "upgrade-session" as the enclosing element.
            XmlHelper.CreateXmlWriterForSipMessage(sw, null, delegate(XmlWriter writer, object context)
                                                         {
                                                             writer.WriteStartElement("participants");
                                                             foreach(Contact c in contacts)
                                                             {
                                                                 writer.WriteStartElement("participant");
                                                                 writer.WriteAttributeString("uri", c.Uri.Raw);
                                                                 writer.WriteEndElement();
                                                             }
                                                             writer.WriteEndElement();
                                                         }, 
                                                         "upgrade-session");
            req.FinalResponseReceived += (sender, e) =>
                                             {
                                                 SipResponse response = e.Response;
                                             };
            req.Message.Body = sw.ToString();
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(req);
        }

        #endregion

        #region public virtual Message AsyncSendIm(String content)
        /// <summary>
        /// Returns the message object at once, whether it was sent or queued behind a pending
        /// invite.
        /// </summary>
        public virtual Message AsyncSendIm(string content)
        {
            Message msg = GetSendMessage(content);
            InnerSendIm(msg);
            return msg;
        }
        #endregion

        /// <summary>
        /// Builds an outgoing IM with this user's display name and raw URI as sender; also used for
        /// auto-replies.
        /// </summary>
        internal Message GetSendMessage(string content)
        {
            Message msg = new IMMessage(this, content, MyDisplayName, Owner.Uri.Raw, false);
            msg.FromSid = Owner.Uri.Sid.ToString();
            return msg;
        }

        #region private void InnerSendIm(Message msg)
        /// <summary>
        /// While Inviting, messages wait in _temporaryMessages; in any other status, including
        /// None, they are sent immediately.
        /// </summary>
        private void InnerSendIm(Message msg)
        {
            if (Status != DialogStatus.Inviting)
            {
                AsyncSendMessage(msg);
            }
            else
            {
                if (_temporaryMessages == null)
                {
                    _temporaryMessages = new List<Message>();
                }
                _temporaryMessages.Add(msg);
            }
        }


        #endregion


        #region public void AsyncSendUserState(String state)
        /// <summary>
        /// Sends an "IN" with an is-composing body carrying the state text; null or empty states
        /// are dropped. AsyncKeepAlive and AsyncSendNudge both use it.
        /// </summary>
        public void AsyncSendUserState(String state)
        {
            if (string.IsNullOrEmpty(state))
                return;

            SipRequest req = InnerCreateSipRequest("IN", CallId, NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipMessage(sw, state,
                                                     delegate(XmlWriter writer, object context)
                                                     {
                                                         writer.WriteElementString("state", context as string);
                                                     },
                                                     "is-composing");
            req.Message.Body = sw.ToString();
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(req);
        }
        #endregion

        /// <summary>
        /// Defaults saveMessage to true.
        /// </summary>
        public Message AsyncSendSms(string content, AsyncBizOperation op)
        {
            return AsyncSendSms(content, true, op);
        }

        #region public Message AsyncSendSms(String content,bool saveMeesage)
        public Message AsyncSendSms(String content,bool saveMessage, AsyncBizOperation op)
        {
            // The returned SMSMessage keeps the content as given, tags included; only the text
            // passed to SMSManager below is stripped.
            Message msg = new SMSMessage(this, content, MyDisplayName, Owner.Uri.Raw, false);
            
            //去掉内容中的标签
            content = TagParser.Create(content, false).Text;
            // Sending goes through SMSManager to To, not through this dialog's call id or CSeq.
            SMSManager.AsyncSendSMS(Owner, To, content, op);
            return msg;
        }
        #endregion

        #region public void SetDisableSaveHistory()
        /// <summary>
        /// Asks the peer to stop saving history; EnableSaveHistory changes only when the 200
        /// arrives.
        /// </summary>
        public void SetDisableSaveHistory()
        {
            AsyncEnableOrDisableSaveHistory("DisableSaveHistory");
        }
        #endregion

        #region public void SetEnableSaveHistory()
        public void SetEnableSaveHistory()
        {
            AsyncEnableOrDisableSaveHistory("SaveHistory");
        }
        #endregion

        #region private void AsyncEnableOrDisableSaveHistory(String method)
        /// <summary>
        /// Sends an "O" request whose Require header names the method, with the method also stored
        /// as the request context. The 200 handler reads the context back to decide which value
        /// EnableSaveHistory takes.
        /// </summary>
        private void AsyncEnableOrDisableSaveHistory(String method)
        {
            // Marked pending before sending. Failure, timeout and a 200 clear it; 201, 202 and 421
            // leave it set until the peer's own answer arrives in DoReceiveSaveHistoryResponse.
            HasSetEnableSaveMessage = true;
            SipRequest req = InnerCreateSipRequest("O", CallId, NextCSeq);
            req.Message.AddHeader(new SipcRequireHeader(method));
            req.Message.AddHeader(new SipcToHeader(To));
            req.Context = method;
            req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                int status = e.Response.Message.StatusCode;
                switch (status)
                {
                    case 200:
                        // Only the two known context strings change EnableSaveHistory; anything
                        // else leaves it untouched.
                        switch ((sender as SipRequest).Context.ToString())
                        {
                            case "SaveHistory":
                                EnableSaveHistory = true;
                                break;
                            case "DisableSaveHistory":
                                EnableSaveHistory = false;
                                break;
                        }
                        HasSetEnableSaveMessage = false;

                        break;
                    case 201: 
                        break;
                    case 202: 
                        break; //202, Accepted //对方设置不保存
                    case 421: 
                        break; //421, You have already turned off or turned on the function//已经设置过了 
                }

            };
            // Send failure and timeout clear only the pending flag; EnableSaveHistory keeps its
            // old value.
            req.SendMessageFailed += (param0, param1) => HasSetEnableSaveMessage = false;
            req.WaitResponseTimeout += (param0, param1) => HasSetEnableSaveMessage = false;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(req);
        }
        #endregion

        #region public void AcceptEnableSaveHistory()
        /// <summary>
        /// Answers a peer's save-history request with a "K" SaveHistory header; the peer's
        /// DoReceiveOptions routes it to DoReceiveSaveHistoryResponse.
        /// </summary>
        public void AcceptEnableSaveHistory()
        {
            AsyncSendAcceptOrRefuseSaveHistory("SaveHistory");
        }
        #endregion

        #region public void RefuseEnableSaveHistory()
        public void RefuseEnableSaveHistory()
        {
            AsyncSendAcceptOrRefuseSaveHistory("DisableSaveHistory");
        }
        #endregion

        #region private void AsyncSendAcceptOrRefuseSaveHistory(String method)
        /// <summary>
        /// Carries the answer in a "K" header rather than Require, which is what routes it to the
        /// peer's response branch instead of its option branch.
        /// </summary>
        private void AsyncSendAcceptOrRefuseSaveHistory(String method)
        {
            SipRequest req = InnerCreateSipRequest("O", CallId, NextCSeq);
            req.Message.AddHeader(new SipcToHeader(To));
            req.Message.AddHeader(new SipcSupportedHeader(method));
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(req);
        }
        #endregion

        #region internal void AsyncKeepAlive()
        /// <summary>
        /// Keep-alive goes out as an is-composing state of "keep-alive".
        /// </summary>
        internal void AsyncKeepAlive()
        {
            AsyncSendUserState("keep-alive");
        }
        #endregion

        #region public void AsyncSendNudge()
        /// <summary>
        /// Nudges are sent only on an Invited dialog with HTML-fragment content; in every other
        /// case the call does nothing. Sending one also registers stranger participants as chat
        /// friends.
        /// </summary>
        public void AsyncSendNudge()
        {
            if (Status!= DialogStatus.Invited)
                return;
            if (this.ContentType == MessageContentType.HtmlFragment)
            {
                AsyncSendUserState("nudge");
                AddChatFriends();
            }
        }
        #endregion

        #region vitual void DoReceiveInite(SipRequest req)
        /// <summary>
        /// Answers an incoming invite. IsBeInvite is set first, and each recognised "K" capability
        /// is adopted and echoed back. Status becomes Invited only when the acknowledgement
        /// arrives; a missing acknowledgement or a send failure sets None.
        /// </summary>
        internal void DoReceiveInite(SipRequest req)
        {
            IsBeInvite=true;
            SipInviteResponse response = new SipInviteResponse(req);
            response.Message.AddHeader(new SipcFromHeader(To));
            foreach (SipcHeader header in req.Message.GetHeaders("K"))
            {
                if (header.Value == "text/html-fragment")
                {
                    // Multiparty dialogs echo HTML support but keep their current ContentType.
                    if(!this.IsMulitiConversation)
                        ContentType = MessageContentType.HtmlFragment;
                    response.Message.AddHeader(new SipcSupportedHeader("text/html-fragment"));
                }
                else if (header.Value == "text/plain")
                {
                    response.Message.AddHeader(new SipcSupportedHeader("text/plain"));
                }
                else if (header.Value == "multiparty")
                {
                    AllowMultiparty = true;
                    response.Message.AddHeader(new SipcSupportedHeader("multiparty"));
                }
                else if (header.Value == "nudge")
                {
                    OtherSupportNudge = true;
                    response.Message.AddHeader(new SipcSupportedHeader("nudge"));
                }
            }
            // The response carries this side's session description, as the invite did on the other
            // path.
            response.Message.Body = GetInviteSDP();
            response.AckReceived += (param0, param1) => this.Status = DialogStatus.Invited;
            response.WaitAckTimeout += (param0, param1) => this.Status = DialogStatus.None;
            response.SendMessageFailed += (param0, param1) => this.Status = DialogStatus.None;
            SendSipMessage(response);
        }
        #endregion

        #region protected virtual void DoReceiveBye(SipRequest req)
        /// <summary>
        /// Acknowledges the "B", records that the peer closed the dialog, and closes without
        /// sending "B" back. Close(false) is never deferred by outstanding message responses.
        /// </summary>
        protected virtual void DoReceiveBye(SipRequest req)
        {
            AsyncSendResponse(req);
            _closeByBye = true;
            Close(false);
        }
        #endregion

        #region private void DoReceiveC(SipRequest req)
        /// <summary>
        /// Acknowledges the "C"; an already Invited dialog stays open, any other status closes
        /// without "B".
        /// </summary>
        private void DoReceiveCancel(SipRequest req)
        {
            AsyncSendResponse(req);
            if (this.Status!= DialogStatus.Invited)
                this.Close(false);
        }
        #endregion

        #region internal virtual void DoReveiveMessageRequest(SipRequest req)
        /// <summary>
        /// Handles an incoming "M". The server response is sent before any filtering, and only
        /// while logged on. Blocked or unresolved senders stop processing after it. The rest runs
        /// in fixed order: show window, raise event, auto-reply, save, chat friend, recent buddy,
        /// SMS copy.
        /// </summary>
        internal virtual void DoReceiveMessage(SipRequest req)
        {
            if (this.Status == DialogStatus.Invited
                && req.Message.CallId.CallId == this.CallId)
            {
                // CSeq ordering is only logged: a lower or equal number is recorded but the
                // message is still processed.
                if (req.Message.CSeq.Number > _lastReceiveCesq)
                    _lastReceiveCesq = req.Message.CSeq.Number;
                else
                    ClientLogger.WriteGeneral("会话中收到消息的Cesq小于之前的Cesq", req.Message.ToString(), 20);
            }
            // When not logged on the request gets no response at all.
            if (Owner.Status != UserAccountStatus.Logon)
                return;
            AsyncSendResponse(req);
            Contact contact = GetMessageContact(req);
            if (contact == null)
                return;
            
            // Dropped after the response was sent, so the sender sees it as delivered.
            if (!CanReceiveContactMessage(contact))
                return;
            Message msg = GetReceiveMsg(req, contact);
            DoFindConversationWindow(contact, msg);
            RaiseMessageReceived(new MessageEventArgs(msg));
            DoAutoReplay(req);
            DoSaveMessage(msg);
            DoAddChatFriend(contact);
            this.UpdateRecentBuddies();
            DoCCToSms(req, contact);
        }

        /// <summary>
        /// Copies a received message to SMS only in one-to-one dialogs, while the user is Away but
        /// not offline and MessageToSMS is enabled. HTML bodies are reduced to text first.
        /// </summary>
        protected virtual void DoCCToSms(SipRequest req, Contact contact)
        {
            try
            {
                if (IsMulitiConversation)
                    return;

                if (this.Owner.Presence.MainPresence != MainPresence.Away)
                    return;
                if (Owner.Presence.IsOffline)
                    return;
                if (!Owner.Configuration.UserSetting.ConversationSetting.MessageToSMS.Value)
                    return;
                string content = req.Message.Body;
                if (req.Message.ContentType.Value == "text/html-fragment")
                {
                    content = TagParser.Create(content, true).Text;
                }
                AsyncCCToSms(contact, content);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// Sends a separate "S" request with a new call id from the connection and the CCToSms
        /// event. It goes through Owner.SendSipMessage rather than this dialog's send path, and
        /// errors are logged, never thrown.
        /// </summary>
        internal void AsyncCCToSms(Contact contact, string content)
        {
            try
            {
                SipRequest req = InnerCreateSipRequest("S", Owner.SipConnection.NextCallId(), NextCSeq);
                req.Message.AddHeader(new SipcEventHeader("CCToSms"));
                StringWriter sw = new StringWriter();
                XmlHelper.CreateXmlWriterForSipMessage(
                    sw,
                    null,
                    delegate(XmlWriter writer, object context)
                        {
                            writer.WriteStartElement("from");
                            writer.WriteAttributeString("sid", contact.Uri.Sid.ToString());
                            // The mobile-no attribute is written only when the contact's personal
                            // info has a number and the URI's MobileNo is not "0".
                            if (!String.IsNullOrEmpty(contact.PersonalInfo.MobileNo)&&contact.Uri.MobileNo!="0")
                            {
                                writer.WriteAttributeString("mobile-no", contact.PersonalInfo.MobileNo);
                            }
                            writer.WriteAttributeString("nickname", contact.DisplayName);
                            writer.WriteEndElement();

                            writer.WriteStartElement("msg");
                            // is-cat-sms is "1" when the long-SMS setting is enabled and "0"
                            // otherwise.
                            writer.WriteAttributeString("is-cat-sms", Owner.Configuration.UserSetting.LongSmsSetting == LongSMSSetting.Enable ? "1" : "0");
                            writer.WriteString(content);
                            writer.WriteEndElement();
                        },
                    "args");
                req.Message.Body = sw.ToString();
                sw.Dispose();
                ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                Owner.SendSipMessage(req);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// Turns an incoming "M" into an IMMessage from the contact. HTML-fragment bodies pass
        /// through untouched. Other bodies are adjusted and run through StringHelper.EncodString,
        /// and Date and message-id headers are applied when present.
        /// </summary>
        private Message GetReceiveMsg(SipRequest req, Contact contact)
        {
            string content = req.Message.Body;
            if (req.Message.ContentType == null || req.Message.ContentType.Value != "text/html-fragment")
            {
                // For Galrotro contacts, ":>" and ":->" become ":D" before encoding.
                if (contact.Type == ContactType.Galrotro)
                {
                    content = content.Replace(":>", ":D").Replace(":->", ":D");
                }
                // Tags are stripped only when the content-type header is missing and the sender's
                // client type is PC; an explicit "text/plain" keeps its text as sent.
                if (req.Message.ContentType == null && contact.Presence.ClientTypeType == ClientType.PC)
                { 
                    //如果是桌面版的消息才去掉标签
                    content = TagParser.Create(content, true).Text;
                }
                content = StringHelper.EncodString(content);
            }
            Message msg = new IMMessage(this, content, contact.DisplayName, contact.Uri.Raw, true);
            msg.FromSid = contact.Uri.Sid.ToString();
            if (req.Message.DateHeader != null)
            {
                DateTime now = DateTime.Now;
                try
                {
                    if (DateTime.TryParse(req.Message.DateHeader.Value, out now))
                        msg.Time = now;
                }
                catch { }
            }
            if (req.Message.MessageIDHeader != null)
            {
                msg.MessageId = req.Message.MessageIDHeader.Value;
            }
            return msg;
        }

        protected virtual void DoSaveMessage(Message msg)
        {
            msg.SaveMessage();
        }

        /// <summary>
        /// Blocked contacts are ignored only when the dialog has at most one participant; in a
        /// multiparty dialog their messages still come through.
        /// </summary>
        protected virtual bool CanReceiveContactMessage(Contact contact)
        {
            if (this.Participants.Count <= 1 && contact.IsBlocked)
                return false;
            return true;
        }

        /// <summary>
        /// With no window yet, asks ConversationManager to find or create one, passing a preview.
        /// The format keeps a literal "{0}" for the receiver to fill. Example: content "hi" becomes
        /// "{0}:\r\nhi" before TagParser.
        /// </summary>
        protected virtual void DoFindConversationWindow(Contact contact, Message msg)
        {
            if (!this.CurrentConversation.OwnerFormCreated)
            {
                Owner.ConversationManager.RaiseFindConversationForm(_conv, contact, TagParser.Create(string.Format("{0}:\r\n{1}", "{0}", msg.Content), false).Text);
                // An incoming message cancels a pending deferred close, so the dialog stays open
                // for the newly shown window.
                if (_waitingClose)
                {
                    _waitingClose = false;
                }
            }
        }

        /// <summary>
        /// Only contacts of the Stranger type are added; there is no repeat tracking here, unlike
        /// AddChatFriends.
        /// </summary>
        protected virtual void DoAddChatFriend(Contact contact)
        {
            if(contact is Stranger)
            {
                Owner.ContactList.AsyncAddChatFriend(contact.Uri, this.BizOperation);
            }
        }

        /// <summary>
        /// Replies automatically when the user is Away, auto-reply is enabled and the incoming
        /// message is not itself an auto-reply. This stops two away clients from answering each
        /// other endlessly.
        /// </summary>
        protected virtual void DoAutoReplay(SipRequest req)
        {
            bool autoReplyMessage = false;
            if (req.Message.Event != null && req.Message.Event.Value == "auto-reply")
                autoReplyMessage = true;
            if (Owner.Presence.MainPresence == MainPresence.Away
                && (bool)Owner.Configuration.UserSetting.ConversationSetting.AutoReplyEnabled
                && !autoReplyMessage)
            {
                string[] replies = Owner.Configuration.UserSetting.AutoReplies;

                // The configured index must be within the replies array; an out-of-range index
                // sends nothing.
                int index = (int)Owner.Configuration.UserSetting.ConversationSetting.AutoReplyIndex;
                if (replies.Length > index)
                {
                    Message autoReplyMsg = GetSendMessage(replies[index]);
                    AsyncSendMessage(autoReplyMsg, true);
                    // The auto-reply is also raised locally so it appears in this user's window
                    // alongside the received message.
                    RaiseMessageReceived(new MessageEventArgs(autoReplyMsg));
                }
            }

        }
        #endregion

        #region private void DoReceiveN(SipRequest req)
        /// <summary>
        /// Acknowledges the "N" before processing its event.
        /// </summary>
        private void DoReceiveNotify(SipRequest req)
        {
            AsyncSendResponse(req);
            DoReceiveBeNotify(req); 
        }
        #endregion


        #region private void DoReceiveBeN(SipRequest req)
        /// <summary>
        /// Only the "group" event, compared lowercased, is acted on; requests without an Event
        /// header or with other events are ignored.
        /// </summary>
        private void DoReceiveBeNotify(SipRequest req)
        {
            if (req.Message.Event != null)
            {
                switch (req.Message.Event.Value.ToLower())
                {
                    case "group": DoReceiveTempGroupNotify(req);break;
                    default: break;
                }
            }
        }
        #endregion

        /// <summary>
        /// 监听其他Dialog 的Notify消息
        /// </summary>
        private void Owner_SipNotifyReceived(object sender, SipRequestReceivedEventArgs e)
        {
            // Uses the same filter as Owner_SipRequestReceived: the call id must match, and From
            // and To, when present, must be either the peer URI or this user's own URI.
            if (e.Request.Message.CallId.CallId != this.CallId)
                return;
            if (e.Request.Message.From != null &&
                e.Request.Message.From.Value != this.To &&
                e.Request.Message.From.Value != Owner.Uri.Raw)
                return;

            if (e.Request.Message.To != null &&
               e.Request.Message.To.Value != this.To &&
               e.Request.Message.To.Value != Owner.Uri.Raw)
                return;
            if (e.Request.Message.Event != null)
            {
                switch (e.Request.Message.Event.Value.ToLower())
                {
                    case "group": DoReceiveTempGroupNotify(e.Request); break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Applies membership changes: each child of the root carries a type attribute, and each
        /// grandchild names a contact in its first attribute. "UserEntered" adds the contact as a
        /// participant; any other type removes it.
        /// </summary>
        private void DoReceiveTempGroupNotify(SipRequest req)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(req.Message.Body);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    string sid = child.Attributes[0].Value;
                    // Looked up with a fresh AsyncBizOperation rather than the dialog's, so lookup
                    // errors are not tied to this conversation's operation.
                    Contact c = Owner.ContactList.FindOrCreateContact(sid, new AsyncBizOperation());
                    if (c != null)
                    {
                        if (node.Attributes["type"].Value == "UserEntered")
                            InnerAddParticipants(c);
                        else
                            Participants.Remove(c);
                    }
                }
            }
        }

        #region private void DoReceiveInfo(SipRequest req)
        /// <summary>
        /// Handles an "IN" by its root element name. The sender is the peer, or in multiparty the
        /// Source header, whose absence throws. Errors are logged, and the finally block always
        /// sends the response, even for unparsable bodies.
        /// </summary>
        private void DoReceiveInfo(SipRequest req)
        {
            //<?xml version="1.0" encoding="utf-8"?>
            //<args>
            //    <is-composing>
            //        <state>nudge</state>
            //    </is-composing>
            //</args>
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(req.Message.Body);
                string from = To;
                if (IsMulitiConversation)
                {
                    if (req.Message.SourceHeader == null)
                        throw new ArgumentNullException("Multi. Conversation Need SourceHeader");
                    from = req.Message.SourceHeader.Value;
                }
                Contact contact = Owner.ContactList.FindOrCreateContact(from, BizOperation);
                // Root names other than the four listed are acknowledged and otherwise ignored.
                switch (doc.DocumentElement.Name)
                {
                    case "is-composing": DoReceiveStateInfo(doc, contact); break;
                    case "upgrade-session": DoReceiveReferInfo(doc, contact); break;
                    case "action": DoReceiveActionInfo(doc, contact); break;
                    case "share-content": DoReceiveShareContentInfo(doc, contact); break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            finally
            {
                AsyncSendResponse(req);
            }
        }

        /// <summary>
        /// An action root is handled only when its type attribute is "share-content"; other types
        /// do nothing.
        /// </summary>
        private void DoReceiveActionInfo(XmlDocument doc, Contact contact)
        {
            switch (doc.DocumentElement.Attributes["type"].Value)
            {
                case "share-content": DoReceiveShareContent(doc, contact); break;
            }
        }

        /// <summary>
        /// Reads url and optional id from the first child element, then acts on the root's action
        /// attribute. "cancel" cancels the matching share, and "accept" resumes it from
        /// completesize, which is 0 when absent.
        /// </summary>
        private void DoReceiveShareContentInfo(XmlDocument doc, Contact contact)
        {
            String url = doc.DocumentElement.FirstChild.Attributes["url"].Value;
            string Id = string.Empty;
            if (doc.DocumentElement.FirstChild.Attributes["id"] != null)
                Id = doc.DocumentElement.FirstChild.Attributes["id"].Value;
            switch (doc.DocumentElement.Attributes["action"].Value)
            {
                case "cancel":
                    DoReceiveShareContentCancelInfo(url, Id);
                    break;
                case "accept":
                    long complete = 0;
                    if (doc.DocumentElement.FirstChild.Attributes["completesize"] != null)
                    {
                        // Int64.Parse throws on a malformed size; DoReceiveInfo's catch logs it
                        // and no resume happens.
                        complete = Int64.Parse(doc.DocumentElement.FirstChild.Attributes["completesize"].Value);
                    }
                    DoReceiveShareContentAcceptInfo(url,Id,complete);
                    break;
            }
        }

        /// <summary>
        /// A non-empty url takes precedence over the id for the lookup; with neither, nothing is
        /// cancelled.
        /// </summary>
        private void DoReceiveShareContentCancelInfo(string url, string id)
        {
            ShareContent sc = null;
            if(!string.IsNullOrEmpty(url))
                sc = FindShareContentByUrl(url);
            else if(!string.IsNullOrEmpty(id))
                sc = FindShareContentByID(id);
            if (sc != null)
                sc.CancelShareContent();
        }

        /// <summary>
        /// Only upload shares are resumed; a match of another ShareContent type is treated as not
        /// found.
        /// </summary>
        private void DoReceiveShareContentAcceptInfo(string url, string id, long complete)
        {
            UploadShareContent sc = null;
            if (!string.IsNullOrEmpty(url))
                sc = FindShareContentByUrl(url) as UploadShareContent;
            else if (!string.IsNullOrEmpty(id))
                sc = FindShareContentByID(id) as UploadShareContent;
            if (sc != null)
            {
                // P2P transfers always take the reported size, even 0, before starting P2P.
                if (sc.Transmittype == ShareContentTransmitType.P2P)
                {
                    sc.LastTimeCompleteSize = complete;
                    sc.AsyncStartP2P();
                }
                else
                {
                    // Relay transfers keep their own recorded progress when the peer reports 0.
                    if(complete!=0)
                        sc.LastTimeCompleteSize = complete;
                    sc.ResumeRelayUpload();
                }
            }
        }

        /// <summary>
        /// Another party asked this side to upgrade: the URIs from the first child's children are
        /// passed to AsyncInviteParticipants, which on a one-to-one dialog creates the temporary
        /// group. Already multiparty dialogs ignore the request.
        /// </summary>
        private void DoReceiveReferInfo(XmlDocument doc, Contact contact)
        {
            if (IsMulitiConversation) return;
            XmlNodeList nodes = doc.DocumentElement.ChildNodes[0].ChildNodes;
            if (nodes.Count > 0)
            {
                List<Contact> cs = new List<Contact>();
                for (int i = 0; i < nodes.Count; i++)
                {
                    Contact c = Owner.ContactList.FindOrCreateContact(nodes[i].Attributes[0].Value, BizOperation);
                    cs.Add(c);
                }
                AsyncInviteParticipants(cs);
            }
        }

        
        /// <summary>
        /// Searches for a state element anywhere in the body. Empty or missing states are ignored,
        /// and only "nudge", compared lowercased, triggers anything.
        /// </summary>
        private void DoReceiveStateInfo(XmlDocument doc, Contact contact)
        {
            try
            {
                if (contact == null)
                    return;
                XmlNode stateNode = doc.SelectSingleNode("//state");
                if (stateNode == null)
                    return;
                string stand = stateNode.InnerText.ToLower();
                if (string.IsNullOrEmpty(stand))
                    return;
                switch (stand)
                {
                    case "nudge":
                        DoReciveNodgeInfo(contact); break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            
        }


        /// <summary>
        /// Brings up the conversation window with a nudge notice if none exists, raises
        /// ReceiveNudgeRequest, and registers a stranger sender as a chat friend.
        /// </summary>
        private void DoReciveNodgeInfo(Contact contact)
        {
            try
            {
                if (!this.CurrentConversation.OwnerFormCreated)
                    Owner.ConversationManager.RaiseFindConversationForm(_conv, contact, string.Format(Resource.StringTable.Conversation.MsgNudgeReceive, contact.DisplayName));
                RaiseReceiveNudgeRequest(new ParticipantEventArgs(new ConversationParticipant(contact, this)));
                DoAddChatFriend(contact);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
            
        }

        #endregion
        /// <summary>
        /// An "O" request is handled in three stages, each ending the method when it matches. "K"
        /// share-content or save-history values come first. Then "K" content-type capabilities,
        /// then "RQ" save-history requirements. Anything else gets 420 "Bad Extension".
        /// </summary>
        private void DoReceiveOptions(SipRequest req)
        {
            // The first matching "K" value wins and returns at once, so later headers are not
            // examined.
            foreach (SipcHeader header in req.Message.GetHeaders("K"))
            {
                switch (header.Value)
                {
                    case "ShareContent":
                        DoReceiveShareContentOption(req);
                        return;
                    case "SaveHistory":
                    case "DisableSaveHistory":
                        DoReceiveSaveHistoryResponse(req);
                        return;
                }
            }
            // Content-type negotiation: if both types are offered, HtmlFragment is chosen and both
            // are echoed back. With plain text alone, ContentType becomes TextPlain and only
            // "text/plain" is echoed.
            bool supportHtml = false;
            bool supportText = false;
            foreach (SipcHeader header in req.Message.GetHeaders("K"))
            {
                switch (header.Value)
                {
                    case "text/html-fragment":
                        supportHtml = true;
                        break;
                    case "text/plain":
                        supportText = true;
                        break;
                }
            }
            if (supportHtml || supportText)
            {
                SipResponse response = CreateSipResponse(req);
                if (supportHtml)
                {
                    ContentType = MessageContentType.HtmlFragment;
                    response.Message.AddHeader(new SipcSupportedHeader("text/html-fragment"));
                }
                else
                {
                    ContentType = MessageContentType.TextPlain;
                }
                if (supportText)
                    response.Message.AddHeader(new SipcSupportedHeader("text/plain"));
                SendSipMessage(response);
                return;
            }
            
            // A Require of SaveHistory or DisableSaveHistory is a peer asking this side to change
            // saving, unlike the "K" form handled above, which is a peer answering.
            foreach (SipcHeader header in req.Message.GetHeaders("RQ"))
            {
                switch (header.Value)
                {
                    case "SaveHistory":
                    case "DisableSaveHistory":
                       DoReceiveSaveHistoryOption(req);
                        return;
                }
            }
            SipResponse ExtensionResponse=Owner.CreateSipResponse(req,420,"Bad Extension");
            SendSipMessage(ExtensionResponse);
            
            
        }
        private void DoReceiveSupportHtmlRequire(SipRequest req)
        {
            this.ContentType = MessageContentType.HtmlFragment;
            SipResponse response = CreateSipResponse(req);
            response.Message.AddHeader(new SipcSupportedHeader("text/html-fragment"));
            SendSipMessage(response);
        }
        #region private void DoReceiveSaveHistoryResponse(SipRequest req)
        /// <summary>
        /// The peer's answer to this side's save-history request. It clears the pending flag and
        /// sets EnableSaveHistory. On refusal it also shows a notice naming the contact, which is
        /// not saved or sent.
        /// </summary>
        private void DoReceiveSaveHistoryResponse(SipRequest req)
        {
            Contact contact = GetMessageContact(req);
            if (contact == null)
                return;
            HasSetEnableSaveMessage = false;
            if (req.Message.SupportedHeader.Value == "DisableSaveHistory")
            {
                EnableSaveHistory = false;
                string tip = string.Format(Resource.StringTable.Conversation.MsgContactStopSaveMessage, contact.DisplayName);
                Message msg = new EnableSaveHistoryMessage(this, tip);
                RaiseMessageReceived(new MessageEventArgs(msg));
            }
            else if (req.Message.SupportedHeader.Value == "SaveHistory")
            {
                EnableSaveHistory = true;
            }
        }
        #endregion

        #region private void DoReceiveSaveHistoryOption(SipRequest req)
        /// <summary>
        /// The peer asks to change saving. A disable is applied immediately and confirmed with a
        /// "K" DisableSaveHistory. An enable is answered 202 in one-to-one dialogs and raised to
        /// the UI, whose choice goes back through AcceptEnableSaveHistory or
        /// RefuseEnableSaveHistory. In multiparty no response is sent here.
        /// </summary>
        private void DoReceiveSaveHistoryOption(SipRequest req)
        {

            Contact contact = GetMessageContact(req);
            if (contact == null)
                return;

            if (req.Message.RequireHeader.Value == "DisableSaveHistory")
            {
                SipResponse response = CreateSipResponse(req);
                response.Message.Headers.Add(new SipcSupportedHeader("DisableSaveHistory"));
                EnableSaveHistory = false;
                SendSipMessage(response);
            }
            else if (req.Message.RequireHeader.Value == "SaveHistory")
            {
                if (!IsMulitiConversation)
                    AsyncSendResponse(202, "Accepted", req);
                RaiseEnableSaveHistoryByContact(new EnableSaveMessageEventArgs(contact));
            }
        }
        #endregion

        #region internal ShareContent.OtherSideOption ParserEndPoints(string body)
        /// <summary>
        /// Parses a share-content option body into the peer's settings: id, supported modes,
        /// maximum size and network endpoints. Any parse error is logged and yields null, which
        /// WriteDownloadOptionXmlContent accepts.
        /// </summary>
        internal ShareContent.OtherSideOption ParserEndPoints(string body)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.LoadXml(body);
                XmlNode contentNode = xdoc.DocumentElement;
                XmlNode caps = contentNode.SelectSingleNode("caps");
                XmlNode client = contentNode.SelectSingleNode("client");
                ShareContent.OtherSideOption so = new ShareContent.OtherSideOption();

                if (contentNode.Attributes["id"] != null)
                {
                    so.Id = contentNode.Attributes["id"].Value;
                }

                if (caps != null)
                {
                    //<caps modes="tcpclient tcpserver udpclient udpserver relay" max-size="2097152000"/>
                    so.Modes = caps.Attributes["modes"].Value; //tcpclient tcpserver udpclient udpserver relay
                    try
                    {
                        // max-size is given in K and converted to bytes with checked arithmetic.
                        // Example: "2048" gives 2097152. "2097152000" overflows Int32 when
                        // multiplied, and the catch below sets Int32.MaxValue.
                        so.MaxSize = checked(int.Parse(caps.Attributes["max-size"].Value) * 1024);
                    }
                    // 在client上是K为单位的int32,最大到2M
                    // 为了兼容，用字符串读出
                    catch (OverflowException)
                    {
                        so.MaxSize = Int32.MaxValue;
                    }
                }

                if (client != null)
                {
                    //<client outer-ip="203.0.113.10:33039" inner-ip="192.168.1.121:33039" port="33039"/>

                    string outerIp = XmlHelper.ReadXmlAttributeString(client, "outer-ip");
                    string innerIp = XmlHelper.ReadXmlAttributeString(client, "inner-ip");
                    so.Port = XmlHelper.ReadXmlAttributeString(client, "port");
                    Core.P2P.ICE.AllEndPoints point = new Core.P2P.ICE.AllEndPoints();
                    // outer-ip is read as "host:port" and used only when it contains a colon;
                    // otherwise OuterEndPoint is left unset.
                    if (outerIp.IndexOf(":") > -1)
                    {
                        point.OuterEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(outerIp.Split(':')[0]), Convert.ToInt32(outerIp.Split(':')[1]));
                    }
                    // Inner addresses are parsed only when the attribute contains at least one
                    // ';'. Each non-blank piece holding a ':' becomes an endpoint.
                    // WriteDownloadOptionXmlContent ends every entry with ';', so a single address
                    // still passes this test.
                    if (innerIp.IndexOf(";") > -1)
                    {
                        string[] ips = innerIp.Split(';');
                        point.InnerEndPoints = new List<System.Net.IPEndPoint>();
                        foreach (string ip in ips)
                        {
                            if (!string.IsNullOrEmpty(ip.Trim()) && ip.IndexOf(":") > -1)
                            {
                                point.InnerEndPoints.Add(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip.Split(':')[0]), Convert.ToInt32(ip.Split(':')[1])));
                            }
                        }
                    }

                    so.EndPorints=point;
                }
                return so;
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Replies to a share-content option with this side's download capabilities. The parsed
        /// peer option, possibly null, becomes the writer context, and a download entry may be
        /// registered as a side effect.
        /// </summary>
        private void DoReceiveShareContentOption(SipRequest req)
        {
            SipResponse response = CreateSipResponse(req);
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipMessage(sw, 
                ParserEndPoints(req.Message.Body), 
                new WriteXmlContentDelegate(WriteDownloadOptionXmlContent), 
                "share-content");
            response.Message.Body = sw.ToString();
            
            SendSipMessage(response);
        }

 
        private static void ProcessTcpOption(ShareContent.OtherSideOption option, Core.P2P.ICE.P2PSessionFinder finder)
        {
            int port;
            if(!int.TryParse(option.Port,out port) || port <=0 )
                return;
            if(option.EndPorints == null)
                return;
            if (option.EndPorints.InnerEndPoints != null)
            {
                foreach (System.Net.IPEndPoint item in option.EndPorints.InnerEndPoints)
                {
                    finder.RemotePeer.CandidateTcpEndPoints.Add(
                        new System.Net.IPEndPoint(
                            item.Address,
                            port));
                }
            }
            if(option.EndPorints.OuterEndPoint.Address == null)
                return;
            finder.RemotePeer.CandidateTcpEndPoints.Add(
                new System.Net.IPEndPoint(
                    option.EndPorints.OuterEndPoint.Address, 
                    port));
        }

        /// <summary>
        /// Writes the share-content reply. With a peer option, P2P is chosen when both sides allow
        /// it, otherwise relay when both allow it, otherwise no download is registered. The id,
        /// caps and client elements are then written. Without an option, only caps and an empty
        /// client element appear.
        /// </summary>
        private void WriteDownloadOptionXmlContent(XmlWriter writer, object context)
        {
            ShareContent.OtherSideOption option = context as ShareContent.OtherSideOption;

            Core.P2P.ICE.AllEndPoints point = null;
            DownLoadShareContent dsc = null;
            if(option !=null)
            {
                ShareContentType type = Configuration.FixedClientSetting.ShareContentType;
                // 如果允许P2P传输并且支持P2P协议
                if (option.SupportP2PV2 && (type & ShareContentType.P2P) != 0)
                {
                    // P2P setup targets the first participant and needs local endpoints; when
                    // GetLocalEndpoints returns null, nothing is registered and the client element
                    // is written empty.
                    Core.P2P.ICE.P2PSessionFinder finder = new Core.P2P.ICE.P2PSessionFinder(Participants[0].Contact.Uri.Sid, false);
                    point = finder.GetLocalEndpoints();
                    if (point != null)
                    {
                        dsc = new DownLoadShareContent(this, Participants[0].Contact, option.Id, finder, point, option, finder.RemotePeer);
                        ShareContents.Add(dsc, false);
                    }
                    // else: 端口绑定失败，不通告 
                }
                // 如果允许Realy传输并且支持Relay协议
                else if (option.SupportRelayV2 && (type & ShareContentType.RelayAndBlock) != 0)
                {
                    // The relay download needs only the peer option, not a finder or endpoints.
                    dsc = new DownLoadShareContent(this, Participants[0].Contact, option.Id, option);
                    ShareContents.Add(dsc, false);
                }
                // else: 没有找到支持的传输协议
                writer.WriteAttributeString("id", option.Id);
            }
            writer.WriteStartElement("caps");
            // modes is filled only when DynamicGifCtlRegistered is true; otherwise an empty modes
            // string is sent.
            if (EnvHelper.DynamicGifCtlRegistered)
                writer.WriteAttributeString("modes", ConversationManager.GetShareContentOptionString());
            else
                writer.WriteAttributeString("modes", "");
            // The relay limit is sent in K, the inverse of the *1024 in ParserEndPoints. Example:
            // 2097152 bytes is sent as "2048".
            writer.WriteAttributeString("max-size", (this.Owner.Configuration.SystemSetting.FileShareSetting.MaxRelaySize / 1024).ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("client");
            StringBuilder sb = new StringBuilder();
            if (point != null)
            {
                // Each inner endpoint is followed by ';'. Example: two endpoints give "A:1;B:2;",
                // and even one gives "A:1;", which satisfies the receiver's ';' test.
                foreach (System.Net.IPEndPoint item in point.InnerEndPoints)
                {
                    sb.Append(EndPointToString(item) + ";");
                }
            }
            writer.WriteAttributeString("outer-ip", point == null ? "" : EndPointToString(point.OuterEndPoint));
            writer.WriteAttributeString("inner-ip", point == null ? "" : sb.ToString());
            // The port written is the one from the peer's option, or "0" when there are no local
            // endpoints or the peer sent no port.
            writer.WriteAttributeString("port", point == null ? "0" : string.IsNullOrEmpty(option.Port) ? "0" : option.Port);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Formats as "address:port"; a null endpoint or any formatting exception yields an empty
        /// string.
        /// </summary>
        internal string EndPointToString(System.Net.IPEndPoint point)
        {
            try
            {
                if (point == null)
                    return String.Empty;
                return point.Address + ":" + point.Port;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Handles a share-content offer. Type and session come from child 0, file data from child
        /// 1 and an optional preview from child 2. Files with forbidden extensions are cancelled
        /// and dropped. An existing download with the same id is updated; otherwise a new one is
        /// added, and either way a history entry is saved.
        /// </summary>
        private void DoReceiveShareContent(XmlDocument doc, Contact contact)
        {
            /*
             <?xml version="1.0" encoding="utf-8"?>
                <args>
                  <action type="share-content">
                    <captcha session-id="15250443" type="relay" /> 
                    <file size="87371" url="http://203.0.113.20:80/download.aspx?d=CB4C81DE-7279-42BD-BC16-5F64BA3F6EE3%40localhost&amp;v=0%3a9591a9548a153cd131480cff65c97bae" name="emotionico(7).gif" md5="1B3DC383F2C383226AC0FA8AE2E7F850" /> 
                  </action>
                </args>
             */
            if (contact.IsBlocked)
                return;
            XmlNode node = doc.DocumentElement;
            // The type attribute is parsed case-insensitively into ShareContentTransmitType; an
            // unknown value throws, and DoReceiveInfo logs it.
            ShareContentTransmitType transmitType = (ShareContentTransmitType)Enum.Parse(typeof(ShareContentTransmitType), node.ChildNodes[0].Attributes["type"].Value, true);
            string sessionId = string.Empty;
            string shareId = string.Empty;
            string md5 =string.Empty;

            bool p2pToRealy = false;

            XmlAttribute xa = node.ChildNodes[0].Attributes["session-id"];
            if (xa != null)
            {
                sessionId = xa.Value;
            }
            // Size is parsed as Int32 and passed on as the file size; url and name are required
            // attributes.
            int size = Int32.Parse(node.ChildNodes[1].Attributes["size"].Value);
            string url = node.ChildNodes[1].Attributes["url"].Value;
            string fileName = GetLeafFileName(node.ChildNodes[1].Attributes["name"].Value);
            if (node.ChildNodes[1].Attributes["id"] != null)
            {
                shareId = node.ChildNodes[1].Attributes["id"].Value;
            }
            if (node.ChildNodes[1].Attributes["md5"] != null)
            {
                md5 = node.ChildNodes[1].Attributes["md5"].Value;
            }
            if (node.ChildNodes[1].Attributes["p2ptorelay"] != null)
            {
                p2pToRealy = node.ChildNodes[1].Attributes["p2ptorelay"].Value == "1";
            }

            string previewBase64 = string.Empty;
            // XmlNodeList returns null for a missing index, so an offer without a third child
            // simply has no preview.
            if (node.ChildNodes[2] != null)
            {
                previewBase64 = node.ChildNodes[2].InnerText;
            }

            
            if (!String.IsNullOrEmpty(fileName))
            {
                try
                {
                    string ext = Owner.Configuration.SystemSetting.FileShareSetting.ForbiddenShareContentType;

                    //由于把msn文件夹看作是Zip,这个地方我们把lnk也添加到不让类型中去
                    ext = ext + ",lnk";
                    // The forbidden list is split on ',' or ';' and compared lowercased against
                    // the extension without its dot. Example: "a.LNK" yields "lnk", which is
                    // always in the list. Any exception in this check is swallowed and the file is
                    // accepted.
                    if (!String.IsNullOrEmpty(ext))
                    {
                        string[] bypassExtensions = ext.ToLower().Split(',', ';');
                        if (System.Array.IndexOf(bypassExtensions,
                           Path.GetExtension(fileName).Replace(".", String.Empty).ToLower()) >= 0)
                        {
                            //对于不接受的文件，我们发送Cancel
                            ClientLogger.WriteGeneral("接收到不符合格式的文件");
                            // A rejected file cancels the matching download entry by id, if one
                            // exists, and returns before any window or history entry is created.
                            ShareContent sc = FindShareContentByID(shareId);
                            if (sc is DownLoadShareContent)
                                sc.CancelShareContent();
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The window request keeps a literal "{0}" for the sender placeholder and names the
            // file.
            Owner.ConversationManager.RaiseFindConversationForm(_conv, contact, string.Format(Resource.StringTable.Conversation.MsgReceiveShareContent, "{0}", fileName));
            
            DownLoadShareContent dsc = null;
            // An offer whose id matches an existing download updates that entry in place instead
            // of creating a second one.
            if (!string.IsNullOrEmpty(shareId))
            {
                ShareContent sc = FindShareContentByID(shareId);
                if (sc is DownLoadShareContent)
                {
                    dsc=sc as DownLoadShareContent;
                    // When the sender reports its P2P attempt failed, the P2P transport is closed
                    // and the download switches to relay.
                    if (p2pToRealy)
                    {
                        dsc.CloseP2PTransport();
                    }
                    dsc.FileName = fileName;
                    dsc.FileSize = size;
                    dsc.DownLoadUrl = url;
                    dsc.Transmittype = transmitType;
                    dsc.SessionId = sessionId;
                    dsc.PreviewImageBase64String = previewBase64;
                    GenerateaShareContentInfo(md5,size, fileName, dsc);
                    // A normal offer raises AddShareContent for the UI. A relay fallback is not
                    // shown again; it replies with an accept at once.
                    if (!p2pToRealy)
                    {
                        RaiseAddShareContent(new ShareContentEventArgs(sc));
                    }
                    else
                    {
                        dsc.P2pFailedToRelay = true;
                        dsc.AsyncSendAcceptInfo();
                        ClientLogger.WriteGeneral("发送方P2P失败  尝试用Relay方式重新下载文件！" + dsc.FileName);
                    }
                }
            }
            // A new entry is added to _shareContents with the true flag, unlike the false used by
            // WriteDownloadOptionXmlContent.
            if (dsc == null)
            {
                dsc = new DownLoadShareContent(this, contact, url, fileName, size, transmitType);
                GenerateaShareContentInfo(md5, size, fileName, dsc);
                dsc.PreviewImageBase64String = previewBase64;
                dsc.SessionId = sessionId;
                _shareContents.Add(dsc,true);
            }
            // The history entry uses server time and the ImFile type and is saved immediately,
            // independent of whether the transfer later succeeds.
            Message msg = new ShareContentMessage(this, string.Format(Resource.StringTable.Conversation.MsgReceiveShareContent, "", fileName), contact.DisplayName, contact.Uri.Raw, false);
            msg.MessageType = Core.MessageType.ImFile;
            msg.Time=User.ServerTime;
            msg.SaveMessage();
            this.DoAddChatFriend(contact);
        }

        /// <summary>
        /// Reduces a sender-supplied name to a local leaf name. Anything up to the last '\' or '/'
        /// is cut, and invalid file-name characters become '_'. A name made only of dots and spaces
        /// has its dots replaced. Example: "..\\x/.." gives ".." then "__".
        /// </summary>
        private static string GetLeafFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            name = name.Substring(name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            if (name.Trim().Trim('.').Length == 0)
                name = name.Replace('.', '_');
            return name;
        }

        /// <summary>
        /// 根据md5值、大小和文件名获取本地已下载部分的信息
        /// </summary>
        /// <param name="md5">文件的md5值</param>
        /// <param name="size">文件大小</param>
        /// <param name="fileName">文件名</param>
        /// <param name="download">下载的ShareContent</param>
        private void GenerateaShareContentInfo(string md5, int size, string fileName, DownLoadShareContent download)
        {
            try
            {
                // Without a peer option there is nothing to resume, and the download keeps its
                // defaults.
                if (download.OtherSideSharedContentOption == null)
                    return;

                // Local partial-download state is looked up only for V2 peers, using the
                // download's remote peer or one created for the first participant.
                if (download.OtherSideSharedContentOption.SupportRelayV2 || download.OtherSideSharedContentOption.SupportP2PV2)
                {
                    Core.P2P.ICE.Peer peer = download.RemotePeer;
                    if(peer == null)
                        peer = new Core.P2P.ICE.Peer(Participants[0].Contact.Uri.Sid);
                    // The TransportingFile is created from md5, size and name only to read the
                    // completed size, local path and First100MMd5, and is disposed right after.
                    // Any exception leaves the download unchanged.
                    using (Core.P2P.FileTransportor.TransportingFile file =
                        new Core.P2P.FileTransportor.TransportingFile(
                            string.Empty,
                            size,
                            fileName,
                            0,
                            md5,
                            peer))
                    {
                        download.LastTimeCompleteSize = file.CompletedSize;
                        download.FilePath = file.LocalFilePath;
                        download.First100MMd5 = file.First100MMd5;
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// The sender is the Source header when present, otherwise the peer at To, resolved or
        /// created in the contact list.
        /// </summary>
        protected virtual Contact GetMessageContact(SipRequest req)
        {
            string uri = To;
            if (req.Message.SourceHeader != null)
                uri = req.Message.SourceHeader.RawValue;
            return Owner.ContactList.FindOrCreateContact(uri, this.BizOperation);
        }

        /// <summary>
        /// Wraps each contact in a ConversationParticipant for this dialog; the collection's Add
        /// decides about duplicates.
        /// </summary>
        internal void InnerAddParticipants(params Contact[] contacts)
        {
            foreach (Contact contact in contacts)
            {
                Participants.Add(new ConversationParticipant(contact, this));
            }
        }
        #region private string GetInviteSDP()
        /// <summary>
        /// Builds the text session description sent with both invites and invite responses. Without
        /// a local endpoint the address and port fields stay empty, and the media line names this
        /// user's raw URI.
        /// </summary>
        private string GetInviteSDP()
        {
            String ip = "";
            String p = "";
            int port;

            if (Owner.SipConnection.LocalEndPoint != null)
            {
                ip = Owner.SipConnection.LocalEndPoint.ToString();
                port = Owner.SipConnection.LocalEndPoint.Port;
                p = port.ToString();
            }
            //Session Description
            //v=Session Description Flag  0是SDP版本
            //o=Creator 发起者和会话标识符   -0 0 IN 203.0.113.1
            //s=会话名字
            //c=网络连接信息  IN IP4 203.0.113.1
            //t=会话的起始和终止时间  0 0
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("v=0");
            sb.AppendLine("o=-0 0 IN " + ip);
            sb.AppendLine("s=session");
            sb.AppendLine("c=IN IP4 " + ip);
            sb.AppendLine("t=0 0");
            sb.AppendLine("m=message " + p + " sip " + this.Owner.Uri.Raw);
            return sb.ToString();
        }

        #endregion

        #region internal SipRequest InnerCreateSipRequest(string method, long callId, int cSeq)
        /// <summary>
        /// Every request from this dialog starts here, with this user's sid as From plus the call
        /// id and CSeq supplied by the caller. Callers add To and the other headers afterwards.
        /// </summary>
        internal SipRequest InnerCreateSipRequest(string method, long callId, int cSeq)
        {
            SipcRequest sipReq = new SipcRequest(method, Owner.Domain);
            sipReq.AddHeader(new SipcFromHeader(Owner.Sid.ToString()));
            sipReq.AddHeader(new SipcCallIdHeader(callId));
            sipReq.AddHeader(new SipcCSeqHeader(cSeq, method));
            return new SipRequest(sipReq);
        }
        #endregion


        #region internal void DoReceiveMessageRequest(SipRequest req)
        /// <summary>
        /// Entry point for requests that passed the owner-event filter. They are handled one at a
        /// time under recvSyncRoot, dropped once the dialog is closed, and routed by method token.
        /// Unknown tokens are ignored and get no response.
        /// </summary>
        internal void DoReceiveMessageRequest(SipRequest req)
        {
            lock (recvSyncRoot)
            {
                if (this.IsClosed)
                    return;
                // 接收Invite时要等Response发送完毕后，才能接收下一个Request。
                // 否则将可能出现下一个ACK比当前的Response先到的情况。
                _receiveRequestEvent.WaitOne(5000, true);
                // Waits at most 5000 ms; the result is ignored, so after the timeout the request
                // is handled even if the event is still reset. Other requests queue on the lock
                // meanwhile.
                switch (req.Message.Method)
                {
                    case "B": DoReceiveBye(req); break;
                    case "C": DoReceiveCancel(req); break;
                    case "M": DoReceiveMessage(req); break;
                    case "N": DoReceiveNotify(req); break;
                    case "BN": DoReceiveBeNotify(req); break;
                    case "IN": DoReceiveInfo(req); break;
                    case "O": DoReceiveOptions(req); break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on every status change. When leaving Inviting, queued messages go through
        /// InnerSendIm, which now sends them because Status is no longer Inviting, and the queue is
        /// then cleared.
        /// </summary>
        private void DoDialogStatusChanged(DialogStatus old)
        {
            if (old == DialogStatus.Inviting && _temporaryMessages != null)
            {
                foreach (Message msg in _temporaryMessages)
                {
                    InnerSendIm(msg);
                }
                _temporaryMessages.Clear();
            }
        }

        private void Owner_SipRequestReceived(object sender, SipRequestReceivedEventArgs e)
        {
            try
            {
                // Every dialog of the account receives this event, so requests for other call ids
                // are dropped here. From and To, when present, must be the peer or this user.
                // Exceptions from handling are logged, not rethrown.
                if (e.Request.Message.CallId.CallId != this.CallId)
                    return;
                if (e.Request.Message.From != null &&
                    e.Request.Message.From.Value != this.To &&
                    e.Request.Message.From.Value != Owner.Uri.Raw)
                    return;

                if (e.Request.Message.To != null && 
                    e.Request.Message.To.Value != this.To && 
                    e.Request.Message.To.Value != Owner.Uri.Raw)
                    return;
                DoReceiveMessageRequest(e.Request);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// 根据ID搜索，找不到返回空
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ShareContent FindShareContentByID(string id)
        {
            // Linear scan returning the first share whose Id equals the argument, or null.
            foreach (ShareContent sc in this.ShareContents)
            {
                if (sc.Id == id)
                {
                    return sc;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据Url搜索，找不到返回空
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public ShareContent FindShareContentByUrl(string url)
        {
            // Same as FindShareContentByID but compares DownLoadUrl.
            foreach (ShareContent sc in this.ShareContents)
            {
                if (sc.DownLoadUrl == url)
                {
                    return sc;
                }
            }
            return null;
        }

        /// <summary>
        /// 参与者类
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public ConversationParticipant FindParticipantByContact(Contact contact)
        {
            // Returns the first participant whose Contact compares equal with ==, or null.
            foreach (ConversationParticipant c in this.Participants)
            {
                if (c.Contact == contact)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// 关闭Conversation 会话窗口
        /// </summary>
        public void Close()
        {
            // Public close sends "B" and is deferred while message responses are outstanding.
            Close(true);
        }

        /// <summary>
        /// Closes the dialog. With bye, a pending close is recorded while responses are outstanding
        /// and the WaitingMessageResponseCount setter finishes it later. Otherwise the closing
        /// steps run once, guarded by _isClosed. All exceptions are logged rather than thrown.
        /// </summary>
        internal virtual void Close(bool bye)
        {
            try
            {
                if(bye)
                {
                    if(this._waitingMessageResponseCount>0)
                    {
                        _waitingClose = true;
                        return;
                    }
                }
                lock (this)
                {
                    if (_isClosed) return;
                    _isClosed = true;
                }

                // Shares are cleared on a local close, or when the account is no longer logged on;
                // a peer-initiated close while logged on keeps them.
                if (bye || Owner.Status != UserAccountStatus.Logon)
                    ShareContents.Clear();
                if (bye)
                {
                    if (this.Status == DialogStatus.Invited)
                    {
                        // An Invited dialog pauses the calling thread for 100 ms before sending
                        // "B". An Inviting dialog calls AsyncSendCancel instead.
                        System.Threading.Thread.Sleep(100);
                        AsyncSendBye();
                    }
                    if (this.Status == DialogStatus.Inviting)
                        AsyncSendCancel();
                }
                // Detaching the handlers stops this dialog from receiving further requests through
                // the owner events.
                this.Owner.SipRequestReceived -= new EventHandler<SipRequestReceivedEventArgs>(Owner_SipRequestReceived);
                this.Owner.SipNotifyReceived -= new EventHandler<SipRequestReceivedEventArgs>(Owner_SipNotifyReceived);

                RaiseClosed(EventArgs.Empty);
                //把这个会话从Conversation的Dialog列表里摘掉
                CurrentConversation.Dialogs.Remove(this);

                // Removing the last dialog, or any multiparty one, also closes the whole
                // conversation.
                if (CurrentConversation.Dialogs.Count == 0 || this.IsMulitiConversation)
                {
                    CurrentConversation.Close();
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }
        /// <summary>
        /// Sets the event DoReceiveMessageRequest waits on, letting queued requests proceed without
        /// the 5 s wait.
        /// </summary>
        internal void ResumeReceiveRequest()
        {
            _receiveRequestEvent.Set();
        }
        /// <summary>
        /// Resets the event so the next incoming request waits, up to 5 s, until
        /// ResumeReceiveRequest is called.
        /// </summary>
        internal void WaitReceiveRequest()
        {
            _receiveRequestEvent.Reset();
        }

        #region public event EventHandler<MessageEventArgs> MessageRecieved;
        public event EventHandler<MessageEventArgs> MessageRecieved;
        #endregion

        #region public event EventHandler<MessageSendFailedEventArgs> SendMessageFailed;
        public event EventHandler<MessageSendFailedEventArgs> SendMessageFailed;
        #endregion

        #region public event EventHandler Closed;
        public event EventHandler Closed;
        #endregion

        #region public event EventHandler<DialogStatusChangeEventArgs> StatusChange;
        public event EventHandler<DialogStatusChangeEventArgs> StatusChange;
        #endregion

        #region public event EventHandler<ShareContentEventArgs> AddShareContent;
        public event EventHandler<ShareContentEventArgs> AddShareContent;
        #endregion

        #region public event EventHandler<ShareContentEventArgs> RemoveShareContent;
        public event EventHandler<ShareContentEventArgs> RemoveShareContent;
        #endregion

        #region public event EventHandler<ParticipantEventArgs> AddParticipant;
        public event EventHandler<ParticipantEventArgs> AddParticipant;
        #endregion

        #region public event EventHandler<ParticipantEventArgs> RemoveParticipant;
        public event EventHandler<ParticipantEventArgs> RemoveParticipant;
        #endregion

        #region public event EventHandler<ParticipantEventArgs> ParticipantPersonalInfoChange;
        public event EventHandler<ParticipantEventArgs> ParticipantPersonalInfoChange;
        #endregion

        #region public event EventHandler<ParticipantEventArgs> ParticipantPresenceChanged;
        public event EventHandler<ParticipantEventArgs> ParticipantPresenceChanged;
        #endregion

        #region public event EventHandler<ParticipantEventArgs> ParticipantStateChange;
        public event EventHandler<ParticipantEventArgs> ParticipantStateChange;
        #endregion
        public event EventHandler<EnableSaveMessageEventArgs> EnableSaveHistoryByContact;
        public event EventHandler EnableSaveHistoryChange;

        public event EventHandler<ParticipantEventArgs> ReceiveNudgeRequest;


        /// <summary>
        /// Ensures a window exists before reporting, so a failure is shown even when no window was
        /// open, then raises the event in the UI thread.
        /// </summary>
        internal void RaiseSendMessageFailed(MessageSendFailedEventArgs e)
        {
            if (!CurrentConversation.OwnerFormCreated)
            {
                Owner.ConversationManager.RaiseFindConversationForm(_conv, null, "");
            }
            if (SendMessageFailed != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, SendMessageFailed, e);
            }
        }

        /// <summary>
        /// Without an owner form the message is not delivered and nothing is logged. With a form
        /// but no handler it is logged as lost.
        /// </summary>
        internal void RaiseMessageReceived(MessageEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (MessageRecieved != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, MessageRecieved, e);
                }
                else
                {
                    ClientLogger.WriteGeneral("丢消息",string.Format("收到了消息，但是没有找到匹配的MessageRecieved Event！CallID {0} MessageContent:{1}",CallId,e.Message.Content));
                }
            }
                
        }

        /// <summary>
        /// Cancelled or closed shares are never announced; others are announced only when the
        /// conversation window exists.
        /// </summary>
        internal void RaiseAddShareContent(ShareContentEventArgs e)
        {
            if(e.ShareContent.IsCancel || e.ShareContent.IsClosed)
                return;
            if (CurrentConversation.OwnerFormCreated)
            {
                if (AddShareContent != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, AddShareContent, e);
                }
            }
        }

        internal void RaiseRemoveShareContent(ShareContentEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (RemoveShareContent != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, RemoveShareContent, e);
                }
            }
        }

        /// <summary>
        /// Raises AddParticipant in the UI thread. In multiparty it also posts a joined notice,
        /// unless the contact is the peer of the conversation's first dialog, when that dialog is
        /// one-to-one and the conversation has more than one dialog.
        /// </summary>
        internal void RaiseAddParticipant(ParticipantEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                Contact c = e.Participant.Contact;
                if (AddParticipant != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, AddParticipant, e);
                }
                if (!IsMulitiConversation)
                    return;
                if (CurrentConversation.Dialogs.Count > 1 &&
                    !CurrentConversation.Dialogs[0].IsMulitiConversation &&
                    CurrentConversation.Dialogs[0].Participants.Count > 0 &&
                    CurrentConversation.Dialogs[0].Participants[0].Contact == c)
                {
                    return;
                }
                Message msg = new ParticipantJoinAndLeftMessage(this, c.DisplayName, false);
                RaiseMessageReceived(new MessageEventArgs(msg));
            }
        }

        /// <summary>
        /// A left notice is posted only in multiparty dialogs that still have participants, before
        /// RemoveParticipant is raised.
        /// </summary>
        internal void RaiseRemoveParticipant(ParticipantEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (IsMulitiConversation && Participants.Count > 0)
                {
                    Message msg = new ParticipantJoinAndLeftMessage(this, e.Participant.Contact.DisplayName, true);
                    RaiseMessageReceived(new MessageEventArgs(msg));
                }
                if (RemoveParticipant != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, RemoveParticipant, e);
                }
            }
        }

        internal void RaiseParticipantPersonalInfoChange(ParticipantEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (ParticipantPersonalInfoChange != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ParticipantPersonalInfoChange, e);
                }
            }
        }

        internal void RaiseParticipantPresenceChanged(ParticipantEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (ParticipantPresenceChanged != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ParticipantPresenceChanged, e);
                }
            }
        }

        internal void RaiseParticipantStateChange(ParticipantEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (ParticipantStateChange != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ParticipantStateChange, e);
                }
            }
        }

        /// <summary>
        /// Unlike most Raise helpers, Closed fires whether or not the conversation window exists.
        /// </summary>
        internal void RaiseClosed(EventArgs e)
        {
            if (Closed != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, Closed, e);
            }
        }

        /// <summary>
        /// StatusChange reaches handlers only when the window exists, so status changes before that
        /// are not reported.
        /// </summary>
        internal void RaiseStatusChange(DialogStatusChangeEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (StatusChange != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, StatusChange, e);
                }
            }
        }

        internal void RaiseEnableSaveHistoryByContact(EnableSaveMessageEventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (EnableSaveHistoryByContact != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, EnableSaveHistoryByContact, e);
                }
            }
        }

        internal void RaiseEnableSaveHistoryChange(EventArgs e)
        {
            if (CurrentConversation.OwnerFormCreated)
            {
                if (EnableSaveHistoryChange != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, EnableSaveHistoryChange, e);
                }
            }
        }

        internal void RaiseReceiveNudgeRequest(ParticipantEventArgs e)
        {
            
            if (CurrentConversation.OwnerFormCreated)
            {
                if (ReceiveNudgeRequest != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ReceiveNudgeRequest, e);
                }
            }
        }
    }
}
