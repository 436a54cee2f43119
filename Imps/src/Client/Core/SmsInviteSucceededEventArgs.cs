using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A mobile number invited by SMS has opened the service.
    /// </summary>
    public class SmsInviteSucceededEventArgs : EventArgs
    {
        private string _uri;
        private string _sipUri;

        public SmsInviteSucceededEventArgs(string uri, string sipUri)
        {
            _uri = uri;
            _sipUri = sipUri;
        }

        public string Uri
        {
            get { return _uri; }
        }

        public string SipUri
        {
            get { return _sipUri; }
        }
    }
}
