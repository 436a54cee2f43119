using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A member joined or left a personal group.
    /// </summary>
    public class PersonalGroupMemberEventArgs : EventArgs
    {
        private PersonalGroupMember _member;

        public PersonalGroupMemberEventArgs(PersonalGroupMember member)
        {
            _member = member;
        }

        public PersonalGroupMember Member
        {
            get { return _member; }
        }
    }
}
