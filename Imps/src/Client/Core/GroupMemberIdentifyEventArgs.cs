using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The current user's identity in a personal group changed.
    /// </summary>
    public class GroupMemberIdentifyEventArgs : EventArgs
    {
        private PersonalGroup _group;
        private UserIdentity _identity;

        public GroupMemberIdentifyEventArgs(PersonalGroup group, UserIdentity identity)
        {
            _group = group;
            _identity = identity;
        }

        public PersonalGroup Group
        {
            get { return _group; }
        }

        public UserIdentity Identity
        {
            get { return _identity; }
        }
    }
}
