using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The answer to a buddy request the current user made.
    /// </summary>
    public class AddBuddyResultEventArgs : EventArgs
    {
        private Contact _contact;
        private bool _isMobileNoAdd;

        public AddBuddyResultEventArgs(Contact contact, bool isMobileNoAdd)
        {
            _contact = contact;
            _isMobileNoAdd = isMobileNoAdd;
        }

        public Contact Contact
        {
            get { return _contact; }
        }

        public bool IsMobileNoAdd
        {
            get { return _isMobileNoAdd; }
        }
    }
}
