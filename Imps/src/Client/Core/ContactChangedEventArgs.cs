using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A contact was added, deleted or changed; for property and presence changes the inner
    /// change lists are handed on, for a move between groups the target group.
    /// </summary>
    public class ContactChangedEventArgs : EventArgs
    {
        private Contact _contact;
        private ContactEventType _contactEventType;
        private PropertiesChangedEventArgs _contactInfoPropertiesChangedEventArgs;
        private PropertiesChangedEventArgs _presencePropertiesChangedEventArgs;
        private int? _targetGroupId;

        public ContactChangedEventArgs(Contact contact, ContactEventType contactEventType)
        {
            _contact = contact;
            _contactEventType = contactEventType;
        }

        public Contact Contact
        {
            get { return _contact; }
        }

        public ContactEventType ContactEventType
        {
            get { return _contactEventType; }
        }

        public PropertiesChangedEventArgs ContactInfoPropertiesChangedEventArgs
        {
            get { return _contactInfoPropertiesChangedEventArgs; }
            set { _contactInfoPropertiesChangedEventArgs = value; }
        }

        public PropertiesChangedEventArgs PresencePropertiesChangedEventArgs
        {
            get { return _presencePropertiesChangedEventArgs; }
            set { _presencePropertiesChangedEventArgs = value; }
        }

        public int? TargetGroupId
        {
            get { return _targetGroupId; }
            set { _targetGroupId = value; }
        }
    }
}
