using System;
using System.Text;
using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// How the client reaches the network: directly, through an HTTP proxy (its own or the one
    /// Internet Explorer uses), or both (direct first). One instance per process; every change
    /// raises Changed, on which the connection manager drops its cached proxy. Kept in the
    /// Windows-account settings as the "NetworkSetting" element.
    /// </summary>
    public class NetworkSetting
    {
        private static readonly NetworkSetting _instance = new NetworkSetting();

        private bool _useDirect = true;
        private bool _useHttpProxy;
        private bool _useIeProxy;
        private NetworkProxy _httpProxy;

        private NetworkSetting()
        {
            _httpProxy = new NetworkProxy(this);
        }

        public static NetworkSetting Instance
        {
            get { return _instance; }
        }

        public event EventHandler Changed;

        public void FireChangeEvent()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool UseDirect
        {
            get { return _useDirect; }
            set { _useDirect = value; FireChangeEvent(); }
        }

        public bool UseHttpProxy
        {
            get { return _useHttpProxy; }
            set { _useHttpProxy = value; FireChangeEvent(); }
        }

        public bool UseIeProxy
        {
            get { return _useIeProxy; }
            set { _useIeProxy = value; FireChangeEvent(); }
        }

        public NetworkProxy HttpProxy
        {
            get { return _httpProxy; }
        }

        /// <summary>
        /// Reads what ToWndXml wrote; missing or unreadable values keep their current setting.
        /// </summary>
        public void LoadXml(XmlNode node)
        {
            if (node == null)
            {
                return;
            }
            _useDirect = ReadBool(node, "UseDirect", _useDirect);
            _useHttpProxy = ReadBool(node, "UseHttpProxy", _useHttpProxy);
            _useIeProxy = ReadBool(node, "UseIeProxy", _useIeProxy);
            XmlNode proxy = node.SelectSingleNode("HttpProxy");
            if (proxy != null)
            {
                XmlNode n = proxy.SelectSingleNode("ServerUri");
                if (n != null)
                {
                    _httpProxy.ServerUri = n.InnerText;
                }
                n = proxy.SelectSingleNode("ServerPort");
                int serverPort;
                if (n != null && int.TryParse(n.InnerText, out serverPort))
                {
                    _httpProxy.ServerPort = serverPort;
                }
                n = proxy.SelectSingleNode("UserName");
                if (n != null)
                {
                    _httpProxy.UserName = n.InnerText;
                }
                n = proxy.SelectSingleNode("Password");
                if (n != null)
                {
                    _httpProxy.Password = n.InnerText;
                }
            }
            FireChangeEvent();
        }

        private static bool ReadBool(XmlNode node, string name, bool defaultValue)
        {
            XmlNode n = node.SelectSingleNode(name);
            bool value;
            if (n != null && bool.TryParse(n.InnerText, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public string ToWndXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<NetworkSetting>");
            sb.AppendFormat("<UseDirect>{0}</UseDirect>", _useDirect);
            sb.AppendFormat("<UseHttpProxy>{0}</UseHttpProxy>", _useHttpProxy);
            sb.AppendFormat("<UseIeProxy>{0}</UseIeProxy>", _useIeProxy);
            sb.AppendFormat("<HttpProxy>{0}</HttpProxy>", _httpProxy.ToString());
            sb.Append("</NetworkSetting>");
            return sb.ToString();
        }
    }
}
