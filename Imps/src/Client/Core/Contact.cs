/*
 * Models one entry of the signed-in user's contact list as an abstract base: it holds the
 * contact's URI, personal info, presence, permissions, group ids and relation status, and derives
 * from them the Enable* flags that decide which actions (IM, SMS, file transfer, invites, Ivr) are
 * offered. Permission changes go through the owner's PermissionManager: the Async* methods put
 * proposed values into the Permissions dictionary and ask the manager to send them, while
 * SetUpdatePermissionValues applies incoming values and raises change events on the UI thread.
 * CompareTo orders contacts by a weight built from relation status, presence and type, then by
 * display name and URI. The constructor creates the presence, info and group-id objects before it
 * can start an info fetch, and the static request builder and WriteUserSetContactInfoXml produce
 * the XML bodies for contact info traffic.
 */
using System;
using System.IO;
using Imps.Common.Permission;
using System.Collections.Generic;
using System.Xml;
using Imps.Client.Resource;
using System.Threading;
using Imps.Utils;
using Imps.Client.Base;
using Imps.Client.Utils;
using Imps.Base.Sipc;
using Imps.Common;

namespace Imps.Client.Core
{
    /// <summary>
    /// Subclasses supply DisplayName, Type, whether presence can be subscribed, portrait rules and
    /// their own contact-set XML; everything else here is shared state and derived flags built on
    /// those members.
    /// </summary>
    public abstract class Contact : UserItemBase, IComparable<Contact>, IDisposable
    {
        #region fields
        private ContactInfo _info;
        /// <summary>
        /// Ids of the groups that hold this contact. The constructor creates it empty, so
        /// BelongToGroupsName and RemoveFromGroups can read Count without a null check.
        /// </summary>
        private List<Int32> _ownedGroups;
        /// <summary>
        /// Null means no dictionary is cached. Only the Permissions getter fills it, and only for
        /// types other than ChatFriend and Stranger; ClearCustimizedPermissions resets it.
        /// </summary>
        private PermissionDict _permissionDict = null;
        /// <summary>
        /// Created by the constructor; the Presence getter rebuilds it if it is ever null.
        /// </summary>
        private ContactPresence _presence = null;
        private ProposedData<Boolean> _onlineNotify = new ProposedData<Boolean>(false);
        private IicUri _uri = null;

        private DateTime? _addedTime = null;
        private DateTime? _lastChatTime = null;
        private Int32? _totalChatCount = null;
        private Double? _contactFrequency = null;

        /// <summary>
        /// Null until a value is set. The checks below compare against 1, 0 and 2, so null falls
        /// through all of them: it fails EnableIM, and CompareTo gives it weight 9.
        /// </summary>
        private Int32? _relationStatus = null;

        private Boolean _beenSubscribed = false;
        private Boolean _subscribePresenceOK = false;
        /// <summary>
        /// Paired with _getContactsInfoOK: this flag records that a fetch was issued, the other
        /// that it succeeded. The constructor sets it from its getInfo argument.
        /// </summary>
        private Boolean _beenGetContactInfo = false;
        private Boolean _getContactsInfoOK = false;
        #endregion

        /// <summary>
        /// When a subclass returns false here, BeenSubscribedPresence and SubscribePresenceOK read
        /// true whatever their stored flags hold.
        /// </summary>
        internal abstract Boolean CanSubscribedPresence { get; }
        public abstract String DisplayName { get; internal set; }
        public abstract ContactType Type { get; }
        public abstract Boolean CanSaveAndUseMyPortrait { get; }
        public virtual rich_string RichDisplayName { get { return null; } }

