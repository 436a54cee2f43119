/*
 * Represents one scheduled SMS: its send time, message text and receiver URIs, along with a held
 * Version and a NewVersion to compare against. LoadXml fills it from a detail node and raises
 * InfoChanged. WriteLocalXml writes the element that ScheduleSmsList.WriteLocalXml nests inside
 * its list element. Assigning ReceiverUris registers each receiver's contact in the owning list's
 * AllReceiverContacts, which DisplayReceviersName reads back. An instance therefore needs a list
 * before its receivers are set.
 */
namespace Imps.Client.Core
{
    using Imps.Common;
    using Imps.Utils;
    using System;
    using System.Collections;
    using System.Xml;

    public class ScheduleSms
    {
        /// <summary>
        /// ScheduleSmsList.LoadXml sets this to false for each entry it rebuilds. Nothing in this
        /// class sets it to true.
        /// </summary>
        private bool _beenGetInfo;
        private string _id;
        /// <summary>
        /// Starts as an empty array, so the loops in WriteLocalXml and DisplayReceviersName have
        /// something to walk even before receivers are set.
        /// </summary>
        private IicUri[] _receiverUris = new IicUri[0];
        private ScheduleSmsList _list;
        private string _message = string.Empty;
        private string _newVersion;
        private DateTime _sendTime = DateTime.MinValue;
        private string _version;

        /// <summary>
        /// Leaves the owning list null, and no member here can set it later. Assigning
        /// ReceiverUris, or reading DisplayReceviersName while receivers exist, will then fail on
        /// the null list.
        /// </summary>
        public ScheduleSms()
        {
        }

        /// <summary>
        /// Used for an entry known only by id and version. The receivers start as null here.
        /// </summary>
        public ScheduleSms(ScheduleSmsList list, string version, string id) : this(list, version, DateTime.MinValue, id, null, string.Empty)
        {
        }

        /// <summary>
        /// Used for a message that has no server id or version yet; both start as empty strings.
        /// </summary>
        public ScheduleSms(ScheduleSmsList list, DateTime sendTime, IicUri[] receiverUris, string message) : this(list, string.Empty, sendTime, string.Empty, receiverUris, message)
        {
        }

        /// <summary>
        /// Assigns the fields directly. Receivers passed here bypass the ReceiverUris setter and
        /// are not added to the list's AllReceiverContacts.
        /// </summary>
        public ScheduleSms(ScheduleSmsList list, string version, DateTime sendTime, string id, IicUri[] receiverUris, string message)
        {
            this._list = list;
            this._version = version;
            this._sendTime = sendTime;
            this._id = id;
            this._receiverUris = receiverUris;
            this._message = message;
        }

