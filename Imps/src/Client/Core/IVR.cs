/*
 * Represents one contact's side of a voice chat and carries the SIP exchange with that contact. On
 * the calling side, AsyncSendInvite sends an "I" request and turns the final response into an
 * Accept or Decline status. On the called side, IVRManager stores the incoming request in
 * IvrRequest; the answer, the repeated 180 "Ringing" responses and the 504 refusal are all sent
 * against that request. Status changes are reported through the owning IVRDialog. The object
 * listens to the owner's incoming SIP requests from construction until Close, and reacts only to a
 * "C" from this contact on the stored call id.
 */
using System;
using System.Text;
using Imps.Client.Base;
using Imps.Base.Sipc;
using Imps.Client.Utils;
using Imps.Utils;



namespace Imps.Client.Core
{
    /// <summary>
    /// 点对点音频通话中单个联系人
    /// </summary>
    public class IVR : UserItemBase
    {
        private Contact _contact;
        private IVRDialog _dialog;
        /// <summary>
        /// Moves only once, away from Wait; see the Status setter.
        /// </summary>
        private IVRParticipantStatus _status;

        private bool _isClosed;
        private bool _isAccpet;
        /// <summary>
        /// CSeq used for the "I" request; a later "C" reuses the number stored in _ivrRequest
        /// rather than this field.
        /// </summary>
        private int _cSeq = 1;
        private bool _isCanceled;
        /// <summary>
        /// The "I" request this object sent, or the one it received. Cancel, the answer and the
        /// incoming-request filter all key off its call id.
        /// </summary>
        private SipRequest _ivrRequest;
        /// <summary>
        /// Counts ring-timer ticks and is never reset, so it caps the number of "Ringing" responses
        /// sent over this object's lifetime.
        /// </summary>
        private int _ringTimes;

        /// <summary>
        /// Subscribes to the owner's incoming requests; only Close removes the handler, so an IVR
        /// that is never closed stays subscribed.
        /// </summary>
        public IVR(Contact contact, User owner, IVRDialog dialog):base(owner) 
        {
            _contact = contact;
            _dialog = dialog;
            this.Owner.SipRequestReceived += new EventHandler<SipRequestReceivedEventArgs>(Owner_SipRequestReceived);
        }

        internal bool IsCanceled
        {
            get { return _isCanceled; }
            set { _isCanceled = value; }
        }

        internal SipRequest IvrRequest
        {
            get { return _ivrRequest; }
            set { _ivrRequest = value; }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            set { _isClosed = value; }
        }

        /// <summary>
        /// 联系人在IVR会话中的状态改变事件
        /// </summary>
        public IVRParticipantStatus Status
        {
            get { return _status; }
            set
            {
                // The status can change once, and only while it is Wait: Wait to Accept raises one
                // event, and any later Accept, Decline or Cancel is ignored. A call that assigns
                // the same value raises nothing.
                if (_status == IVRParticipantStatus.Wait && _status != value)
                {
                    _status = value;
                    _dialog.RaiseIVRStatusChange(new IVREventArgs(this));
                }
            }
        }

        /// <summary>
        /// 拥有该对象的IVRDialog
        /// </summary>
        public IVRDialog OwnerDialog
        {
            get { return _dialog; }
        }
        public Contact Contact
        {
            get { return _contact; }
        }

