#region

using System;
using System.Net;
using System.Net.Sockets;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    /// <summary>
    /// A TCP connection through a SOCKS proxy: Connect reaches the proxy named in the option, then
    /// the version-specific ConsultToProxy runs the handshake and reports Connected or Failed.
    /// After that, SendMessage and ReceiveMessage carry the tunnelled bytes.
    /// </summary>
    internal abstract class SocksBase : IDisposable {
        private readonly SocksSipConnectionOption _option;
        private Socket _socket;

        protected SocksBase(SocksSipConnectionOption option) {
            if (option == null) {
                throw new ArgumentNullException("option");
            }
            _option = option;
        }

        protected SocksSipConnectionOption Option {
            get { return _option; }
        }

        public event EventHandler<SocksConnectedEventArgs> Connected;
        public event EventHandler DisConnected;
        public event EventHandler<SocksErrorArgs> Error;
        public event EventHandler<SocksErrorArgs> Failed;

        /// <summary>
        /// Connects to the proxy and asks it for host:port; the outcome comes as Connected or
        /// Failed.
        /// </summary>
        public void Connect(string host, int port) {
            try {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _socket.ReceiveTimeout = _option.RequireTimeout * 1000;
                _socket.Connect(_option.ProxyHost, _option.ProxyPort);
            }
            catch (Exception ex) {
                RaiseFailedEvent(ex);
                return;
            }
            ConsultToProxy(host, port);
        }

        protected abstract void ConsultToProxy(string host, int port);

        /// <summary>
        /// Sends one handshake message and returns the proxy's reply as read in one receive.
        /// </summary>
        protected byte[] SendSocksMessage(SocksMessage message) {
            SendMessage(message.ToBinary());
            byte[] buffer = new byte[512];
            int count = _socket.Receive(buffer);
            byte[] reply = new byte[count];
            Buffer.BlockCopy(buffer, 0, reply, 0, count);
            return reply;
        }

        public void SendMessage(byte[] buffer) {
            try {
                int sent = 0;
                while (sent < buffer.Length) {
                    sent += _socket.Send(buffer, sent, buffer.Length - sent, SocketFlags.None);
                }
            }
            catch (Exception ex) {
                RaiseErrorEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// Blocks until data comes; 0 means the proxy closed the connection. The handshake's
        /// receive timeout no longer applies once connected.
        /// </summary>
        public int ReceiveMessage(byte[] buffer) {
            try {
                return _socket.Receive(buffer);
            }
            catch (Exception ex) {
                RaiseErrorEvent(ex);
                throw;
            }
        }

        public void Close() {
            Socket socket = _socket;
            if (socket != null) {
                try {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException) {
                }
                socket.Close();
            }
            EventHandler handler = DisConnected;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose() {
            Socket socket = _socket;
            _socket = null;
            if (socket != null) {
                socket.Close();
            }
        }

        protected void RaiseConnectedEvent() {
            _socket.ReceiveTimeout = 0;
            EventHandler<SocksConnectedEventArgs> handler = Connected;
            if (handler != null) {
                handler(this, new SocksConnectedEventArgs((IPEndPoint)_socket.LocalEndPoint, (IPEndPoint)_socket.RemoteEndPoint));
            }
        }

        protected void RaiseFailedEvent(Exception ex) {
            if (_socket != null) {
                _socket.Close();
            }
            EventHandler<SocksErrorArgs> handler = Failed;
            if (handler != null) {
                handler(this, new SocksErrorArgs(ex));
            }
        }

        private void RaiseErrorEvent(Exception ex) {
            EventHandler<SocksErrorArgs> handler = Error;
            if (handler != null) {
                handler(this, new SocksErrorArgs(ex));
            }
        }
    }
}
