using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A personal group was dissolved by its manager.
    /// </summary>
    public class MemberDestroyedEventArgs : EventArgs
    {
        private PersonalGroupMember _member;
        private string _groupUri;
        private string _memberUri;
        private DateTime _beginTime;
        private DateTime _destroyTime;
        private string _reason;
        private string _nickname;

        public MemberDestroyedEventArgs(PersonalGroupMember member, string groupUri, string memberUri, DateTime beginTime, DateTime destroyTime, string reason, string nickname)
        {
            _member = member;
            _groupUri = groupUri;
            _memberUri = memberUri;
            _beginTime = beginTime;
            _destroyTime = destroyTime;
            _reason = reason;
            _nickname = nickname;
        }

        public PersonalGroupMember Member
        {
            get { return _member; }
        }

        public string GroupUri
        {
            get { return _groupUri; }
        }

        public string MemberUri
        {
            get { return _memberUri; }
        }

        public DateTime BeginTime
        {
            get { return _beginTime; }
        }

        public DateTime DestroyTime
        {
            get { return _destroyTime; }
        }

        public string Reason
        {
            get { return _reason; }
        }

        public string Nickname
        {
            get { return _nickname; }
        }
    }
}
