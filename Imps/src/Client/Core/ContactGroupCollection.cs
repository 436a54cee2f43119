/*
 * Keeps the contact groups of a contact list in a list that can be kept sorted, and reports
 * additions and removals to that ContactList as group-changed events. Add, Remove and Clear take
 * SyncRoot. Add and both sort settings re-sort when Sorted is on, and turning sorting on without a
 * comparer installs a name comparer. A collection built without a ContactList only stores groups
 * and raises nothing.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    public class ContactGroupCollection : System.Collections.Generic.ICollection<ContactGroupBase>
    {
        System.Collections.Generic.List<ContactGroupBase> _col;

        object _syncObj;
        public object SyncRoot
        {
            get { return _syncObj; }
        }

        /// <summary>
        /// Internal parameterless form; with a null contact list, no group events are raised.
        /// </summary>
        internal ContactGroupCollection()
            : this(null)
        {
            
        }

        ContactList _contactList;
        internal ContactGroupCollection(ContactList contactList)
        {
            _syncObj = new object();
            _col = new List<ContactGroupBase>();
            _contactList = contactList;
        }

        internal void ForceSort()
        {
            this.InnerDoSort();
        }

        bool _sorted;
        public bool Sorted
        {
            get { return _sorted; }
            set
            {
                if (_sorted == value)
                {
                    return;
                }
                _sorted = value;
                // The name comparer is installed only when no comparer is set, so a custom
                // SortComparer survives turning sorting on.
                if (_sorted && this._comparer == null)
                {
                    _comparer = new ContactGroupComparer();
                }
                this.InnerDoSort();
            }
        }

        System.Collections.Generic.IComparer<ContactGroupBase> _comparer;
        public System.Collections.Generic.IComparer<ContactGroupBase> SortComparer
        {
            get { return _comparer; }
            set
            {
                _comparer = value;
                this.InnerDoSort();
            }
        }

        /// <summary>
        /// Has no duplicate check, so the same group can be added twice. The Added event fires
        /// after sorting, while the lock is still held.
        /// </summary>
        public void Add(ContactGroupBase item)
        {
            lock (this.SyncRoot)
            {
                this._col.Add(item);
                InnerDoSort();
                if (_contactList != null)
                {
                    this._contactList.InnerOnContactGroupChanged(new ContactGroupChangedEventArgs(item, ContactGroupEventType.Added));
                }
            }
        }

        public void Clear()
        {
            lock (this.SyncRoot)
            {
                // An empty collection returns early and raises no events.
                if (_col.Count == 0)
                {
                    return;
                }
                if (_contactList != null)
                {
                    // Deleted events for every group are raised before the list is cleared, so
                    // handlers still see the groups in the collection.
                    foreach (ContactGroupBase item in this._col)
                    {
                        this._contactList.InnerOnContactGroupChanged(new ContactGroupChangedEventArgs(item, ContactGroupEventType.Deleted));
                    }
                }
                _col.Clear();
            }
        }

        public bool Contains(ContactGroupBase item)
        {
            return _col.Contains(item);
        }

        void System.Collections.Generic.ICollection<ContactGroupBase>.CopyTo(ContactGroupBase[] array, int arrayIndex)
        {
            throw new System.NotSupportedException();
        }

        public int Count
        {
            get { return _col.Count; }
        }

        bool System.Collections.Generic.ICollection<ContactGroupBase>.IsReadOnly
        {
            get { return ((System.Collections.Generic.ICollection<ContactGroupBase>)_col).IsReadOnly; }
        }

        public bool Remove(int groupId)
        {
            lock (this.SyncRoot)
            {
                // Finds the group by id, then removes it through Remove(ContactGroupBase), which
                // takes the same reentrant lock again.
                ContactGroupBase g = this[(int?)groupId];
                if (g != null)
                {
                    return this.Remove(g);
                }
                return false;
            }
        }

        public bool Remove(ContactGroupBase item)
        {
            lock (this.SyncRoot)
            {
                if (Contains(item))
                {
                    if (_contactList != null)
                    {
                        // The Deleted event fires only when the list removal succeeds.
                        if (_col.Remove(item))
                        {
                            ContactGroupDeletedEventArgs args = new ContactGroupDeletedEventArgs();
                            args.ContactGroups.Add(item);
                            this._contactList.InnerOnContactGroupChanged(new ContactGroupChangedEventArgs(item, ContactGroupEventType.Deleted));
                            return true;
                        }
                    }
                    else
                    {
                        return _col.Remove(item);
                    }
                }
                return false;
            }
        }

        public System.Collections.Generic.IEnumerator<ContactGroupBase> GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public ContactGroupBase FindContactGroup(int? groupId)
        {
            if (groupId == null)
            {
                return null;
            }
            // Scans linearly in list order; the first group with a matching Id is returned, and a
            // null id gives null.
            foreach (ContactGroupBase g in _col)
            {
                if (g.Id == groupId)
                {
                    return g;
                }
            }
            return null;
        }

        public ContactGroupBase this[int? groupId]
        {
            get
            {
                if (groupId == null)
                {
                    return null;
                }
                return FindContactGroup(groupId);
            }
        }

        public ContactGroupBase GetByIndex(int index)
        {
            // The index follows the current order, which changes whenever the list is re-sorted.
            return _col[index];
        }

        private void InnerDoSort()
        {
            // Sorting needs both Sorted and a comparer. The Sorted setter supplies a default, but
            // a SortComparer set to null afterwards means no sort takes place.
            if (_sorted && _comparer != null)
            {
                _col.Sort(_comparer);
            }
        }

        private class ContactGroupComparer : System.Collections.Generic.IComparer<ContactGroupBase>
        {

            #region IComparer<ContactGroup> 成员

            /// <summary>
            /// Null groups sort first, then groups are ordered by Name with culture-sensitive
            /// string.Compare. For example, a null x with a non-null y gives -1, and names "A" and
            /// "B" give a negative result.
            /// </summary>
            public int Compare(ContactGroupBase x, ContactGroupBase y)
            {
                if (x == null)
                {
                    if (y != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                }
                return string.Compare(x.Name, y.Name);
            }

            #endregion
        }

    }
}
