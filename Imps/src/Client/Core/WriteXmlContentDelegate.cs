using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// Writes the content of a message body inside the root element that XmlHelper opened;
    /// context is what the caller handed to XmlHelper.
    /// </summary>
    public delegate void WriteXmlContentDelegate(XmlWriter writer, object context);
}
