/*
 * Keeps contacts in a list that can be kept sorted, and answers address lookups from dictionaries
 * keyed by the address id instead of scanning the list. Add places each contact in the list and in
 * at most one index, chosen by its URI type. Remove undoes exactly that choice, and FindContact
 * reads from the same index, so all three must agree on the type rules. Add, Remove and Clear
 * serialize on SyncRoot.
 */
using System;
using System.Collections.Generic;
using Imps.Common;

namespace Imps.Client.Core
{
    /// <summary>
    /// Contact list with one lookup index per address kind: phone number, IMPS SIP id and Galrotro
    /// messenger id. Every add or remove must update the list and the matching index together.
    /// </summary>
    public class ContactCollectionBase : ICollection<Contact>
    {
        private List<Contact> _col;
        private Dictionary<string, Contact> _contactDicMsisdn;
        private Dictionary<string, Contact> _contactDicImpsSip;
        private Dictionary<string, Contact> _contactDicGalrotroMessengerId;

        /// <summary>
        /// The Galrotro index is created lazily on first use, since many lists hold no such
        /// contacts.
        /// </summary>
        public ContactCollectionBase()
        {
            _col = new List<Contact>();
            _contactDicMsisdn = new Dictionary<string, Contact>();
            _contactDicImpsSip = new Dictionary<string, Contact>();
        }

        private Dictionary<string, Contact> ContactDicGalrotroMessengerId
        {
            get
            {
                if (_contactDicGalrotroMessengerId == null)
                {
                    _contactDicGalrotroMessengerId = new Dictionary<string, Contact>();
                }
                return _contactDicGalrotroMessengerId;
            }
        }

        private object _syncObj = new object();

        /// <summary>
        /// Add, Remove and Clear hold this lock. Contains, FindContact, the indexers and
        /// enumeration read without taking it.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncObj; }
        }

        private IComparer<Contact> _comparer;
        private bool _sorted;

        #region ICollection<Contact> Members

        /// <summary>
        /// Rejects null, an item that Contains already finds, and any different contact whose
        /// address already resolves, so one indexed address maps to one contact.
        /// </summary>
        public virtual void Add(Contact item)
        {
            if (item == null)
                return;

            lock (SyncRoot)
            {
                if (Contains(item))
                    return;

                // The raw URI is parsed again and looked up in the indexes. URIs that FindContact
                // rejects as invalid or non-contact return null here, so they are never treated as
                // duplicates.
                if (FindContact(item.Uri.Raw) != null)
                    return;

                _col.Add(item);

                // SIP addresses are indexed by type: IMPS SIP ids and Galrotro ids each get their
                // own dictionary, and any other SIP type stays in the list only. Every non-SIP
                // address is keyed by its id in the MSISDN index.
                if (item.Uri.Belongs(IicUriType.Sip))
                {
                    if (item.Uri.Type == IicUriType.ImpsContactSip)
                    {
                        if (!_contactDicImpsSip.ContainsKey(item.Uri.Id))
                            _contactDicImpsSip.Add(item.Uri.Id, item);
                    }
                    else if (item.Uri.Type == IicUriType.GalrotroContactSip)
                    {
                        if (!this.ContactDicGalrotroMessengerId.ContainsKey(item.Uri.Id))
                            this.ContactDicGalrotroMessengerId.Add(item.Uri.Id, item);
                    }
                }
                else
                {
                    if (!_contactDicMsisdn.ContainsKey(item.Uri.Id))
                        _contactDicMsisdn.Add(item.Uri.Id, item);
                }

                //sort
                InnerDoSort();
            }
        }

        /// <summary>
        /// Locked, like Add and Remove.
        /// </summary>
        public virtual void Clear()
        {
            lock (SyncRoot)
            {
                _col.Clear();
                _contactDicMsisdn.Clear();
                _contactDicImpsSip.Clear();
                // The Galrotro index is cleared only when it already exists, so Clear never
                // creates it.
                if (_contactDicGalrotroMessengerId != null)
                {
                    _contactDicGalrotroMessengerId.Clear();
                }
            }
        }

        public virtual bool Contains(Contact item)
        {
            return _col.Contains(item);
        }

