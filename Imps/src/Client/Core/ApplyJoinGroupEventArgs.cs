using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A user asks to join a personal group the current user manages.
    /// </summary>
    public class ApplyJoinGroupEventArgs : EventArgs
    {
        private string _memberUri;
        private string _nickname;
        private string _note;
        private PersonalGroup _group;

        public ApplyJoinGroupEventArgs(string memberUri, string nickname, string note, PersonalGroup group)
        {
            _memberUri = memberUri;
            _nickname = nickname;
            _note = note;
            _group = group;
        }

        public string MemberUri
        {
            get { return _memberUri; }
        }

        public string Nickname
        {
            get { return _nickname; }
        }

        public string Note
        {
            get { return _note; }
        }

        public PersonalGroup Group
        {
            get { return _group; }
        }
    }
}
