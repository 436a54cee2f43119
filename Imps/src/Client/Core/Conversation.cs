/*
 * Tracks one conversation: a local Guid, a SIP call id shared by its requests, and the dialogs
 * opened within it. The call id is either supplied by the caller or drawn from the owner's SIP
 * connection, and a CSeq counter starting at 1 numbers the requests sent on it. A temporary-group
 * request is sent at most once per conversation. Close either waits while the current dialog still
 * expects message responses, or removes the conversation from the owner's manager and raises
 * Closed on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client;
using Imps.Client.Base;
using Imps.Common;
using Imps.Utils;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class Conversation : UserItemBase
    {
        private Guid _id;
        private long _callId;
        private DialogCollection _dialogs;
        /// <summary>
        /// Next CSeq on this call id. It is post-incremented per request, so the first request
        /// carries 1.
        /// </summary>
        private int _cSeq = 1;
        private AsyncBizOperation _bizOperation;
        private Dialog _currentDialog;
        private bool _hasCreateTempGroup;
        private bool _isClosed;
        private bool _ownerFormCreated;

        // 产生一个新的讨论
        internal Conversation(User owner)
            : this(owner, null)
        {
        }

        /// <summary>
        /// A null callId takes the next id from the owner's SIP connection.
        /// </summary>
        internal Conversation(User owner, long? callId)
            : base(owner)
        {
            _id = Guid.NewGuid();
            if (callId != null)
                _callId = callId.Value;
            else
                _callId = Owner.SipConnection.NextCallId();
            _dialogs = new DialogCollection();
        }

        #region event AddDialog
        public event EventHandler<DialogEventArgs> AddDialog;
        #endregion
        #region event Closed
        public event EventHandler Closed;
        #endregion


        #region attribute
        public bool OwnerFormCreated
        {
            get { return _ownerFormCreated; }
            set { _ownerFormCreated = value; }
        }


        public bool IsClosed
        {
            get { return _isClosed; }
            set { _isClosed = value; }
        }


        public Guid Id
        {
            get { return _id; }
        }


        public long CallId
        {
            get { return _callId; }
        }


        public DialogCollection Dialogs
        {
            get { return _dialogs; }
        }


        /// <summary>
        /// Created lazily, so reads never return null; assigning null makes the next read create a
        /// fresh operation.
        /// </summary>
        public AsyncBizOperation BizOperation
        {
            get
            {
                if (_bizOperation == null)
                    _bizOperation = new AsyncBizOperation();
                return _bizOperation;
            }
            set { _bizOperation = value; }
        }


        /// <summary>
        /// The newest dialog (the last one in Dialogs) wins. The explicitly set value is returned
        /// only while Dialogs is empty.
        /// </summary>
        public Dialog CurrentDialog
        {
            get
            {
                if (Dialogs.Count > 0)
                    return Dialogs[Dialogs.Count - 1];
                return _currentDialog;
            }
            internal set { _currentDialog = value; }
        }
        #endregion

        /// <summary>
        /// Returns the first dialog whose To matches exactly, or null when none does.
        /// </summary>
        public Dialog FindDialog(string to)
        {
            foreach (Dialog dialog in Dialogs)
            {
                if (dialog.To == to)
                    return dialog;
            }
            return null;
        }

        #region 
        internal void AsyncCreateTemporaryGroup(List<Contact> contacts)
        {
            // The flag is set under the lock before sending, so any later call returns even if the
            // first request fails.
            lock (this)
            {
                if (_hasCreateTempGroup)
                    return;
                _hasCreateTempGroup = true;
            }

            SipRequest request = CreateSipRequest("S", _callId, _cSeq++);
            #region 发送请求
            request.Message.AddHeader(new SipcEventHeader("CreateTemporaryGroup"));
            request.Message.AddHeader(new SipcSupportedHeader("text/html-fragment"));
            StringWriter strWriter = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(strWriter, null, delegate(System.Xml.XmlWriter writer, object context)
            {
                writer.WriteStartElement("participants");

                foreach (Contact contact in contacts)
                {
                    writer.WriteStartElement("participant");
                    writer.WriteAttributeString("uri", contact.Uri.Raw);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
            request.Message.Body = strWriter.ToString();

            // Only status 520 is reported, as a limit-exceeded error; every other response is
            // ignored here.
            request.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
                {
                    SipResponse response = e.Response;
                    if (response.Message.StatusCode == 520)
                        Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Conversation.MsgLimitExceeded), BizOperation);
                };
            #endregion
            ErrorHelper.HandleSendRequestErrorAndTimeout(request);
            SendSipMessage(request);
        }
        #endregion

        #region Close
        public void Close()
        {
            lock (this)
            {
                if (!_isClosed)
                {
                    // Closing is postponed while sent messages await responses. The dialog is
                    // marked WaitingClose, and the conversation stays open and registered.
                    if (CurrentDialog != null && CurrentDialog.WaitingMessageResponseCount > 0)
                    {
                        CurrentDialog.WaitingClose = true;
                        return;
                    }

                    _isClosed = true;

                    Dialogs.Clear();
                    // The check and the removal both run while holding the collection, so a
                    // conversation that is already gone is skipped.
                    lock (Owner.ConversationManager.Conversations)
                    {
                        if (Owner.ConversationManager.Conversations.Contains(this))
                            Owner.ConversationManager.Conversations.Remove(this);
                    }
                    // Closed is raised once, since _isClosed is set above and later calls skip
                    // this block.
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, Closed, EventArgs.Empty);
                }
            }
        }
        #endregion

        internal void RaiseAddDialog(DialogEventArgs e)
        {
            if (AddDialog != null)
                FuncDispatcher.InvokeEventHandlerInUiThread(this, AddDialog, e);
        }
    }
}
