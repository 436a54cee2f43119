/*
 * Finds out what kind of NAT or firewall lies between this host and a STUN server, and can ask a
 * server for a socket's public endpoint. Query drives an asynchronous session through a fixed
 * sequence of binding requests. Each response reaches OnQueryResultReceived, which picks a handler
 * by queryStep, and each handler either ends the query with a StunResult or sends the next request
 * and advances the step. Query blocks on a static event that DoEndQuery sets. GetPublicEndpoint
 * instead does a single blocking exchange on a caller's socket, and StunDecoder and StunEncoder
 * convert between StunMessage objects and session packets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NCindy.Session.AIO;
using System.Security.Cryptography;
using NCindy.Util.Logging;
using System.Reflection;
using System.Diagnostics;

namespace Imps.Client.Core.P2P.ICE
{
    /// <summary>
    /// Outcome of a NAT query: the detected type, the public endpoint seen by the server (null when
    /// UDP is blocked) and the session's local endpoint.
    /// </summary>
    public class StunResult
    {
        private System.Net.IPEndPoint m_pPublicEndPoint;

        private System.Net.IPEndPoint m_localEndPoint;
        public System.Net.IPEndPoint LocalEndPoint
        {
            get { return m_localEndPoint; }
            set { m_localEndPoint = value; }
        }

        /// <summary>
        /// The constructor always overwrites this initial value.
        /// </summary>
        private StunNetType m_NetType = StunNetType.OpenInternet;


        public StunResult(StunNetType netType, System.Net.IPEndPoint publicEndPoint, IPEndPoint localEndPoint)
        {
            m_NetType = netType;
            m_pPublicEndPoint = publicEndPoint;
            m_localEndPoint = localEndPoint;
        }

        public StunNetType NetType
        {
            get { return m_NetType; }
        }

        public System.Net.IPEndPoint PublicEndPoint
        {
            get { return m_pPublicEndPoint; }
        }
    }

    public class StunClient
    {
        #region Stun 客户端

        protected delegate void EndQuery(StunResult result);

        /// <summary>
        /// Position in the test sequence; it tells OnQueryResultReceived which test an incoming
        /// response answers.
        /// </summary>
        private enum Step
        {
            PublicIPTest = 0,
            OpenInternetTest = 1,
            FullConeTest = 2,
            SymmetricTest = 3,
            RestrictedTest = 4,
            End
        }

        private StunClient.Step queryStep;
        private static readonly ILogger log = LogFactory.CreateLogger(MethodInfo.GetCurrentMethod().ReflectedType);

        private AsyncUdpSession querySession;

        private IPEndPoint remoteEndPoint;

        private EndQuery _endQuery;

        private IPEndPoint changedEndPoint;



        protected StunClient()
        {
        }

        /// <summary>
        /// Resolves host to its first DNS address and opens a UDP session to it. The first request
        /// is sent only when the session reports Opened, in OnQuerySessionOpened. The callback is
        /// kept for DoEndQuery.
        /// </summary>
        protected void BeginQuery(string host, int port, EndQuery endQuery)
        {
            _endQuery = endQuery;

            querySession = new AsyncUdpSession(new IPEndPoint(Dns.GetHostAddresses(host)[0], port));
            querySession.PacketDecoder = new StunDecoder();
            querySession.PacketEncoder = new StunEncoder();


            querySession.ObjectReceived += OnQueryResultReceived;

            querySession.StateChanged += OnQuerySessionOpened;

            querySession.Open();
        }

        private void OnQuerySessionOpened(object sender, SessionEventArgs e)
        {
            //监测Session的状态
            if (e.Session.State != SessionState.Opened)
                return;

            //第一步，发送测试是否使用了公网IP的请求	
            queryStep = Step.PublicIPTest;

            //not changed address and port
            StunMessage request = new StunMessage();
            request.Type = StunMessageType.BindingRequest;
            querySession.Send(request);
        }

        /// <summary>
        /// Static, so every StunClient and every Query call share it; DoEndQuery sets it and Query
        /// waits on it.
        /// </summary>
        private static readonly AutoResetEvent endQueryEvent = new AutoResetEvent(false);

        /// <summary>
        /// Exceptions from the callback are logged, and the event is set in finally so that a
        /// waiting Query wakes even when the callback throws.
        /// </summary>
        private void DoEndQuery(StunResult result)
        {
            try
            {
                if (_endQuery != null)
                    _endQuery(result);
            }
            catch (Exception e)
            {
                log.Error("DoEndQuery failed.", e);
            }
            finally
            {
                endQueryEvent.Set();
            }
        }

        /// <summary>
        /// A null response ends the query as UdpBlocked. Otherwise the mapped address, which is the
        /// server's view of this socket, and the server's alternate address are stored for later
        /// steps, and a request with both change flags set is sent. If the mapped endpoint equals
        /// the local endpoint, the next step tests for a firewall; otherwise it tests for a
        /// full-cone NAT.
        /// </summary>
        private void ProcessPublicIPTestResult(StunMessage testResponse, IPEndPoint localEndPoint)
        {
            if (testResponse == null)
            {
                DoEndQuery(new StunResult(StunNetType.UdpBlocked, null, localEndPoint));
                queryStep = Step.End;
                return;
            }

            StunMessage changeRequest = new StunMessage();
            changeRequest.Type = StunMessageType.BindingRequest;
            changeRequest.ChangeRequest = new StunChangeRequestParams(true, true);
            remoteEndPoint = testResponse.MappedAddress;
            changedEndPoint = testResponse.ChangedAddress;


            if (!localEndPoint.Equals(remoteEndPoint))
            {
                queryStep = Step.FullConeTest;
            }
            else
            {
                //如果本机IP等于映射IP则进行是否防火墙测试
                queryStep = Step.OpenInternetTest;
            }
            querySession.Send(changeRequest);
        }

        private void OnQueryResultReceived(object sender, SessionEventArgs e)
        {
            // The as-cast yields null for any object that is not a StunMessage, and every handler
            // treats null as no response.
            StunMessage message = e.Obj as StunMessage;
            IPEndPoint localEndPoint = ((AsyncUdpSession)e.Session).LocalEndPoint;

            switch (queryStep)
            {
                case Step.PublicIPTest:
                    ProcessPublicIPTestResult(message, localEndPoint);
                    break;
                case Step.OpenInternetTest:
                    ProcessOpenInternetTestResult(message, localEndPoint);
                    break;
                case Step.FullConeTest:
                    ProcessFullConeTestResult(message, localEndPoint);
                    break;
                case Step.SymmetricTest:
                    ProcessSymmetricTestResult(message, localEndPoint);
                    break;
                case Step.RestrictedTest:
                    ProcessRestrictedTestResult(message, localEndPoint);
                    break;
                // Responses that arrive after the query has ended are ignored.
                case Step.End:
                    break;
            }
        }

        /// <summary>
        /// Answers the request with change flags (false, true) sent from the symmetric step: a
        /// reply gives RestrictedCone, and no reply gives PortRestrictedCone.
        /// </summary>
        private void ProcessRestrictedTestResult(StunMessage testResponse, IPEndPoint localEndPoint)
        {
            queryStep = Step.End;

            if (testResponse != null)
            {
                DoEndQuery(new StunResult(StunNetType.RestrictedCone, remoteEndPoint, localEndPoint));
            }
            else
            {
                DoEndQuery(new StunResult(StunNetType.PortRestrictedCone, remoteEndPoint, localEndPoint));
            }
        }


        /// <summary>
        /// Compares the mapping reported via the alternate address with the mapping from the first
        /// test; a different mapping means Symmetric. The same mapping leads to one more request,
        /// to the alternate address with change flags (false, true). A null response sets End and
        /// throws instead of ending with a result.
        /// </summary>
        private void ProcessSymmetricTestResult(StunMessage testResponse, IPEndPoint localEndPoint)
        {
            if (testResponse == null)
            {
                queryStep = Step.End;

                throw new Exception("Symmetric NAT test did not get resonse !");
            }

            if (!testResponse.MappedAddress.Equals(remoteEndPoint))
            {
                queryStep = Step.End;

                DoEndQuery(new StunResult(StunNetType.Symmetric, remoteEndPoint, localEndPoint));
            }
            else
            {
                queryStep = Step.RestrictedTest;

                StunMessage changeRequest = new StunMessage();
                changeRequest.Type = StunMessageType.BindingRequest;
                changeRequest.ChangeRequest = new StunChangeRequestParams(false, true);

                querySession.RemoteEndPoint = changedEndPoint;

                querySession.Send(changeRequest);
            }
        }

        /// <summary>
        /// A reply to the request with both change flags set gives FullCone. Without a reply, a
        /// plain binding request goes to the alternate address so the next step can see whether the
        /// mapping changes.
        /// </summary>
        private void ProcessFullConeTestResult(StunMessage testResponse, IPEndPoint localEndPoint)
        {
            if (testResponse != null)
            {
                queryStep = Step.End;

                DoEndQuery(new StunResult(StunNetType.FullCone, remoteEndPoint, localEndPoint));
            }
            else
            {
                queryStep = Step.SymmetricTest;

                StunMessage changeRequest = new StunMessage();
                changeRequest.Type = StunMessageType.BindingRequest;

                querySession.RemoteEndPoint = changedEndPoint;

                querySession.Send(changeRequest);
            }
        }

        /// <summary>
        /// Reached when the mapped endpoint equals the local one: a reply gives OpenInternet with
        /// that reply's mapped address, and no reply gives SymmetricUdpFirewall with the first
        /// test's mapping.
        /// </summary>
        private void ProcessOpenInternetTestResult(StunMessage testResponse, IPEndPoint localEndPoint)
        {
            if (testResponse != null)
            {
                DoEndQuery(new StunResult(StunNetType.OpenInternet, testResponse.MappedAddress, localEndPoint));

                queryStep = Step.End;
            }
            else
            {
                DoEndQuery(new StunResult(StunNetType.SymmetricUdpFirewall, remoteEndPoint, localEndPoint));

                queryStep = Step.End;
            }
        }

        /// <summary>
        /// Static, so all Query calls share it, in the same way they share endQueryEvent.
        /// </summary>
        private static StunResult _result;

        /// <summary>
        /// Blocks the calling thread until a query ends. Returns null when starting the query
        /// throws, for example when DNS resolution fails or returns no addresses.
        /// </summary>
        public static StunResult Query(string host, int port)
        {

            try
            {
                StunClient client = new StunClient();
                client.BeginQuery(host, port, delegate(StunResult result)
                {
                    _result = result;
                });
            }
            catch (Exception e)
            {
                log.Error("Query failed.", e);
                return null;
            }
            endQueryEvent.WaitOne();
            return _result;
        }

        #endregion

        #region STUN 单步请求
        /// <summary>
        /// 通过给定的Socket要求NAT返回公开终结点
        /// </summary>
        /// <param name="socket">要求获取终结点的socket</param>
        /// <param name="host">STUN交换服务器域名或者IP地址</param>
        /// <param name="port">STUN交换服务器的端口</param>
        /// <returns></returns>
        public static IPEndPoint GetPublicEndpoint(Socket socket, string host, int port)
        {
            // Any failure inside the try, including a port below 1, is logged and returns null
            // instead of reaching the caller.
            LangHelper.CheckNullArgument("host", host);
            LangHelper.CheckNullArgument("socket", socket);
            try
            {
                if (port < 1)
                {
                    throw new ArgumentException("Port value must be >= 1 !");
                }
                IPEndPoint remoteEndPoint = new IPEndPoint(Dns.GetHostAddresses(host)[0], port);

                // These timeouts remain set on the caller's socket after the call returns.
                socket.ReceiveTimeout = 3000;
                socket.SendTimeout = 3000;
                StunMessage request = new StunMessage();
                request.Type = StunMessageType.BindingRequest;
                StunMessage response = DoTransaction(request, socket, remoteEndPoint);
                if (response == null)
                {
                    return null;
                }
                // The mapped address is this socket's endpoint as the server saw it, after any
                // NAT.
                return response.MappedAddress;

            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException("检测公共端点失败", ex);
            }
            return null;
        }


        private void GetSharedSecret()
        {
        }



        /// <summary>
        /// 发送STUN请求并等待响应
        /// </summary>
        /// <param name="request"></param>
        /// <param name="socket"></param>
        /// <param name="remoteEndPoint"></param>
        /// <returns></returns>
        private static StunMessage DoTransaction(StunMessage request, Socket socket, IPEndPoint remoteEndPoint)
        {
            //重复发送同一数据包直到收到响应或超时
            byte[] data = request.ToByteData();
            // The request is resent about every 100 ms, since Poll takes 100 * 1000 microseconds,
            // until a reply with a matching TransactionID arrives or 2000 ms pass. That allows
            // about 20 sends; if no reply matches in time, null is returned.
            const int TotalTimeout = 2000;
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < TotalTimeout)
            {
                try
                {
                    socket.SendTo(data, remoteEndPoint);
                    if (socket.Poll(100 * 1000, SelectMode.SelectRead))
                    {
                        byte[] resp = new byte[512];
                        socket.Receive(resp);
                        StunMessage response = new StunMessage();
                        response.Parse(resp);
                        //TransactionID一致返回否则继续
                        if (request.TransactionID.Equals(response.TransactionID))
                        {
                            return response;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are printed to the console, and the loop keeps retrying until the
                    // total timeout.
                    System.Console.WriteLine(ex);
                }

            }
            sw.Stop();
            return null;
        }
        #endregion
    }

    /// <summary>
    /// 全局的STUN解码器
    /// </summary>
    public class StunDecoder : IPacketDecoder
    {
        /// <summary>
        /// 实现STUN协议的解码
        /// </summary>
        /// <param name="session"></param>
        /// <param name="packet"></param>
        /// <returns></returns>
        public object Decode(ISession session, IPacket packet)
        {
            //STUN 协议为简单的数据包协议。
            StunMessage message = new StunMessage();
            // The whole backing array is parsed as one message, and Position is then moved to
            // Limit so the packet has no unread content left.
            byte[] data = packet.Content.GetInnerByteArray();

            message.Parse(data);

            packet.Content.Position = packet.Content.Limit;
            return message;

        }
    }

    /// <summary>
    /// 全局的STUN编码器
    /// </summary>
    public class StunEncoder : IPacketEncoder
    {
        /// <summary>
        /// 实现一般性的stun编码
        /// </summary>
        /// <param name="session"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public IPacket Encode(ISession session, object obj)
        {
            // Throws InvalidCastException for any object that is not a StunMessage.
            StunMessage message = (StunMessage)obj;
            NCindy.Packet.DefaultPacket packet = new NCindy.Packet.DefaultPacket(message.ToByteData());
            return packet;
        }
    }
}
