using System;

namespace Imps.Client.CommLayer
{
    /// <summary>
    /// A SIP connection could not connect, send or receive; Status tells the caller how to go on.
    /// </summary>
    [Serializable]
    public class SipConnectionException : Exception
    {
        private SipStatus _status;

        public SipConnectionException(string message)
            : base(message)
        {
        }

        public SipConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SipStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }
}
