/*
 * Holds a chat group's id, name, description, members, permissions and whether the user is its
 * administrator. Only the name and description can be set from outside. Two change events keep
 * their handler lists in private delegate fields. Both CommitChanges and RetrieveLatest throw, so
 * the object holds only local state.
 */
using System;
using System.Collections.Generic;
using Imps.Common;

namespace Imps.Client.Core
{
    public class ChatGroup
    {
        private int _id;
        private string _name;
        private string _desc;
        /// <summary>
        /// Members returns this collection itself, so callers that change it change the group's
        /// member list directly.
        /// </summary>
        private ICollection<Contact> _members;
        private PermissionDict _permissions;
        private bool _isAdmin;

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _desc; }
            set { _desc = value; }
        }

        public ICollection<Contact> Members
        {
            get { return _members; }
        }

        public PermissionDict Permissions
        {
            get { return _permissions; }
        }

        public bool IsAdministrator
        {
            get { return _isAdmin; }
        }

        /// <summary>
        /// Always throws, so callers must not rely on committing chat group changes.
        /// </summary>
        public void CommitChanges(bool recursive)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Like CommitChanges, this throws for any recursive value, so the group cannot be
        /// refreshed through it.
        /// </summary>
        public void RetrieveLatest(bool recursive)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #region Event
        /// <summary>
        /// These fields hold the combined handler lists. A null field means no subscribers, and
        /// removing the last handler sets it back to null.
        /// </summary>
        private EventHandler _infoChanged;
        private EventHandler _membersChanged;

        /// <summary>
        /// Handlers are combined without locking, so concurrent subscribe and unsubscribe calls can
        /// lose a handler.
        /// </summary>
        public event EventHandler InfoChanged
        {
            add { _infoChanged = (EventHandler)Delegate.Combine(_infoChanged, value); }
            remove { _infoChanged = (EventHandler)Delegate.Remove(_infoChanged, value); }
        }

        public event EventHandler MembersChanged
        {
            add { _membersChanged = (EventHandler)Delegate.Combine(_membersChanged, value); }
            remove { _membersChanged = (EventHandler)Delegate.Remove(_membersChanged, value); }
        }
        #endregion
    }
}
