/*
 * Indexes custom emotions three ways: by id, which is the key used by the IDictionary members; by
 * a shortcut key normalized through CustomEmotionManager.GetShortCutDictionaryKey; and in a list
 * used for paging and sorting. Add, Remove and Clear keep all three views in step, while the
 * indexer setter and the LstEmoitons setter each touch only one. Sort orders the list with
 * CustomEmotion.CompareTo. SortShortCuts takes a sorted snapshot of the shortcut keys, which stays
 * stale until it is called again. Keys, Values, Count and enumeration all come from the id map.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Core.CustomEmotion
{
    public class CustomEmotionDictionary:IDictionary<string, CustomEmotion>
    {
        private Dictionary<string, CustomEmotion> _dicEmotionsById = new Dictionary<string, CustomEmotion>();
        /// <summary>
        /// When two emotions share a normalized shortcut, only the first one added holds the key.
        /// Later ones are still stored by id and in the list.
        /// </summary>
        private Dictionary<string, CustomEmotion> _dicEmotionsByShortCut = new Dictionary<string, CustomEmotion>();
        private List<CustomEmotion> _lstEmoitons = new List<CustomEmotion>();
        public List<CustomEmotion> LstEmoitons
        {
            get { return _lstEmoitons; }
            set { _lstEmoitons = value; }
        }

        /// <summary>
        /// Starts empty so that readers get a valid array before SortShortCuts first runs.
        /// </summary>
        private string[] _sortedShortCuts = new string[0];
        internal string[] SortedShortCuts
        {
            get { return _sortedShortCuts; }
        }

        private System.Collections.Generic.IComparer<string> _shortCutCompare;

        public CustomEmotion GetEmotionByShortCut(string shortCut)
        {
            // Lookup uses the same key normalization as storage does. When nothing matches, the
            // method returns null.
            if (_dicEmotionsByShortCut.ContainsKey(CustomEmotionManager.GetShortCutDictionaryKey(shortCut)))
            {
                return _dicEmotionsByShortCut[CustomEmotionManager.GetShortCutDictionaryKey(shortCut)];
            }
            else
            {
                return null;
            }
        }

        public List<CustomEmotion> GetEmotions(int start, int end)
        {
            // start and end are both inclusive indexes. With 10 emotions, (0, 9) returns all 10
            // and (3, 3) returns one, while (0, 10) or (5, 4) throws. On an empty list every call
            // throws, because end must be below Count.
            if (start < 0 || start > LstEmoitons.Count || end < start || end >= LstEmoitons.Count)
            {
                throw new ArgumentOutOfRangeException("参数无效,,请在指定的范围内取值");
            }
            List<CustomEmotion> emotions = new List<CustomEmotion>();

            for (int i = start; i <= end; i++)
            {
                emotions.Add(LstEmoitons[i]);
            }

            return emotions;
        }

        internal void Sort()
        {
            _lstEmoitons.Sort();
        }

        internal void SortShortCuts()
        {
            // Rebuilt from scratch on each call, so the array matches the shortcut map only as of
            // this call.
            _sortedShortCuts = new string[_dicEmotionsByShortCut.Count];
            _dicEmotionsByShortCut.Keys.CopyTo(_sortedShortCuts, 0);
            Array.Sort(_sortedShortCuts, Imps.Utils.StringHelper.ComparsionByCharValue);
        }

        internal void UpdateEmotionsByShortCut(CustomEmotion emotion,string shortCut)
        {
            // The old key comes from the emotion's current ShortCut, so this method must run
            // before ShortCut is changed; if it runs afterwards, the old key stays mapped. An
            // empty new shortcut only removes the old key, and a new key already held by another
            // emotion is left with that emotion.
            string origShortCut=CustomEmotionManager.GetShortCutDictionaryKey(emotion.ShortCut);
            if (_dicEmotionsByShortCut.ContainsKey(origShortCut))
            {
                _dicEmotionsByShortCut.Remove(origShortCut);
            }
            if (!string.IsNullOrEmpty(shortCut))
            {
                string newShortCut=CustomEmotionManager.GetShortCutDictionaryKey(shortCut);
                if (!_dicEmotionsByShortCut.ContainsKey(newShortCut))
                {
                    _dicEmotionsByShortCut.Add(newShortCut,emotion);
                }
            }
        }

        #region IDictionary<string,CustomEmotion> 成员

        public void Add(string key, CustomEmotion value)
        {
            // Dictionary.Add throws on a duplicate id before the list or the shortcut map is
            // touched, so a failed Add leaves all three views unchanged.
            _dicEmotionsById.Add(key,value);
            _lstEmoitons.Add(value);
            if (!string.IsNullOrEmpty(value.ShortCut))
            {
                string shortCut=CustomEmotionManager.GetShortCutDictionaryKey(value.ShortCut);
                if (!_dicEmotionsByShortCut.ContainsKey(shortCut))
                {
                    _dicEmotionsByShortCut.Add(shortCut,value);
                }
            }
        }

        public bool Remove(string key)
        {
            if (!ContainsKey(key))
            {
                return false;
            }
            // The emotion is removed from the list and the shortcut map first, then from the id
            // map, whose result is returned.
            CustomEmotion emotion=this[key];
            if (_lstEmoitons.Contains(emotion))
            {
                _lstEmoitons.Remove(emotion);
            }
            if (!string.IsNullOrEmpty(emotion.ShortCut))
            {
                string shortCut = CustomEmotionManager.GetShortCutDictionaryKey(emotion.ShortCut);
                if (_dicEmotionsByShortCut.ContainsKey(shortCut))
                {
                    _dicEmotionsByShortCut.Remove(shortCut);
                }
            }
            return _dicEmotionsById.Remove(key);
        }

        public bool ContainsKey(string key)
        {
            return _dicEmotionsById.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return _dicEmotionsById.Keys; }
        }

        public bool TryGetValue(string key, out CustomEmotion value)
        {
            return _dicEmotionsById.TryGetValue(key,out value);
        }

        public ICollection<CustomEmotion> Values
        {
            get { return _dicEmotionsById.Values; }
        }

        public CustomEmotion this[string key]
        {
            get { return _dicEmotionsById[key]; }
            // Writes only the id map. The list and the shortcut map keep whatever emotion they
            // held before.
            set { _dicEmotionsById[key]=value; }
        }

        #endregion

        #region ICollection<KeyValuePair<string,CustomEmotion>> 成员
        private object syncObject = new object();
        public void Add(KeyValuePair<string, CustomEmotion> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Clear()
        {
            // All three views are emptied, but SortedShortCuts keeps its last snapshot until
            // SortShortCuts is called again.
            _dicEmotionsById.Clear();
            _dicEmotionsByShortCut.Clear();
            _lstEmoitons.Clear();
        }

        public bool Contains(KeyValuePair<string, CustomEmotion> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void CopyTo(KeyValuePair<string, CustomEmotion>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            get { return _dicEmotionsById.Count; }
        }

        public bool IsReadOnly
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool Remove(KeyValuePair<string, CustomEmotion> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,CustomEmotion>> 成员

        public IEnumerator<KeyValuePair<string, CustomEmotion>> GetEnumerator()
        {
            return _dicEmotionsById.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
 	        return _dicEmotionsById.GetEnumerator();
        }

        #endregion
    }
}
