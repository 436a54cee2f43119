/*
 * Represents one member of a personal group as a Contact, and most of its abilities depend on the
 * matching entry in the owner's contact list. OwnerContact looks up that entry lazily and caches
 * it. It also subscribes to the entry's personal-info changes, so a display-name change recomputes
 * the group nickname and notifies the PersonalGroupManager. Display names come from the member
 * info's group nickname, falling back to the Sid. CompareTo orders members by presence, then group
 * identity, then name, and Dispose detaches the subscription.
 */
using System;
using System.Xml;
using Imps.Common;

namespace Imps.Client.Core
{
    public class PersonalGroupMember : Contact, IComparable<PersonalGroupMember>
    {
        private PersonalGroupMemberInfo _memberInfo;
        public PersonalGroupMember(User owner, string uri, PersonalGroup ownerGroup)
            :base(owner, uri,false)
        {
            this._ownerGroup = ownerGroup;
            // Built with this member and kept for the member's whole life. DisplayName,
            // RichDisplayName and CompareTo all read it.
            _memberInfo = new PersonalGroupMemberInfo(this);
        }
        #region Properties
        private PersonalGroup _ownerGroup;
        public PersonalGroup OwnerGroup
        {
            get { return _ownerGroup; }
        }
        /// <summary>
        /// 群成员当前对应的联系人，可能为空
        /// </summary>
        private Contact _ownerContact;
        public Contact OwnerContact
        {
            get
            {
                // While no contact is found, the lookup repeats on every get. A found contact is
                // cached, and if it is neither a ChatFriend nor a Stranger its PropertiesChanged
                // handler is attached once. A ChatFriend or Stranger is cached too but never
                // returned, so the check below keeps answering null without looking up again.
                if (_ownerContact == null)
                {
                    _ownerContact = Owner.ContactList.FindContact(this.Uri.Raw, false);
                    if ((_ownerContact is ChatFriend) || (_ownerContact is Stranger))
                        return null;
                    if (null != _ownerContact)
                        this._ownerContact.PersonalInfo.PropertiesChanged += new EventHandler<PropertiesChangedEventArgs>(PersonalInfo_PropertiesChanged);
                  
                   
                }
                if ((_ownerContact is ChatFriend) || (_ownerContact is Stranger))
                    return null;
                return _ownerContact;
            }
        }

        public PersonalGroupMemberInfo GroupMemeberInfo 
        {
            get
            {
                return _memberInfo;
            }
        }

