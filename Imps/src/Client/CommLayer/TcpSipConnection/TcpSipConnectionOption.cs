/*
 * Holds the server URI setting for a TCP SIP connection. The parameterless constructor leaves
 * UriSetting null, and the value cannot change after construction.
 */
namespace Imps.Client.CommLayer.TcpSipConnection {
    using System;
    using Imps.Client.Core;


    /// <summary> Tcp连接类的配置项 </summary>
    [Serializable]
    internal sealed class TcpSipConnectionOption : Common.SipConnectionOption {
        private readonly ServerUriSetting _uriSetting;

        public TcpSipConnectionOption() {}

        public ServerUriSetting UriSetting {
            get { return _uriSetting; }
        }

        public TcpSipConnectionOption(ServerUriSetting uriSetting) {
            _uriSetting = uriSetting;
        }
    }
}
