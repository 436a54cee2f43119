using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Imps.Client.Core;

namespace Imps.Utils
{
    /// <summary>
    /// Reading and setting XML attributes (also as extension methods on XmlNode) and writing the
    /// XML bodies of Sip-C messages.
    /// </summary>
    public static class XmlHelper
    {
        #region Sip-C message bodies

        /// <summary>
        /// Writes the declaration &lt;?xml version="1.0" encoding="utf-8"?&gt; (the body goes out as
        /// UTF-8 whatever the writer), a root element named rootName, lets writeContent write the
        /// root's attributes and children, and closes the root.
        /// </summary>
        public static void CreateXmlWriterForSipMessage(TextWriter output, object context, WriteXmlContentDelegate writeContent, string rootName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            output.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            using (XmlWriter writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartElement(rootName);
                if (writeContent != null)
                {
                    writeContent(writer, context);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The body of a request: the root element is "args".
        /// </summary>
        public static void CreateXmlWriterForSipRequest(TextWriter output, object context, WriteXmlContentDelegate writeContent)
        {
            CreateXmlWriterForSipMessage(output, context, writeContent, "args");
        }

        /// <summary>
        /// Writes the attribute only when the value is neither null nor empty.
        /// </summary>
        public static void WriteAttributeStringNotEmpty(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }

        #endregion

        #region Reading attributes

        private static string GetAttributeValue(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            XmlAttribute attr = node.Attributes[name];
            return attr == null ? null : attr.Value;
        }

        /// <summary>
        /// The attribute's value, or an empty string when the node has no such attribute.
        /// </summary>
        public static string ReadXmlAttributeString(this XmlNode node, string name)
        {
            return ReadXmlAttributeString(node, name, true);
        }

        /// <summary>
        /// The attribute's value; when it is missing, an empty string if emptyIfNotExists, else null.
        /// </summary>
        public static string ReadXmlAttributeString(this XmlNode node, string name, bool emptyIfNotExists)
        {
            string value = GetAttributeValue(node, name);
            if (value == null && emptyIfNotExists)
            {
                return string.Empty;
            }
            return value;
        }

        /// <summary>
        /// "true"/"false" (case ignored) or an integer, non-zero meaning true; anything else gives
        /// the default.
        /// </summary>
        public static bool ReadXmlAttributeBoolean(this XmlNode node, string name, bool defaultValue)
        {
            string value = GetAttributeValue(node, name);
            if (value == null)
            {
                return defaultValue;
            }
            value = value.Trim();
            bool b;
            if (bool.TryParse(value, out b))
            {
                return b;
            }
            int i;
            if (int.TryParse(value, out i))
            {
                return i != 0;
            }
            return defaultValue;
        }

        /// <summary>
        /// The attribute as an int, or null when it is missing or not a number.
        /// </summary>
        public static int? ReadXmlAttributeInt32(this XmlNode node, string name)
        {
            string value = GetAttributeValue(node, name);
            int i;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            return null;
        }

        public static int ReadXmlAttributeInt32(this XmlNode node, string name, int defaultValue)
        {
            return ReadXmlAttributeInt32(node, name) ?? defaultValue;
        }

        public static long ReadXmlAttributeInt64(this XmlNode node, string name, long defaultValue)
        {
            string value = GetAttributeValue(node, name);
            long l;
            if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            {
                return l;
            }
            return defaultValue;
        }

        /// <summary>
        /// The attribute as a date and time, or null when it is missing or not a date.
        /// </summary>
        public static DateTime? ReadXmlAttributeDateTime(this XmlNode node, string name)
        {
            string value = GetAttributeValue(node, name);
            DateTime d;
            if (value != null && DateTime.TryParse(value.Trim(), out d))
            {
                return d;
            }
            return null;
        }

        public static DateTime ReadXmlAttributeDateTime(this XmlNode node, string name, DateTime defaultValue)
        {
            return ReadXmlAttributeDateTime(node, name) ?? defaultValue;
        }

        /// <summary>
        /// The attribute as a value of the enum T, by number or by name (case ignored); the
        /// default when it is missing or neither.
        /// </summary>
        public static T ReadXmlAttributeEnum<T>(this XmlNode node, string name, T defaultValue) where T : struct
        {
            string value = GetAttributeValue(node, name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            try
            {
                return (T)Enum.Parse(typeof(T), value.Trim(), true);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        #endregion

        #region Setting attributes and elements

        /// <summary>
        /// Sets the attribute, adding it when the node does not have it yet.
        /// </summary>
        public static void SetNodeAttribute(this XmlNode node, string name, string value)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value ?? string.Empty;
        }

        public static void SetNodeAttributeInt32(this XmlNode node, string name, int value)
        {
            SetNodeAttribute(node, name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Written as "1" or "0".
        /// </summary>
        public static void SetNodeAttributeBool(this XmlNode node, string name, bool value)
        {
            SetNodeAttribute(node, name, value ? "1" : "0");
        }

        /// <summary>
        /// Adds a new child element to the node (or to the document) and returns it.
        /// </summary>
        public static XmlElement AppendChildElement(this XmlNode parent, string name)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement elem = doc.CreateElement(name);
            parent.AppendChild(elem);
            return elem;
        }

        /// <summary>
        /// Walks the '/'-separated element names below node, adding each one that is missing, and
        /// returns the last.
        /// </summary>
        public static XmlNode MakeSureChildPathExists(this XmlNode node, string path)
        {
            XmlNode current = node;
            foreach (string name in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlNode child = current.SelectSingleNode(name);
                if (child == null)
                {
                    child = AppendChildElement(current, name);
                }
                current = child;
            }
            return current;
        }

        #endregion
    }
}