        /// <summary>
        /// Does nothing for a null node. It expects a message child, whose InnerText is read before
        /// any check. Fields are updated and InfoChanged fires only when a receivers element with a
        /// receiver node list is present; otherwise the entry stays as it was. Send time is
        /// converted to local time, and NewVersion is set equal to Version so the two match after
        /// loading.
        /// </summary>
        internal void LoadXml(XmlNode node)
        {
            if (node != null)
            {
                string version = XmlHelper.ReadXmlAttributeString(node, "version");
                DateTime time = XmlHelper.ReadXmlAttributeDateTime(node, "send-time", DateTime.MinValue);
                XmlNode node2 = node.SelectSingleNode("message");
                string text = node2.InnerText;
                XmlNode node3 = node.SelectSingleNode("receivers");
                if (node3 != null)
                {
                    XmlNodeList list = node3.SelectNodes("receiver");
                    if (list != null)
                    {
                        ArrayList list2 = new ArrayList();
                        // Each receiver's uri attribute becomes an IicUri, kept in document order.
                        foreach (XmlNode node4 in list)
                        {
                            string uriStr = XmlHelper.ReadXmlAttributeString(node4, "uri");
                            list2.Add(new IicUri(uriStr));
                        }
                        this.Version = version;
                        this.SendTime = time.ToLocalTime();
                        this.Message = text;
                        // Goes through the property setter, so every receiver's contact is looked
                        // up or created and added to the list's AllReceiverContacts.
                        this.ReceiverUris = (IicUri[])list2.ToArray(typeof(IicUri));
                        this.NewVersion = this.Version;
                        if (this.InfoChanged != null)
                        {
                            this.InfoChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires Message to be non-null, since its Length is read. The version is written only
        /// when there is a message or at least one receiver; an entry with neither is written with
        /// an empty version.
        /// </summary>
        internal void WriteLocalXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("schedule-sms");
            writer.WriteAttributeString("id", this.Id);
            if ((this.Message.Length != 0) || ((this.ReceiverUris != null) && (this.ReceiverUris.Length != 0)))
            {
                writer.WriteAttributeString("version", this.Version);
            }
            else
            {
                writer.WriteAttributeString("version", string.Empty);
            }
            writer.WriteAttributeString("send-time", this.SendTime.ToLongTimeString());
            writer.WriteStartElement("message");
            writer.WriteValue(this.Message);
            writer.WriteEndElement();
            writer.WriteStartElement("receivers");
            if (this.ReceiverUris != null)
            {
                foreach (IicUri uri in this.ReceiverUris)
                {
                    writer.WriteStartElement("receiver");
                    writer.WriteAttributeString("uri", uri.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public string DisplayMessage
        {
            get
            {
                return this._message;
            }
        }

        /// <summary>
        /// Gives an empty string for null receivers. Otherwise it joins the display names of the
        /// receivers found in AllReceiverContacts with "; " and skips any receiver that has no
        /// contact there. The trailing separator is then cut off: contacts "A" and "B" build "A; B;
        /// ", which becomes "A; B".
        /// </summary>
        public string DisplayReceviersName
        {
            get
            {
                if (this.ReceiverUris == null)
                {
                    return string.Empty;
                }
                string text = string.Empty;
                foreach (IicUri uri in this.ReceiverUris)
                {
                    Contact contact = this.ScheduleSmsList.AllReceiverContacts[uri];
                    if (contact != null)
                    {
                        text = text + contact.DisplayName + "; ";
                    }
                }
                if (text.Length > 0)
                {
                    text = text.Substring(0, text.Length - 2);
                }
                return text;
            }
        }

        public string DisplaySendTime
        {
            get
            {
                // Formats as year-month-day, then hours and minutes on a 24-hour clock, from the
                // stored value with no time-zone conversion.
                return this._sendTime.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public event EventHandler InfoChanged;

        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
            }
        }

        public IicUri[] ReceiverUris
        {
            get
            {
                return this._receiverUris;
            }
            set
            {
                // The value must not be null, because the loop walks it right after storing.
                // FindOrCreateContact gives a contact for each uri, and it is added only when
                // AllReceiverContacts has no entry for that uri yet. A receiver shared by several
                // messages therefore appears there once.
                this._receiverUris = value;
                foreach (IicUri uri in this._receiverUris)
                {
                    Contact contact = this._list.Owner.ContactList.FindOrCreateContact(uri.ToString(), null);
                    if (this._list.AllReceiverContacts[uri] == null)
                    {
                        this._list.AllReceiverContacts.Add(contact);
                    }
                }
            }
        }

        public DateTime SendTime
        {
            get
            {
                return this._sendTime;
            }
            set
            {
                this._sendTime = value;
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
            internal set
            {
                this._id = value;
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

        public string NewVersion
        {
            get
            {
                return this._newVersion;
            }
            internal set
            {
                this._newVersion = value;
            }
        }

        internal bool BeenGetInfo
        {
            get
            {
                return this._beenGetInfo;
            }
            set
            {
                this._beenGetInfo = value;
            }
        }

        protected ScheduleSmsList ScheduleSmsList
        {
            get
            {
                return this._list;
            }
        }
    }
}
