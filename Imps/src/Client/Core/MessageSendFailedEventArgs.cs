using System;
using Imps.Client.Base;

namespace Imps.Client.Core
{
    /// <summary>
    /// A message of a dialog could not be sent.
    /// </summary>
    public class MessageSendFailedEventArgs : EventArgs
    {
        private Message _message;
        private SipRequest _request;
        private Exception _exception;
        private string _errorMessage;

        public MessageSendFailedEventArgs(Message message, SipRequest request, Exception exception, string errorMessage)
        {
            _message = message;
            _request = request;
            _exception = exception;
            _errorMessage = errorMessage;
        }

        public Message Message
        {
            get { return _message; }
        }

        public SipRequest Request
        {
            get { return _request; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
    }
}