        /// <summary>
        /// 是否可以保存/使用本人的图像。
        /// </summary>
        public override bool CanSaveAndUseMyPortrait
        {
            get
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// 联系的类型
        /// </summary>
        public override ContactType Type
        {
            get { return Imps.Common.ContactType.PersonalGroupMember; }
        }

        /// <summary>
        /// 联系人在UI上将要显示的字符
        /// </summary>
        public override string DisplayName
        {
            get 
            {
                // An empty nickname falls back to the Sid taken from this member's URI.
                if(String.IsNullOrEmpty(GroupMemeberInfo.GroupNickName.Value))
                    return this.Uri.Sid.ToString();
                return GroupMemeberInfo.GroupNickName;
            }
            internal set 
            {

                GroupMemeberInfo.GroupNickName.Value = value;
                return; 
            }
        }
        public override rich_string RichDisplayName
        {
            get
            {
                // When the stored rich nickname has empty plain text, it is filled in from
                // DisplayName before being returned.
                if (String.IsNullOrEmpty(GroupMemeberInfo.RichGroupNickName.plane_text))
                    GroupMemeberInfo.RichGroupNickName.plane_text = DisplayName;
                return GroupMemeberInfo.RichGroupNickName;
            }
        }

        internal override bool CanSubscribedPresence
        {
            get { return false; }
        }

        internal override void WriteContactSetInfoXml(XmlTextWriter writer)
        {
        }

        public override bool EnableIM
        {
            // IM depends only on this member's own presence being Online, not on having a matching
            // contact.
            get { return this.Presence.MainPresence == Common.MainPresence.Online;}
        }

        public override bool EnableIvr
        {
            // IVR, multi-party IM, file sending and SMS all require a matching contact and then
            // defer to it; without one they are all false.
            get { return ((this.OwnerContact != null) && this.OwnerContact.EnableIvr); }
        }

        public override bool EnableMultiIM
        {
            get { return ((this.OwnerContact != null) && this.OwnerContact.EnableMultiIM); }
        }

        public override bool EnableInvite
        {
            get 
            {
                // With a matching contact, that contact's rule applies; without one, inviting is
                // allowed only while this member is Online.
                if (this.OwnerContact != null)
                    return this.OwnerContact.EnableInvite;
                return (this.Presence.MainPresence == Common.MainPresence.Online); 
            }
        }

        public override bool EnableSendFile
        {
            get { return ((this.OwnerContact != null) && this.OwnerContact.EnableSendFile); }
        }

        public override bool EnableSMS
        {
            get { return ((this.OwnerContact != null) && this.OwnerContact.EnableSMS); }
        }

        public override bool EnableEditUserSetProfile
        {
            get 
            {
                // Only the member whose raw URI equals the logged-in owner's URI may edit its own
                // profile.
                if (this.Uri.Raw == this.Owner.Uri.Raw)
                    return true;
                return false;
            }
        }

        #region 私有方法
        void ContactList_ContactsChanged(object sender, ContactsChangedEventArgs e)
        {
            foreach (ContactChangedEventArgs arg in e.ContactChangedEventArgsCollection)
            {
                if (arg.Contact.Uri.Raw == this.Uri.Raw)
                {
                    if (arg.ContactEventType == ContactEventType.BlockChanged)
                        this.InnerOnContactIsBlockChanged(new BlockEventArgs(arg.Contact.IsBlocked));
                    else if (arg.ContactEventType == ContactEventType.Added)
                    {
                        this._ownerContact = arg.Contact;
                    }
                    else if (arg.ContactEventType == ContactEventType.Deleted)
                        this._ownerContact = null;
                }
            }
        }
        void PersonalInfo_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            // Reacts only to a change that includes DisplayName. The nickname is recomputed first,
            // so the event raised next already carries the new value.
            if (e.ContainsProperty("DisplayName"))
            {
                this.GroupMemeberInfo.ComputeGroupNickName();
                this.Owner.PersonalGroupManager.RaiseMemberInfoChanged(this);
            }
        }
        #endregion

        public override void Dispose()
        {
            try
            {
                // The steps run in order inside one try, and an exception from any step skips the
                // remaining steps and is swallowed. Removing a new delegate over the same method
                // and target detaches the handler that OwnerContact attached.
                base.Dispose();
                if (null != this._ownerContact)
                    this._ownerContact.PersonalInfo.PropertiesChanged -= new EventHandler<PropertiesChangedEventArgs>(PersonalInfo_PropertiesChanged);
                this.GroupMemeberInfo.Dispose();
            }
            catch (Exception)
            { }
        }    

        #region IComparable<PersonalGroupMember> 成员

        /// <summary>
        /// Null sorts before any member. A higher presence RealValue comes first because of the
        /// negated difference: 400 against 100 gives -300, so the 400 member sorts earlier. Equal
        /// presence orders by ascending GroupUserIdentity, then by DisplayName through
        /// String.Compare.
        /// </summary>
        public int CompareTo(PersonalGroupMember other)
        {
            if (other == null)
                return 1;

            if (this.GroupMemeberInfo.Owner.Presence.RealValue == other.GroupMemeberInfo.Owner.Presence.RealValue)
            {
                if (this.GroupMemeberInfo.GroupUserIdentity.Value == other.GroupMemeberInfo.GroupUserIdentity.Value)
                {
                    return String.Compare(this.DisplayName, other.DisplayName);
                }
                else
                    return this.GroupMemeberInfo.GroupUserIdentity.Value - other.GroupMemeberInfo.GroupUserIdentity.Value;
            }
            return -(this.GroupMemeberInfo.Owner.Presence.RealValue - other.GroupMemeberInfo.Owner.Presence.RealValue);          
        }

        #endregion
    }
}
