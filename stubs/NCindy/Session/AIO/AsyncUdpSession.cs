// Stand-in for NCindy.Session.AIO.AsyncUdpSession of the NCindy network library, as StunClient
// uses it: a UDP session towards one remote endpoint (which may be changed between sends) that
// encodes what is sent with PacketEncoder, decodes every datagram received, from any address, with
// PacketDecoder and raises ObjectReceived on its own background thread. A send whose answer does not
// arrive within ReadTimeout is answered with ObjectReceived carrying a null object, so a
// request/response caller learns of the missing reply.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NCindy.Packet;

namespace NCindy.Session.AIO
{
    public class AsyncUdpSession : ISession
    {
        private const int MaxDatagramSize = 65536;
        private const int PollInterval = 100 * 1000; // microseconds

        private readonly object sync = new object();
        private Socket socket;
        private Thread receiveThread;
        private IPEndPoint remoteEndPoint;
        private IPEndPoint localEndPoint;
        private SessionState state = SessionState.Closed;
        private IPacketEncoder packetEncoder;
        private IPacketDecoder packetDecoder;
        private int readTimeout = 3000;
        private Stopwatch awaitingReply;

        public event EventHandler<SessionEventArgs> ObjectReceived;
        public event EventHandler<SessionEventArgs> StateChanged;

        public AsyncUdpSession(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
                throw new ArgumentNullException("remoteEndPoint");
            this.remoteEndPoint = remoteEndPoint;
        }

        public SessionState State
        {
            get { return state; }
        }

        public IPacketEncoder PacketEncoder
        {
            get { return packetEncoder; }
            set { packetEncoder = value; }
        }

        public IPacketDecoder PacketDecoder
        {
            get { return packetDecoder; }
            set { packetDecoder = value; }
        }

        /// <summary>
        /// Where Send goes to.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                remoteEndPoint = value;
            }
        }

        /// <summary>
        /// The local address used towards the remote endpoint, with the port the session is bound to.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get { return localEndPoint; }
        }

        /// <summary>
        /// Milliseconds to wait for an answer to a send before ObjectReceived reports a null object.
        /// </summary>
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        public void Open()
        {
            lock (sync)
            {
                if (state == SessionState.Opened)
                    return;
                socket = new Socket(remoteEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(remoteEndPoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
                int port = ((IPEndPoint)socket.LocalEndPoint).Port;
                localEndPoint = new IPEndPoint(GetRouteAddress(remoteEndPoint), port);
                state = SessionState.Opened;
                receiveThread = new Thread(ReceiveLoop);
                receiveThread.IsBackground = true;
                receiveThread.Start();
            }
            Raise(StateChanged, null);
        }

        public void Send(object obj)
        {
            if (state != SessionState.Opened)
                throw new InvalidOperationException("The session is not open.");
            if (packetEncoder == null)
                throw new InvalidOperationException("No packet encoder.");
            IPacket packet = packetEncoder.Encode(this, obj);
            byte[] data = packet.Content.GetInnerByteArray();
            int offset = packet.Content.Position;
            lock (sync)
            {
                awaitingReply = Stopwatch.StartNew();
            }
            socket.SendTo(data, offset, packet.Content.Limit - offset, SocketFlags.None, remoteEndPoint);
        }

        public void Close()
        {
            lock (sync)
            {
                if (state == SessionState.Closed)
                    return;
                state = SessionState.Closed;
                socket.Close();
            }
            Raise(StateChanged, null);
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[MaxDatagramSize];
            while (state == SessionState.Opened)
            {
                try
                {
                    if (!socket.Poll(PollInterval, SelectMode.SelectRead))
                    {
                        bool timedOut = false;
                        lock (sync)
                        {
                            if (awaitingReply != null && awaitingReply.ElapsedMilliseconds > readTimeout)
                            {
                                awaitingReply = null;
                                timedOut = true;
                            }
                        }
                        if (timedOut)
                            Raise(ObjectReceived, null);
                        continue;
                    }
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    byte[] data = new byte[length];
                    System.Buffer.BlockCopy(buffer, 0, data, 0, length);
                    lock (sync)
                    {
                        awaitingReply = null;
                    }
                    object obj = packetDecoder == null ? data : packetDecoder.Decode(this, new DefaultPacket(data));
                    Raise(ObjectReceived, obj);
                }
                catch (SocketException)
                {
                    // An ICMP error for an earlier datagram (e.g. port unreachable); the session
                    // stays open.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private void Raise(EventHandler<SessionEventArgs> handler, object obj)
        {
            if (handler != null)
                handler(this, new SessionEventArgs(this, obj));
        }

        private static IPAddress GetRouteAddress(IPEndPoint remote)
        {
            // A connected UDP socket sends nothing, but tells which local address the route uses.
            try
            {
                using (Socket probe = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    probe.Connect(remote);
                    return ((IPEndPoint)probe.LocalEndPoint).Address;
                }
            }
            catch (SocketException)
            {
                return remote.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
            }
        }
    }
}
