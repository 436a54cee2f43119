/*
 * Models one node in a tree of areas: each node has a key, a display name, an optional parent and
 * a dictionary of child areas keyed by string. The lookup and enumeration members of IDictionary
 * read that child dictionary, and children are inserted with Add(string, AdministrativeArea) or by
 * editing SubArea. Insertion does not set parent links: a child gets its parent only through the
 * three-argument constructor or ParentArea, so code that walks upward relies on callers doing
 * both.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Resource
{
    public class AdministrativeArea : IDictionary<string, AdministrativeArea>
    {

        #region Private Fields

        private string _key;
        private string _name;
        private AdministrativeArea _parentArea;
        /// <summary>
        /// Holds direct children only; grandchildren live in each child's own dictionary.
        /// </summary>
        private Dictionary<string, AdministrativeArea> _subArea;
        #endregion


        #region Constructor

        /// <summary>
        /// Creates a root area whose ParentArea is null.
        /// </summary>
        public AdministrativeArea(string key, string name)
            : this(null, key, name)
        {
        }

        /// <summary>
        /// Starts with an empty child dictionary, so Count is 0 and HasChildArea is false until
        /// children are added.
        /// </summary>
        public AdministrativeArea(AdministrativeArea parentArea, string key, string name)
        {
            this._key = key;
            this._name = name;
            this._parentArea = parentArea;
            this._subArea = new Dictionary<string, AdministrativeArea>();
        }

        #endregion

        #region Public Methods

        public void Add(KeyValuePair<string, AdministrativeArea> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Add(string key, AdministrativeArea value)
        {
            // Throws ArgumentException when the key is already present, and leaves
            // value.ParentArea untouched.
            this._subArea.Add(key, value);
        }

        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Contains(KeyValuePair<string, AdministrativeArea> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ContainsKey(string key)
        {
            return this._subArea.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, AdministrativeArea>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerator<KeyValuePair<string, AdministrativeArea>> GetEnumerator()
        {
            // Yields key and area pairs for the direct children in the child dictionary's order;
            // descendants must be reached through each child.
            return this._subArea.GetEnumerator();
        }

        public bool Remove(KeyValuePair<string, AdministrativeArea> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Remove(string key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._subArea.GetEnumerator();
        }

        public bool TryGetValue(string key, out AdministrativeArea value)
        {
            // On a missing key returns false and sets value to null, whereas the indexer throws.
            return this._subArea.TryGetValue(key, out value);
        }
        #endregion

        #region Public Properties

        public int Count
        {
            get
            {
                // Counts direct children only: an area with three sub-areas that each have ten of
                // their own reports 3.
                return this._subArea.Count;
            }
        }

        public bool HasChildArea
        {
            get
            {
                return this._subArea.Count > 0;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public AdministrativeArea this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown key.
                return this._subArea[key];
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                // Live view of the child dictionary's keys, so later insertions show up in it.
                return this._subArea.Keys;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public AdministrativeArea ParentArea
        {
            get
            {
                return this._parentArea;
            }
            set
            {
                this._parentArea = value;
            }
        }

        public Dictionary<string, AdministrativeArea> SubArea
        {
            get
            {
                return this._subArea;
            }
            set
            {
                // Replaces the whole child dictionary; from then on Count, Keys, Values, the
                // indexer and enumeration all read the new one.
                this._subArea = value;
            }
        }

        public ICollection<AdministrativeArea> Values
        {
            get
            {
                return this._subArea.Values;
            }
        }
        #endregion
    }

}
