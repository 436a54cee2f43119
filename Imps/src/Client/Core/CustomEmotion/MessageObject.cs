using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Imps.Client.Core.CustomEmotion
{
    /// <summary>
    /// An object carried in a message or kept in the custom emotion index: an "object" element
    /// with a type, named attributes and a text. Attribute names are matched without regard to
    /// case and written in lower case, as the index file has them ("shortcut", "id", ...).
    /// </summary>
    public class MessageObject
    {
        private const string NodeName = "object";
        private const string TypeAttribute = "type";

        private MessageObjectType _type = MessageObjectType.UnKnown;
        private string _text = string.Empty;
        private List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        public MessageObjectType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        /// <summary>
        /// Null when the attribute is not set.
        /// </summary>
        public string GetAttributeString(string name)
        {
            int index = IndexOf(name);
            return index < 0 ? null : _attributes[index].Value;
        }

        public void SetAttributeString(string name, string value)
        {
            int index = IndexOf(name);
            KeyValuePair<string, string> pair = new KeyValuePair<string, string>(name.ToLowerInvariant(), value ?? string.Empty);
            if (index < 0)
                _attributes.Add(pair);
            else
                _attributes[index] = pair;
        }

        /// <summary>
        /// Reads an "object" element; its type attribute gives Type, the others the attributes,
        /// its inner text the Text.
        /// </summary>
        public static MessageObject FromXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement element = doc.DocumentElement;

            MessageObject msgObject = new MessageObject();
            foreach (XmlAttribute attr in element.Attributes)
            {
                if (string.Equals(attr.Name, TypeAttribute, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (MessageObjectType type in Enum.GetValues(typeof(MessageObjectType)))
                    {
                        if (string.Equals(type.ToString(), attr.Value, StringComparison.OrdinalIgnoreCase))
                            msgObject.Type = type;
                    }
                }
                else
                {
                    msgObject.SetAttributeString(attr.Name, attr.Value);
                }
            }
            msgObject.Text = element.InnerText;
            return msgObject;
        }

        public string ToXML()
        {
            return ToXML(null, false);
        }

        /// <summary>
        /// With include, only the named attributes are written; otherwise the named ones are left
        /// out. The type is always written.
        /// </summary>
        public string ToXML(List<string> fields, bool include)
        {
            StringWriter sw = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                writer.WriteStartElement(NodeName);
                writer.WriteAttributeString(TypeAttribute, _type.ToString());
                foreach (KeyValuePair<string, string> pair in _attributes)
                {
                    bool listed = fields != null && fields.Exists(delegate(string field)
                    {
                        return string.Equals(field, pair.Key, StringComparison.OrdinalIgnoreCase);
                    });
                    if (listed == include)
                        writer.WriteAttributeString(pair.Key, pair.Value);
                }
                writer.WriteString(_text);
                writer.WriteEndElement();
            }
            return sw.ToString();
        }

        private int IndexOf(string name)
        {
            for (int i = 0; i < _attributes.Count; i++)
            {
                if (string.Equals(_attributes[i].Key, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
