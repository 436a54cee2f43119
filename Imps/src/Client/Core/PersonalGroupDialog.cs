/*
 * Specializes Dialog for a personal group. It addresses the group's URI, shows the group nickname
 * when one is set, and turns off auto-reply, chat-friend adding, recent-buddy updates and SMS
 * copies. Incoming messages pass through DoReceiveMessage, which drops those that are not from the
 * group or are blocked by its receive policy. It buffers messages while the member list is loading
 * and still empty, then replays them on a thread-pool thread when the group's load status changes.
 * Close unhooks that handler and drops the group reference.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Base;
using Imps.Client.Utils;
using System.Threading;

namespace Imps.Client.Core
{
    public class PersonalGroupDialog : Dialog
    {
       private PersonalGroup _group;
        /// <summary>
        /// Created at the same moment the load-status handler is attached, so the handler is
        /// attached only once per buffering round.
        /// </summary>
        private List<SipRequest> _receiveMessages;

        public PersonalGroupDialog(Conversation conv, PersonalGroup group)
            : base(conv)
        {            
            _group = group;
            To = group.Uri.Raw;
        }

        public override MessageType MessageType
        {
            get { return MessageType.IM; }
        }

        public PersonalGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        internal override string MyDisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(_group.UserInfo.GroupNickName))
                {
                    return base.MyDisplayName;
                }
                else
                {
                    return _group.UserInfo.GroupNickName;
                }
            }
        }

        protected override void DoAutoReplay(SipRequest req)
        {
            return;//群通知不用自动回复
        }

        protected override void DoAddChatFriend(Contact contact)
        {
            return;
        }

        protected override bool CanReceiveContactMessage(Contact contact)
        {
            if (contact is PersonalGroupMember
            && (contact as PersonalGroupMember).GroupMemeberInfo.IsBlocked.Value)
            {
                return false;//拉黑的人不接收其消息
            }
            return true;
        }

        internal override void DoReceiveMessage(SipRequest req)
        {
            // Checks run in order: a wrong sender, an ignoring or rejecting policy, or a failed
            // member load each drop the message silently.
            if (req.Message.From.Value != _group.Uri.Raw)
            {
                return;
            }
            if (_group.UserInfo.GroupReceiveMessagePolicy.Value == PersonalGroupReceiveMessagePolicy.MSG_IGNORE)
            {
                return;
            }

            if(_group.UserInfo.GroupReceiveMessagePolicy.Value == PersonalGroupReceiveMessagePolicy.Reject)
            {
                return;
            }

            if (_group.MemberLoadStatus == PersonalGroupLoadStatus.Failed)
            {
                return;
            }

            if (_group.MemberLoadStatus == PersonalGroupLoadStatus.None)
            {
                //没有加载成员的都是异步操作
                Owner.PersonalGroupManager.GetGroupMemberList(_group, new AsyncBizOperation());
            }

            // Loading with an empty member list means the sender cannot be matched to a member
            // yet, so the request is queued. Once members are present, requests are handled at
            // once.
            if (_group.MemberLoadStatus == PersonalGroupLoadStatus.Loading && _group.Members.Count == 0)
            {
                if (_receiveMessages == null)
                {
                    _receiveMessages = new List<SipRequest>();
                    _group.MemberLoadStatusChanged += Group_MemberLoadStatusChanged;
                }
                _receiveMessages.Add(req);
                return;
            }
            base.DoReceiveMessage(req);
        }

        private void Group_MemberLoadStatusChanged(object sender, GroupLoadStatusChangedEventArgs e)
        {
            // Unsubscribes first, so one status change triggers only a single replay.
            _group.MemberLoadStatusChanged -= Group_MemberLoadStatusChanged;
            if (_receiveMessages == null)
                return;
            // Each queued request goes back through DoReceiveMessage, so every check runs again
            // against the new load status.
            ThreadPool.QueueUserWorkItem(context =>
            {
                foreach (SipRequest request in _receiveMessages)
                {
                    DoReceiveMessage(request);
                }
                _receiveMessages.Clear();
                this._receiveMessages = null;
            });
        }

        protected override void DoFindConversationWindow(Contact contact, Message msg)
        {
            //根据当前群的接收消息的状态判断接收消息加载窗口
            if (_group.UserInfo.GroupReceiveMessagePolicy.Value == PersonalGroupReceiveMessagePolicy.Accept)
            {
                base.DoFindConversationWindow(contact, msg);
            }
        }

        protected override Contact GetMessageContact(SipRequest req)
        {
            if (req.Message.SourceHeader == null)
            {
                ClientLogger.WriteGeneral("群收到的消息没有SourceHeader: " + Group.Uri.Raw);
                return null;
            }
            else
            {
                // The raw SourceHeader value is the member key. Senders not found in the group's
                // member list fall back to the base lookup.
                if (Group.Members[req.Message.SourceHeader.RawValue] != null)
                {
                    return Group.Members[req.Message.SourceHeader.RawValue];
                }
                else
                {
                    return base.GetMessageContact(req);
                }
            }
        }

        protected override void UpdateRecentBuddies()
        {
            //个人群消息
            return;
        }

        protected override void DoCCToSms(SipRequest req, Contact contact)
        {
            //个人群消息
            return;
        }

        protected override void DoReceiveBye(SipRequest req)
        {
            base.DoReceiveBye(req);
            // Runs after the base handling and clears the group's reference, so the group no
            // longer points at this ended conversation.
            _group.GroupConversation = null;
        }

        protected override void DoSendMessageResponse(SipResponseReceivedEventArgs e, SipRequest request)
        {
            try
            {
                // On 481 the dialog re-invites unless an invite is already in progress, then
                // resends the original content through the group's current dialog. request.Context
                // must hold the Message that was sent.
                if (e.Response.Message.StatusCode == 481)
                {
                    //对话已过期
                    if (this.Status != DialogStatus.Inviting)
                    {
                        this.AsyncSendInvite();
                    }
                    _group.GroupConversation.CurrentDialog.AsyncSendIm((request.Context as Message).Content);
                }
                else
                {
                    base.DoSendMessageResponse(e, request);
                }
            }
            catch (Exception ex)
            {
                // Any failure in this handling, including a null group conversation, is logged and
                // swallowed.
                ClientLogger.WriteException(ex);
            }
        }

        internal override void Close(bool bye)
        {
            base.Close(bye);
            // The null check lets Close run more than once, since the group reference is cleared
            // just below.
            if (_group != null)
            {
                _group.MemberLoadStatusChanged -= Group_MemberLoadStatusChanged;
            }
            _group = null;
        }
    }
}
