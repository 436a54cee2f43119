/*
 * Holds one group: its URI, lazily created group and own-membership info, its member collection
 * and an optional group conversation. Member-load changes are reported to the UI thread through
 * MemberLoadStatusChanged. Groups sort by the user's own identity value in the group, then by
 * group name. Dispose closes the conversation, empties the members and drops subscribers and info
 * objects.
 */
using System;

using Imps.Common;
using Imps.Client.Utils;
namespace Imps.Client.Core
{
    /// <summary>
    /// 代表一个飞信好友组
    /// </summary>
    public class PersonalGroup : UserItemBase, IComparable<PersonalGroup>,IDisposable
    {
        public event EventHandler<GroupLoadStatusChangedEventArgs> MemberLoadStatusChanged;

        private IicUri _uri;
        private PersonalGroupInfo _groupInfo;
        private PersonalGroupUserInfo _userInfo;
        private PersonalGroupMemberCollection _members;
        private PersonalGroupLoadStatus _memberLoadStatus;
        private Conversation _groupConv;

        /// <summary>
        /// Starts empty.
        /// </summary>
        private string _attributeVersion = string.Empty;

        internal PersonalGroup(User owner, string uri) : base(owner) 
        {
            _uri = new IicUri(uri);
            
        }

        public IicUri Uri
        {
            get { return _uri; }
        }
        public PersonalGroupInfo GroupInfo
        {
            // Created on first access, so reading never returns null, even after Dispose sets it
            // to null.
            get 
            {
                if (_groupInfo == null)
                {
                    _groupInfo = new PersonalGroupInfo(this);
                }
                return _groupInfo;
            }
            internal set 
            {
                // An assigned info object is pointed back at this group; null is stored as is.
                _groupInfo = value;
                if (_groupInfo != null)
                {
                    _groupInfo.Owner = this;
                }
            }
        }
        public PersonalGroupUserInfo UserInfo
        {
            get 
            { 
                // Created on first access like GroupInfo, but the internal setter does not set the
                // back-reference.
                if (_userInfo == null)
                {
                    _userInfo = new PersonalGroupUserInfo(this);
                }
                return _userInfo;
            }
            internal set { _userInfo = value; }
        }

        public PersonalGroupMemberCollection Members 
        {
            get 
            {
                if (_members == null)
                {
                    // The collection is built with the user, not with this group.
                    _members = new PersonalGroupMemberCollection(Owner);
                }
                return _members;
            }
        }

        internal string AttributeVersion 
        {
            get { return _attributeVersion; }
            set { _attributeVersion = value; }
        }
        public PersonalGroupLoadStatus MemberLoadStatus 
        {
            get { return _memberLoadStatus; }
            internal set { _memberLoadStatus = value; }
        }
        public Conversation GroupConversation
        {
            get { return _groupConv; }
            internal set { _groupConv = value; }
        }

        #region Member Helper method
        public PersonalGroupMember SuperManger
        {
            get 
            {
                // Locks the member collection's sync object while scanning, and returns the first
                // member whose identity is SuperManager, or null if none is.
                lock (Members.SyncObject)
                {
                    foreach (PersonalGroupMember member in Members)
                    {
                        if (member.GroupMemeberInfo.GroupUserIdentity.Value == UserIdentity.SuperManager)
                        {
                            return member;
                        }
                    }
                    return null;
                }
                
            }
        }

        #endregion

        #region Event Method
        internal void OnMemberLoadStatusChanged(GroupLoadStatusChangedEventArgs e)
        {
            if (this.MemberLoadStatusChanged != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread<GroupLoadStatusChangedEventArgs>(this, this.MemberLoadStatusChanged, e);
            }
        }
        #endregion

        #region IComparable<PersonalGroup> 成员

        public int CompareTo(PersonalGroup other)
        {
            // Any group sorts after null.
            if (other == null)
            {
                return 1;
            }
            // When the user's identity is the same in both groups, groups compare by name.
            // Otherwise the identity values are subtracted, so the group with the lower identity
            // value sorts first.
            if (this.UserInfo.GroupUserIdentity.Value == other.UserInfo.GroupUserIdentity.Value)
            {
                return String.Compare(GroupInfo.Name,other.GroupInfo.Name);
            }
            else
            {
                return this.UserInfo.GroupUserIdentity.Value - other.UserInfo.GroupUserIdentity.Value;
            }
        }

        #endregion

        public void Dispose()
        {
            try
            {
                // Each step runs in order; an exception in any step is logged, and the steps after
                // it are skipped.
                if (GroupConversation != null)
                {
                    GroupConversation.Close();
                }
                // The Members getter creates the collection if needed, so this check always passes
                // and Clear always runs.
                if (Members != null)
                {
                    Members.Clear();
                }

                if (MemberLoadStatusChanged != null)
                {
                    MemberLoadStatusChanged = null;
                }

                // Setting null here does not stop later reads, because the getters recreate empty
                // info objects.
                GroupInfo = null;

                UserInfo = null;
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }
    }
}
