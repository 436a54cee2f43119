/*
 * Holds the user's scheduled SMS list: a sorted collection of entries, the contacts of all their
 * receivers, a list version and a page size. LoadXml rebuilds the entries from a list node only
 * when that node's version differs from the one held, and marks each entry as needing its details.
 * WriteLocalXml writes the list and then each entry, in collection order, for local storage.
 */
namespace Imps.Client.Core
{
    using Imps.Utils;
    using System;
    using System.Xml;

    public class ScheduleSmsList
    {
        private ContactCollection _allReceiverContacts;
        private ScheduleSmsCollection _scheduleSmses;
        private User _user;
        private int _pageSize;
        private string _version = string.Empty;

        public ScheduleSmsList(User user)
        {
            this._user = user;
            this._scheduleSmses = new ScheduleSmsCollection();
            // Sorting is on from the start, so entries stay ordered by send time and then message
            // as they are added.
            this._scheduleSmses.Sorted = true;
            this._allReceiverContacts = new ContactCollection();
        }

        /// <summary>
        /// Resetting the version to empty means the next LoadXml with any non-empty version
        /// rebuilds the list.
        /// </summary>
        public void Clear()
        {
            this._scheduleSmses.Clear();
            this._allReceiverContacts.Clear();
            this._version = string.Empty;
        }

        /// <summary>
        /// A node whose version equals the held one changes nothing. Otherwise the list is cleared
        /// first, so every entry is created again with only its id. Each entry gets the node's
        /// version as NewVersion, and BeenGetInfo is set to false. Only when fromLocal is true is
        /// Version set as well; for a server node Version stays empty, so it differs from any
        /// non-empty NewVersion.
        /// </summary>
        internal void LoadXml(XmlNode node, bool fromLocal)
        {
            string version = XmlHelper.ReadXmlAttributeString(node, "version");
            if (version != this.Version)
            {
                this.Clear();
                this.Version = version;
                // Falls back to 0 when the node has no page-size attribute.
                this.PageSize = XmlHelper.ReadXmlAttributeInt32(node, "page-size", 0);
                XmlNodeList list = node.SelectNodes("schedule-sms");
                foreach (XmlNode node2 in list)
                {
                    string str2 = XmlHelper.ReadXmlAttributeString(node2, "version");
                    string id = XmlHelper.ReadXmlAttributeString(node2, "id");
                    // Because the list was just cleared, this finds an entry only when the same id
                    // appears earlier in the same node. In that case the later version overwrites
                    // NewVersion.
                    ScheduleSms sms = this.ScheduleSmses[id];
                    if (sms == null)
                    {
                        sms = new ScheduleSms(this, string.Empty, id);
                        this.ScheduleSmses.Add(sms);
                    }
                    sms.NewVersion = str2;
                    sms.BeenGetInfo = false;
                    if (fromLocal)
                    {
                        sms.Version = str2;
                    }
                }
            }
        }

        /// <summary>
        /// Entries are written in the collection's current order, which is sorted because Sorted
        /// was turned on in the constructor.
        /// </summary>
        internal void WriteLocalXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("schedule-sms-list");
            writer.WriteAttributeString("version", this.Version);
            writer.WriteAttributeString("page-size", this.PageSize.ToString());
            foreach (ScheduleSms sms in this._scheduleSmses)
            {
                sms.WriteLocalXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Counts whichever collection ScheduleSmses currently holds, including one assigned
        /// through its setter.
        /// </summary>
        public int SMSCount
        {
            get
            {
                return this._scheduleSmses.Count;
            }
        }

        public ScheduleSmsCollection ScheduleSmses
        {
            get
            {
                return this._scheduleSmses;
            }
            // Replacing the collection keeps the new one's own Sorted setting. The receiver
            // contacts are not cleared here.
            set
            {
                this._scheduleSmses = value;
            }
        }

        public int PageSize
        {
            get
            {
                return this._pageSize;
            }
            internal set
            {
                this._pageSize = value;
            }
        }

        public string Version
        {
            get
            {
                return this._version;
            }
            internal set
            {
                this._version = value;
            }
        }

        public ContactCollection AllReceiverContacts
        {
            get
            {
                return this._allReceiverContacts;
            }
        }

        internal User Owner
        {
            get
            {
                return this._user;
            }
        }
    }
}
