using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A request from another user to add the current user as a buddy.
    /// </summary>
    public class AddBuddyApplicationEventArgs : EventArgs
    {
        private string _uri;
        private bool _isByMobileNo;
        private DateTime _time;
        private string _desc;

        public AddBuddyApplicationEventArgs(string uri, bool isByMobileNo, DateTime time, string desc)
        {
            _uri = uri;
            _isByMobileNo = isByMobileNo;
            _time = time;
            _desc = desc;
        }

        public string Uri
        {
            get { return _uri; }
        }

        public bool IsByMobileNo
        {
            get { return _isByMobileNo; }
        }

        public DateTime Time
        {
            get { return _time; }
        }

        public string Description
        {
            get { return _desc; }
        }
    }
}
