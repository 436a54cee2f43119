/*
 * Holds one process-wide list of rejected nicknames. The list is read once from an embedded XML
 * resource when the single instance is created, and the instance answers whether a given nickname
 * is absent from that list.
 */
using System;
using System.Xml;

namespace Imps.Client.Resource
{
    public class ContentFilter
    {
        private const string _nickNameXPath = "ContentFilter/InvalidNickNames";
        private static ContentFilter _filter = new ContentFilter();
        private string[] _invalidNickNames = new string[0];

        private ContentFilter()
        {
            InitInvalidNickNames();
        }

        private void InitInvalidNickNames()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver stops Load from fetching any external DTD or entity that
                // the resource refers to.
                doc.XmlResolver = null;
                doc.Load(ImpsResources.GetResourceStream("ContentFilter.xml"));
                XmlNode node = doc.DocumentElement.SelectSingleNode(_nickNameXPath);
                if (node != null)
                {
                    // Entries are split on commas without trimming, so any spaces around a name in
                    // the XML become part of that entry.
                    _invalidNickNames = node.InnerText.Split(new char[] { ',' });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false once a listed name equals input, ignoring case under the current culture.
        /// A null input matches nothing and so returns true, and an empty list from a failed load
        /// accepts every name.
        /// </summary>
        public bool IsValidNickName(string input)
        {
            int i = 0;
            foreach (string s in _invalidNickNames)
            {
                if (s.Equals(input, StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    break;
                }
            }

            return i == 0;
        }

        public static ContentFilter Instance
        {
            get
            {
                return _filter;
            }
        }
    }
}
