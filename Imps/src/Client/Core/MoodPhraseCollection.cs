using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// The mood phrases the user used last, newest first, at most Capacity of them and no two
    /// alike. An added phrase is a proposed change of the user configuration until
    /// RemoveProposedValue; ToString and LoadXml give and read the configuration element.
    /// </summary>
    public class MoodPhraseCollection
    {
        const string strNodeName = "MoodPhrase";
        private List<string> _phrases = new List<string>();
        private int _capacity;
        private bool _hasProposedValue;

        public MoodPhraseCollection(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException("capacity");
            _capacity = capacity;
        }

        public bool HasProposedValue
        {
            get { return _hasProposedValue; }
        }

        /// <summary>
        /// Puts the phrase first; an equal phrase further down is dropped, and so is the oldest
        /// one when the collection is full.
        /// </summary>
        public void Add(string phrase)
        {
            if (string.IsNullOrEmpty(phrase))
                return;
            if (_phrases.Count > 0 && _phrases[0] == phrase)
                return;
            _phrases.Remove(phrase);
            _phrases.Insert(0, phrase);
            if (_phrases.Count > _capacity)
                _phrases.RemoveRange(_capacity, _phrases.Count - _capacity);
            _hasProposedValue = true;
        }

        public void RemoveProposedValue()
        {
            _hasProposedValue = false;
        }

        public void Clear()
        {
            _phrases.Clear();
            _hasProposedValue = false;
        }

        public void LoadXml(XmlNode xmlNode)
        {
            _phrases.Clear();
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name != strNodeName || string.IsNullOrEmpty(node.InnerText))
                    continue;
                if (_phrases.Count >= _capacity)
                    break;
                if (!_phrases.Contains(node.InnerText))
                    _phrases.Add(node.InnerText);
            }
            _hasProposedValue = false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<MoodPhrases>");
            foreach (string phrase in _phrases)
            {
                // A phrase containing "]]>" would end the CDATA section early.
                sb.Append(String.Format("<{0}><![CDATA[{1}]]></{0}>", strNodeName, phrase));
            }
            sb.Append("</MoodPhrases>");
            return sb.ToString();
        }
    }
}
