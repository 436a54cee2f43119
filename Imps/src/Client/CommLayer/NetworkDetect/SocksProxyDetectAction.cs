/*
 * Probes a SOCKS proxy over a raw IPv4 TCP socket, one protocol step per method. Connect opens the
 * socket to the proxy, and then QueryAuthMethod, Authenticate and BindToServer each send one
 * message and parse the reply from the shared receive buffer. The base class supplies steps that
 * do nothing and succeed with a null message, so the SOCKS5 variant overrides all three exchanges
 * while the SOCKS4 variant overrides only Authenticate. Each step reports failure as false with a
 * null message instead of throwing, and Dispose closes the socket.
 */
using System;
using System.Net.Sockets;
using Imps.Client.CommLayer.SocksSipConnection;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    internal class SocksProxyDetectProcedure:IDisposable
    {
        public SocksProxyDetectProcedure(string proxyUrl,int proxyPort,string userName,string passWord,string dstUrl,int dstPort)
        {
            _proxyUrl = proxyUrl;
            _proxyPort = proxyPort;
            _userName = userName;
            _passWord = passWord;
            _dstUrl = dstUrl;
            _dstPort = dstPort;
            // The socket is created here but not connected. Connect must run before any exchange,
            // and Dispose closes the socket whether or not it ever connected.
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                ProtocolType.Tcp);
        }
        
        protected const int Buffer_Size = 256;
        protected Socket client;

        protected int _proxyPort;
        protected int _dstPort;
        protected string _proxyUrl= string.Empty;
        protected string _userName = string.Empty;
        protected string _passWord = string.Empty;
        protected string _dstUrl = string.Empty;
        /// <summary>
        /// One 256-byte buffer is reused by every step. Each Receive overwrites its start and each
        /// Parse reads from index 0, so bytes left over from an earlier, longer reply can remain
        /// past the new data.
        /// </summary>
        protected byte[] buffer = new byte[Buffer_Size];

        /// <summary>
        /// Any failure to reach the proxy, such as an unknown host or a refused connection, is
        /// swallowed and returned as false.
        /// </summary>
        public virtual bool Connect()
        {
            try
            {
                client.Connect(_proxyUrl, _proxyPort);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Default for a protocol without this step: it reports success with no reply message.
        /// </summary>
        public virtual bool QueryAuthMethod(out SocksMessage Msg)
        {
            Msg = null;
            return true;
        }

        public virtual bool Authenticate(out SocksMessage Msg)
        {
            Msg = null;
            return true;
        }

        public virtual bool BindToServer(out SocksMessage Msg)
        {
            Msg = null;
            return true;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }

    internal sealed class Socks5ProxyDetectProcedure : SocksProxyDetectProcedure
    {
        

        public Socks5ProxyDetectProcedure(string proxyUrl, int proxyPort, string userName, string passWord, string dstUrl, int dstPort)
            : base(proxyUrl, proxyPort, userName, passWord, dstUrl, dstPort)
        {
        }

        public override bool QueryAuthMethod(out SocksMessage Msg)
        {
            try
            {
                QueryMethodSocks5Message queryMsg = null;                
                SocksMethod[] methods;
                // With a user name, two methods are offered and the second is Password; without
                // one, a single method is offered. Slots that are not assigned keep the
                // SocksMethod default value.
                if (_userName.Length > 0)
                {
                    methods = new SocksMethod[2];
                    methods[1] = SocksMethod.Password;
                    queryMsg = new QueryMethodSocks5Message(methods);
                }
                else
                {
                    methods = new SocksMethod[1];
                    queryMsg = new QueryMethodSocks5Message(methods);
                }
                client.Send(queryMsg.ToBinary());

                int recvLength = client.Receive(buffer);
                // A zero-byte read means the proxy closed the connection before replying.
                if (recvLength == 0)
                {
                    Msg = null;
                    return false;
                }

                Msg = ReplyQueryMethodSocks5Message.Parse(buffer);
                return true;
            }
            catch
            {
                Msg = null;
                return false;
            }
        }

        /// <summary>
        /// Sends the user name and password and parses the proxy's answer. True means only that an
        /// answer arrived; whether the proxy accepted the credentials is in Msg.
        /// </summary>
        public override bool Authenticate(out SocksMessage Msg)
        {
            try
            {
                PasswordMethodSocks5Message msg = new PasswordMethodSocks5Message(_userName, _passWord);
                client.Send(msg.ToBinary());
                int recvLength = client.Receive(buffer);
                if (recvLength == 0)
                {
                    Msg = null;
                    return false;
                }
                Msg = ReplyPasswordMethodSocks5Message.Parse(buffer);
                return true;
            }
            catch
            {
                Msg = null;
                return false;
            }
        }

        /// <summary>
        /// Asks the proxy to connect on to _dstUrl:_dstPort. True means only that a reply was
        /// received and parsed; the reply itself may still report a refusal.
        /// </summary>
        public override bool BindToServer(out SocksMessage Msg)
        {
            try
            {
                ConnectToServerSocks5Message msg = new ConnectToServerSocks5Message(_dstUrl, _dstPort);
                client.Send(msg.ToBinary());
                int recvLength = client.Receive(buffer);
                if (recvLength == 0)
                {
                    Msg = null;
                    return false;
                }
                Msg = ReplyRequirmentSocks5Message.Parse(buffer);
                return true;
            }
            catch
            {
                Msg = null;
                return false;
            }
        }
    }

    internal sealed class Socks4ProxyDetectProcedure : SocksProxyDetectProcedure
    {

        public Socks4ProxyDetectProcedure(string proxyUrl, int proxyPort, string userName, string passWord, string dstUrl, int dstPort)
            : base(proxyUrl, proxyPort, userName, passWord, dstUrl, dstPort)
        {
        }

        /// <summary>
        /// SOCKS4 has one exchange, and it happens here: a connect request built from _proxyUrl and
        /// _proxyPort, whose reply is parsed as a SOCKS4 reply. QueryAuthMethod and BindToServer
        /// stay at the base defaults.
        /// </summary>
        public override bool Authenticate(out SocksMessage Msg)
        {
            try
            {
                ConnectToServerSocks4Message msg = new ConnectToServerSocks4Message(_proxyUrl, _proxyPort);
                client.Send(msg.ToBinary());
                int recvLength = client.Receive(buffer);
                if (recvLength == 0)
                {
                    Msg = null;
                    return false;
                }

                Msg = ReplyRequirmentSocks4Message.Parse(buffer);
                return true;
            }
            catch
            {
                Msg = null;
                return false;
            }
        }
    }
}
