/*
 * Holds the contacts of one contact list or one group in a list, with three string-keyed indexes
 * beside it so lookups by URI id avoid a scan. Add, Remove and Clear take SyncRoot and keep the
 * list and the indexes in step. Add first drops any other contact with the same raw URI, then
 * hooks the new contact's events through InnerAddContact and files it under its URI id. Which
 * events are hooked depends on the constructor: a ContactList-owned collection forwards
 * personal-info, presence and block changes to the owner's contact list, while a group-owned one
 * wires presence to that group and records group membership. When Sorted is on, each Add re-sorts
 * the list.
 */
using System;
using Imps.Client.Utils;
using Imps.Common;

namespace Imps.Client.Core
{
    public class ContactCollection : System.Collections.Generic.ICollection<Contact>
    {
        /// <summary>
        /// Backing list in insertion or sort order; the three dictionaries below index the same
        /// contacts by Uri.Id.
        /// </summary>
        private System.Collections.Generic.List<Contact> _col;
        object _syncObj = new object();
        private ContactGroupBase _ownedGroup;
        ContactList _contactList;

        /// <summary>
        /// Index for URIs that are not SIP, keyed by Uri.Id; FindContactByMsisdn reads it.
        /// </summary>
        System.Collections.Generic.Dictionary<string, Contact> _contactDicMsisdn;
        /// <summary>
        /// Index for ImpsContactSip URIs keyed by Uri.Id; FindContactBySid looks up the sid's
        /// decimal text here, so sid 12345 is found under key "12345".
        /// </summary>
        System.Collections.Generic.Dictionary<string, Contact> _contactDicImpsSip;
        System.Collections.Generic.Dictionary<string, Contact> _contactDicGalrotroMessengerId;
        /// <summary>
        /// Created on first use, unlike the other two indexes, which the constructor creates; Clear
        /// goes through this property, so it creates the dictionary if it does not exist yet.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Contact> ContactDicGalrotroMessengerId
        {
            get
            {
                if (_contactDicGalrotroMessengerId == null)
                {
                    _contactDicGalrotroMessengerId = new System.Collections.Generic.Dictionary<string, Contact> ();
                }
                return _contactDicGalrotroMessengerId;
            }
        }

        /// <summary>
        /// Lock taken by Add, Remove and Clear; Contains, Count, the finders and enumeration do not
        /// take it.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncObj; }
        }

        /// <summary>
        /// Leaves both owner fields null, so InnerAddContact hooks no events and records no group
        /// membership.
        /// </summary>
        public ContactCollection()
        {
            _col = new System.Collections.Generic.List<Contact>();
            _contactDicMsisdn = new System.Collections.Generic.Dictionary<string, Contact>();
            _contactDicImpsSip = new System.Collections.Generic.Dictionary<string, Contact>();
        }

        /// <summary>
        /// Collection of a whole contact list: added contacts get personal-info, presence and block
        /// handlers that raise changes on the owner's ContactList.
        /// </summary>
        public ContactCollection(ContactList contactList)
            : this()
        {
            _contactList = contactList;
        }

        /// <summary>
        /// Collection of one group: added contacts get the group's presence handler, and the group
        /// id is recorded when the owner is a ContactGroup.
        /// </summary>
        public ContactCollection(ContactGroupBase owner)
            : this()
        {
            _ownedGroup = owner;
        }

