using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A message was received in a dialog.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private Message _message;

        public MessageEventArgs(Message message)
        {
            _message = message;
        }

        public Message Message
        {
            get { return _message; }
        }
    }
}
