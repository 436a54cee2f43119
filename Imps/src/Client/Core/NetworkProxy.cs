/*
 * Holds a proxy server address, port and credentials. When the object is built from a
 * NetworkSetting, each setter stores the new value and then calls FireChangeEvent on that setting,
 * so listeners already see the updated value. ToString renders the four values as an XML fragment.
 */
using System;

namespace Imps.Client.Core
{
    public class NetworkProxy
    {
        NetworkSetting _ns;
        /// <summary>
        /// Chains to the four-value constructor with empty strings and port 0 before _ns is
        /// assigned, so those initial assignments raise no event.
        /// </summary>
        public NetworkProxy(NetworkSetting ns):this("", 0, "", "")
        {
            this._ns = ns;
        }
        /// <summary>
        /// With this constructor _ns stays null, so setters raise no change event.
        /// </summary>
        public NetworkProxy(string serverUri, int serverPort, string userName, string password)
        {
            this._serverUri = serverUri;
            this._serverPort = serverPort;
            this._userName = userName;
            this._password = password;

        }
        String _serverUri;
        public String ServerUri
        {
            get { return _serverUri; }
            set { _serverUri = value; if (this._ns != null) this._ns.FireChangeEvent();}
        }

        int _serverPort;
        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; if (this._ns != null) this._ns.FireChangeEvent(); }
        }

        string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; if (this._ns != null) this._ns.FireChangeEvent(); }
        }

        string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; if (this._ns != null) this._ns.FireChangeEvent(); }
        }

        /// <summary>
        /// Produces four sibling elements with no enclosing root, each value inside a CDATA
        /// section. For example, port 8080 gives
        /// &lt;ServerPort&gt;&lt;![CDATA[8080]]&gt;&lt;/ServerPort&gt;, and a null string renders
        /// as empty.
        /// </summary>
        public override string ToString()
        {
            string s = String.Format("<ServerUri><![CDATA[{0}]]></ServerUri>", this.ServerUri);
            s += String.Format("<ServerPort><![CDATA[{0}]]></ServerPort>", this.ServerPort);
            s += String.Format("<UserName><![CDATA[{0}]]></UserName>", this.UserName);
            s += String.Format("<Password><![CDATA[{0}]]></Password>", this.Password);
            return s;
        }
    }
}