        public void Add(Contact item)
        {
            // Add calls Remove while holding this lock; Monitor locks are reentrant, so the nested
            // lock in Remove does not block.
            lock (this.SyncRoot)
            {
                // List.Contains compares with Equals, so an item already present is ignored
                // without hooking its events a second time.
                if (this.Contains(item))
                {
                    return;
                }

                // A different Contact object with the same raw URI is replaced: the old one is
                // removed, unhooked and dropped from the indexes before the new one goes in.
                Contact findItem = this.FindContact(item.Uri.Raw);
                if (findItem != null)
                {
                    this.Remove(findItem);
                }
                InnerAddContact(item);
                 _col.Add(item);
                if (_ownedGroup != null)
                {
                    _ownedGroup.InnerContactCountChanged();
                }

                // SIP URIs of types other than ImpsContactSip and GalrotroContactSip stay in the
                // list but go into no index, so FindContact cannot find them by URI.
                if (item.Uri.Belongs(IicUriType.Sip))
                {
                    if (item.Uri.Type == IicUriType.ImpsContactSip)
                    {
                        if (!_contactDicImpsSip.ContainsKey(item.Uri.Id))
                        {
                            _contactDicImpsSip.Add(item.Uri.Id, item);
                        }
                    }
                    else if (item.Uri.Type == IicUriType.GalrotroContactSip)
                    {
                        if (!ContactDicGalrotroMessengerId.ContainsKey(item.Uri.Id))
                        {
                            ContactDicGalrotroMessengerId.Add(item.Uri.Id, item);
                        }
                    }
                }
                else
                {
                    // Any URI that is not SIP is indexed as a mobile number under its Id.
                    if (!_contactDicMsisdn.ContainsKey(item.Uri.Id))
                    {
                        _contactDicMsisdn.Add(item.Uri.Id, item);
                    }
                }
                // Re-sorts after each insertion, but only when Sorted is true.
                InnerDoSort();
            }
        }

        /// <summary>
        /// Like Add and Remove, Clear takes SyncRoot.
        /// </summary>
        public void Clear()
        {
            lock (this.SyncRoot)
            {
                // Each contact's events and group membership are undone before the list is
                // emptied, so cleared contacts stop raising changes through this collection.
                foreach (Contact item in _col)
                {
                    InnerRemoveContact(item);
                }
                _col.Clear();
                // The owning group is told once for the whole clear, not once per contact.
                if (_ownedGroup != null)
                {
                    _ownedGroup.InnerContactCountChanged();
                }

                this._contactDicMsisdn.Clear();
                this._contactDicImpsSip.Clear();
                this.ContactDicGalrotroMessengerId.Clear();
            }
        }

        public bool Contains(Contact item)
        {
            return _col.Contains(item);
        }

        void  System.Collections.Generic.ICollection<Contact>.CopyTo(Contact[] array, int arrayIndex)
        {
 	        // Copying to an array is not supported; callers must enumerate instead.
 	        throw new System.NotSupportedException();
        }

        public int Count
        {
            get { return _col.Count; }
        }

        bool System.Collections.Generic.ICollection<Contact>.IsReadOnly
        {
            get { return ((System.Collections.Generic.ICollection<Contact>)_col).IsReadOnly; }
        }

        public bool Remove(Contact item)
        {
            lock (this.SyncRoot)
            {
                try
                {
                    // Only a contact held in the list is unhooked; an unknown item falls through
                    // to the log line and returns false.
                    if (Contains(item))
                    {
                        InnerRemoveContact(item);
                        if (_col.Remove(item))
                        {
                            if (_ownedGroup != null)
                            {
                                _ownedGroup.InnerContactCountChanged();

                            }

                            // Index removal mirrors Add: the same URI type test picks which
                            // dictionary holds the key.
                            if (item.Uri.Belongs(IicUriType.Sip))
                            {
                                if (item.Uri.Type == IicUriType.ImpsContactSip)
                                {
                                    if (_contactDicImpsSip.ContainsKey(item.Uri.Id))
                                    {
                                        _contactDicImpsSip.Remove(item.Uri.Id);
                                    }
                                }
                                else if (item.Uri.Type == IicUriType.GalrotroContactSip)
                                {
                                    if (this.ContactDicGalrotroMessengerId.ContainsKey(item.Uri.Id))
                                    {
                                        this.ContactDicGalrotroMessengerId.Remove(item.Uri.Id);
                                    }
                                }
                            }
                            else
                            {
                                if (_contactDicMsisdn.ContainsKey(item.Uri.Id))
                                {
                                    _contactDicMsisdn.Remove(item.Uri.Id);
                                }
                            }
                            return true;
                        }
                    }

                    // Reached when the item is not in the list or List.Remove returns false.
                    ClientLogger.WriteGeneral(string.Format("Remove Contact {0}({1}) Failed",item.ToString(),item.Uri.Sid.ToString()));
                    return false;
                }
                catch (ArgumentNullException ex)
                {
                    // An ArgumentNullException raised in the body is logged with its text and
                    // turned into a false result.
                    ClientLogger.WriteGeneral(string.Format("Remove Contact {0}({1}) Failed", item.ToString(), item.Uri.Sid.ToString()),ex.ToString());
                    return false;
                }
            }
        }

