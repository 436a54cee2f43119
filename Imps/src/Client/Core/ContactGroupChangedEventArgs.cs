using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A contact group was added, deleted or changed.
    /// </summary>
    public class ContactGroupChangedEventArgs : EventArgs
    {
        private ContactGroupBase _contactGroup;
        private ContactGroupEventType _eventType;

        public ContactGroupChangedEventArgs(ContactGroupBase contactGroup, ContactGroupEventType eventType)
        {
            _contactGroup = contactGroup;
            _eventType = eventType;
        }

        public ContactGroupBase ContactGroup
        {
            get { return _contactGroup; }
        }

        public ContactGroupEventType EventType
        {
            get { return _eventType; }
        }
    }
}