        /// <summary>
        /// 发送邀请操作
        /// </summary>
        public void AsyncSendInvite()
        {
            // Each invite gets a fresh call id from the connection, and the body lists every
            // participant of the dialog.
            long callId = Owner.SipConnection.NextCallId();
            SipRequest sipReq = CreateSipRequest("I", callId, _cSeq);
            sipReq.Message.AddHeader(new SipcToHeader(Contact.Uri.Raw));
            sipReq.Message.Body = GetInviteBody();
            sipReq.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                SipResponse response = e.Response;
                int statusCode = response.Message.StatusCode;
                // A 200 response is answered with an ack carrying To and From headers before the
                // status is set, so the peer is acknowledged even if this side has already closed.
                if (statusCode == 200)
                {
                    SipAckRequest sipAckReq = new SipAckRequest(response as SipInviteResponse,Owner.Domain);
                    sipAckReq.Message.AddHeader(new SipcToHeader(Contact.Uri.Raw));
                    sipAckReq.Message.AddHeader(new SipcFromHeader(Owner.Sid.ToString()));
                    SendSipMessage(sipAckReq);
                    // A closed participant still sends the ack but does not report Accept.
                    if (!IsClosed)
                    {
                        Status = IVRParticipantStatus.Accept;
                    }
                }
                else
                {
                    // Any final code other than 200 is treated as a refusal, although the
                    // Wait-only setter can ignore it.
                    Status = IVRParticipantStatus.Decline;
                }
            };
            // Stored before sending so that a cancel issued while the request is pending can reuse
            // its call id and CSeq.
            _ivrRequest = sipReq;
            ErrorHelper.HandleSendRequestErrorAndTimeout(sipReq);
            SendSipMessage(sipReq);
        }

        /// <summary>
        /// 发送取消ivr操作
        /// </summary>
        public void AsyncSendCancel()
        {
            // The IsCanceled flag makes repeated calls no-ops. A call made before any request was
            // stored still sets the flag, so a later call will not send anything.
            if (!IsCanceled)
            {
                IsCanceled = true;
                if (_ivrRequest != null)
                {
                    // The calling side sends a "C" with the original call id and CSeq, then
                    // closes. The called side has nothing to cancel and instead refuses the stored
                    // request with 504.
                    if (!OwnerDialog.IsBeInvite)
                    {
                        SipRequest req = InnerCreateSipRequest("C", _ivrRequest.Message.CallId.CallId, _ivrRequest.Message.CSeq.Number);
                        req.Message.AddHeader(new SipcToHeader(Contact.Uri.Raw));
                        ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                        SendSipMessage(req);
                        this.Status = IVRParticipantStatus.Cancel;
                        Close();
                    }
                    else
                    {
                        AsyncSendResponse(504, "Server Time-out", _ivrRequest);
                    }
                }
            }
        }

        /// <summary>
        /// 发送挂断ivr操作
        /// </summary>
        public void AsyncSendBye()
        {

        }

        /// <summary>
        /// 接受邀请操作
        /// </summary>
        public void AsyncSendInviteResponse()
        {
            // Status is set before the answer goes out, so the dialog sees Accept at once.
            // _ivrRequest must already hold the incoming request.
            Status = IVRParticipantStatus.Accept;
            SipInviteResponse res = new SipInviteResponse(_ivrRequest);
            res.Message.AddHeader(new SipcFromHeader(_ivrRequest.Message.From.Value));
            res.Message.Body = GetInviteBody();
            res.AckReceived += delegate(object senderAck, SipAckReceivedEventArgs ee)
            {
            };
            res.WaitAckTimeout += delegate
            {

            };
            res.SendMessageFailed += delegate
            {

            };
            SendSipMessage(res);
        }

        private void AsyncSendRinging(object sender, EventArgs e)
        {
            // The first 11 ticks each send one "Ringing" response. The 12th tick, when _ringTimes
            // reaches 12, stops the timer instead of sending.
            _ringTimes++;
            if (_ringTimes < 12)
            {
                AsyncSendResponse(180, "Ringing", _ivrRequest);
            }
            else
            {
                UnRegisterRing();
            }
        }

        internal void AsyncSendResponse(int statusCode, string reasonPhrase, SipRequest req)
        {
            // The From header copies the request's From value, so the response is addressed back
            // to the sender.
            SipResponse res = new SipResponse(statusCode, reasonPhrase, req);
            res.Message.AddHeader(new SipcFromHeader(req.Message.From.Value));
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            SendSipMessage(res);
        }

        internal void AsyncSendResponse(SipRequest req)
        {
            // Builds the response through the base class's default CreateSipResponse;
            // DoReceiveCancel uses this overload to acknowledge a "C".
            SipResponse res = this.CreateSipResponse(req);
            SendSipMessage(res);
        }
        #region Event method

