/*
 * Opens the SIP transport as a TCP link, either direct or through an HTTP proxy with a CONNECT
 * tunnel. Connect looks for a usable web proxy. Without one, ConnectWithoutProxy picks the target
 * from the tunnel mode and hands off to the plain TCP connect. With a proxy, the socket connects
 * to the proxy asynchronously. SocketEndConnect then turns on keep-alive, sends a CONNECT request
 * built by BuildConnectRequest, reads the reply and checks its status code before marking the
 * connection Connected. Connect stores remoteHost and mode is set in the constructor, and
 * BuildConnectRequest reads both, so they must be in place before the handshake runs.
 */
namespace Imps.Client.CommLayer.HTSipConnection
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Resources;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Imps.Client.Base;
    using Imps.Client.CommLayer.Common;
    using Imps.Client.CommLayer.NetworkDetect;
    using Imps.Client.CommLayer.TcpSipConnection;
    using static Imps.Client.Resource.StringTable;
    using Imps.Client.Utils;
    using Imps.Client.Core;

    #region
    
    /// <summary>
    /// 提供HTSip的连接
    /// </summary>
    internal class HTSipConnection : Imps.Client.CommLayer.TcpSipConnection.TcpSipConnection
    {
        /// <summary>
        /// Chosen from FixedClientSetting.HTMode in the constructor. Nav tunnels to the host:port
        /// held in SipcSslProxy. Buildin tunnels to the requested host on port 443. Off connects
        /// straight to the requested host and port when no proxy is in use.
        /// </summary>
        private enum HttpsTunnelMode
        {
            Nav,
            Buildin,
            Off
        }
        // MethodName SP RequestURI SP SipVersion CR LF
        // StatusCode :  3DIGIT 
        // StatusLine = SipVersion SP StatusCode SP ReasonPhrase CRLF
        private const string StatusCodeGroup = @" +(?'StatusCode'\d{3}) +";
        /// <summary>
        /// Name of the regex group in StatusCodeGroup that captures the three status digits.
        /// </summary>
        private const string StatusCode = @"StatusCode";
        /// <summary>
        /// Size of the single buffer used both to send the CONNECT request and to collect its
        /// reply; reading the reply stops once the buffer is full.
        /// </summary>
        private const int BufferSize = 8192;
        /// <summary>
        /// Saved by Connect and read by BuildConnectRequest for the Buildin request line.
        /// </summary>
        private string remoteHost;
        private int remotePort;

        private HTSipConnection.ProxyAuthManager authManager;
        /// <summary>
        /// The Nav start value is always replaced by the constructor.
        /// </summary>
        private HttpsTunnelMode mode=HttpsTunnelMode.Nav;

        public HTSipConnection(object context, TcpSipConnectionOption option)
            : base(context, option)
        {
            // Parsed ignoring case; a setting that names no member of the enum makes Enum.Parse
            // throw, so the connection cannot be constructed.
            mode = (HttpsTunnelMode)Enum.Parse(typeof(HttpsTunnelMode), FixedClientSetting.Instance.HTMode,true);
        }
        /// <summary>
        /// Sends the physical heartbeat when the list timer fires, but only while Connected; send
        /// errors are swallowed so a failed heartbeat does not escape the timer callback.
        /// </summary>
        protected override  void OnSendingMessageListEventTimeout()
        {
            try
            {
                if (State == ConnectionState.Connected)
                {
                    this.SendMessage(physicalHeartbeat);
                }
            }
            catch
            {
            }
        }
        #region 公共方法

        /// <summary>
        /// 发送连接请求
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public override void Connect(string host, int port)
        {
            // A fresh auth manager is bound to this connection on every connect attempt.
            authManager = new ProxyAuthManager(this);
            remoteHost = host;
            remotePort = port;
            // The proxy comes from the shared web proxy setting; an empty or rejected proxy host
            // means a direct connection with no CONNECT handshake.
            string proxyHost = CommHelper.GetProxyHost(ConnectionFactory.WebProxy);
            if (string.IsNullOrEmpty(proxyHost) || !ConnectionManagerImp.VerfiyProxyHost(proxyHost))
            {
                this.ConnectWithoutProxy(host, port);
                return;
            }

            IPAddress proxyIP;
            // A proxy given as a name is resolved, and its first IPv4 address is used if it has one.
            if (!IPAddress.TryParse(proxyHost, out proxyIP))
            {
                IPAddress[] rel = Dns.GetHostEntry(proxyHost).AddressList;
                if (rel != null && rel.Length > 0)
                {
                    proxyIP = Array.Find(rel, delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }) ?? rel[0];
                }
            }

            // The port comes from the same web proxy setting as the host.
            int proxyPort = CommHelper.GetProxyPort(ConnectionFactory.WebProxy);

            // The socket connects to the proxy, not the SIP host; SocketEndConnect runs the tunnel
            // handshake once the TCP link is up.
            CreateClientSocket();
            _clientSocket.BeginConnect(proxyIP, proxyPort, new AsyncCallback(SocketEndConnect), null);
        }

        private void ConnectWithoutProxy(string host, int port)
        {
           
            // Every branch calls the base Connect, whose own callback marks the connection
            // Connected with no CONNECT exchange; the modes differ only in the host and port
            // chosen.
            switch (mode)
            {
                case HttpsTunnelMode.Nav:
                    // SipcSslProxy is read as host:port. For example "name:8443" splits into two
                    // parts and connects to name on 8443, and "name:x" falls back to port 443. A
                    // value with no colon or with more than one connects to the requested host and
                    // port instead.
                    string[] addr = Option.UriSetting.SipcSslProxy.Split(new char[] { ':' });
                    if (addr.Length != 2)
                    {
                        base.Connect(host, port);
                    }
                    else
                    {
                        string proxyHost = addr[0];
                        int proxyPort;
                        if (!int.TryParse(addr[1], out proxyPort))
                        {
                            proxyPort = 443;
                        }
                        base.Connect(proxyHost, proxyPort);
                    }
                    break;
                case HttpsTunnelMode.Buildin:
                    // Port 443 replaces the requested port.
                    base.Connect(host, 443);
                    break;
                case HttpsTunnelMode.Off:
                    base.Connect(host, port);
                    break;
            }
        }

        /// <summary>
        /// Return the request header message for CONNECT method
        /// </summary>
        /// <returns></returns>
        private string BuildConnectRequest()
        {
            System.Text.StringBuilder requestHeader = new System.Text.StringBuilder();
            switch (mode)
            {
                case HttpsTunnelMode.Buildin:
                    // For Buildin the request line asks the proxy for the saved host on 443, as in
                    // "CONNECT name:443 HTTP/1.1".
                    requestHeader.AppendFormat("{0} {1}:443 {2}\r\n", "CONNECT", remoteHost, "HTTP/1.1");
                    break;
                case HttpsTunnelMode.Nav:
                    // For Nav the SipcSslProxy value is used unchanged as the tunnel target.
                    requestHeader.AppendFormat("{0} {1} {2}\r\n", "CONNECT", Option.UriSetting.SipcSslProxy, "HTTP/1.1"); 
                    break;
            }
            WebHeaderCollection headerCollection = new WebHeaderCollection();
            headerCollection.Add(HttpRequestHeader.Accept, "*/*");
            headerCollection.Add(HttpRequestHeader.ContentType, "text/html");
            headerCollection.Add("Proxy-Connection", "Keep-Alive");
            // A Content-Length of 0 tells the proxy that the CONNECT request has no body.
            headerCollection.Add(HttpRequestHeader.ContentLength, "0");
            //Header与body之间有一个空行
            requestHeader.Append(headerCollection.ToString()).Append("\r\n");
            return requestHeader.ToString();
        }

        /// <summary>
        /// Init https tunnel using CONNECT method
        /// </summary>
        private void InitHttpsTunnel(string userName, string password)
        {
            // One buffer holds first the outgoing request and then the reply.
            byte[] buffer = new byte[BufferSize];
            this.SendConnectRequest(buffer);
            int count = ReceiveConnectResponse(buffer);
            // A count of zero means no bytes arrived within the poll limit, or the proxy closed
            // first. The socket is closed and cleared before the exception reaches
            // SocketEndConnect.
            if (count <= 0)
            {
                // Proxy can not response
                if (_clientSocket != null)
                {
                    _clientSocket.Close();
                    _clientSocket = null;
                }
                throw new SipConnectionException("CONNECT method timeout." );
            }
            // Only the received bytes are decoded, not the whole buffer.
            string response = Encoding.UTF8.GetString(buffer, 0, count);
            WebHeaderCollection collection = new WebHeaderCollection();
            int statusCode = -1;
            using (StringReader reader = new StringReader(response))
            {
                // The first line is the status line. The regex needs the code to have spaces on
                // both sides, so "HTTP/1.1 200 Connection established" yields 200, while a missing
                // or non-numeric code leaves -1.
                string statusLine = reader.ReadLine();
                Regex StatusCodeReg = new Regex(StatusCodeGroup);
                Match StatusCodeMatch = StatusCodeReg.Match(statusLine);
                if (StatusCodeMatch.Success)
                {
                    string statusString = StatusCodeMatch.Groups[StatusCode].Value;
                    if (!int.TryParse(statusString, out statusCode))
                    {
                        statusCode = -1;
                    }
                }

                // Header lines are collected until the first blank line or the end of the reply;
                // they are passed on only in the 407 case.
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null || string.IsNullOrEmpty(line.Trim()))
                    {
                        break;
                    }
                    collection.Add(line);
                }
            }
            // Only 200 lets SocketEndConnect go on to mark the connection Connected. 407 depends
            // on DoAuth, and any other code, including -1, throws.
            switch (statusCode)
            {
                case 200:
                    return;
                case 407:
                    if (!authManager.DoAuth(userName, password, collection))
                    {
                        throw new SipConnectionException("Proxy authentication failed.");
                    }
                    return;
                default:
                    {
                        throw new SipConnectionException("Proxy dose not support \"CONNECT\" method.");
                    }
            }
        }

        /// <summary>
        /// Encodes the request into the buffer and loops because Socket.Send may accept only part
        /// of the bytes in one call.
        /// </summary>
        private void SendConnectRequest(byte[] buffer)
        {
            string requestHeader = BuildConnectRequest();
            int length = Encoding.UTF8.GetBytes(requestHeader, 0, requestHeader.Length, buffer, 0);
            int sendLength = 0;
            do
            {
                sendLength += _clientSocket.Send(buffer, sendLength, length - sendLength, SocketFlags.None);
            } while (sendLength < length);
        }

        private int ReceiveConnectResponse(byte[] buffer)
        {
            int length = 0;

            int SelectCount = 0;
            // Each silent poll waits 100000 microseconds, so 50 of them give up after about five
            // seconds without data; polls that return data are not counted.
            while (SelectCount < 50)
            {
                if (_clientSocket.Poll(100000, SelectMode.SelectRead))
                {
                    // Data keeps being appended until the peer closes, the buffer fills, the
                    // headers end, or the silent polls run out.
                    int received = _clientSocket.Receive(buffer, length, buffer.Length - length, SocketFlags.None);
                    if (received <= 0)
                    {
                        break;
                    }
                    length += received;
                    // The whole received prefix is decoded again on each pass to look for the
                    // blank line that ends the headers.
                    if (Encoding.ASCII.GetString(buffer, 0, length).Contains("\r\n\r\n"))
                    {
                        break;
                    }
                }
                else
                {
                    SelectCount++;
                }
            }

            return length;
        }
        #endregion        

        public override string ToString()
        {
            return "Https Tunnel方式" + " － " + Tools.GetConnectionStateString(State);
        }

        #region SocketEvent Handler

        /// <summary>
        /// Callback for the connect to the proxy. The CONNECT exchange runs synchronously here, so
        /// Connected is set only after it returns. Any exception, whether from the connect or the
        /// handshake, clears the socket, marks the connection Disconnected and raises ConnectFailed
        /// with a mapped message.
        /// </summary>
        private void SocketEndConnect(IAsyncResult asyncResult)
        {
            try
            {
                _clientSocket.EndConnect(asyncResult);

                #region Keep Alive
                this.SetKeepAlive();
                #endregion

                // Credentials are taken from the HTTP proxy setting and used only if the proxy
                // answers 407.
                InitHttpsTunnel(NetworkSetting.Instance.HttpProxy.UserName, NetworkSetting.Instance.HttpProxy.Password);

                State = ConnectionState.Connected;
            }
            catch (Exception ex)
            {
                _clientSocket = null;
                State = ConnectionState.Disconnected;
                RaiseConnectFailed(new FailedEventArgs(ex, GetErrorString(ex)));
            }
        }
        #endregion
        /// <summary>
        /// Handles the 407 branch of the tunnel handshake for the connection that owns it.
        /// </summary>
        private class ProxyAuthManager
        {
            private HTSipConnection _conn;
            public ProxyAuthManager(HTSipConnection conn)
            {
                _conn = conn;
            }
            public bool DoAuth(string userName, string password, WebHeaderCollection http407Response)
            {

                string domain;
                string user;
                if (userName.IndexOf(@"\") > 0)
                {
                    string[] names = userName.Split(new char[] { '\\' });
                    domain = names[0];
                    user = names[1];
                }
                else
                {
                    user = userName;
                    domain = string.Empty;
                }
                NetworkCredential credential = new NetworkCredential(user, password, domain);
                NegotiateStream stream = new NegotiateStream(null);
                stream.AuthenticateAsClient(credential, string.Empty);
                return false;
            }
        }
    }

    #endregion
}
