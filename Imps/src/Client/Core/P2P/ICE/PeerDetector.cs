/*
 * Finds peers on the local network by multicast and accepts their TCP connections. Register opens
 * one UDP socket per private IPv4 address, joins each to a fixed multicast group and sends an
 * encrypted announcement of that address and the listener's TCP port, then starts a background
 * thread. The thread waits in Socket.Select on the multicast sockets plus the TCP listener. It
 * decrypts incoming announcements into Peer objects for PeerFound, reads a 16-byte Guid from each
 * accepted connection for PeerAccepted, and repeats the announcement every 30 seconds. The socket
 * dictionary is shared with the network-change handler, which rebuilds it under its lock;
 * Unregister stops the thread and closes the sockets.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Imps.Client.Core.P2P.ICE
{
    public class PeerFoundEventArgs : EventArgs
    {
        /// <summary>
        /// 远程端点。
        /// </summary>
        private readonly Peer remotePeer;
        /// <summary>
        /// 本地地址。
        /// </summary>
        private readonly IPAddress localAddress;

        /// <summary>
        /// Stamped with local time when the event arguments are created, not when a subscriber
        /// handles them.
        /// </summary>
        public readonly DateTime PeerFoundTime = DateTime.Now;//消息产生时间

        public PeerFoundEventArgs(Peer peer, IPAddress localAddress)
        {
            remotePeer = peer;
            this.localAddress = localAddress;
        }
        public Peer RemotePeer { get { return remotePeer; } }
        public IPAddress LocalAddress { get { return localAddress; } }
    }

    public class PeerAcceptedEventArgs : EventArgs
    {
        /// <summary>
        /// The accepted connection; once PeerAccepted fires, DoAccept no longer closes it, so the
        /// subscriber is left holding it.
        /// </summary>
        public readonly Socket TranSocket;
        /// <summary>
        /// Guid built from the first 16 bytes the connecting side sent.
        /// </summary>
        public readonly Guid Token;
        public PeerAcceptedEventArgs(Socket tranSock, Guid token)
        {
            this.TranSocket = tranSock;
            this.Token = token;
        }
    }

    /// <summary>
    /// 端点探测器。
    /// </summary>
    public class PeerDetector : IDisposable
    {
        #region fields
        /// <summary>
        /// In microseconds, as Socket.Select takes them: 2000000 is a two-second wait per loop
        /// pass, which also bounds how long the detect thread takes to notice stop.
        /// </summary>
        private const int SelectTimeout = 2000000;
        private const string mcastAddress = "225.102.116.110";
        private const int mcastPort = 11000;
        private readonly static IPEndPoint mcastEndPoint =
            new IPEndPoint(IPAddress.Parse(mcastAddress), mcastPort);
        private const int LongTypeSize = 8;
        private const int Int32TypeSize = 4;
        private const int IPAddressTypeSize = 4;
        /// <summary>
        /// Milliseconds between repeated multicast announcements.
        /// </summary>
        public const int SendRegMessageInterval = 30000;
        /// <summary>
        /// Offset into the MD5 digest at which the DES key bytes start.
        /// </summary>
        private const int KeyOffset = 1;
        /// <summary>
        /// Receive buffer for one multicast datagram; an announcement built by ComputeRegData for
        /// an IPv4 address is 24 bytes.
        /// </summary>
        private const int BufferSize = 256;
        private const int GuidLength = 16;
        #endregion fields

        #region 事件 event
        /// <summary>
        /// 当探测器探测到端点时通知订阅者
        /// </summary>
        public event EventHandler<PeerFoundEventArgs> PeerFound;
        /// <summary>
        /// 表明有一个连接已经接受
        /// </summary>
        public event EventHandler<PeerAcceptedEventArgs> PeerAccepted;
        #endregion

        #region 线程同步
        /// <summary>
        /// Set by Unregister and read by DetectProc on each pass; the loop ends at most about one
        /// Select timeout after it is set.
        /// </summary>
        private bool stop;
        private readonly Thread detectThread;

        /// <summary>
        /// Measures time since the last announcement round for the throttle in SendRegMessage.
        /// </summary>
        private readonly Stopwatch lastSendTime = new Stopwatch();
        #endregion

        #region ctor
        /// <summary>
        /// The listener must already be bound, because its local port is read here and announced to
        /// other peers. The sid's eight bytes seed the DES key and IV for every announcement this
        /// detector sends. The thread is created here but only started by Register.
        /// </summary>
        public PeerDetector(Socket listener, long sid)
        {
            this.tcpListener = listener;
            this.stop = false;
            this.mcastEelements = new Dictionary<Socket, byte[]>();
            this.detectThread = new Thread(DetectProc);

            var tmpSid = sid;
            this.sid = sid;
            this.tcpPort = ((IPEndPoint)listener.LocalEndPoint).Port;
            byte[] keyArray = BitConverter.GetBytes(tmpSid);
            encryptor = CreateEncryptor(keyArray);
        }
        #endregion ctor

        private readonly long sid;
        private readonly int tcpPort;
        #region Encryptor
        /// <summary>
        /// Created once in the constructor and reused by ComputeRegData for every address;
        /// Unregister disposes it.
        /// </summary>
        private readonly ICryptoTransform encryptor;
        #endregion Encryptor

        #region Addresses and sockets
        private readonly Socket tcpListener;

        /// <summary>
        /// 保持多播Socket和要发送的已经加密的数据。需要定时发送通告
        /// </summary>
        private readonly Dictionary<Socket, byte[]> mcastEelements;

        #endregion

        #region 事件
        /// <summary>
        /// Handler exceptions are swallowed so that a failing subscriber cannot break the detect
        /// loop.
        /// </summary>
        private void FirePeerAccepted(PeerAcceptedEventArgs e)
        {
            if (PeerAccepted != null)
            {
                try
                {
                    PeerAccepted(this, e);
                }
                catch
                {
                }
            }
        }

        private void FirePeerFound(PeerFoundEventArgs e)
        {
            if (PeerFound != null)
            {
                try
                {
                    // Only peers whose first endpoint has a positive port are reported; an
                    // exception from this check or from a handler is swallowed.
                    if (e.RemotePeer.FirstEndPoint.Port > 0)
                        PeerFound(this, e);
                }
                catch
                {
                }
            }
        }
        #endregion 事件

        private static bool IsLanAddress(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            if (bytes[0] == 10)
                return true;
            if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
                return true;
            if (bytes[0] == 192 && bytes[1] == 168)
                return true;
            return false;
        }


        /// <summary>
        /// 计算一个待发送的注册数据包
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private byte[] ComputeRegData(IPAddress address, int port)
        {
            //ICE加密使用用户SID的MD5作为KEY, SID以明文发送
            var sidArray = BitConverter.GetBytes(this.sid);
            // The plaintext is the address bytes followed by the port's four BitConverter bytes.
            // For IPv4 that is 8 bytes, which DES with its default PKCS7 padding turns into 16
            // ciphertext bytes, so the packet is 8 sid bytes plus 16, or 24 in all. Decrypt reads
            // it back in this layout.
            var addressBytes = address.GetAddressBytes();
            var portBytes = BitConverter.GetBytes(port);
            byte[] content = new byte[addressBytes.Length + portBytes.Length];
            Buffer.BlockCopy(addressBytes, 0, content, 0, addressBytes.Length);
            Buffer.BlockCopy(portBytes, 0, content, addressBytes.Length, portBytes.Length);
            byte[] padArray = encryptor.TransformFinalBlock(content, 0, content.Length);
            byte[] result = new byte[padArray.Length + sidArray.Length];
            Buffer.BlockCopy(sidArray, 0, result, 0, sidArray.Length);
            Buffer.BlockCopy(padArray, 0, result, sidArray.Length, padArray.Length);
            return result;
        }


        private void InitMcastSockets()
        {
            // Old sockets are closed before the dictionary is refilled, so a rebuild after a
            // network change does not leave stale sockets bound to the multicast port.
            CloseAllMCastSockets();
            mcastEelements.Clear();
            foreach (var inf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (inf.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && inf.OperationalStatus == OperationalStatus.Up
                    && inf.SupportsMulticast
                    && inf.Supports(NetworkInterfaceComponent.IPv4))
                {
                    var props = inf.GetIPProperties();
                    foreach (var addr in props.UnicastAddresses)
                    {
                        // Only private-range addresses get a socket, so an interface that has only
                        // public addresses is neither announced nor listened on.
                        if (IsLanAddress(addr.Address))
                        {
                            try
                            {
                                Socket mcastSocket = new Socket(AddressFamily.InterNetwork,
                                    SocketType.Dgram, ProtocolType.Udp);
                                // ReuseAddress lets this socket bind the shared multicast port
                                // even when another socket already holds it.
                                mcastSocket.SetSocketOption(SocketOptionLevel.Socket,
                                    SocketOptionName.ReuseAddress, true);
                                // Binding to the address's own IP ties each socket to one
                                // interface, and the membership below joins the group on that same
                                // address.
                                mcastSocket.Bind(new IPEndPoint(addr.Address, mcastPort));
                                MulticastOption option = new
                                MulticastOption(mcastEndPoint.Address, addr.Address);
                                mcastSocket.SetSocketOption(SocketOptionLevel.IP,
                                    SocketOptionName.AddMembership, option);
                                // Stops this host's own announcements from being delivered back to
                                // it.
                                mcastSocket.MulticastLoopback = false;
                                // The announcement is computed once per address here and resent
                                // unchanged by SendRegMessage.
                                mcastEelements.Add(mcastSocket, ComputeRegData(addr.Address, tcpPort));
                            }
                            catch (Exception ex)
                            {
                                // A failure on one address is logged and that address is skipped;
                                // the other addresses still get sockets.
                                Imps.Client.Utils.ClientLogger.WriteGeneral("加入多播组失败",
                                    ex.ToString());
                            }
                        }
                    }
                }
            }
        }
        private void SendRegMessage()
        {
            // Sends on the first call; later calls return without sending until
            // SendRegMessageInterval (30000 ms) has passed on the stopwatch.
            if (lastSendTime.IsRunning)
            {
                if (lastSendTime.ElapsedMilliseconds < SendRegMessageInterval)
                    return;
                lastSendTime.Reset();
            }
            else
            {
                lastSendTime.Start();
            }
            // Locked because the network-change handler may be replacing the sockets at the same
            // time; a send failure on one socket is logged and the remaining sockets still send.
            lock (mcastEelements)
            {
                //遍历所有多播的Socket，挨个发送注册数据包。
                foreach (var pair in mcastEelements)
                {
                    Socket mssock = pair.Key;
                    try
                    {
                        mssock.SendTo(pair.Value, mcastEndPoint);
                    }
                    catch (Exception ex)
                    {
                        Imps.Client.Utils.ClientLogger.WriteGeneral(
                            "发送多播数据包失败.", ex.ToString(), 10);
                    }
                }
            }
        }

        private static ICryptoTransform CreateDecryptor(byte[] sidArray)
        {
            // ICE加密使用DES, 密钥取自SID的MD5
            using (var sa = DES.Create())
            {
                // The sid's eight bytes serve as the IV, matching the 8-byte DES block size.
                // Encryptor and decryptor are built the same way, so a receiver can rebuild the
                // sender's transform from the plain sid alone.
                var ivArray = sidArray;
                sa.IV = ivArray;
                GenerateKey(sa, ivArray);
                return sa.CreateDecryptor();
            }
        }
        private static ICryptoTransform CreateEncryptor(byte[] sidArray)
        {
            // ICE加密使用DES, 密钥取自SID的MD5
            using (var sa = DES.Create())
            {
                var ivArray = sidArray;
                sa.IV = ivArray;
                GenerateKey(sa, ivArray);
                return sa.CreateEncryptor();
            }
        }
        private static void GenerateKey(SymmetricAlgorithm sa, byte[] a)
        {
            using (var md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(a);
                // DES keys are 8 bytes, so bytes 1 through 8 of the 16-byte MD5 digest become the
                // key.
                byte[] key = new byte[sa.Key.Length];
                Buffer.BlockCopy(bytes, KeyOffset, key, 0, key.Length);
                sa.Key = key;
            }
        }

        /// <summary>
        /// Returns null when the decrypted first byte is 0, which would be an address starting with
        /// 0. The sid comes from the unencrypted first 8 bytes and also rebuilds the sender's
        /// transform. A datagram shorter than 8 bytes, or one with bad padding, throws here, and
        /// ProcessReadySockets logs the exception.
        /// </summary>
        private static Peer Decrypt(byte[] msg, int length)
        {
            //前8个字节为发送方的SID.
            byte[] ivArray = new byte[LongTypeSize];
            Buffer.BlockCopy(msg, 0, ivArray, 0, ivArray.Length);
            byte[] decodedMsg;
            using (var decryptor = CreateDecryptor(ivArray))
            {
                decodedMsg = decryptor.TransformFinalBlock(msg, LongTypeSize, length - LongTypeSize);
                if (decodedMsg == null || decodedMsg[0] == 0)
                    return null;
            }
            //解密后的结构为4字节IP地址跟4字节的端口号.
            byte[] ip = new byte[IPAddressTypeSize];
            Buffer.BlockCopy(decodedMsg, 0, ip, 0, ip.Length);
            var sid = BitConverter.ToInt64(msg, 0);
            Peer p = new Peer(sid);
            // The port is read as a 32-bit integer from decrypted bytes 4 to 7, the layout that
            // ComputeRegData wrote.
            p.AddUsableEndPoint(new IPEndPoint(new IPAddress(ip),
                BitConverter.ToInt32(decodedMsg, IPAddressTypeSize)));
            // Peers found this way are marked P2PV3, unlike the P2PV2 default of a new Peer.
            p.Mode = TransportMode.P2PV3;
            return p;
        }

        #region Public Interface
        /// <summary>
        /// Clears PeerFound first so no more peers are reported, then sets stop and waits for the
        /// detect thread before closing the sockets it selects on. Any exception is logged rather
        /// than thrown, so Dispose does not throw from here.
        /// </summary>
        public void Unregister()
        {
            try
            {
                PeerFound = null;
                stop = true;
                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                encryptor.Dispose();
                detectThread.Join(SelectTimeout * 2);
                CloseAllMCastSockets();
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("Unregister failed.", ex.ToString(), 10);
            }
        }

        private void CloseAllMCastSockets()
        {
            lock (mcastEelements)
            {
                foreach (var sock in mcastEelements.Keys)
                {
                    try
                    {
                        sock.Close();
                    }
                    catch
                    {
                    }
                }
                // Clearing after closing keeps the closed sockets out of the list the next time
                // DetectProc rebuilds it.
                mcastEelements.Clear();
            }
        }
        /// <summary>
        /// 立即发送侦测数据包
        /// </summary>
        public void Register()
        {
            // Order matters: the sockets must exist before DetectProc takes its first snapshot of
            // them, and the first announcement goes out at once rather than after a timeout. A
            // Thread can be started only once, so Register works only once per detector.
            InitMcastSockets();
            SendRegMessage();
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            detectThread.IsBackground = true;
            detectThread.Start();
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                // InitMcastSockets closes and refills the shared dictionary, and this lock keeps
                // SendRegMessage and DetectProc from reading it while that happens. Failures are
                // logged, and any sockets already created are kept.
                lock (mcastEelements)
                {
                    InitMcastSockets();
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException("网络地址变化时重新初始化多播失败", ex);
            }
        }

        private void DetectProc()
        {
            // One buffer is reused for every datagram; each one is fully handled before the next
            // Receive overwrites it.
            byte[] buffer = new byte[BufferSize];
            List<Socket> reads;
            lock (mcastEelements)
            {
                reads = new List<Socket>(mcastEelements.Keys);
            }
            reads.Add(tcpListener);
            while (!stop)
            {
                try
                {
                    // Select trims the list to the sockets that are readable, so the list is
                    // rebuilt after each pass. The rebuild also picks up sockets replaced after a
                    // network change.
                    Socket.Select(reads, null, null, SelectTimeout);

                    ProcessReadySockets(buffer, reads);

                    //定时发送多播注册数据包
                    SendRegMessage();
                    reads.Clear();
                    lock (mcastEelements)
                    {
                        reads.AddRange(mcastEelements.Keys);
                    }
                    reads.Add(tcpListener); //reads.Clear()会把TCP侦听Socket清除
                }
                catch (Exception ex)
                {
                    // After an error, such as a socket closed by a rebuild, the list is rebuilt
                    // the same way and the loop continues until stop is set.
                    Imps.Client.Utils.ClientLogger.WriteGeneral("DetectProc内部循环出错",
                        ex.ToString(), 10);
                    reads.Clear();
                    lock (mcastEelements)
                    {
                        reads.AddRange(mcastEelements.Keys);
                    }
                    reads.Add(tcpListener);
                }
            }

        }

        /// <summary>
        /// Each ready socket is handled inside its own try, so one bad datagram or failed accept
        /// does not skip the other sockets.
        /// </summary>
        private void ProcessReadySockets(byte[] buffer, IEnumerable<Socket> reads)
        {
            foreach (Socket readySock in reads)
            {
                try
                {
                    if (readySock == tcpListener)
                    {
                        DoAccept();
                        continue;//不用多播socket处理
                    }

                    // The receiving socket's local address is passed on as the local address on
                    // which the peer was seen.
                    var localEndPoint = (IPEndPoint)readySock.LocalEndPoint;
                    var length = readySock.Receive(buffer);
                    Peer peer = Decrypt(buffer, length);
                    if (peer == null)
                        continue;            //非法数据
                    var pef = new PeerFoundEventArgs(peer, localEndPoint.Address);
                    FirePeerFound(pef);
                }
                catch (Exception ex)
                {
                    Imps.Client.Utils.ClientLogger.WriteGeneral("ProcessReadySockets failed.",
                        ex.ToString(), 10);
                }
            }
        }

        /// <summary>
        /// Reads a 16-byte Guid from the new connection, polling every 10 ms (10000 microseconds)
        /// for up to 1 second and adding partial reads to offset. If all 16 bytes arrive, the
        /// socket is handed to PeerAccepted and left open; on timeout or error it is closed. This
        /// runs on the detect thread, so a slow sender delays the other sockets by up to that
        /// second.
        /// </summary>
        private void DoAccept()
        {
            Socket tcpSock = null;
            try
            {
                tcpSock = tcpListener.Accept();
                Stopwatch sw = Stopwatch.StartNew();
                byte[] guidArray = new byte[GuidLength];
                int offset = 0;
                const int ProcWaitTime = 1000;
                while (sw.ElapsedMilliseconds < ProcWaitTime)
                {
                    const int PollTimeout = 10000;
                    if (tcpSock.Poll(PollTimeout, SelectMode.SelectRead))
                    {
                        offset += tcpSock.Receive(guidArray, offset,
                            guidArray.Length - offset, SocketFlags.None);
                        if (offset == GuidLength)
                        {
                            //通知外部有连接到达.
                            FirePeerAccepted(new PeerAcceptedEventArgs(tcpSock,
                                new Guid(guidArray)));
                            return;//返回不清除该socket
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("DoAccept failed.",
                    ex.ToString(), 10);
            }
            try
            {
                if (tcpSock != null)
                    tcpSock.Close();
            }
            catch { }
        }
        #endregion

        public void Dispose()
        {
            Unregister();
        }
    }
}
