using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A change of the whole contact list.
    /// </summary>
    public class ContactListEventArgs : EventArgs
    {
        private ContactListEvent _contactListEvent;

        public ContactListEventArgs(ContactListEvent contactListEvent)
        {
            _contactListEvent = contactListEvent;
        }

        public ContactListEvent EventType
        {
            get { return _contactListEvent; }
        }
    }
}
