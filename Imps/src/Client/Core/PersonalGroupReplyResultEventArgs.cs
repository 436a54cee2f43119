using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The answer to the current user's request to join a personal group. IsByApprover is false
    /// when the system let the user in without a manager's decision.
    /// </summary>
    public class PersonalGroupReplyResultEventArgs : EventArgs
    {
        private PersonalGroup _group;
        private string _approveAdvice;
        private string _approverNickname;
        private bool _isByApprover;

        public PersonalGroupReplyResultEventArgs(PersonalGroup group, string approveAdvice, string approverNickname)
            : this(group, approveAdvice, approverNickname, true)
        {
        }

        public PersonalGroupReplyResultEventArgs(PersonalGroup group, string approveAdvice, string approverNickname, bool isByApprover)
        {
            _group = group;
            _approveAdvice = approveAdvice;
            _approverNickname = approverNickname;
            _isByApprover = isByApprover;
        }

        public PersonalGroup Group
        {
            get { return _group; }
        }

        public string ApproveAdvice
        {
            get { return _approveAdvice; }
        }

        public string ApproverNickname
        {
            get { return _approverNickname; }
        }

        public bool IsByApprover
        {
            get { return _isByApprover; }
        }
    }
}