        public virtual void CopyTo(Contact[] array, int arrayIndex)
        {
            // CopyTo is not supported. Callers that need an array must enumerate or copy from
            // ListContacts.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the total count of contacts
        /// </summary>
        public virtual int Count
        {
            get { return _col.Count; }
        }

        public virtual bool IsReadOnly
        {
            get { return ((ICollection<Contact>)_col).IsReadOnly; }
        }

        /// <summary>
        /// Returns false when Contains does not find the item. Removal does not re-sort, because
        /// taking an item out keeps the order of the rest.
        /// </summary>
        public virtual bool Remove(Contact item)
        {
            lock (SyncRoot)
            {
                if (!Contains(item))
                    return false;

                if (_col.Remove(item))
                {
                    // Uses the same type branches as Add, so the index entry removed is the one
                    // Add created for this contact.
                    if (item.Uri.Belongs(IicUriType.Sip))
                    {
                        if (item.Uri.Type == IicUriType.ImpsContactSip)
                        {
                            if (_contactDicImpsSip.ContainsKey(item.Uri.Id))
                                _contactDicImpsSip.Remove(item.Uri.Id);
                        }
                        else if (item.Uri.Type == IicUriType.GalrotroContactSip)
                        {
                            if (this.ContactDicGalrotroMessengerId.ContainsKey(item.Uri.Id))
                                this.ContactDicGalrotroMessengerId.Remove(item.Uri.Id);
                        }
                    }
                    else
                    {
                        if (_contactDicMsisdn.ContainsKey(item.Uri.Id))
                            _contactDicMsisdn.Remove(item.Uri.Id);
                    }
                    return true;
                }
                return false;
            }
        }

        public IEnumerator<Contact> GetEnumerator()
        {
            return _col.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Setting the same value does nothing. Switching to true sorts at once, while switching to
        /// false keeps the current order rather than restoring insertion order.
        /// </summary>
        public virtual bool Sorted
        {
            get { return _sorted; }
            set
            {
                if (value == _sorted)
                    return;
                _sorted = value;
                InnerDoSort();
            }
        }

        public virtual IComparer<Contact> SortComparer
        {
            get { return _comparer; }
            // Assigning a comparer re-sorts immediately when Sorted is on. With a null comparer,
            // later sorts use Contact's default ordering.
            set
            {
                _comparer = value;
                InnerDoSort();
            }
        }


        /// <summary>
        /// Does nothing while unsorted. It runs after every Add, so adding n contacts sorts the
        /// list n times. List.Sort is unstable, so contacts that compare equal may swap places
        /// between sorts.
        /// </summary>
        private void InnerDoSort()
        {
            if (_sorted)
            {
                if (this.SortComparer != null)
                {
                    _col.Sort(this.SortComparer);
                    return;
                }
                _col.Sort();
            }
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, so changes made through it skip the indexes
        /// and the lock.
        /// </summary>
        public virtual List<Contact> ListContacts
        {
            get { return _col; }
        }

        public virtual Contact FindContact(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return null;
            return FindContact(new IicUri(uri));
        }

        /// <summary>
        /// Returns null for a null, non-contact or invalid URI, and for SIP types other than IMPS
        /// and Galrotro. Looking up a Galrotro URI creates that index if it does not exist yet.
        /// </summary>
        public virtual Contact FindContact(IicUri uri)
        {
            if (uri == null 
                || !uri.IsContact
                || !uri.IsValid)
                return null;

            Contact contact = null;

            if (uri.Belongs(IicUriType.Sip))
            {
                if (uri.Type == IicUriType.ImpsContactSip)
                {
                    if (_contactDicImpsSip.ContainsKey(uri.Id))
                        contact = _contactDicImpsSip[uri.Id];
                }
                else if (uri.Type == IicUriType.GalrotroContactSip)
                {
                    if (this.ContactDicGalrotroMessengerId.ContainsKey(uri.Id))
                        contact = this.ContactDicGalrotroMessengerId[uri.Id];
                }
            }
            else
            {
                contact = FindContactByMsisdn(uri.Id);
            }
            return contact;
        }

        public Contact FindContactByMsisdn(string msisdn)
        {
            if (string.IsNullOrEmpty(msisdn))
                return null;
            if(_contactDicMsisdn.ContainsKey(msisdn))
            {
                return _contactDicMsisdn[msisdn];
            }
            return null;
        }

        public virtual Contact this[string uri]
        {
            get { return FindContact(uri); }
        }

        public virtual Contact this[IicUri uri]
        {
            get { return FindContact(uri); }
        }

        /// <summary>
        /// Indexes by position in ListContacts, so positions shift whenever the list is re-sorted.
        /// An out-of-range index throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual Contact this[int index]
        {
            get { return _col[index]; }
        }
    }
}
