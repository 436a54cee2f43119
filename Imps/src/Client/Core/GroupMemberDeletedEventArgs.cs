using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A member was removed from a personal group.
    /// </summary>
    public class GroupMemberDeletedEventArgs : EventArgs
    {
        private string _nickname;
        private PersonalGroupMember _member;

        public GroupMemberDeletedEventArgs(string nickname, PersonalGroupMember member)
        {
            _nickname = nickname;
            _member = member;
        }

        public string Nickname
        {
            get { return _nickname; }
        }

        public PersonalGroupMember Member
        {
            get { return _member; }
        }
    }
}
