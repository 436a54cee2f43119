/*
 * Links one contact to one dialog and tracks the participant's state together with a timestamp.
 * While the contact is non-null, it listens for the contact's type change and the dialog's close.
 * A type change swaps in the new contact instance and moves the subscription to it; closing the
 * dialog detaches the handlers. State changes are reported to the dialog only when the value
 * actually differs.
 */
using System;
using Imps.Utils;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.Core {
    /// <summary>
    /// 表示会话的参与者
    /// </summary>
    public class ConversationParticipant {

        private Dialog _dialog;
        private Contact _contact;
        private bool _block;
        private ParticipantState _state;
        private DateTime _stateTime;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="contact">关联的联系人</param>
        public ConversationParticipant(Contact contact, Dialog dialog) {
            _contact = contact;
            _dialog = dialog;
            // A null contact gets no subscriptions, so dialog_Closed is not hooked either.
            if (contact !=null )
            {
                _contact.TypeChanged += new EventHandler<ContactTypeChangedEventArgs>(_contact_TypeChanged);
                dialog.Closed += new EventHandler(dialog_Closed);
            }
        }

        private void dialog_Closed(object sender, EventArgs e)
        {
            _contact.TypeChanged -= new EventHandler<ContactTypeChangedEventArgs>(_contact_TypeChanged);
            _dialog.Closed -= new EventHandler(dialog_Closed);
            _contact.TypeChanged -= new EventHandler<ContactTypeChangedEventArgs>(_contact_TypeChanged);
        
        }

        private void _contact_TypeChanged(object sender, ContactTypeChangedEventArgs e)
        {
            _contact.TypeChanged -= new EventHandler<ContactTypeChangedEventArgs>(_contact_TypeChanged);
            this._contact = e.NewContactInstance;
            _contact.TypeChanged += new EventHandler<ContactTypeChangedEventArgs>(_contact_TypeChanged);
            // After the swap, if the new instance is online and the dialog status is None, meaning
            // no invite is in progress, the status moves to Inviting and an invite is sent.
            if (Imps.Common.MainPresenceHelper.IsOnline(_contact.Presence.MainPresence)
                && _dialog.Status == DialogStatus.None)
            {
                _dialog.Status = DialogStatus.Inviting;
                _dialog.AsyncSendInvite();
            }
        }

        /// <summary>
        /// 参与者所属的会话
        /// </summary>
        public Dialog OwnerDialog {
            get { return _dialog; }
            internal set { _dialog = value; }
        }

        /// <summary>
        /// 参与者联系人
        /// </summary>
        public Contact Contact {
            get { return _contact; }
        }

        /// <summary>
        /// 改变状态的时间
        /// </summary>
        public DateTime StateTime {
            get { return _stateTime; }
        }

        /// <summary>
        /// 参与者的状态
        /// </summary>
        public ParticipantState State 
        {
            get { return _state; }
            set
            {
                // StateTime is refreshed on every set, even when the value is unchanged, while the
                // dialog event fires only on a real change.
                ParticipantState pre = _state;
                _state = value;
                if (pre != _state)
                    _dialog.RaiseParticipantStateChange(new ParticipantEventArgs(this));
                _stateTime = DateTime.Now;
            }
        }
    }
}
