/*
 * Keeps a user's custom presences, each a description paired with a MainPresence, in insertion
 * order and uniquely keyed by description. Every mutating call sets Modified. LoadXml rebuilds the
 * list from elements named CustomerPresence followed by the numeric presence and clears Modified
 * afterwards. ToString writes that same shape back, so a saved string can be parsed by LoadXml
 * again. All lookups are linear scans over the list.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using Imps.Common;

namespace Imps.Client.Core
{
    public class CustomPresence
    {
        public MainPresence BasicPresence
        {
            get { return _basicPresence; }
            set { _basicPresence = value; }
        }
        MainPresence _basicPresence;

        /// <summary>
        /// The description can never be null: both this setter and the constructor reject null.
        /// </summary>
        public string Desccription
        {
            get { return _desc; }
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                 _desc = value; 
            }
        }
        string _desc;

        public CustomPresence(string desc, MainPresence basicPresence)
        {
            if (desc == null)
                throw new ArgumentNullException("desc");

            _desc = desc;
            _basicPresence = basicPresence;
        }

        /// <summary>
        /// Two entries are equal only when both the description, compared ordinally, and the
        /// presence match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CustomPresence)
            {
                CustomPresence presence = (CustomPresence)obj;
                return Object.Equals(_desc, presence._desc) && Object.Equals(_basicPresence, presence._basicPresence);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The two hashes are combined with AND. Equal entries give equal hashes because they
            // feed identical inputs.
            int hash = _basicPresence.GetHashCode();
            if (_desc != null)
                hash &= _desc.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return String.Format("{0}({1})", _desc, _basicPresence);
        }
    }

    public class CustomPresenceCollection : IEnumerable<CustomPresence>
    {
        /// <summary>
        /// The prefix that LoadXml strips from element names and that ToString writes back.
        /// </summary>
        const string strNodeName = "CustomerPresence";
        IList<CustomPresence> _customerPresences;
        /// <summary>
        /// Set by TryAdd, TryUpdate, TryRemove and Clear. It is cleared only by LoadXml or through
        /// the Modified setter.
        /// </summary>
        bool _modified;

        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        internal CustomPresenceCollection()
        {
            _customerPresences = new List<CustomPresence>();
            _modified = false;
        }

        public bool TryAdd(string desc, MainPresence basicPresence)
        {
            // Duplicate descriptions are rejected. A null description is not found by IndexOf and
            // then makes the CustomPresence constructor throw.
            if (Countains(desc))
                return false;
            _customerPresences.Add(new CustomPresence(desc, basicPresence));
            _modified = true;
            return true;
        }

        public bool TryUpdate(string oldDesc, string desc, MainPresence basicPresence)
        {
            int index = IndexOf(oldDesc);
            if (index < 0)
                return false;
            int next = IndexOf(desc);
            // Renaming fails if the new description belongs to a different entry. Keeping the same
            // description, for example to change only the presence, finds the same index and is
            // allowed.
            if (next >= 0 && index != next)
                return false;
            _customerPresences[index].Desccription = desc;
            _customerPresences[index].BasicPresence = basicPresence;
            _modified = true;
            return true;
        }

        public bool Countains(string desc)
        {
            return IndexOf(desc) >= 0;
        }

        public int IndexOf(string desc)
        {
            for (int index = 0; index < _customerPresences.Count; index++)
            {
                // The comparison is ordinal and case-sensitive, so "Busy" and "busy" are separate
                // entries.
                if (_customerPresences[index].Desccription == desc)
                    return index;
            }
            return -1;
        }

        public bool TryRemove(string desc)
        {
            int index = IndexOf(desc);
            if (index < 0)
                return false;
            _customerPresences.RemoveAt(index);
            _modified = true;
            return true;
        }

        public void Clear()
        {
            _customerPresences.Clear();
            // Marks the collection modified even if it was already empty.
            _modified = true;
        }

        public int Count
        {
            get { return _customerPresences.Count; }
        }

        public CustomPresence this[int index]
        {
            get { return _customerPresences[index]; }
        }

        public MainPresence this[string desc]
        {
            get
            {
                int index = IndexOf(desc);
                if (index < 0)
                {
                    // A description that is not found maps to Unknown rather than throwing.
                    return MainPresence.Unknown;
                }

                return _customerPresences[index].BasicPresence;
            }
        }

        #region IEnumerable<CustomPresence> 成员

        public IEnumerator<CustomPresence> GetEnumerator()
        {
            // This enumerates the live list, so adding or removing entries during a foreach makes
            // List<T> throw.
            return _customerPresences.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _customerPresences.GetEnumerator();
        }

        #endregion

        public void LoadXml(XmlNode xmlNode)
        {
            // Clear sets Modified; the flag is reset at the end because loaded data counts as
            // unchanged.
            Clear();
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                try
                {
                    // For an element named "CustomerPresence400", Substring leaves "400" and
                    // Enum.Parse reads it as a number. Names shorter than the prefix or not
                    // parseable throw, the catch skips them, and duplicate descriptions are
                    // dropped by TryAdd.
                    MainPresence presence = (MainPresence)Enum.Parse(typeof(MainPresence), node.Name.Substring(strNodeName.Length));
                    TryAdd(node.InnerText, presence);
                }
                catch
                {

                }
            }

            _modified = false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<CustomerPresences>");
            foreach (var cp in _customerPresences)
            {
                // The presence is written as its integer, matching the numeric parse in LoadXml,
                // and the description goes inside CDATA.
                sb.Append(String.Format("<{0}><![CDATA[{1}]]></{0}>",
                    String.Format("CustomerPresence{0}", (int)cp.BasicPresence), cp.Desccription));
            }
            sb.Append("</CustomerPresences>");
            return sb.ToString();
        }
    }
}
