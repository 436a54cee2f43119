/*
 * Carries the conversation, the sending contact and the text of a received message to
 * SDK_ReceiveMessage handlers, all read-only.
 */
using System;
using Imps.Client.Core;

namespace SolleRel.TalraTor.Event
{
    public class SDK_ReceiveMessageEventArgs : EventArgs
    {
        private Conversation conv;
        private Imps.Client.Core.Contact contact;
        private string message;

        public Conversation Conversation
        {
            get { return conv; }
        }
        public Imps.Client.Core.Contact Contact
        {
            get { return contact; }
        }
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// Local time taken when the object is built, since field initializers run as part of
        /// construction.
        /// </summary>
        private DateTime dt = System.DateTime.Now;
        public DateTime DateTime
        {
            get { return dt; }
        }

        public SDK_ReceiveMessageEventArgs(Conversation conv,Imps.Client.Core.Contact contact, string message)
        {
            this.conv = conv;
            this.contact = contact;
            this.message = message;
        }
    }
}