        internal virtual String InnerLocalName
        {
            get
            {
                // Yields the user-set local name only when one exists and is non-empty. A user-set
                // value of "" gives the same empty string as having no value at all.
                if (this.PersonalInfo.Name.HasUserSetData && !String.IsNullOrEmpty(this.PersonalInfo.Name.UserSetData.OriginalValue))
                {
                    return this.PersonalInfo.Name.UserSetData.OriginalValue;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        internal virtual Boolean BeenSubscribedPresence
        {
            // A contact whose presence cannot be subscribed counts as already subscribed, so the
            // stored flag only matters when subscription is possible.
            get { return !CanSubscribedPresence || _beenSubscribed; }
            set { _beenSubscribed = value; }
        }
        internal Boolean SubscribePresenceOK
        {
            get { return !CanSubscribedPresence || _subscribePresenceOK; }
            set { _subscribePresenceOK = value; }
        }
        internal Boolean GetContactsInfoOK
        {
            // Reads true when info fetching is disabled. Otherwise it needs both a finished
            // subscription and the stored flag. Example: the flag is true but
            // CanSubscribedPresence is true and _beenSubscribed is false, so the result is false.
            get { return !this.EnableGetContactInfo || (this.BeenSubscribedPresence && _getContactsInfoOK); }
            set { _getContactsInfoOK = value; }
        }
        public IicUri Uri
        {
            get { return _uri; }
            internal set { _uri = value; }
        }
        public ProposedData<Boolean> OnlineNotify
        {
            get { return _onlineNotify; }
            internal set { _onlineNotify = value; }
        }
        /// <summary>
        /// for omg
        /// 0:WaitingAgreed, 1:Agreed, 2:Reject
        /// </summary>
        public Int32? RelationStatus
        {
            get { return _relationStatus; }
            internal set
            {
                // The old value is kept so RelationStatusChanged is raised only on a real change,
                // such as null to 1. Presence.UpdateValue runs on every assignment, even when the
                // value is unchanged.
                var oldV = this._relationStatus;
                this._relationStatus = value;
                if (oldV != value)
                {
                    //sip通知陌生人同意 
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, this.RelationStatusChanged, EventArgs.Empty);
                }
                this.Presence.UpdateValue();
            }
        }
        public IList<Int32> BelongToGroups
        {
            get { return _ownedGroups; }
        }
        /// <summary>
        /// 该属性值是只读的，不要试图修改它
        /// </summary>
        public string BelongToGroupsName
        {
            get
            {
                string groupNames = string.Empty;

                // With no group ids the loops are skipped and an empty string is returned.
                if ( this._ownedGroups.Count != 0 )
                {
                    // The outer loop runs over the contact list's groups, so names come out in
                    // that list's order, not in the order of _ownedGroups. Ids with no matching
                    // group add nothing.
                    foreach( ContactGroup grp in this.Owner.ContactList.Groups )
                    {
                        foreach( int grpid in this._ownedGroups )
                        {
                            if ( grpid == grp.Id )
                            {
                                groupNames += grp.Name + "; ";
                            }
                        }
                    }

                    if ( groupNames.Length != 0 )
                    {
                        // Drops the trailing "; " separator. Example: groups A and B build "A; B;
                        // ", which becomes "A; B". The length check skips this when no id matched
                        // any group.
                        groupNames = groupNames.Substring( 0, groupNames.Length - 2 );
                    }
                }
                
                return groupNames;
            }
        }
        public Boolean HasCustimizedPermissions
        {
            get { return _permissionDict != null; }
        }
        internal void ClearCustimizedPermissions()
        {
            _permissionDict = null;
        }
        public PermissionDict Permissions
        {
            get
            {
                // For ChatFriend and Stranger a fresh default dictionary is returned on every read
                // and never cached, so HasCustimizedPermissions stays false for them and proposed
                // values set on one read are not seen by the next.
                if (this.Type == ContactType.ChatFriend || this.Type == ContactType.Stranger)
                {
                    return this.Owner.PermissionManager.GetDefaultContactPermission(this);
                }
                // For other types the first read caches the manager's default. From then on
                // HasCustimizedPermissions reads true, even though no custom value was ever
                // applied.
                if (_permissionDict == null)
                {
                    _permissionDict = Owner.PermissionManager.GetDefaultContactPermission( this );
                }

                return _permissionDict;
            }
        }
        internal void SetUpdatePermissionValues(string values, PermissionManager manager)
        {
            //usersetversion不比较的话，_permissionDict就是null
            var oldV = this.IsBlocked;
            // IsBlocked is read before and after the update so IsBlockChanged fires only when the
            // blocked state flips, while FinalPremissionChanged is raised on every update. For a
            // contact blocked through the black list, IsBlocked returns before reading
            // Permissions, so this line creates the cached dictionary if none exists.
            Permissions.UpdateValues(values, manager);

            FuncDispatcher.InvokeEventHandlerInUiThread(this, this.FinalPremissionChanged, EventArgs.Empty);
            if (oldV != this.IsBlocked)
            {
                this.InnerOnContactIsBlockChanged(new BlockEventArgs(this.IsBlocked));
            }
        }
        public DateTime? AddedTime
        {
            get { return _addedTime; }
            internal set { _addedTime = value; }
        }
        public DateTime? LastChatTime
        {
            get { return _lastChatTime; }
            internal set { _lastChatTime = value; }
        }
        public Int32? TotalChatCount
        {
            get { return _totalChatCount; }
            internal set { _totalChatCount = value; }
        }
        /// <summary>
        /// 双倍的每天联系次数，possiblity相当于联系次数
        /// </summary>
        public Double? ContactFrequency
        {
            get { return _contactFrequency; }
            internal set { _contactFrequency = value; }
        }
        public Boolean IsInBlackList
        {
            get { return this.Owner.BlackList.Contains(this.Uri); }
        }
        public Boolean IsAllowContact
        {
            // Uses the same test as the permission step of IsBlocked: contact point value 2 means
            // contact is not allowed, and any other value allows it. The black list is not
            // consulted here.
            get { return this.Permissions.PermissionPointContact.FinalValue != 2; }
        }
        /// <summary>
        /// Only identity point value 1 counts as open; 0 or any other value reads as closed.
        /// </summary>
        public Boolean IsOpenIdentity
        {
            get { return this.Permissions.PermissionPointIdentity.FinalValue == 1; }
        }
        public Boolean IsBlocked
        {
            get
            {
                // The checks run in this order. Black-list membership wins first, even for the
                // owner's own URI; next the owner's own URI is never blocked; last, contact point
                // value 2 decides.
                if( this.IsInBlackList ) 
                { 
                    return true; 
                }
                
                if ( this.Owner.Uri.EqualsSmartly( this.Uri ) )
                {
                    return false;
                }

                // An exception while reading the permission point is logged and the contact is
                // then treated as not blocked.
                try
                {
                    return this.Permissions.PermissionPointContact.FinalValue == 2;
                }
                catch ( Exception ex )
                {
                    LogHelper.LogException( ex );
                }

                return false;
            }
        }
        public ContactPresence Presence
        {
            get
            {
                if (_presence == null)
                {
                    // Lazy rebuild; the constructor already sets this field, so this path runs
                    // only if it was nulled.
                    _presence = new ContactPresence( this );
                }
                return _presence;
            }
        }

        public virtual ContactInfo PersonalInfo
        {
            get { return _info; }
            internal set { this._info = value; }
        }
        /// <summary>
        /// 稍后重发
        /// </summary>
        public virtual bool EnableAddBuddyResend
        {
            get
            {
                // Resending an add request is disabled only once the relation status is 1, the
                // agreed value. Null, 0 and 2 all allow it.
                if ( this.RelationStatus == 1 )
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// 获取用户属性
        /// </summary>
        public virtual Boolean EnableGetContactInfo
        {
            get { return true; }
        }
        /// <summary>
        /// 设置权限
        /// </summary>
        public virtual Boolean EnableSetPermission
        {
            get
            {
                // Galrotro and ChatFriend contacts have no settable permissions; every other type,
                // ChatFriend's Stranger sibling included, returns true.
                if( this.Type == ContactType.Galrotro || this.Type == ContactType.ChatFriend ) 
                { 
                    return false; 
                }
                return true;
            }
        }
        /// <summary>
        /// 邀请成为在和飞信用户
        /// </summary>
        public virtual Boolean EnableInviteImps
        {
            get
            {
                //如果已经是飞信用户，就不要邀请了
                if ( this.PersonalInfo.Provision == 1 )
                {
                    return false;
                }
                return this.Type == ContactType.MobileBuddy;
            }
        }
        /// <summary>
        /// 邀请加入群
        /// </summary>
        public virtual Boolean EnableInviteJoinGroup
        {
            get
            {
                // All four conditions must hold: Buddy type, Provision not 0, not black-listed,
                // and relation status 1.
                if (this.Type == ContactType.Buddy && this.PersonalInfo.Provision != 0 && !this.IsInBlackList && this.RelationStatusIsAgree)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 编辑关注人的用户信息
        /// </summary>
        public virtual Boolean EnableEditUserSetProfile
        {
            get { return false; }
        }
        /// <summary>
        /// 发起会话
        /// </summary>
        public virtual Boolean EnableIM
        {
            get
            {
                // Each check returns false. Order matters only for cost, since all must pass:
                // Provision non-zero, not blocked, relation status exactly 1 (null fails), and not
                // ChatFriend, Stranger or MobileBuddy.
                if (this.PersonalInfo.Provision == 0)
                {
                    return false;
                }
                if (this.IsBlocked)
                {
                    return false;
                }
                if (this.RelationStatus != 1)
                {
                    return false;
                }
                if (this is ChatFriend) { return false; }
                if (this is Stranger) { return false; }
                if (this.Type == ContactType.MobileBuddy) { return false; }
                return true;
            }
        }
        public virtual Boolean EnableSMS
        {
            get
            {
                // An agreed MobileBuddy gets SMS even when presence is SMS-offline, and even
                // though EnableIM is always false for MobileBuddy. Other MobileBuddy states fall
                // through and end false via EnableIM.
                if (this is MobileBuddy)
                {
                    if (this.RelationStatus == 1)
                    {
                        return true;
                    }
                }

                // For every other contact, SMS-offline presence disables SMS; otherwise the result
                // follows EnableIM.
                if (this.Presence.IsSmsOffline)
                {
                    return false;
                }

                return this.EnableIM;
            }
        }
        /// <summary>
        /// 发起多用户会话
        /// </summary>
        public virtual Boolean EnableMultiIM
        {
            get
            {
                // Multi-user chat needs online presence, a client type other than the two excluded
                // ones, a non-Galrotro type and a "temp-group" entry in the device capability
                // list, and then everything EnableIM requires.
                if (!this.Presence.IsOnline)
                {
                    return false;
                }
                if (this.Presence.ClientTypeType == ClientType.J2MER1)
                {
                    return false;
                }
                if (this.Presence.ClientTypeType == ClientType.SymbianR1)
                {
                    return false;
                }
                if (Type == ContactType.Galrotro)
                {
                    return false;
                }
                if (!this.Presence.DeviceCapsList.Contains("temp-group"))
                {
                    return false;
                }
                return this.EnableIM;
            }
        }
        /// <summary>
        /// 在群会话中发给文件
        /// </summary>
        public virtual Boolean EnableMultiSendFile
        {
            get
            {
                return this.EnableMultiIM;
            }
        }
        /// <summary>
        /// 从会话发送文件
        /// </summary>
        public virtual Boolean EnableSendFile
        {
            get
            {
                // File sending is refused for offline presence or Galrotro contacts before falling
                // back to EnableIM.
                if (this.Presence.IsOffline)
                {
                    return false;
                }
                if (Type == ContactType.Galrotro)
                {
                    return false;
                }
                return EnableIM;
            }
        }
        /// <summary>
        /// 发起Ivr
        /// </summary>
        public virtual Boolean EnableIvr
        {
            get
            {
                // Ivr needs EnableIM, the ImpsContact subclass, a non-MobileBuddy type,
                // non-offline presence and a non-Galrotro URI. The cast at the end cannot yield
                // null because the subclass check has already passed.
                if (!this.EnableIM)
                {
                    return false;
                }

                if (!(this is ImpsContact))
                {
                    return false;
                }

                if (Type == ContactType.MobileBuddy)
                {
                    return false;
                }

                if( this.Presence.IsOffline)
                { 
                    return false; 
                }

                if (Uri.IsGalrotroUri) { return false; }
                return (this as ImpsContact).IvrEnabled;
            }
        }
        public Boolean EnableViewFeike
        {
            get
            {
                if (this.Type == ContactType.Galrotro) { return false; }
                if (this.Type == ContactType.MobileBuddy) { return false; }
                // Besides the Galrotro and MobileBuddy exclusions, this is the only flag here that
                // depends on the owner's account status. It is false while the owner is in
                // OfflineLogon.
                if (this.Owner.Status == UserAccountStatus.OfflineLogon) { return false; }
                return true;
            }
        }
        /// <summary>
        /// 只有Buddy的头像可以另存为
        /// </summary>
        public Boolean EnableSavePortrait
        {
            get
            {
                if (this.Type == ContactType.Buddy)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 可以发送邀请
        /// </summary>
        public virtual Boolean EnableInvite
        {
            get
            {
                // Invites need online presence, which is stricter than EnableSendFile's
                // not-offline check, and a non-Galrotro type; then the EnableIM rules apply.
                if (!this.Presence.IsOnline)
                {
                    return false;
                }
                if (Type == ContactType.Galrotro)
                {
                    return false;
                }
                return EnableIM;
            }
        }
        internal Boolean BeenGetContactInfo
        {
            // Like BeenSubscribedPresence, this reads true when info fetching is disabled,
            // whatever the stored flag holds.
            get { return !this.EnableGetContactInfo || _beenGetContactInfo; }
            set { _beenGetContactInfo = value; }
        }
        public AmigoImage PresenceIcon
        {
            get
            {
                //feixin
                //blocked BJX2070-3163
                if (this.Owner.BlackList.Contains(this.Uri))
                {
                    // Black-list membership takes priority over every type and presence icon.
                    return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.BlockIcon;
                }

                if (this.Type == ContactType.MobileBuddy)
                {
                    // A MobileBuddy with status 0 or 2 gets a waiting or rejected icon. With
                    // status 1 or null, the icon follows presence: the Offline icon or the
                    // MobileBuddy icon.
                    if (this.RelationStatus == 0)//申请
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.WaitingMobileBuddyIcon;
                    }
                    else if (this.RelationStatus == 2)
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.RejectMobileBuddyIcon;
                    }
                    else
                    {
                        if (this.Presence.IsOffline)
                        {
                            return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.Offline;
                        }
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.MobileBuddy;
                    }
                }
                else if (this.Type == ContactType.ChatFriend)
                {
                    return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.ChatFriendIcon;
                }
                else if (this.Type == ContactType.Galrotro)
                {
                    if (this.Presence.IsOffline)
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.GalrotroOffline;
                    }
                    if (this.Presence.IsBusy)
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.GalrotroBusy;
                    }
                    return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.GalrotroOnline;
                }
                else
                {
                    // For Buddy and other types, status 0 and 2 have their own icons. Status 1 or
                    // null falls through to the ordinary presence icon below.
                    if (this.RelationStatus == 0)
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.WaitingBuddyIcon;
                    }
                    else if (this.RelationStatus == 2)
                    {
                        return Imps.Client.Resource.ImpsPresenceIconsEx.Instance.RejectBuddyIcon;
                    }
                }
                return this.Presence.Icon;
            }
        }
        public string Postfix
        {
            get
            {
                // Status 2 gives the reject suffix and 0 the waiting suffix; 1 and null give no
                // suffix.
                if (this.RelationStatus == 2)
                {
                    return StringTable.Buddy.PostfixReject;
                }
                if (this.RelationStatus == 0)
                {
                    return StringTable.Buddy.PostfixWaiting;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// RelationStatus==Agreed,表示对方已经同意
        ///   RelationStatus==WaitingAgreed,对方还没同意，不能发起IM，语音
        ///   RelationStatus==REJECT
        /// </summary>
        public bool RelationStatusIsAgree
        {
            get { return this.RelationStatus == 1; }
        }
        internal void RemoveFromGroups()
        {
            try
            {
                if (this.BelongToGroups.Count > 0)
                {
                    // Walks the ids from the last index down, so the loop stays in range even if
                    // removing from a group shrinks this list.
                    for (Int32 i = this.BelongToGroups.Count - 1; i >= 0; i--)
                    {
                        var id = this.BelongToGroups[i];
                        // Groups are looked up by id; an id with no ContactGroup behind it is
                        // skipped.
                        ContactGroup g = this.Owner.ContactList.Groups[id] as ContactGroup;
                        if (g != null)
                        {
                            g.Contacts.Remove(this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed, so groups later in the walk keep this
                // contact.
                ClientLogger.WriteException(ex);
            }
        }
        public virtual Boolean MatchSearch(String keyWord)
        {
            // The contact's text fields are lowered but keyWord is used as given. An upper-case
            // keyword can therefore match only through the mobile-number or SID prefix checks.
            // Example: "138" matches a mobile number starting with 138, and "ab" matches a
            // nickname "Abc".
            Int32 length = keyWord.Length;
            if (!String.IsNullOrEmpty(this.PersonalInfo.MobileNo) && this.PersonalInfo.MobileNo.StartsWith(keyWord, StringComparison.InvariantCulture))
            {
                return true;
            }
            // The length guards skip fields shorter than the keyword, which could not contain it
            // anyway.
            if (this.PersonalInfo.Nickname.ContactSetData.Length >= length && this.PersonalInfo.Nickname.ContactSetData.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.Name.ContactSetData.Length >= length && this.PersonalInfo.Name.ContactSetData.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.Name.HasUserSetData && this.PersonalInfo.Name.UserSetData.OriginalValue.Length >= length && this.PersonalInfo.Name.UserSetData.OriginalValue.ToLower().Contains(keyWord))
            {
                return true;
            }

            // After the plain fields, the PYFull and then the PYAb variants of nickname, name and
            // user-set name are searched by substring.
            if (this.PersonalInfo.NicknamePYFull.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.NamePYFull.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.NameUserSetPYFull.ToLower().Contains(keyWord))
            {
                return true;
            }

            if (this.PersonalInfo.NicknamePYAb.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.NamePYAb.ToLower().Contains(keyWord))
            {
                return true;
            }
            if (this.PersonalInfo.NameUserSetPYAb.ToLower().Contains(keyWord))
            {
                return true;
            }

            if (this.Uri.Belongs(IicUriType.Sip))//hack
            {
                // Only URIs of the Sip type are matched by their SID, and only as a prefix.
                if (this.Uri.Sid.ToString().StartsWith(keyWord, StringComparison.InvariantCulture))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual Boolean AsyncDelete(AsyncBizOperation op)
        {
            // The base class does nothing and reports true; subclasses that support deletion
            // override this.
            return true;
        }

        public Boolean AsyncBlock()
        {
            // An already blocked contact returns true without sending a request. Otherwise
            // presence is set to 0 and contact to 2, the value IsBlocked tests for, and the
            // manager's result is returned.
            if (this.IsBlocked)
            {
                return true;
            }
            PermissionDict permissions = this.Permissions;
            permissions.PermissionPointPresence.SetProposedValueSafely(0);
            permissions.PermissionPointContact.SetProposedValueSafely(2);
            var op = new AsyncBizOperation();
            op.IsImpsErrorHandled = true;
            return this.Owner.PermissionManager.AsyncSetContactPermission(this, op);
        }

        public Boolean AsyncUnblock()
        {
            // Unlike AsyncBlock, this returns false when nothing needs doing. Contact and presence
            // are both set back to 1 before the request is sent.
            if (!this.IsBlocked)
            {
                return false;
            }
            PermissionDict permissions = this.Permissions;
            permissions.PermissionPointContact.SetProposedValueSafely(1);
            permissions.PermissionPointPresence.SetProposedValueSafely(1);
            var op = new AsyncBizOperation();
            op.IsImpsErrorHandled = true;
            return this.Owner.PermissionManager.AsyncSetContactPermission(this, op);
        }

        public override String ToString()
        {
            return this.DisplayName;
        }

        public void AsyncChangePermissionIdentity(Boolean isOpen)
        {
            // Nothing is sent when the requested state already matches IsOpenIdentity. Otherwise 1
            // opens and 0 closes the identity point. The operation here does not set
            // IsImpsErrorHandled, unlike the block methods.
            if (isOpen == this.IsOpenIdentity)
            {
                return;
            }
            if (isOpen)
            {
                this.Permissions[PermissionPointName.Identity].SetProposedValueSafely(1);
            }
            else
            {
                this.Permissions[PermissionPointName.Identity].SetProposedValueSafely(0);
            }
            this.Owner.PermissionManager.AsyncSetContactPermission(this, new AsyncBizOperation());
        }

        internal abstract void WriteContactSetInfoXml(XmlTextWriter writer);

        #region events
        /// <summary>
        /// 陌生人和mobilebuddy的类型会改变
        /// </summary>
        public event EventHandler<ContactTypeChangedEventArgs> TypeChanged;
        public event EventHandler InfoChanged;
        public event EventHandler PresenceChanged;
        public event EventHandler FinalPremissionChanged;
        public event EventHandler<BlockEventArgs> IsBlockChanged;
        public event EventHandler OperationFailed;
        /// <summary>
        /// mb or omg
        /// </summary>
        public event EventHandler RelationStatusChanged; 
        internal void InnerOnContactIsBlockChanged(BlockEventArgs e)
        {
            // Subscribers are invoked on the UI thread, whichever thread raised the change.
            FuncDispatcher.InvokeEventHandlerInUiThread(this, this.IsBlockChanged, e);
        }
        internal void InnerOnContactTypeChanged(ContactTypeChangedEventArgs e)
        {
            // With no subscribers, nothing is dispatched and no wait happens.
            if (this.TypeChanged != null)
            {
                //ContactTypeChangedEventArgs V1R4 和V1R5不一样，必须等待Informed完毕，否则会导致错误
                e.AutoResetEvent = new AutoResetEvent(false);

                FuncDispatcher.InvokeEventHandlerInUiThread(this, this.TypeChanged, e);

                // Blocks the caller for at most 100 ms waiting for a handler to signal the event,
                // then returns whether or not it was signalled. Passing true exits the
                // synchronization context before the wait.
                e.AutoResetEvent.WaitOne(100, true);
            }
        }
        #endregion

        #region static methods
        public static void AsyncGetUserSetContactInfo(User user, Contact contact, bool getWithVersion, AsyncBizOperation op)
        {
            // Galrotro contacts are never queried. No request is sent and the operation gets no
            // response.
            if (contact.Type == ContactType.Galrotro)
            {
                return;
            }

            // The request carries the GetLocalContactsInfo event header and a body naming one
            // contact, asking for all attributes.
            var request = user.CreateSipRequest("S");
            request.Message.AddHeader(new SipcEventHeader("GetLocalContactsInfo"));
            var writer = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(writer, null,
                (writer00, context) =>
                {
                    writer00.WriteStartElement("contacts");
                    writer00.WriteAttributeString("attributes", "all");
                    writer00.WriteStartElement("contact");
                    writer00.WriteAttributeString("uri", contact.Uri.Raw);
                    // With getWithVersion the contact's current UserSetVersion is sent along with
                    // the URI; without it, only the URI is sent.
                    if( getWithVersion )
                    {
                        writer00.WriteAttributeString("version", contact.PersonalInfo.UserSetVersion);
                    }

                    writer00.WriteEndElement();
                    writer00.WriteEndElement();
                }
            );

            request.Message.Body = writer.ToString();
            // The body string is copied out before the writer is disposed.
            writer.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(request);

            // The response handler on the contact's PersonalInfo is attached before the send, so a
            // final response cannot arrive before anyone is listening.
            request.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(contact.PersonalInfo.finalResponseReceived_GetLocalContactInfo);
            user.SendSipMessage(request);
        }
        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
            // Reading Presence or Permissions here can create an object only to clear it. For
            // ChatFriend and Stranger, Permissions returns a fresh default, so the clear never
            // touches a cached dictionary.
            this.PersonalInfo.Clear();
            this.Presence.Clear();
            this.Permissions.Clear();
        }

        #endregion

        #region IComparable<Contact> Members

        public int CompareTo(Contact other)
        {
            // A null other sorts before every contact.
            if (other == null) { return 1; }

            // Lower weight sorts first: 1 agreed and online, 2 agreed SMS-online non-MobileBuddy,
            // 3 agreed SMS-online MobileBuddy, 4 agreed and otherwise offline, 5/6 waiting, 7/8
            // rejected, 9 null or any other status. SmsOnline is tested before IsOnline, so it
            // never gets weight 1.
            int thisWeight = 0;
            if (this.RelationStatus == 1)
            {
                if (this.Presence.MainPresence == MainPresence.SmsOnline)
                {
                    thisWeight = this.Type == ContactType.MobileBuddy ? 3 : 2;
                }
                else if (this.Presence.IsOnline)
                {
                    thisWeight = 1;
                }
                else
                {
                    thisWeight = 4;
                }
            }
            else if (this.RelationStatus == 0)
            {
                thisWeight = this.Type == ContactType.MobileBuddy ? 6 : 5;
            }
            else if (this.RelationStatus == 2)
            {
                thisWeight = this.Type == ContactType.MobileBuddy ? 8 : 7;
            }
            else
            {
                thisWeight = 9;
            }

            // Applies exactly the same weighting to other; the two blocks must stay identical for
            // the ordering to be consistent.
            int otherWeight = 0;
            if (other.RelationStatus == 1)
            {
                if (other.Presence.MainPresence == MainPresence.SmsOnline)
                {
                    otherWeight = other.Type == ContactType.MobileBuddy ? 3 : 2;
                }
                else if (other.Presence.IsOnline)
                {
                    otherWeight = 1;
                }
                else
                {
                    otherWeight = 4;
                }
            }
            else if (other.RelationStatus == 0)
            {
                otherWeight = other.Type == ContactType.MobileBuddy ? 6 : 5;
            }
            else if (other.RelationStatus == 2)
            {
                otherWeight = other.Type == ContactType.MobileBuddy ? 8 : 7;
            }
            else
            {
                otherWeight = 9;
            }

            if (thisWeight == otherWeight)
            {
                // Equal weights fall back to a culture-sensitive display-name comparison, then to
                // comparing this URI with the other's raw URI string.
                int n = string.Compare(this.DisplayName, other.DisplayName);
                if (n == 0)
                {
                    return this.Uri.CompareTo(other.Uri.Raw);
                }
                else
                {
                    return n;
                }
            }
            else
            {
                // Weights range from 1 to 9, so the difference cannot overflow. Example: an online
                // agreed Buddy (1) against a waiting MobileBuddy (6) gives -5, and the Buddy sorts
                // first.
                return thisWeight - otherWeight;
            }
        }

        #endregion

        internal virtual void ParseInfoNode_Need(XmlNode node, DownloadPortraitPriority priority)
        {
            // Only the "personal" child is read; if it is absent, nothing changes.
            var personNode = node.SelectSingleNode("personal");
            if (personNode == null)
            {
                return;
            }

            this.PersonalInfo.LoadContactSetXmlNode_Need(personNode, priority);
        }

        internal virtual void ParseInfoNode(XmlNode node, DownloadPortraitPriority priority, string requestedProperties)
        {
            // The "personal" and "extended" children are optional and loaded independently, so
            // either can update the info without the other. requestedProperties goes only to the
            // personal loader.
            var personNode = node.SelectSingleNode("personal");
            if (personNode != null)
            {
                this.PersonalInfo.LoadContactSetXmlNode(personNode, priority, requestedProperties);
            }
            var extendNode = node.SelectSingleNode("extended");
            if (extendNode != null)
            {
                this.PersonalInfo.LoadContactSetXmlNode_Extended(extendNode);
            }
        }

        /// <summary>
        /// 资料推送-SC
        /// </summary>
        internal void WriteUserSetContactInfoXml(XmlTextWriter writer)
        {
            // The uri and version attributes are always written. Every other attribute appears
            // only when the user set that field, except mobile-no-userset, which is written every
            // time.
            writer.WriteStartElement("contact");
            writer.WriteAttributeString("uri", Uri.Raw);
            writer.WriteAttributeString("version", PersonalInfo.UserSetVersion);
            if (PersonalInfo.Name.HasUserSetData)
            {
                writer.WriteAttributeString("local-name", PersonalInfo.Name.UserSetData.OriginalValue);
            }
            if (PersonalInfo.Notes.HasUserSetData)
            {
                writer.WriteAttributeString("profile", PersonalInfo.Notes.UserSetData.OriginalValue);
            }
            if (PersonalInfo.BirthDate.HasUserSetData)
            {
                // Birth date is written as yyyy-MM-dd, birthday-valid as "1" or "0", and blood
                // type as its integer value.
                writer.WriteAttributeString("birth-date", PersonalInfo.BirthDate.UserSetData.OriginalValue.ToString("yyyy-MM-dd"));
            }
            if (PersonalInfo.IsBirthdayValid.HasUserSetData)
            {
                writer.WriteAttributeString("birthday-valid", PersonalInfo.IsBirthdayValid.UserSetData.OriginalValue ? "1" : "0");
            }
            if (PersonalInfo.JobTitle.HasUserSetData)
            {
                writer.WriteAttributeString("job-title", (string)PersonalInfo.JobTitle);
            }
            if (PersonalInfo.BloodType.HasUserSetData)
            {
                writer.WriteAttributeString("blood-type", ((Int32)PersonalInfo.BloodType.UserSetData.OriginalValue).ToString());
            }
            if (PersonalInfo.HomePhone.HasUserSetData)
            {
                writer.WriteAttributeString("home-phone", PersonalInfo.HomePhone.UserSetData.OriginalValue);
            }
            if (PersonalInfo.WorkPhone.HasUserSetData)
            {
                writer.WriteAttributeString("work-phone", PersonalInfo.WorkPhone.UserSetData.OriginalValue);
            }
            if (PersonalInfo.OtherPhone.HasUserSetData)
            {
                writer.WriteAttributeString("other-phone", PersonalInfo.OtherPhone.UserSetData.OriginalValue);
            }
            if (PersonalInfo.PersonalEmail.HasUserSetData)
            {
                writer.WriteAttributeString("personal-email", PersonalInfo.PersonalEmail.UserSetData.OriginalValue);
            }
            if (PersonalInfo.WorkEmail.HasUserSetData)
            {
                writer.WriteAttributeString("work-email", PersonalInfo.WorkEmail.UserSetData.OriginalValue);
            }
            if (PersonalInfo.OtherEmail.HasUserSetData)
            {
                writer.WriteAttributeString("other-email", PersonalInfo.OtherEmail.UserSetData.OriginalValue);
            }
            if (PersonalInfo.PrimaryEmail.HasUserSetData)
            {
                writer.WriteAttributeString("primary-email", PersonalInfo.PrimaryEmail.UserSetData.OriginalValue.ToString());
            }
            if (PersonalInfo.Company.HasUserSetData)
            {
                writer.WriteAttributeString("company", PersonalInfo.Company.UserSetData.OriginalValue);
            }
            if (PersonalInfo.CompanyWebsite.HasUserSetData)
            {
                writer.WriteAttributeString("company-website", PersonalInfo.CompanyWebsite.UserSetData.OriginalValue);
            }
            writer.WriteAttributeString("mobile-no-userset", PersonalInfo.MobileNoUserSet);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Contacts built with this overload start an info fetch at once.
        /// </summary>
        protected Contact(User owner, String uri)
            : this(owner, uri, true)
        {
        }

        protected Contact(User owner, String uri, Boolean getInfo)
            : base(owner)
        {
            // The URI, presence, info and group list must all exist before the fetch below,
            // because the fetch receives this contact and later members read these fields without
            // null checks.
            Uri = new IicUri(uri);
            _presence = new ContactPresence(this);
            _info = new ContactInfo( this );
            _ownedGroups = new List<Int32>();

            if (getInfo)
            {
                //延迟订阅陌生人presence
                var op = new AsyncBizOperation();
                op.IsImpsErrorHandled = true;
                // Asks only for a fixed set of properties (provisioning, impresa, mobile number,
                // nickname, name, portrait CRC, Ivr flag), not the full info.
                owner.ContactList.AsyncGetContactsInfo(this, op, null, true, "provisioning", "impresa",
                    "mobile-no", "nickname", "name", "portrait-crc", "ivr-enabled");
            }
            //将这句话移动到Contact的构造中，效果除了在BuddyList(VChange)中出现addBuddyCallBack时候
            //不能立刻创建Typing和Running会话外没有区别
            _beenGetContactInfo = getInfo;
        }
    }
}