        public System.Collections.Generic.IEnumerator<Contact> GetEnumerator()
        {
            // Returns the live list's enumerator, so an Add, Remove or Clear during enumeration
            // makes the next MoveNext throw InvalidOperationException.
            return _col.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        

        /// <summary>
        /// Property ListContacts
        /// </summary>
        public System.Collections.Generic.List<Contact> ListContacts
        {
            get
            {
                return _col;
            }
            set
            {
                // Only the list reference changes; the three indexes and the event subscriptions
                // still reflect the contacts that were added through Add.
                _col = value;
            }
        }

        /// <summary>
        /// Parses the text into an IicUri and delegates to the IicUri overload; null or empty text
        /// gives null.
        /// </summary>
        public Contact FindContact(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            IicUri iicUri = new IicUri(uri);
            return FindContact(iicUri);
        }

        public Contact FindContactBySid(int sid)
        {
            // Looks only in the IMPS SIP index, so Galrotro and mobile-number contacts are never
            // found by sid.
            if (_contactDicImpsSip.ContainsKey(sid.ToString()))
            {
                return this._contactDicImpsSip[sid.ToString()];
            }
            return null;
        }

        public Contact FindContactByMsisdn(string msisdn)
        {
            if (string.IsNullOrEmpty(msisdn))
            {
                return null;
            }
            if (_contactDicMsisdn.ContainsKey(msisdn))
            {
                return this._contactDicMsisdn[msisdn];
            }
            return null;
        }

        public Contact FindContact(IicUri uri)
        {
            // Returns null for an empty collection or for an invalid or non-contact URI. Otherwise
            // it does one dictionary lookup chosen by URI type; for example, a non-SIP URI goes to
            // FindContactByMsisdn with its Id.
            if (Count == 0)
            {
                return null;
            }
            if (uri == null || !uri.IsValid || !uri.IsContact)
            {
                return null;
            }
            Contact ret = null; 
            if (uri.Belongs(IicUriType.Sip))
            {
                if (uri.Type == IicUriType.ImpsContactSip)
                {
                    if (_contactDicImpsSip.ContainsKey(uri.Id))
                    {
                        ret = _contactDicImpsSip[uri.Id];
                    }
                }
                else if (uri.Type == IicUriType.GalrotroContactSip)
                {
                    if (this.ContactDicGalrotroMessengerId.ContainsKey(uri.Id))
                    {
                        ret = this.ContactDicGalrotroMessengerId[uri.Id];
                    }
                }
            }
            else
            {
                ret = FindContactByMsisdn(uri.Id);
            }
            return ret;
        }

        public Contact this[string uri]
        {
            get
            {
                return FindContact(uri);
            }
        }

        public Contact this[IicUri uri]
        {
            get
            {
                return FindContact(uri);
            }
        }

        public Contact this[int index]
        {
            get
            {
                // Indexes by position in the current order, which changes after each sort; an
                // out-of-range index throws ArgumentOutOfRangeException.
                return this._col[index];
            }
        }

        /// <summary>
        /// Undoes InnerAddContact. Removing a handler through a newly built delegate works because
        /// delegates compare equal by target and method.
        /// </summary>
        void InnerRemoveContact(Contact c)
        {
            // contactlist
            if (this._contactList != null)
            {
                c.PersonalInfo.InnerPropertiesChanged -= new EventHandler<PropertiesChangedEventArgs>(contactPersonalInfo_PropertiesChanged);
                c.Presence.InnerPropertiesChanged -= new EventHandler<PropertiesChangedEventArgs>(contactPresence_PropertiesChanged);
                c.IsBlockChanged -= new EventHandler<BlockEventArgs>(contact_IsBlockChanged);
            }
            // group
            if (this._ownedGroup != null)
            {
                c.Presence.InnerPropertiesChanged -= new EventHandler<PropertiesChangedEventArgs>(this._ownedGroup.ContactPresence_PropertiesChanged);
                c.BelongToGroups.Remove(this._ownedGroup.Id);
                
            }
        }

        void InnerAddContact(Contact c)
        {
            if (this._contactList != null)
            {
                c.PersonalInfo.InnerPropertiesChanged += new EventHandler<PropertiesChangedEventArgs>(contactPersonalInfo_PropertiesChanged);
                c.Presence.InnerPropertiesChanged += new EventHandler<PropertiesChangedEventArgs>(contactPresence_PropertiesChanged);
                c.IsBlockChanged += new EventHandler<BlockEventArgs>(contact_IsBlockChanged);
            }
            if (this._ownedGroup != null)
            {
                c.Presence.InnerPropertiesChanged += new EventHandler<PropertiesChangedEventArgs>(this._ownedGroup.ContactPresence_PropertiesChanged);
                // Only ContactGroup owners record membership in BelongToGroups, and each group id
                // is added at most once.
                if (this._ownedGroup is ContactGroup)
                {
                    if (!c.BelongToGroups.Contains(this._ownedGroup.Id))
                    {
                        c.BelongToGroups.Add(this._ownedGroup.Id);
                    }
                }
                
            }
        }

        /// <summary>
        /// Each of these handlers wraps the contact event in a ContactChangedEventArgs and raises
        /// it on the contact owner's ContactList, reached through the sender, not through this
        /// collection's _contactList field.
        /// </summary>
        void contact_IsBlockChanged(object sender, BlockEventArgs e)
        {
            Contact c = (Contact)sender;
            c.Owner.ContactList.InnerOnContactChanged(new ContactChangedEventArgs(c, ContactEventType.BlockChanged));
        }

        void contactPersonalInfo_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            // The sender is the ContactInfo, whose Owner is the changed contact; the original
            // property args travel on in ContactInfoPropertiesChangedEventArgs.
            Contact actContact = ((ContactInfo)sender).Owner;
            ContactChangedEventArgs args = new ContactChangedEventArgs(actContact, ContactEventType.PropertiesChanged);
            args.ContactInfoPropertiesChangedEventArgs = e;
            actContact.Owner.ContactList.InnerOnContactChanged(args);
        }

        void contactPresence_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            Contact actContact = ((ContactPresence)sender).Owner;
            ContactChangedEventArgs args = new ContactChangedEventArgs(actContact, ContactEventType.PresenceChanged);
            args.PresencePropertiesChangedEventArgs = e;
            actContact.Owner.ContactList.InnerOnContactChanged(args);
        }

        bool _sorted;
        /// <summary>
        /// Setting the same value does nothing; turning sorting on sorts at once, and turning it
        /// off leaves the current order in place.
        /// </summary>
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
                this.InnerDoSort();
            }
        }

        System.Collections.Generic.IComparer<Contact> _comparer;
        /// <summary>
        /// Every set re-sorts when Sorted is true, even when the same comparer is assigned again.
        /// </summary>
        public System.Collections.Generic.IComparer<Contact> SortComparer
        {
            get { return _comparer; }
            set 
            { 
                _comparer = value;
                this.InnerDoSort();
            }
        }

        
        private void InnerDoSort()
        {
            if (_sorted)
            {
                // With no comparer, List.Sort falls back to Contact's default comparison.
                if (this.SortComparer == null)
                {   
                    _col.Sort();
                }
                else
                {
                    _col.Sort(this.SortComparer);
                }
            }
        }
        
    }
}
