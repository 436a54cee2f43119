/*
 * Carries SIP over one TCP socket and tracks it through the Connecting, Connected, Disconnecting
 * and Disconnected states. Connect creates the socket and connects asynchronously. SocketConnected
 * then sets keep-alive and marks the connection Connected. Any failure clears the socket and
 * raises ConnectFailed with a message chosen by GetErrorString. Close shuts down both directions
 * and disconnects asynchronously, and SocketDisConnected disposes the socket. Derived connections
 * reuse CreateClientSocket, SetKeepAlive and GetErrorString for their own connect paths.
 */
namespace Imps.Client.CommLayer.TcpSipConnection
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Imps.Client.CommLayer.Common;
    using Imps.Client.CommLayer.NetworkDetect;
    using Imps.Client.Base;
    using static Imps.Client.Resource.StringTable;
    using Imps.Client.Utils;

    #region
    
    /// <summary>
    /// 实现Tcp的连接类
    /// </summary>
    internal class TcpSipConnection : ThreadSipConnectionBase
    {
        /// <summary>
        /// Idle time in milliseconds before the first keep-alive probe.
        /// </summary>
        private const int KeepAliveTime = 60000; //keepalive的发送间隔
        /// <summary>
        /// Milliseconds between unanswered keep-alive probes; also used as the
        /// seconds-to-milliseconds factor for the send timeout.
        /// </summary>
        private const int KeepAliveInterval = 1000; //未收到保活包的重试间隔
        /// <summary>
        /// A nonzero value turns keep-alive on in the SetKeepAlive structure.
        /// </summary>
        private const int KeepAliveOnOff = 1;
        /// <summary>
        /// Null when no connection is open or in progress; Connect relies on this to refuse a
        /// second attempt.
        /// </summary>
        protected Socket _clientSocket;


        #region 构造

        /// <summary>
        /// 实例化一个TCPSip连接对象
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="option">Tcp连接选项</param>
        public TcpSipConnection(object context, TcpSipConnectionOption option)
            : base(context)
        {
            // Rejecting null here means Option is set from the start.
            if (option == null)
            {
                throw new ArgumentNullException("option");
            }

            base.Option = option;
        }

        #endregion

        #region 属性

        /// <summary>
        /// 取本地终结点
        /// </summary>
        public override IPEndPoint LocalEndPoint
        {
            get
            {
                // Endpoints are returned only while Connected; in other states the socket may be
                // null.
                if (State != ConnectionState.Connected)
                {
                    return null;
                }
                else
                {
                    return this._clientSocket.LocalEndPoint as IPEndPoint;
                }
            }
        }

        /// <summary>
        /// 取远程终结点
        /// </summary>
        public override IPEndPoint RemoteEndPoint
        {
            get
            {
                if (State != ConnectionState.Connected)
                {
                    return null;
                }
                else
                {
                    return this._clientSocket.RemoteEndPoint as IPEndPoint;
                }
            }
        }

        #endregion

        #region Connect Method

        /// <summary>
        /// 异步连接实现
        /// 出现异常时触发连接失败事件
        /// </summary>
        public override void Connect(string host, int port)
        {
            try
            {
                // A socket that is still present means a connection is open or in progress; the
                // exception is caught below and reported through ConnectFailed like any other
                // failure.
                if (this._clientSocket != null)
                {
                    throw new SipConnectionException("试图在已经连接的对象上再次连接！");
                }

                ClientLogger.WriteConnection("TcpSipConnection", 0, String.Empty, 0);

                this.CreateClientSocket();
                // State becomes Connecting before BeginConnect, so the callback's change to
                // Connected or Disconnected always comes after it.
                State = ConnectionState.Connecting;

                //异步连接到sip服务器
                _clientSocket.BeginConnect(host, port, SocketConnected, _clientSocket);
            }
            catch (Exception ex)
            {
                this._clientSocket = null;
                State = ConnectionState.Disconnected;

                RaiseConnectFailed(new FailedEventArgs(ex, GetErrorString(ex)));
            }
        }

        /// <summary>
        /// 创建客户端的Socket
        /// </summary>
        protected void CreateClientSocket()
        {
            // The socket is IPv4 only.
            this._clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Option.Timeout is scaled by 1000, so a timeout of 30 gives a 30000 ms send timeout.
            this._clientSocket.SendTimeout = this.Option.Timeout * KeepAliveInterval;
        }
        /// <summary>
        /// 取得异常提示文字
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        protected static string GetErrorString(Exception ex)
        {
            // Only five socket error codes get their own text; any other socket error and any
            // non-socket exception get the default text.
            if (ex is SocketException)
            {
                switch ((ex as SocketException).SocketErrorCode)
                {
                    case SocketError.ConnectionRefused:
                        return ClientCommLayerString.ConnectionRefusedErrorText;

                    case SocketError.NetworkDown:
                        return ClientCommLayerString.NetworkDownErrorText;

                    case SocketError.HostDown:
                        return ClientCommLayerString.HostDownErrorText;

                    case SocketError.HostNotFound:
                        return ClientCommLayerString.HostNotFoundErrorText;

                    case SocketError.HostUnreachable:
                        return ClientCommLayerString.HostUnreachableErrorText;
                }
            }

            return ClientCommLayerString.DefaultErrorText;
        }

        /// <summary>
        /// 配置Socket的keepalive
        /// </summary>
        protected void SetKeepAlive()
        {
            // The 12-byte input is three 4-byte integers in order: on/off, idle time and probe
            // interval, the layout Windows expects for KeepAliveValues. With these constants the
            // first probe goes out after 60000 ms of idle time and repeats every 1000 ms.
            byte[] inValue = new byte[12];
            byte[] outValue = new byte[12];

            byte[] b1 = BitConverter.GetBytes(KeepAliveOnOff);
            Buffer.BlockCopy(b1, 0, inValue, 0, 4);

            byte[] b2 = BitConverter.GetBytes(KeepAliveTime);
            Buffer.BlockCopy(b2, 0, inValue, 4, 4);

            byte[] b3 = BitConverter.GetBytes(KeepAliveInterval);
            Buffer.BlockCopy(b3, 0, inValue, 8, 4);

            _clientSocket.IOControl(IOControlCode.KeepAliveValues, inValue, outValue);
        }

        private void SocketConnected(IAsyncResult ar)
        {
            try
            {
                // EndConnect throws if the connect failed, which sends control to the catch.
                _clientSocket.EndConnect(ar);

                #region Keep Alive
                this.SetKeepAlive();
                #endregion

                State = ConnectionState.Connected;
            }
            catch (Exception ex)
            {
                this._clientSocket = null;
                State = ConnectionState.Disconnected;

                RaiseConnectFailed(new FailedEventArgs(ex, GetErrorString(ex)));
            }
        }

        #endregion

        #region Send Method

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        protected override void SendMessage(byte[] buffer)
        {
            // A single blocking Send, bounded by the SendTimeout set in CreateClientSocket.
            _clientSocket.Send(buffer);
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        protected override int ReceiveMessage(byte[] buffer)
        {
            // Blocks until data arrives and returns the byte count, which is 0 when the peer has
            // closed.
            return _clientSocket.Receive(buffer);
        }

        #endregion

        #region Close Method

        /// <summary>
        /// 关闭连接
        /// </summary>
        public override void Close()
        {
            // Close does nothing unless Connected, so a connect still in progress is not
            // interrupted here.
            if (State != ConnectionState.Connected)
            {
                return;
            }

            base.Close();

            State = ConnectionState.Disconnecting;

            // A local copy lets the catch below and the disconnect callback clear the field
            // without affecting this call.
            Socket socket = _clientSocket;

            if (socket != null)
            {
                try
                {
                    //关闭Send和Receive
                    socket.Shutdown(SocketShutdown.Both);

                    //异步的关闭Socket，并释放资源
                    socket.BeginDisconnect(false, SocketDisConnected, socket);
                }
                catch (Exception ex)
                {
                    // If shutdown or disconnect cannot start, the connection is dropped at once
                    // instead of waiting for the callback.
                    State = ConnectionState.Disconnected;
                    _clientSocket = null;
                    LogError(ex);
                }
            }
        }

        /// <summary>
        /// Disconnect callback; the finally block clears the socket and marks Disconnected even
        /// when EndDisconnect throws.
        /// </summary>
        private void SocketDisConnected(IAsyncResult ar)
        {
            try
            {
                Socket socket = _clientSocket;

                if (socket != null)
                {
                    socket.EndDisconnect(ar);
                    socket.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            finally
            {
                _clientSocket = null;
                State = ConnectionState.Disconnected;
            }
        }

        #endregion

        #region ConnectFailed

        /// <summary>
        /// 连接失败事件
        /// </summary>
        public override event EventHandler<FailedEventArgs> ConnectFailed;

        private void RaiseConnectFailed(FailedEventArgs argument)
        {
            // The handler is copied first, so a subscriber removed on another thread between the
            // null check and the call cannot cause a null reference.
            EventHandler<FailedEventArgs> handler = ConnectFailed;

            if (handler != null)
            {
                handler(this, argument);
            }
        }

        #endregion

        /// <summary>
        /// 连接选项
        /// </summary>
        public TcpSipConnectionOption Option
        {
            get
            {
                // The constructor stores a TcpSipConnectionOption, which this cast gives back
                // typed.
                return base.Option as TcpSipConnectionOption;
            }
        }

        /// <summary>
        /// 和调试有关
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ClientCommLayerString.Tcp + " － " + Tools.GetConnectionStateString(State);
        }
    }

    #endregion
}
