/*
 * Holds the SOCKS proxy settings: host, port, optional credentials, protocol version and a request
 * timeout. A null Ver means SocksSipConnection tries SOCKS5 first and then SOCKS4. String
 * properties reject null and default to empty, and an empty UserName makes the SOCKS5 handshake
 * offer only NoAuth.
 */
namespace Imps.Client.CommLayer.SocksSipConnection {
    using System;
    using System.Xml.Serialization;

    /// <summary> Socks连接方式的配置项 </summary>
    [Serializable]
    internal sealed class SocksSipConnectionOption : Common.SipConnectionOption {
        private int _proxyPort;

        private SocksVer? _ver = null;
        private string _proxyHost = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;

        public SocksSipConnectionOption() {
            ProxyPort = 1080;
        }


        /// <summary>
        /// Leaves Ver null so the version is chosen automatically. Null arguments throw through the
        /// property setters.
        /// </summary>
        public SocksSipConnectionOption(string proxyHost, int proxyPort, string username, string password) {
            this.ProxyHost = proxyHost;
            this.ProxyPort = proxyPort;
            this.UserName = username;
            this.Password = password;
        }

        public SocksVer? Ver {
            get { return _ver; }
            set { _ver = value; }
        }

        public string ProxyHost {
            get { return _proxyHost; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("ProxyHost");
                }

                _proxyHost = value;
            }
        }

        public int ProxyPort {
            get { return _proxyPort; }
            set { _proxyPort = value; }
        }

        public string UserName {
            get { return _userName; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("UserName");
                }

                _userName = value;
            }
        }

        public string Password {
            get { return _password; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Password");
                }

                // Leading and trailing whitespace is removed, so it is never sent to the proxy.
                _password = value.Trim();
            }
        }

        private int _requireTimeout = 10;

        public int RequireTimeout {
            get { return _requireTimeout; }
            set { _requireTimeout = value; }
        }
    }
}
