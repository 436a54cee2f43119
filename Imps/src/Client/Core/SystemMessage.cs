/*
 * Represents a system notice with an ID, content, link, time and read flag, exposed both through
 * its own properties and through IMessage. The IMessage view differs in several ways: Body
 * serializes content and link as XML, ID gains a "SystemMessage:" prefix, and Sender and Type are
 * fixed. Receivers is the list whose first entry is the current player. The read flag lives on
 * that player's Status when there is one, and otherwise in a private field.
 */
using System;
using Imps.Utils;
using System.Xml;
namespace Imps.Client.Core
{
    public class SystemMessage : IMessage
    {
        DateTime _time;
        string _id;
        string _link;
        MessageStatus _readok;
        string _content;
        string _extend;

        public string ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Link
        {
            get { return this._link; }
            set { this._link = value; }
        }

        /// <summary>
        /// When there is a current player, reads and writes go to that player's Status, so the flag
        /// follows whichever player is set; otherwise _readok is used. Only Successed counts as
        /// read, so Unknow and Failed both read as false.
        /// </summary>
        public bool Readok
        {
            get
            {
                if (CurrentPlayer != null)
                    return this.CurrentPlayer.Status == MessageStatus.Successed;
                return this._readok == MessageStatus.Successed;
            }
            set
            {
                if (this.CurrentPlayer != null)
                {
                    if (value)
                        this.CurrentPlayer.Status =  MessageStatus.Successed;
                    else
                        this.CurrentPlayer.Status = MessageStatus.Failed;
                    return;
                }
                if (value)
                    this._readok = MessageStatus.Successed;
                else
                    this._readok = MessageStatus.Failed;
            }
        }

        public string Content
        {
            get { return this._content; }
            set { this._content = value; }
        }

        public Player CurrentPlayer
        {
            get
            {
                if (this._receivers.Count > 0)
                    return this._receivers[0];
                return null;
            }
            // Replaces any receivers with the single given player. It then copies a read state
            // already held in _readok onto that player, so a flag set before any player existed
            // carries over. Unknow leaves the player's own status unchanged.
            set
            {
                this._receivers.Clear();
                this._receivers.Add(value);
                if(this._readok != MessageStatus.Unknow)
                    this.CurrentPlayer.Status = this._readok;
            }
        }

        public User CurrentUser
        {
            set
            {
                Player u = new Player(value.Uri.Raw,
                    value.Nickname,
                    PlayerType.User);
                this.CurrentPlayer = u;
            }
        }

        PlayerCollection _receivers = new PlayerCollection();

        public SystemMessage()
        { }
        /// <summary>
        /// Copies a System-type message; any other type throws. Body goes through the XML-parsing
        /// setter first, then ID through the prefix-stripping setter, which overwrites any id read
        /// from the XML. Only the first receiver is kept.
        /// </summary>
        public SystemMessage(IMessage msg)
        {
            if(msg.Type != MessageType.System)
                throw new Exception("Error, The Message is not a SystemMessage");

            IMessage message = this;
            message.Body = msg.Body;
            message.ID = msg.ID;
            message.Time = msg.Time;
            if(msg.Receivers.Count>0)
            message.Receivers.Add(msg.Receivers[0]);
        }

        public SystemMessage(string id, string content, string link, string exprieTime)
        {
            this._id = id;
            this._content = content;
            // An unparsable expiry string is ignored, which leaves the time at DateTime.MinValue.
            try
            {
                this._time = DateTime.Parse(exprieTime);
            }
            catch
            {
            }
            this._link = link;
        }

        string IMessage.Body
        {
            get
            {
                // Builds text such as <?xml version="1.0" encoding="utf-8"?><msg
                // id="7"><content>..</content><link>..</link></msg>. The declaration is inserted
                // while the document is still empty, so the msg root appended later follows it.
                // The id attribute uses the unprefixed ID.
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xdl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement msgNode = doc.CreateElement("msg");
                doc.InsertBefore(xdl, doc.DocumentElement);
                msgNode.SetAttribute("id", this.ID);
                doc.AppendChild(msgNode);
                XmlElement node1 = doc.CreateElement("content");
                node1.AppendChild(doc.CreateTextNode(_content));
                msgNode.AppendChild(node1);
                XmlElement node2 = doc.CreateElement("link");
                node2.AppendChild(doc.CreateTextNode(_link));
                msgNode.AppendChild(node2);
                return doc.InnerXml;
            }
            set
            {
                // Reads the id attribute and the content and link children, ignoring elements with
                // other names. Any failure, such as text that is not XML or a child node that is
                // not an element, falls back to treating the whole value as plain content with an
                // empty link and id "0".
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(value);
                    this.ID = XmlHelper.ReadXmlAttributeString(doc.DocumentElement, "id");
                    foreach (XmlElement node in doc.DocumentElement.ChildNodes)
                    {
                        if (node.Name == "content")
                        {
                            this._content = node.InnerText;
                        }
                        else if (node.Name == "link")
                        {
                            this._link = node.InnerText;
                        }
                    }
                }
                catch
                {
                    this._content = value;
                    this._link = string.Empty;
                    this._id = "0";
                }
            }
        }

        string IMessage.ID
        {
            get
            {
                return "SystemMessage:" + this._id;
            }
            set 
            {
                // Drops as many leading characters as the prefix has, without checking what they
                // are, so "SystemMessage:42" becomes "42". A value shorter than 14 characters
                // throws.
                this._id = value.Substring("SystemMessage:".Length);
            }
        }

		PlayerCollection IMessage.Receivers
		{
			get { return this._receivers; }
		}

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                this._time = value;
            }
        }

        /// <summary>
        /// Sender always reports the shared SYSTEM player and Type always reports System; both
        /// setters discard the value.
        /// </summary>
        Player IMessage.Sender
        {
            get
            {
                return Player.SYSTEM;
            }
            set 
            {

            }
        }

        MessageType IMessage.Type
        {
            get
            {
                return MessageType.System;
            }
            set 
            {
            }
        }

        public string Extend
        {
            get
            {
                return this._extend;
            }
            set
            {
                this._extend = value;
            }
        }
    }
}
