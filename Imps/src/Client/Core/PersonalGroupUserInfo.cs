/*
 * Describes the current user's own membership in one group, and turns the user's identity there
 * into the Enable flags the UI checks. Some flags are for SuperManager only, some for Manager or
 * SuperManager, and some for anyone not rejected or waiting for approval. A few of them also
 * require the user to be logged on. CommitChanges hands the group to PersonalGroupManager to
 * update the user's info.
 */
using System.Drawing;

using Imps.Client.Utils;

using Imps.Client.Resource;
namespace Imps.Client.Core
{
    public class PersonalGroupUserInfo : PersonalGroupMemberInfoBase,ICommittable
    {
        private PersonalGroup _owner;
        public PersonalGroupUserInfo(PersonalGroup owner) 
        {
            _owner = owner;
        }

        public PersonalGroup Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Stored in the property dictionary, like the other ProposedData properties; nothing is
        /// read or sent until CommitChanges.
        /// </summary>
        public ProposedData<PersonalGroupReceiveMessagePolicy> GroupReceiveMessagePolicy
        {
            get { return InnerGetPropertyValue<ProposedData<PersonalGroupReceiveMessagePolicy>>("GroupReceiveMessagePolicy"); }
            internal set { InnerSetPropertyValue<ProposedData<PersonalGroupReceiveMessagePolicy>>("GroupReceiveMessagePolicy", value); }
        }
        public ProposedData<bool> GroupReceiveSMSPolicy
        {
            get { return InnerGetPropertyValue<ProposedData<bool>>("GroupReceiveSMSPolicy"); }
            internal set { InnerSetPropertyValue<ProposedData<bool>>("GroupReceiveSMSPolicy", value); }
        }




        public bool EnableInviteFriends
        {

            get
            {
                // SuperManager only.
                return this.GroupUserIdentity.Value == UserIdentity.SuperManager;
            }
        }
        public bool EnableDeleteGroup
        {
            get
            {
                return this.GroupUserIdentity.Value == UserIdentity.SuperManager;
            }
        }
        public bool EnableModifyGroupInfo
        {
            get
            {
                // Requires Manager or SuperManager, and the user must be logged on at the moment
                // the flag is read.
                return this.IsManagerOrSuperManager &&
                    Owner.Owner.Status == UserAccountStatus.Logon;
            }
        }
        public bool EnableApproveApply
        {
            get
            {
                // Manager or SuperManager, regardless of logon status.
                return this.IsManagerOrSuperManager;
            }
        }
        public bool EnableDeleteGroupMember
        {

            get
            {
                return this.IsManagerOrSuperManager;
            }

        }
        public bool EnableSetGroupMemberIdentity
        {
            get
            {
                // Only the SuperManager may change other members' identities.
                return this.GroupUserIdentity.Value == UserIdentity.SuperManager;
            }
        }

        public bool EnableGroupManage
        {
            get
            {
                return this.IsManagerOrSuperManager;
            }
        }

        public bool EnableModifyGroupAnnounceMent
        {
            get
            {
                return this.IsManagerOrSuperManager;
            }
        }

        public bool EnableGroupSendSMS
        {
            get
            {
                // SuperManager only, unlike sending ordinary group messages.
                return this.GroupUserIdentity.Value == UserIdentity.SuperManager;
            }
        }

        public bool EnableGroupSendMessage
        {
            get
            {
                // Anyone except members who are rejected or waiting for approval.
                return !this.IsRejctOrWaitingApprove;
            }
        }

        public bool EnableViewMembers
        {
            get
            {
                return !this.IsRejctOrWaitingApprove;
            }
        }

        public bool EnableModifyMyInfo
        {
            get
            {
                // Not rejected or waiting, and logged on at the moment the flag is read.
                return !this.IsRejctOrWaitingApprove &&
                    Owner.Owner.Status == UserAccountStatus.Logon;
            }
        }

        public Image ApproveStateImage
        {
            get
            {
                // Waiting-for-approval and rejected each get their own icon; every other identity
                // gets null.
                switch (GroupUserIdentity.Value)
                {
                    case UserIdentity.WaitingApprove:
                        return ImpsIcons.PGroupWaitReply;
                    case UserIdentity.Rejct:
                        return ImpsIcons.PGroupReject;
                    default:
                        return null;
                }
            }
        }


        #region ICommittable 成员

        /// <summary>
        /// The update is started through PersonalGroupManager with the caller's operation. True
        /// means only that the call did not throw; if it throws, the exception is swallowed and
        /// false is returned.
        /// </summary>
        public bool CommitChanges(AsyncBizOperation op)
        {
            try
            {
                Owner.Owner.PersonalGroupManager.AsyncUpdatePersonalInfo(Owner, op);
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
    }

}
