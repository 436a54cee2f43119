using System;
using System.Collections.Generic;
using Imps.Client.Core;

namespace SolleRel.TalraTor.Event
{
    /// <summary>
    /// 会话控制：即时消息的收发
    /// The SDK has no conversation windows, so this class takes their place for the core: each
    /// conversation it sends in, and each one the core asks a window for
    /// (ConversationManager.FindConversationForm), counts as having its window, and the messages and
    /// send failures of its dialogs reach the host through SDK_ReceiveMessage and SDK_Error.
    /// </summary>
    public class ConversationControl : IConversationManager
    {
        private TalraTor _frameworkWnd;

        public ConversationControl(TalraTor framework)
        {
            _frameworkWnd = framework;
            Manager.FindConversationForm += new EventHandler<FindConversationFormEventArgs>(Manager_FindConversationForm);
        }

        private ConversationManager Manager
        {
            get { return _frameworkWnd.AccountManager.CurrentUser.ConversationManager; }
        }

        /// <summary>
        /// 给一个联系人发送即时消息
        /// An open conversation with the contact is used again; otherwise a new one is opened, which
        /// invites the contact first when it is online.
        /// </summary>
        public void SendIM(Imps.Client.Core.Contact contact, string message)
        {
            if (contact == null)
            {
                _frameworkWnd.doSDK_Error(this, ErrorType.SendIM, "没有找到该用户");
                return;
            }
            try
            {
                Dialog dialog = FindDialog(contact.Uri.Raw);
                if (dialog == null)
                {
                    dialog = Manager.OpenConversation(contact).CurrentDialog;
                }
                Join(dialog.CurrentConversation);
                dialog.AsyncSendIm(message);
            }
            catch (Exception ex)
            {
                _frameworkWnd.doSDK_Error(this, ErrorType.SendIM, ex);
            }
        }

        /// <summary>
        /// 多人会话：把几个联系人放到一个会话中发送
        /// </summary>
        public void SendIM(List<Imps.Client.Core.Contact> contacts, string message)
        {
            if (contacts == null || contacts.Count == 0)
            {
                _frameworkWnd.doSDK_Error(this, ErrorType.SendIM, "没有找到该用户");
                return;
            }
            try
            {
                Conversation conv = Manager.OpenConversation(contacts);
                Join(conv);
                conv.CurrentDialog.AsyncSendIm(message);
            }
            catch (Exception ex)
            {
                _frameworkWnd.doSDK_Error(this, ErrorType.SendIM, ex);
            }
        }

        private Dialog FindDialog(string uri)
        {
            lock (Manager.Conversations)
            {
                foreach (Conversation conv in Manager.Conversations)
                {
                    Dialog dialog = conv.FindDialog(uri);
                    if (!conv.IsClosed && dialog != null && !dialog.IsClosed)
                    {
                        return dialog;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Marks the conversation as shown and hooks it and its dialogs. Handlers are removed before
        /// they are added, so joining twice hooks once.
        /// </summary>
        private void Join(Conversation conv)
        {
            conv.OwnerFormCreated = true;
            conv.AddDialog -= new EventHandler<DialogEventArgs>(conv_AddDialog);
            conv.AddDialog += new EventHandler<DialogEventArgs>(conv_AddDialog);
            foreach (Dialog dialog in conv.Dialogs)
            {
                Join(dialog);
            }
        }

        private void Join(Dialog dialog)
        {
            dialog.MessageRecieved -= new EventHandler<MessageEventArgs>(dialog_MessageRecieved);
            dialog.MessageRecieved += new EventHandler<MessageEventArgs>(dialog_MessageRecieved);
            dialog.SendMessageFailed -= new EventHandler<MessageSendFailedEventArgs>(dialog_SendMessageFailed);
            dialog.SendMessageFailed += new EventHandler<MessageSendFailedEventArgs>(dialog_SendMessageFailed);
        }

        /// <summary>
        /// The core waits for the window of a conversation that has none yet (a message or a
        /// failure arrives in it): joining the conversation is the window.
        /// </summary>
        private void Manager_FindConversationForm(object sender, FindConversationFormEventArgs e)
        {
            try
            {
                Join(e.Conversation);
            }
            finally
            {
                e.Signal.Set();
            }
        }

        private void conv_AddDialog(object sender, DialogEventArgs e)
        {
            Join(e.Dialog);
        }

        /// <summary>
        /// Only the instant messages the user receives; notices and the user's own auto-replies,
        /// which a window would also show, are left out.
        /// </summary>
        private void dialog_MessageRecieved(object sender, MessageEventArgs e)
        {
            Message msg = e.Message;
            if (!(msg is IMMessage) || !msg.IsReceive)
            {
                return;
            }
            Imps.Client.Core.Contact contact = _frameworkWnd.AccountManager.CurrentUser.ContactList.FindContact(msg.FromUri);
            _frameworkWnd.doSDK_ReceiveMessage(this, msg.OwnerDialog.CurrentConversation, contact, msg.Content);
        }

        private void dialog_SendMessageFailed(object sender, MessageSendFailedEventArgs e)
        {
            string reason = e.ErrorMessage;
            if (string.IsNullOrEmpty(reason) && e.Exception != null)
            {
                reason = e.Exception.Message;
            }
            string content = (e.Message != null) ? e.Message.Content : string.Empty;
            _frameworkWnd.doSDK_Error(this, ErrorType.SendIM, string.Format("消息发送失败：{0}\r\n{1}", reason, content));
        }
    }
}
