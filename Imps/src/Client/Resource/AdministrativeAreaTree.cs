/*
 * Holds the top-level areas of a hierarchy in a dictionary keyed by string and exposes them
 * through the read-side IDictionary members, each of which passes through to that dictionary. The
 * tree has no parent of its own, and each root AdministrativeArea holds its own children. Entries
 * are placed by writing into the dictionary returned by SubArea, because no other member here
 * reaches that dictionary for writing.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Resource;

namespace Imps.Client.Resource
{
    public class AdministrativeAreaTree : IDictionary<string, AdministrativeArea>
    {
       
        #region Private Fields
        /// <summary>
        /// Created with the tree and never replaced, since SubArea has no setter, so references
        /// taken from SubArea stay current.
        /// </summary>
        private Dictionary<string, AdministrativeArea> _subAreas = new Dictionary<string, AdministrativeArea>();

        #endregion

        #region Constructor

        public AdministrativeAreaTree()
        { }

        #endregion


        #region Public Methods

        public void Add(KeyValuePair<string, AdministrativeArea> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Add(string key, AdministrativeArea value)
        {
            throw new Exception("The method or operation is not implemented.");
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
            // Checks top-level keys only; nested areas are found through the AdministrativeArea
            // that comes back.
            return this._subAreas.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, AdministrativeArea>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerator<KeyValuePair<string, AdministrativeArea>> GetEnumerator()
        {
            return this._subAreas.GetEnumerator();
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
            return (System.Collections.IEnumerator)this._subAreas.GetEnumerator();
        }

        public bool TryGetValue(string key, out AdministrativeArea value)
        {
            // Returns false and sets value to null when no root area has the key.
            return this._subAreas.TryGetValue(key, out value);
        }
        #endregion

        #region Public Properties

        public int Count
        {
            get
            {
                // Number of root areas, not the number of all areas in the tree.
                return this._subAreas.Count;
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
                // Throws KeyNotFoundException for an unknown key; TryGetValue avoids that.
                return _subAreas[key];
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                return this._subAreas.Keys;
            }
        }

        public Dictionary<string, AdministrativeArea> SubArea
        {
            get
            {
                return this._subAreas;
            }
        }

        public ICollection<AdministrativeArea> Values
        {
            get
            {
                return this._subAreas.Values;
            }
        }
        #endregion

    }
}
