/*
 * Holds the descriptive data of one personal group. Plain counters, dates and codes sit in private
 * fields, while the editable values are ProposedData entries kept by string key in the inherited
 * property dictionary through InnerGetPropertyValue and InnerSetPropertyValue. The owning
 * PersonalGroup supplies the group Id through its Uri and the online count through its member
 * list. CommitChanges hands that owning group to the personal group manager reached through
 * Owner.Owner for an asynchronous update, so changed values must be set before it is called.
 */
namespace Imps.Client.Core
{
    using Imps.Client.Resource;
    using Imps.Common;
    using System;

    public class PersonalGroupInfo : PropertyDictionary, ICommittable
    {
        /// <summary>
        /// Backing field for LimitMemberCount; the name is used as it stands.
        /// </summary>
        private int _imitMemberCount;
        private int _membersCount;
        private PersonalGroup _owner;
        /// <summary>
        /// Starts as an empty string rather than null, so PortraitCrc can be compared or measured
        /// before any value is assigned.
        /// </summary>
        private string _portraitCrc = string.Empty;
        private System.Nullable<DateTime> _createDate;
        private System.Nullable<DateTime> _destroyTime;
        private string _getGroupPortraitHds;
        private string _groupActivity;
        private string _setGroupPortraitHds;
        private string _statusCode;

        public PersonalGroupInfo(PersonalGroup owner)
        {
            this._owner = owner;
        }

        /// <summary>
        /// Returns true once the update request has been handed to the manager. Any exception
        /// raised while getting there is swallowed and turned into false, including a null Owner, a
        /// null Owner.Owner or a throw from the manager. The result of the asynchronous update
        /// itself is not reflected in the return value.
        /// </summary>
        public bool CommitChanges(AsyncBizOperation op)
        {
            try
            {
                // The whole owning group is passed, not this info object, so the manager reads the
                // values from the group it owns.
                this.Owner.Owner.PersonalGroupManager.AsyncUpdateGroupInfo(this.Owner, op);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// LimitMemberCount and MembersCount are plain fields and not dictionary entries, so
        /// setting them does not go through InnerSetPropertyValue the way the ProposedData
        /// properties do.
        /// </summary>
        public int LimitMemberCount
        {
            get
            {
                return this._imitMemberCount;
            }
            set
            {
                this._imitMemberCount = value;
            }
        }

        public int MembersCount
        {
            get
            {
                return this._membersCount;
            }
            set
            {
                this._membersCount = value;
            }
        }

        /// <summary>
        /// The internal setter lets assembly code reattach this info to another group. Id,
        /// OnLineMembersCount and CommitChanges all follow the new owner from then on.
        /// </summary>
        public PersonalGroup Owner
        {
            get
            {
                return this._owner;
            }
            internal set
            {
                this._owner = value;
            }
        }

        /// <summary>
        /// Like the other ProposedData properties, this reads and writes one dictionary entry under
        /// a fixed key. The setter is internal, so code outside the assembly can only read it.
        /// </summary>
        public ProposedData<bool> EnableSearched
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<bool>>("EnableSearched");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<bool>>("EnableSearched", value);
            }
        }

        /// <summary>
        /// Derived on every read rather than stored, so Owner and its Uri must not be null.
        /// </summary>
        public string Id
        {
            get
            {
                return this.Owner.Uri.Id;
            }
        }

        public ProposedData<string> SetGroupPortraitHds
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("SetGroupPortraitHds");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("SetGroupPortraitHds", value);
            }
        }

        public ProposedData<string> GetGroupPortraitHds
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("GetGroupPortraitHds");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("GetGroupPortraitHds", value);
            }
        }

        internal string PortraitCrc
        {
            get
            {
                return this._portraitCrc;
            }
            set
            {
                this._portraitCrc = value;
            }
        }

        public ProposedData<string> Bulletin
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("Bulletin");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("Bulletin", value);
            }
        }

        /// <summary>
        /// A null value means no creation date is known. DestroyTime follows the same rule.
        /// </summary>
        public System.Nullable<DateTime> CreateDate
        {
            get
            {
                return this._createDate;
            }
            set
            {
                this._createDate = value;
            }
        }

        public System.Nullable<DateTime> DestroyTime
        {
            get
            {
                return this._destroyTime;
            }
            set
            {
                this._destroyTime = value;
            }
        }

        public ProposedData<string> Category
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("Category");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("Category", value);
            }
        }

        internal string GroupActivity
        {
            get
            {
                return this._groupActivity;
            }
            set
            {
                this._groupActivity = value;
            }
        }

        public ProposedData<string> Introduce
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("Introduce");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("Introduce", value);
            }
        }

        /// <summary>
        /// Counted anew on each read, not cached. The lock on the member collection's SyncObject
        /// stops other code that takes the same lock from changing the list during the loop. Only
        /// MainPresence.Online counts. For example, five members of whom two are Online and one is
        /// in any other state give 2.
        /// </summary>
        public int OnLineMembersCount
        {
            get
            {
                int num = 0;
                lock (this.Owner.Members.SyncObject)
                {
                    foreach (PersonalGroupMember member in this.Owner.Members)
                    {
                        if (member.Presence.MainPresence == MainPresence.Online)
                        {
                            num++;
                        }
                    }
                }
                return num;
            }
        }

        /// <summary>
        /// Passes a default entry wrapping the default group portrait at 0x60 by 0x60 (96 by 96).
        /// C# evaluates arguments before the call, so that default image is built on every read,
        /// even when a portrait is already stored.
        /// </summary>
        public ProposedData<System.Drawing.Image> Portrait
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<System.Drawing.Image>>("Portrait", new ProposedData<System.Drawing.Image>(ImpsPortrait.GetDefaultGroupPortrait(0x60, 0x60)));
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<System.Drawing.Image>>("Portrait", value);
            }
        }

        public ProposedData<string> Name
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("Name");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("Name", value);
            }
        }

        internal string StatusCode
        {
            get
            {
                return this._statusCode;
            }
            set
            {
                this._statusCode = value;
            }
        }

        public ProposedData<string> Tags
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<string>>("Tags");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<string>>("Tags", value);
            }
        }

        public ProposedData<bool> SuperManagerExit
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<bool>>("SuperManagerExit");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<bool>>("SuperManagerExit", value);
            }
        }

        public ProposedData<PersonalGroupValidateType> ValidateType
        {
            get
            {
                return base.InnerGetPropertyValue<ProposedData<PersonalGroupValidateType>>("ValidateType");
            }
            internal set
            {
                base.InnerSetPropertyValue<ProposedData<PersonalGroupValidateType>>("ValidateType", value);
            }
        }
    }
}
