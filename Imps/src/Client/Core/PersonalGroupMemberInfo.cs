/*
 * Extends the base member info with one member's view inside a group. It picks the nickname shown
 * in the group, keeps a blocked flag in the property dictionary and picks an icon from presence
 * and blocked state. GroupNickName is stored rather than worked out on read, so
 * ComputeGroupNickName has to be called again whenever one of its sources changes.
 */
namespace Imps.Client.Core
{
    using Imps.Client.Resource;
    using System;
    using System.Drawing;

    public class PersonalGroupMemberInfo : PersonalGroupMemberInfoBase
    {
        private string _groupInnerNickName = string.Empty;
        private string _iicNickName = string.Empty;
        private ProposedData<bool> _isBlocked;
        private PersonalGroupMember _owner;

        public PersonalGroupMemberInfo(PersonalGroupMember owner)
        {
            this._owner = owner;
        }

        /// <summary>
        /// Takes the first non-empty value in this order: group inner nickname, the contact's
        /// display name, IIC nickname, then the member's Uri Id. For example, with an empty inner
        /// nickname, no OwnerContact and IicNickName "abc", the result is "abc".
        /// </summary>
        internal void ComputeGroupNickName()
        {
            if (!string.IsNullOrEmpty(this.GroupInnerNickName))
            {
                base.GroupNickName = new ProposedData<string>(this.GroupInnerNickName);
            }
            else if (!string.IsNullOrEmpty(this.IICDisplayName))
            {
                base.GroupNickName = new ProposedData<string>(this.IICDisplayName);
            }
            else if (!string.IsNullOrEmpty(this.IicNickName))
            {
                base.GroupNickName = new ProposedData<string>(this.IicNickName);
            }
            else
            {
                base.GroupNickName = new ProposedData<string>(this.Owner.Uri.Id);
            }
        }

        public bool HasGroupAbility
        {
            get
            {
                // True only when the presence RealValue equals 400. Every other value, including a
                // higher one, gives false.
                return (this.Owner.Presence.RealValue == 400);
            }
        }

        public ProposedData<bool> IsBlocked
        {
            get
            {
                // Falls back to a new false entry when nothing is stored, so the blocked state can
                // be read before it is ever set.
                return base.InnerGetPropertyValue<ProposedData<bool>>("IsBlocked", new ProposedData<bool>(false));
            }
            set
            {
                // Compares the plain bool values and writes only on a real change. Assigning the
                // same value stores nothing.
                if (this.IsBlocked.Value != ((bool)value))
                {
                    base.InnerSetPropertyValue<ProposedData<bool>>("IsBlocked", value);
                }
            }
        }

        internal string IicNickName
        {
            get
            {
                return this._iicNickName;
            }
            set
            {
                this._iicNickName = value;
            }
        }

        /// <summary>
        /// Gives an empty string when the member has no contact, so ComputeGroupNickName moves on
        /// to the next source.
        /// </summary>
        private string IICDisplayName
        {
            get
            {
                if (this.Owner.OwnerContact == null)
                {
                    return string.Empty;
                }
                return this.Owner.OwnerContact.PersonalInfo.DisplayName;
            }
        }

        /// <summary>
        /// Four outcomes from two flags: with ability and blocked, with ability only, without
        /// ability and blocked, and neither.
        /// </summary>
        public Image GroupAbilityImage
        {
            get
            {
                if (this.HasGroupAbility)
                {
                    if (this.IsBlocked.Value)
                    {
                        return ImpsIcons.PG_OnBlocked;
                    }
                    return ImpsIcons.PGroupHasGroupAbility;
                }
                if (this.IsBlocked.Value)
                {
                    return ImpsIcons.PG_OffBlocked;
                }
                return ImpsIcons.PGroupHasNoGroupAbility;
            }
        }

        internal string GroupInnerNickName
        {
            get
            {
                return this._groupInnerNickName;
            }
            set
            {
                this._groupInnerNickName = value;
            }
        }

        public PersonalGroupMember Owner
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
        /// Always returns an empty string, whatever the member's presence.
        /// </summary>
        public string PresenseDescription
        {
            get
            {
                return "";
            }
        }
    }
}