        void Owner_SipRequestReceived(object sender, SipRequestReceivedEventArgs e)
        {
            // Three filters must all pass: a stored request exists, the call id matches it, and
            // the sender is this participant's contact. Requests from other calls or other people
            // are ignored.
            if (_ivrRequest == null)
            {
                return;
            }
            if (e.Request.Message.CallId.CallId != _ivrRequest.Message.CallId.CallId)
            {
                return;
            }
            if (e.Request.Message.From.Value != Contact.Uri.Raw)
            {
                return;
            }
            switch (e.Request.Message.Method)
            {
                case "C":
                    DoReceiveCancel(e.Request);
                    break;
                default:
                    break;
            }
        }

        public void DoReceiveCancel(SipRequest req)
        {
            // Runs once. It answers the "C", stops ringing and unsubscribes, then reports Cancel.
            // A cancel from the contact that sent the invite also marks the whole dialog canceled.
            if (!IsCanceled)
            {
                IsCanceled = true;
                AsyncSendResponse(req);
                Close();
                this.Status = IVRParticipantStatus.Cancel;
                if (this == this._dialog.InviteContactIVR)
                {
                    _dialog.IsCanceled = true;
                }
            }
        }
        #endregion

        internal void RegisterRing()
        {
            // AsyncSendRinging runs on every tick of the shared timer until UnRegisterRing removes
            // it.
            GlobalTimer.Register(AsyncSendRinging, 100);
        }

        internal void UnRegisterRing()
        {
            // The check makes unregistering safe to call repeatedly, for example from both Close
            // and AcceptInvite.
            if (GlobalTimer.IsHandlerRegistered(AsyncSendRinging))
            {
                GlobalTimer.Unregister(AsyncSendRinging);
            }
        }

        public void Close()
        {
            // Runs once; it stops ringing and detaches from incoming requests, but leaves the
            // status as it is.
            if (!_isClosed)
            {
                _isClosed = true;
                UnRegisterRing();
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                this.Owner.SipRequestReceived -= new EventHandler<SipRequestReceivedEventArgs>(Owner_SipRequestReceived);
            }
        }

        /// <summary>
        /// Builds the SDP-style invite body. The "s=VoiceChat" line is what IVRManager looks for to
        /// recognize a voice-chat invite, and the "a=user:" lines, one per participant including
        /// this contact, are what IVRManager parses to rebuild the participant list.
        /// </summary>
        private string GetInviteBody()
        {
            string ip = "";
            string port = "";
            // Without a local endpoint, the address and port are left as empty strings.
            if (this.Owner.SipConnection.LocalEndPoint != null)
            {
                ip = this.Owner.SipConnection.LocalEndPoint.ToString();
                port = this.Owner.SipConnection.LocalEndPoint.Port.ToString();
            }
            StringBuilder sdp = new StringBuilder();
            sdp.AppendLine("v=0");
            sdp.AppendLine("o=-0 0 IN P4"+ip);
            sdp.AppendLine("s=VoiceChat");
            sdp.AppendLine("c=IN IP4 " + ip);
            sdp.AppendLine("t=0 0");
            foreach (IVR  i in _dialog.IVRList)
            {
                sdp.AppendLine("a=user:"+ i.Contact.Uri.Raw);
            }
            sdp.AppendLine("m=ivr "+port+" sip "+this.Owner.Uri.ToString());
            return sdp.ToString();
        }

        /// <summary>
        /// Unlike CreateSipRequest, this takes an existing call id and CSeq, so the "C" request
        /// matches the "I" request it refers to.
        /// </summary>
        internal SipRequest InnerCreateSipRequest(string method, long callId, int cSeq)
        {
            SipcRequest sipcReq = new SipcRequest(method, Owner.Domain);
            sipcReq.AddHeader(new SipcFromHeader(Owner.Sid.ToString()));
            sipcReq.AddHeader(new SipcCallIdHeader(callId));
            sipcReq.AddHeader(new SipcCSeqHeader(cSeq, method));
            return new SipRequest(sipcReq);
        }
    }
}
