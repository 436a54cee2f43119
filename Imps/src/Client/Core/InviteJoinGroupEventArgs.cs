using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A contact invites the current user into a personal group.
    /// </summary>
    public class InviteJoinGroupEventArgs : EventArgs
    {
        private Contact _contact;
        private PersonalGroup _group;

        public InviteJoinGroupEventArgs(Contact contact, PersonalGroup group)
        {
            _contact = contact;
            _group = group;
        }

        public Contact Contact
        {
            get { return _contact; }
        }

        public PersonalGroup Group
        {
            get { return _group; }
        }
    }
}
