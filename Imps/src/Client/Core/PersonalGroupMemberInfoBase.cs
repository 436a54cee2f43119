/*
 * Stores the group nickname and identity of one group member in a property dictionary, and derives
 * from the identity the manager checks, the reject-or-waiting check and an identity icon. Setting
 * the nickname also updates its rich-text form, and for PersonalGroupMemberInfo the owner's
 * personal name.
 */
using System;
using Imps.Client.Resource;
using System.Drawing;

namespace Imps.Client.Core
{
    public class PersonalGroupMemberInfoBase : PropertyDictionary ,IDisposable
    {
        /// <summary>
        /// Shares its plain text with GroupNickName; the setter and Dispose update it.
        /// </summary>
        private rich_string _richGroupNickName = new rich_string();
        #region Public
        /// <summary>
        /// 富文本
        /// </summary>
        public rich_string RichGroupNickName
        {
            get { return _richGroupNickName; }
        }
        public ProposedData<string> GroupNickName
        {
            get { return InnerGetPropertyValue<ProposedData<string>>("GroupNickName"); }
            internal set 
            { 
                InnerSetPropertyValue<ProposedData<string>>("GroupNickName", value);
                // A null nickname is stored, but the rich text and the personal name keep their
                // previous values.
                if (value != null)
                {
                    _richGroupNickName.plane_text = value.Value;
                    // Only member-info objects pass the nickname on to their owner's PersonalInfo
                    // name, wrapped as a ContactInfoItem.
                    if (this is PersonalGroupMemberInfo)
                    {
                        ((this as PersonalGroupMemberInfo).Owner.PersonalInfo).Name = new ContactInfoItem<string>(value);
                    }
                }
            }
        }


        public ProposedData<UserIdentity> GroupUserIdentity
        {
            get { return InnerGetPropertyValue<ProposedData<UserIdentity>>("GroupUserIdentity"); }
            internal set { InnerSetPropertyValue<ProposedData<UserIdentity>>("GroupUserIdentity", value); }
        }

        public bool IsManagerOrSuperManager
        {
            get 
            {
                // True for Manager and SuperManager only; the Enable permission properties build
                // on this.
                return this.GroupUserIdentity.Value == UserIdentity.Manager ||
                   this.GroupUserIdentity.Value == UserIdentity.SuperManager;
            }
        }

        internal bool IsRejctOrWaitingApprove
        {
            get
            {
                return this.GroupUserIdentity.Value == UserIdentity.Rejct ||
                   this.GroupUserIdentity.Value == UserIdentity.WaitingApprove;
            }
        }
        public Image GroupIdentityImage 
        {
            get 
            {
                // SuperManager and Manager each get a distinct icon; every other identity gets
                // null.
                switch (GroupUserIdentity.Value)
                {
                    case UserIdentity.SuperManager:     
                        return ImpsIcons.PGroupSuperManager;
                    case UserIdentity.Manager:
                        return ImpsIcons.PGroupManager;
                    default:
                        return null;
                }
            }
        }

        private int _groupStatus;
        public int GroupStatus
        {
            get { return _groupStatus; }
            internal set { _groupStatus = value; }
        }
        public virtual void Dispose()
        {
            // Only the rich-text nickname is cleared; the property values stay as they are.
            this.RichGroupNickName.plane_text = String.Empty;
        }
        #endregion
    }
}
