/*
 * Keeps one fixed table of ten permission points in a static dictionary, which the static
 * constructor fills once, and exposes that table through named properties, a dictionary interface
 * and two static accessors. The named properties and the indexer index the dictionary directly, so
 * they throw KeyNotFoundException if a key is absent. TryGetValue and ContainsKey report a missing
 * key without throwing. DefaultGlobalPermission reads the stored defaults and builds new point
 * objects from them. Instance and PermissionDictionary reach the same static data, so a change
 * made through either one is seen by every member.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Imps.Common.Permission;

namespace Imps.Client.Core
{
    /// <summary>
    /// Read-only view over one static set of default permission points shared by every caller.
    /// </summary>
    public class PermissionSetting : IDictionary<PermissionPointName, PermissionPoint>
    {
        /// <summary>
        /// The single shared object returned by Instance. It holds no state of its own; every
        /// member reads the static dictionary below.
        /// </summary>
        static PermissionSetting _permissionPoints;
        /// <summary>
        /// Backing store for every member. Because it is static, any PermissionSetting created with
        /// new reads and clears this same data.
        /// </summary>
        static Dictionary<PermissionPointName, PermissionPoint> _pDic;

        /// <summary>
        /// The instance is created before the dictionary is filled, but its members only touch
        /// _pDic on access, so ordering here is harmless.
        /// </summary>
        static PermissionSetting()
        {
            _permissionPoints = new PermissionSetting();
            _pDic = new Dictionary<PermissionPointName, PermissionPoint>();
            // Init has to run after _pDic is assigned, because it adds straight into the
            // dictionary. Swapping these two lines would make Init throw a NullReferenceException.
            Init();
        }

        /// <summary>
        /// Each point's second argument is its default value; Identity is the only point built with
        /// false as the third argument.
        /// </summary>
        static void Init()
        {
            // Dictionary.Add throws on a duplicate key, so each name may appear only once in this
            // list. A new point needs a line here and, if it should be reachable by name, a
            // matching property.
            _pDic.Add(PermissionPointName.Birthday, new PermissionPoint(PermissionPointName.Birthday, 1, true));
            _pDic.Add(PermissionPointName.Buddy, new PermissionPoint(PermissionPointName.Buddy, 0, true));
            _pDic.Add(PermissionPointName.Business, new PermissionPoint(PermissionPointName.Business, 0, true));
            _pDic.Add(PermissionPointName.Contact, new PermissionPoint(PermissionPointName.Contact, 1, true));
            _pDic.Add(PermissionPointName.Email, new PermissionPoint(PermissionPointName.Email, 1, true));
            _pDic.Add(PermissionPointName.Identity, new PermissionPoint(PermissionPointName.Identity, 0, false));
            _pDic.Add(PermissionPointName.Ivr, new PermissionPoint(PermissionPointName.Ivr, 2, true));
            _pDic.Add(PermissionPointName.Location, new PermissionPoint(PermissionPointName.Location, 1, true));
            _pDic.Add(PermissionPointName.Phone, new PermissionPoint(PermissionPointName.Phone, 0, true));
            _pDic.Add(PermissionPointName.Presence, new PermissionPoint(PermissionPointName.Presence, 1, true));
        }

        /// <summary>
        /// Like every named property here, this indexes _pDic directly. It throws
        /// KeyNotFoundException when the key is gone, for example after Clear.
        /// </summary>
        public PermissionPoint Birthday
        {
            get
            {
                    return _pDic[PermissionPointName.Birthday];
            }
        }

        public PermissionPoint Buddy
        {
            get
            {
                    return _pDic[PermissionPointName.Buddy];
            }
        }

        public PermissionPoint Business
        {
            get
            {
                    return _pDic[PermissionPointName.Business];
            }
        }

        public PermissionPoint Contact
        {
            get
            {
                    return _pDic[PermissionPointName.Contact];
            }
        }

        public PermissionPoint Email
        {
            get
            {
                    return _pDic[PermissionPointName.Email];
            }
        }

        public PermissionPoint Identity
        {
            get
            {
                    return _pDic[PermissionPointName.Identity];
            }
        }

        public PermissionPoint Ivr
        {
            get
            {
                    return _pDic[PermissionPointName.Ivr];
            }
        }

        public PermissionPoint Location
        {
            get
            {
                    return _pDic[PermissionPointName.Location];
            }
        }

        public PermissionPoint Phone
        {
            get
            {
                    return _pDic[PermissionPointName.Phone];
            }
        }

        public PermissionPoint Presence
        {
            get
            {
                    return _pDic[PermissionPointName.Presence];
            }
        }

        /// <summary>
        /// Hands out the mutable static dictionary itself. Adds or removes made through it get past
        /// the read-only interface and show up in the named properties, the indexer, Count, Keys
        /// and Values.
        /// </summary>
        public static Dictionary<PermissionPointName, PermissionPoint> PermissionDictionary
        {
            get { return _pDic; }
        }

        /// <summary>
        /// Builds fresh points from the stored defaults on each call, always with true as the third
        /// argument; Identity and Presence are left out.
        /// </summary>
        public PermissionPoint[] DefaultGlobalPermission
        {
            get
            {
                // Holds eight entries, in Init's order without Identity and Presence. For example,
                // the Ivr entry carries its stored default of 2. Each call allocates new points,
                // so changing one returned point leaves the stored table unchanged.
                return new PermissionPoint[] { 
                    new PermissionPoint(PermissionPointName.Birthday, Birthday.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Buddy, this.Buddy.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Business, Business.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Contact, this.Contact.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Email, Email.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Ivr, Ivr.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Location, Location.DefaultValue, true),
                    new PermissionPoint(PermissionPointName.Phone, Phone.DefaultValue, true)
                };
            }
        }

        /// <summary>
        /// Returns the same object on every call. The runtime runs the static constructor only
        /// once, before this first read.
        /// </summary>
        public static PermissionSetting Instance
        {
            get { return _permissionPoints; }
        }

        void IDictionary<PermissionPointName, PermissionPoint>.Add(PermissionPointName key, PermissionPoint value)
        {
            // Writes through the dictionary interface throw; IsReadOnly reports true to match.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Delegates straight to the static dictionary, so it reflects any change made through
        /// PermissionDictionary or Clear.
        /// </summary>
        public bool ContainsKey(PermissionPointName key)
        {
            return _pDic.ContainsKey(key);
        }

        /// <summary>
        /// A live key view of the static dictionary rather than a copy, so it changes when the
        /// store changes.
        /// </summary>
        public ICollection<PermissionPointName> Keys
        {
            get { return _pDic.Keys; }
        }

        bool IDictionary<PermissionPointName, PermissionPoint>.Remove(PermissionPointName key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool TryGetValue(PermissionPointName key, out PermissionPoint value)
        {
            // Unlike the indexer, a missing key makes this return false and set value to its
            // default instead of throwing.
            return _pDic.TryGetValue(key, out value);
        }

        /// <summary>
        /// A live value view, like Keys. It holds the stored point objects themselves, not new
        /// ones.
        /// </summary>
        public ICollection<PermissionPoint> Values
        {
            get { return _pDic.Values; }
        }

        public PermissionPoint this[PermissionPointName key]
        {
            get
            {
                    // Throws KeyNotFoundException for a name that is not in the table.
                    return _pDic[key];
            }
            set
            {
                // Assignment through the indexer always throws, in line with IsReadOnly.
                throw new Exception("The method or operation is not implemented.");
            }
        }

        void ICollection<KeyValuePair<PermissionPointName, PermissionPoint>>.Add(KeyValuePair<PermissionPointName, PermissionPoint> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void ICollection<KeyValuePair<PermissionPointName, PermissionPoint>>.Clear()
        {
            // Clear is the one mutating member that works, and it empties the static store for
            // every user of the class, after which the named properties throw on lookup.
            _pDic.Clear();
        }

        bool ICollection<KeyValuePair<PermissionPointName, PermissionPoint>>.Contains(KeyValuePair<PermissionPointName, PermissionPoint> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void ICollection<KeyValuePair<PermissionPointName, PermissionPoint>>.CopyTo(KeyValuePair<PermissionPointName, PermissionPoint>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            // Ten after static construction. It drops to zero after Clear and follows any change
            // made through PermissionDictionary.
            get { return _pDic.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<KeyValuePair<PermissionPointName, PermissionPoint>>.Remove(KeyValuePair<PermissionPointName, PermissionPoint> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Enumerates the live static dictionary, so calling Clear during enumeration invalidates
        /// it.
        /// </summary>
        public IEnumerator<KeyValuePair<PermissionPointName, PermissionPoint>> GetEnumerator()
        {
            return _pDic.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

    }
}
