/*
 * Abstract base for a contact group that belongs to a user and holds that group's contacts.
 * Changes to a contact's presence come in through a handler that keeps only changes to "value" and
 * then reports a contact-count change. Both notify methods look the group up by Id in the owner's
 * contact list. They forward an event to that list only when the lookup finds a group.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;

namespace Imps.Client.Core
{
    public abstract class ContactGroupBase : UserItemBase
    {
        #region property

        private ContactCollection _contacts;  //当前组下的联系人列表

        /// <summary>
        /// 返回ID
        /// </summary>
        public abstract int Id
        {
            get;
        }
        /// <summary>
        /// 返回DisplayName
        /// </summary>
        public abstract string DisplayName
        {
            get;
        }
        /// <summary>
        /// 返回Name
        /// </summary>
        public abstract string Name
        {
            get;
            internal set;
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner"></param>
        protected ContactGroupBase(User owner)
            : base(owner)
        {
            // The collection is created here with this group as its argument, so Contacts is not
            // null once the group has been built.
            this._contacts = new ContactCollection(this);
        }

        #endregion
       
        #region 属性

        public ContactCollection Contacts
        {
            get
            {
                return this._contacts;
            }
        }

        #endregion

        #region 方法
      
        /// <summary>
        /// 改变属性
        /// </summary>
        internal virtual void ContactPresence_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            // Presence changes that do not include "value" are ignored, so they raise no count
            // notification.
            if (!e.ContainsProperty("value"))
                return;

            //联系人数量属性
            //bug1865 
            InnerContactCountChanged();
        }

        #endregion

        #region 事件

        public event EventHandler InfoChanged;

        internal void InnerOnInfoChanged()
        {
            // If the owner's list returns null for this Id, no NameChanged notification is raised.
            if (this.Owner.ContactList.Groups[this.Id] != null)
            {
                this.Owner.ContactList.InnerOnContactGroupChanged(new ContactGroupChangedEventArgs(this, ContactGroupEventType.NameChanged));
            }
        }

        //bug1865
        internal void InnerContactCountChanged()
        {
            // This uses the same Id check, but it raises ContactCountChanged instead of
            // NameChanged.
            if (this.Owner.ContactList.Groups[this.Id] != null)
            {
                this.Owner.ContactList.InnerOnContactGroupChanged(new ContactGroupChangedEventArgs(this, ContactGroupEventType.ContactCountChanged));
            }
        }
        #endregion
    }

}
