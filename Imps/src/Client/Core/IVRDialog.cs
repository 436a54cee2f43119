/*
 * Groups the per-contact IVR objects of one voice chat and drives the chat as a whole. On the
 * calling side, SendInvite invites every participant, and StartIVR cancels anyone still in Wait
 * before sending an "S" request that lists the participants who accepted. On the called side,
 * IVRManager fills in InviteContactIVR and IsBeInvite, then calls AcceptInvite or lets the user
 * decide. Flags such as HasStart, IsAccepted, IsCanceled and IsClosed keep start, accept, cancel
 * and close one-shot. Close removes the dialog from the owner's IVRManager list, closes every
 * participant and raises Closed on the UI thread.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Base;
using Imps.Base.Sipc;
using System.IO;
using System.Xml;
using Imps.Client.Utils;
using Imps.Utils;
using Imps.Common.Permission;

namespace Imps.Client.Core
{
    /// <summary>
    /// 多人点对点音频会话
    /// </summary>
    public class IVRDialog:UserItemBase
    {
        /// <summary>
        /// Raised through RaiseIVRStatusChange on the UI thread whenever a participant's status
        /// leaves Wait.
        /// </summary>
        public event EventHandler<IVREventArgs> IVRStatusChange;
        /// <summary>
        /// 整个会话关闭时触发
        /// </summary>
        public event EventHandler Closed;

        private AsyncBizOperation _bizOperation;
        private bool _IsBeInvite;
        /// <summary>
        /// The participant for the contact whose invite was received. IVRManager sets it only on
        /// the called side.
        /// </summary>
        private IVR _inviteContactIVR;
        private bool _hasStart;
        /// <summary>
        /// True when the dialog has more than one participant. It is set in the constructor and by
        /// IVRManager after adding contacts taken from the invite body.
        /// </summary>
        private bool _isMultiDialog;
        private bool _isClosed;
        private bool _isCanceled;
        private bool _isAccepted;
        private bool _isOvertime;
        
        public IVRDialog(User owner) : this(owner,null)
        {
        }

        private List<IVR> _list = new List<IVR>();

        /// <summary>
        /// Creates one IVR per contact, each subscribed to incoming requests. A null or empty list
        /// gives an empty dialog that is not multi-party.
        /// </summary>
        public IVRDialog(User owner, List<Contact> contacts):base(owner) 
        {
            if (contacts != null && contacts.Count > 0)
            {
                foreach (Contact item in contacts)
                {
                    IVR ivr = new IVR(item, Owner,this);
                    _list.Add(ivr);
                }
                if (_list.Count > 1)
                {
                    _isMultiDialog = true;
                }
            }
        }
        /// <summary>
        /// 判断是否超时
        /// </summary>
        public bool IsOvertime
        {
            get { return _isOvertime; }
            set { _isOvertime = value; }
        }
        /// <summary>
        /// 判断IVR是否被接受
        /// </summary>
        public bool IsAccepted
        {
            get { return _isAccepted; }
            set { _isAccepted = value; }
        }
        /// <summary>
        /// 判断IVR是否被取消
        /// </summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
            set { _isCanceled = value; }
        }
        /// <summary>
        /// 判断IVR是否已经关闭
        /// </summary>
        public bool IsClosed
        {
            get { return _isClosed; }
            set { _isClosed = value; }
        }
        /// <summary>
        /// 判断IVR是否已经被启动
        /// </summary>
        public bool HasStart
        {
            get { return _hasStart; }
            set { _hasStart = value; }
        }

        /// <summary>
        /// IVR会话是否为被邀请一端
        /// </summary>
        public bool IsBeInvite
        {
            get { return _IsBeInvite; }
            internal set { _IsBeInvite = value; }
        }
        /// <summary>
        /// IVR会话中连系人列表
        /// </summary>
        public List<IVR> IVRList
        {
            get { return _list; }
        }
        public AsyncBizOperation BizOperation
        {
            get { return _bizOperation; }
            set { _bizOperation = value; }
        }

        public IVR InviteContactIVR
        {
            get { return _inviteContactIVR; }
            internal set { _inviteContactIVR = value; }
        }
        /// <summary>
        /// 指示IVR会话中是否为多人会话
        /// </summary>
        public bool IsMultiDialog
        {
            get { return _isMultiDialog; }
            internal set { _isMultiDialog = value; }
        }
        /// <summary>
        /// 启动单个或多个联系人IVR会话
        /// </summary>
        public void StartIVR()
        {
            // Runs once. Participants still in Wait are canceled first, so the "S" request lists
            // only those who reached Accept.
            if (!_hasStart)
            {
                _hasStart = true;
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    if (_list[i].Status == IVRParticipantStatus.Wait)
                    {
                        _list[i].AsyncSendCancel();
                    }
                }
                AsyncStartIVR();
            }
        }

        private void AsyncStartIVR()
        {
            // Records the start time in the manager's list, which is cleared on logon, logoff or
            // disconnection.
            Owner.IVRManager.IVRStartTime.Add(DateTime.Now);

            // A new call id with CSeq 1; the request carries the "StartVoiceChat" event header.
            SipRequest sipReq = CreateSipRequest("S", Owner.SipConnection.NextCallId(),1);
            sipReq.Message.Headers.Add(new SipcEventHeader("StartVoiceChat"));
            StringWriter str = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(str,null,delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("voice-chat");
                // The begin date is local time, with millisecond precision.
                writer.WriteAttributeString("begin-date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                writer.WriteEndElement();
                writer.WriteStartElement("users");
                // Only participants whose status is Accept are written, each identified by its
                // contact's sid.
                foreach (IVR item in _list)
                {
                    if (item.Status == IVRParticipantStatus.Accept)
                    {
                        writer.WriteStartElement("user");
                        writer.WriteAttributeString("sid", item.Contact.Uri.Sid.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            });
            sipReq.Message.Body = str.ToString();
            ErrorHelper.HandleSendRequestErrorAndTimeout(sipReq);
            SendSipMessage(sipReq);
        } 

        /// <summary>
        /// 向多个好友发送邀请
        /// </summary>
        public void SendInvite()
        {
            // Each participant sends its own "I" request with a separate call id.
            foreach (IVR ivr in _list)
            {
                ivr.AsyncSendInvite();
            }
        }

        /// <summary>
        /// 接受邀请
        /// </summary>
        public void AcceptInvite()
        {
            // Runs once, and only on the called side, where InviteContactIVR is set. IVRManager
            // can call it automatically when the permission value is 1.
            if (!_isAccepted && InviteContactIVR != null)
            {
                _isAccepted = true;
                InviteContactIVR.AsyncSendInviteResponse();
                AsyncBizOperation op = new AsyncBizOperation();
                // Errors from adding strangers are marked as handled, so a failed add does not
                // surface as an error.
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
                foreach (IVR item in this.IVRList)
                {
                    // Every participant whose contact is a Stranger is added as a chat friend,
                    // sharing one operation object.
                    if (item.Contact is Stranger)
                    {
                        this.Owner.ContactList.AsyncAddChatFriend(item.Contact.Uri, op);
                    }
                }
                // Ringing stops only after the answer has been sent.
                this.InviteContactIVR.UnRegisterRing();
            }
        }

        void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 取消IVR会话由邀请方发出的操作
        /// </summary>
        public void CancelIVR()
        {
            try
            {
            if (InviteContactIVR != null)
            {
                // Ringing stops on every call, even when the dialog was already canceled.
                InviteContactIVR.UnRegisterRing();
            }
            if (!_isCanceled)
            {
                    _isCanceled = true;
                    // Once the invite has been accepted, canceling sends nothing. The called side
                    // refuses through the inviter's IVR, which replies 504; the calling side
                    // cancels each participant still in Wait.
                    if (!_isAccepted)
                    {
                        if (IsBeInvite)
                        {
                            InviteContactIVR.AsyncSendCancel();
                        }
                        else
                        {
                            for (int i = _list.Count - 1; i >= 0; i--)
                            {
                                if (_list[i].Status == IVRParticipantStatus.Wait)
                                {
                                    _list[i].AsyncSendCancel();
                                }
                            }
                        }
                    }
            }
            }
            catch (Exception ex)
            {
                // Any failure while canceling is logged and not rethrown.
                ClientLogger.WriteGeneral("会话取消失败！",ex.ToString());
            }
        }

        public void RaiseIVRStatusChange(IVREventArgs e)
        {
            if (this.IVRStatusChange != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread<IVREventArgs>(this, this.IVRStatusChange, e);
            }
        }

        /// <summary>
        /// 关闭整个会话
        /// </summary>
        public void Close()
        {
            Close(true);
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="cancel">是否取消所有正在交谈的用户</param>
        public void Close(bool cancel)
        {
            // Runs once. With cancel true it first goes through CancelIVR; IVRManager relies on
            // this to refuse a declined invite with 504.
            if (!_isClosed)
            {
                _isClosed = true;
                if (cancel)
                {
                    CancelIVR();
                }
                // Removes the dialog from the owner manager's list, so OwnerStartIVRDialog and
                // duplicate-invite checks no longer see it.
                if (Owner.IVRManager.IVRDialogList.Contains(this))
                {
                    Owner.IVRManager.IVRDialogList.Remove(this);
                }
                // Each participant stops ringing and detaches from incoming requests.
                foreach (IVR item in IVRList)
                {
                    item.Close();
                }
                if (this.Closed != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, Closed, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// 判断会话中是会含指定的IVR联系人
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool ContainsContact(Contact contact)
        {
            // Compares Contact references, so two different Contact objects for the same person do
            // not match.
            foreach (IVR item in IVRList)
            {
                if (item.Contact == contact)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
