using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    /// <summary>
    /// The information of some personal group members changed.
    /// </summary>
    public class GroupMembersInfoChangedEventArgs : EventArgs
    {
        private List<PersonalGroupMember> _members;

        public GroupMembersInfoChangedEventArgs(List<PersonalGroupMember> members)
        {
            _members = members;
        }

        public List<PersonalGroupMember> Members
        {
            get { return _members; }
        }
    }
}
