/*
 * Provides a SIP connection that passes through a SOCKS proxy. Connect picks a SOCKS5 or SOCKS4
 * client from the configured version, subscribes to its Connected, Failed and Error events, and
 * starts the handshake; once connected, sending and receiving go straight to that client. State
 * moves from Connecting to Connected on success, or to Disconnected with a ConnectFailed event on
 * failure. With no version set, a SOCKS5 failure falls back to SOCKS4 unless the network is down.
 * Close asks the client to disconnect and disposes it when its DisConnected event fires.
 */
#region

using System;
using System.Net;
using System.Net.Sockets;
using Imps.Client.Base;
using Imps.Client.CommLayer.Common;
using static Imps.Client.Resource.StringTable;
using Imps.Client.Utils;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    /// <summary>通过Socks代理的连接类</summary>
    internal sealed class SocksSipConnection : ThreadSipConnectionBase {
        /// <summary>
        /// Replaced by a new Socks5 or Socks4 client on each connection attempt. It is the client
        /// used for send, receive and Close.
        /// </summary>
        private SocksBase _client;
        private IPEndPoint _localEndPoint;
        private IPEndPoint _remoteEndPoint;

        public SocksSipConnection(object context, SocksSipConnectionOption option) : base(context) {
            base.Option = option;
        }

        protected override void SendMessage(byte[] buffer) {
            _client.SendMessage(buffer);
        }

        protected override int ReceiveMessage(byte[] buffer) {
            return _client.ReceiveMessage(buffer);
        }

        public override IPEndPoint LocalEndPoint {
            get {
                // Endpoints are reported only while Connected; otherwise null is returned even if
                // values remain from an earlier connection.
                if (State != ConnectionState.Connected) {
                    return null;
                }

                return _localEndPoint;
            }
        }

        public override IPEndPoint RemoteEndPoint {
            get {
                if (State != ConnectionState.Connected) {
                    return null;
                }

                return _remoteEndPoint;
            }
        }

        public override void Connect(string host, int port) {
            WriteConnectionLog();
            State = ConnectionState.Connecting;
            if (Option.Ver == SocksVer.Socks5) {
                TryConnectSocks5(host, port, DoConnectionFailed);
                return;
            }

            if (Option.Ver == SocksVer.Socks4) {
                TryConnectSocks4(host, port, DoConnectionFailed);
                return;
            }

            // 未指定版本时先尝试Socks5，失败后再尝试Socks4
            TryConnectSocks5(host, port, ex => {
                // Only a NetworkDown socket error ends the attempt at once. Any other failure,
                // including a SocksConnectionException from the handshake, triggers a SOCKS4
                // attempt whose failure is final.
                var socketException = ex as SocketException;
                if (socketException != null && socketException.SocketErrorCode == SocketError.NetworkDown) {
                    DoConnectionFailed(ex);
                    return;
                }

                TryConnectSocks4(host, port, DoConnectionFailed);
            });
        }

        private void WriteConnectionLog() {
            string logMessage = "ProxyHost:" + Option.ProxyHost + " ProxyPort:" + Option.ProxyPort;
            string logMessage2 = "<ProxyHost>" + Option.ProxyHost + "</ProxyHost>\r\n" +
                                 "<ProxyPort>" + Option.ProxyPort + "</ProxyPort>";
            ClientLogger.WriteConnection("HttpSipConnection", 0, logMessage, logMessage2);
        }

        /// <summary>
        /// State is set to Disconnected before the event is raised, so ConnectFailed handlers
        /// already see the final state.
        /// </summary>
        private void DoConnectionFailed(Exception ex) {
            State = ConnectionState.Disconnected;
            RaiseConnectFailed(new FailedEventArgs(ex, ex.Message));
        }

        /// <summary>
        /// The callback decides what a failure means: it either reports the failure as final or
        /// starts the SOCKS4 fallback.
        /// </summary>
        private void TryConnectSocks5(string host, int port, SocksErrorCallBack callBack) {
            _client = new Socks5(Option);
            // The connected handler stores the endpoints before setting Connected, so the
            // LocalEndPoint and RemoteEndPoint getters return them once the state changes.
            _client.Connected += (sender, argu) => {
                _localEndPoint = argu.LocalEndPoint;
                _remoteEndPoint = argu.RemoteEndPoint;
                State = ConnectionState.Connected;
            };
            _client.Failed += (sender, argu) => {
                LogError(argu.Exception);
                if (callBack != null) {
                    callBack(argu.Exception);
                }
            };
            // Error events are only logged and do not change the connection state.
            _client.Error += (sender, argu) => LogError(argu.Exception);
            _client.Connect(host, port);
        }

        private void TryConnectSocks4(string host, int port, SocksErrorCallBack callBack) {
            _client = new Socks4(Option);
            _client.Connected += (sender, argu) => {
                _localEndPoint = argu.LocalEndPoint;
                _remoteEndPoint = argu.RemoteEndPoint;
                State = ConnectionState.Connected;
            };
            _client.Failed += (sender, argu) => {
                LogError(argu.Exception);
                if (callBack != null) {
                    callBack(argu.Exception);
                }
            };
            _client.Error += (sender, argu) => LogError(argu.Exception);
            _client.Connect(host, port);
        }

        public override event EventHandler<FailedEventArgs> ConnectFailed;

        private void RaiseConnectFailed(FailedEventArgs argument) {
            EventHandler<FailedEventArgs> de = ConnectFailed;
            if (de != null) {
                de(this, argument);
            }
        }

        public override void Close() {
            // Does nothing unless Connected, so a call made while Connecting or Disconnecting is
            // ignored.
            if (State != ConnectionState.Connected) {
                return;
            }

            base.Close();
            State = ConnectionState.Disconnecting;
            // The handler is attached before Close so the DisConnected event raised by closing is
            // not missed. It marks the connection Disconnected and disposes the client.
            _client.DisConnected += Client_DisConnected;
            _client.Close();
        }

        private void Client_DisConnected(object sender, EventArgs e) {
            State = ConnectionState.Disconnected;
            _client.Dispose();
        }

        /// <summary>
        /// Hides the base Option with a typed view. It returns null if the base option is not a
        /// SocksSipConnectionOption.
        /// </summary>
        public new SocksSipConnectionOption Option {
            get { return base.Option as SocksSipConnectionOption; }
        }

        public override string ToString() {
            if (_client == null) {
                return ClientCommLayerString.SocksProxy + " - 未连接";
            }

            return _client.ToString() + " － " + Tools.GetConnectionStateString(State);
        }

        private delegate void SocksErrorCallBack(Exception ex);
    }
}
