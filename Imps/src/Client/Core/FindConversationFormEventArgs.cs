using System;
using System.Threading;

namespace Imps.Client.Core
{
    /// <summary>
    /// Asks the host for the window of a conversation (ConversationManager.FindConversationForm).
    /// The host sets Signal once the window is there; ConversationManager waits for it at most 30
    /// seconds. The contact and the preview text are not kept: the message itself follows through
    /// Dialog.MessageRecieved.
    /// </summary>
    public class FindConversationFormEventArgs : EventArgs
    {
        private Conversation _conversation;
        private AutoResetEvent _signal;

        public FindConversationFormEventArgs(Conversation conversation, AutoResetEvent signal, Contact contact, string message)
        {
            _conversation = conversation;
            _signal = signal;
        }

        public Conversation Conversation
        {
            get { return _conversation; }
        }

        public AutoResetEvent Signal
        {
            get { return _signal; }
        }
    }
}
