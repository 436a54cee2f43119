/*
 * Owns the user's voice-chat dialogs and turns incoming voice-chat invites into called-side
 * dialogs. Requests with method "I" whose body contains "s=VoiceChat" are handled by
 * DoReceiveInvite. It drops repeats of an invite that is still pending, builds a dialog whose
 * first participant is the sender, and adds the other participants named in the body. It then
 * declines, accepts or starts ringing based on blocking and the Ivr permission. It also keeps the
 * list of voice-chat start times for the current login, cleared on status changes.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Base;
using Imps.Base.Sipc;
using System.IO;
using Imps.Client.Utils;
using Imps.Utils;
using Imps.Common.Permission;

namespace Imps.Client.Core
{
    public class IVRManager:UserItemBase
    {
        public event EventHandler<IVRDialogEventArgs> ReceiveIVRInvite;

        /// <summary>
        /// The comment gives the unit as seconds.
        /// </summary>
        public int InviteTimeOut = 120;//邀请超时时间（秒）

        private List<IVRDialog> _list;
        private bool _isStart;
        private List<DateTime> _iVRStartTime;

        public IVRManager(User owner):base(owner) 
        {
            _list = new List<IVRDialog>();
            owner.SipRequestReceived += new EventHandler<SipRequestReceivedEventArgs>(owner_SipRequestReceived);
            owner.StatusChanged += new EventHandler<UserSatusChangedEventArgs>(owner_StatusChanged);
        }

        void owner_StatusChanged(object sender, UserSatusChangedEventArgs e)
        {
            // Logon, logoff and disconnection all reset the recorded start times, so the list
            // covers only one login.
            if (e.NewStatus == UserAccountStatus.Disconnected ||
                e.NewStatus==UserAccountStatus.Logoff||
                e.NewStatus==UserAccountStatus.Logon)
            {
                this.IVRStartTime.Clear();//退出时应该清除这次登录记录的语视频会话开始时间
            }
        }

        /// <summary>
        /// Created on first access, so callers never get null.
        /// </summary>
        public List<DateTime> IVRStartTime
        {
            get 
            {
                if (this._iVRStartTime == null)
                {
                    this._iVRStartTime = new List<DateTime>();
                }
                return _iVRStartTime;
            }
        }
        /// <summary>
        /// IVR会话列表
        /// </summary>
        public List<IVRDialog> IVRDialogList
        {
            get { return _list; }
        }
        /// <summary>
        /// IVR是否正在会话
        /// </summary>
        public bool IsStart
        {
            get { return _isStart; }
            internal set { _isStart = value; }
        }
        public IVRDialog OwnerStartIVRDialog
        {
            // Returns the first dialog in the list that this user started, or null if every dialog
            // was received.
            get
            {
                foreach (IVRDialog dialog in _list)
                {
                    if (!dialog.IsBeInvite)
                    {
                        return dialog;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// 向指定的联系人发出IVR会话邀请邀请
        /// </summary>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public IVRDialog OpenIVRDialog(List<Contact> contacts)
        {
            // The new dialog is listed before any invite is sent; Close removes it again.
            IVRDialog dialog = new IVRDialog(Owner, contacts);
            _list.Add(dialog);
            return dialog;           
        }

        void owner_SipRequestReceived(object sender, SipRequestReceivedEventArgs e)
        {
            // Only "I" requests whose body contains the "s=VoiceChat" line are treated as
            // voice-chat invites.
            if (e.Request.Message.Method == "I"
                && e.Request.Message.Body.IndexOf("s=VoiceChat") > -1)
            {
                DoReceiveInvite(e.Request);
            }
        }

        private void DoReceiveInvite(SipRequest req)
        {
            // The sender is looked up, or created as a contact if unknown; this is the contact
            // that the duplicate check compares.
            Contact contact = Owner.ContactList.FindOrCreateContact(req.Message.From.Value, new AsyncBizOperation());
            foreach (IVRDialog dlg in IVRDialogList)
            {
                // A repeated invite from the same single sender is ignored while that earlier
                // dialog is neither canceled, accepted nor overtime.
                if (dlg.IsBeInvite
                    && dlg.IVRList.Count == 1
                    && dlg.IVRList[0].Contact == contact
                    && !dlg.IsCanceled
                    && !dlg.IsAccepted
                    && !dlg.IsOvertime)
                {
                    return;
                }
            }
            List<Contact> contacts = new List<Contact>();
            contacts.Add(contact);
            IVRDialog dialog = new IVRDialog(Owner, contacts);
            // At this point the list holds only the sender, so only the sender's IVR gets the
            // request. Participants added from the body below have no stored request.
            foreach (IVR item in dialog.IVRList)
            {
                item.IvrRequest = req;
            }
            dialog.IsBeInvite = true;
            dialog.InviteContactIVR = dialog.IVRList[0];
            // Other participants come from the body's "a=user:" lines; the user's own URI and
            // contacts already present are skipped.
            foreach (Contact item in GetContactsBySDP(req.Message.Body))
            {
                if (!dialog.ContainsContact(item))
                {
                    IVR ivr = new IVR(item, Owner, dialog);
                    dialog.IVRList.Add(ivr);
                }
            }
            if (dialog.IVRList.Count > 1)
            {
                dialog.IsMultiDialog = true;
            }
            _list.Add(dialog);

            IVR invitecontactivr = dialog.InviteContactIVR;

            // A blocked sender is always declined. Otherwise the Ivr permission's final value
            // chooses: 1 accepts, 0 declines, and any other value leaves the status unchanged so
            // the user is asked.
            if (invitecontactivr.Contact.IsBlocked)
            {
                invitecontactivr.Status = IVRParticipantStatus.Decline;
            }
            else
            {
                switch (invitecontactivr.Contact.Permissions[PermissionPointName.Ivr].FinalValue)
                {
                    case 1:
                        invitecontactivr.Status = IVRParticipantStatus.Accept;
                        break;
                    case 0:
                        invitecontactivr.Status = IVRParticipantStatus.Decline;
                        break;
                    default:
                        break;
                }
            }

            // An accepted invite is answered at once. An unanswered one starts the ring timer,
            // which is stopped when the dialog closes. Both cases raise ReceiveIVRInvite on the UI
            // thread.
            if (invitecontactivr.Status != IVRParticipantStatus.Decline)
            {
                //允许接收语视频
                if (invitecontactivr.Status == IVRParticipantStatus.Accept)
                {
                    dialog.AcceptInvite();
                }
                else
                {
                    dialog.InviteContactIVR.RegisterRing();
                    dialog.Closed += delegate
                    {
                        dialog.InviteContactIVR.UnRegisterRing();
                    };
                }
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ReceiveIVRInvite, new IVRDialogEventArgs(dialog));
            }//拒绝语视频邀请
            else
            {
                // Close cancels, and since the dialog is on the called side and not accepted, the
                // sender's IVR replies 504 to the invite and the dialog leaves the list.
                dialog.Close();
            }
        }

        private List<Contact> GetContactsBySDP(string sdp)
        {
            List<Contact> contacts = new List<Contact>();
            using (StringReader reader = new StringReader(sdp))
            {
                // Reads the body line by line; only lines starting with "a=user:" are used. For
                // "a=user:" followed by a URI, the prefix is removed and the rest is looked up as
                // a contact.
                while (reader.Peek() >= 0)
                {
                    string buf = reader.ReadLine();
                    if (buf.StartsWith("a=user:"))
                    {
                        string uri = buf.Replace("a=user:", "");
                        // The user's own entry is skipped, because the inviter's body lists every
                        // invited participant.
                        if (Owner.Uri.Raw != uri)
                        {
                            Contact contact = Owner.ContactList.FindOrCreateContact(uri, new AsyncBizOperation());
                            // Contacts that cannot be found or created are left out.
                            if (contact != null)
                            {
                                contacts.Add(contact);
                            }
                        }
                    }
                }
            }
            return contacts;
        }
    }
}
