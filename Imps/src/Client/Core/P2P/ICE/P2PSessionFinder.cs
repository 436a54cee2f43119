using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Imps.Client.Core.P2P.FileTransportor;
using Imps.Client.Utils;

namespace Imps.Client.Core.P2P.ICE
{
    /// <summary>
    /// 为一次文件传输寻找点对点通路: 绑定一个本地UDP端口并公布其候选端点 (GetLocalEndpoints)，
    /// 再向对方公布的各端点发送打洞请求并应答对方的请求 (SendPunchingRequests)。
    /// 先收到对方应答的端点即为通路，打洞用的端口随后交给传输用的 socket。
    /// </summary>
    public class P2PSessionFinder
    {
        private const int DefaultStunPort = 3478;
        private const int PunchingTimeout = 10000;
        private const int RequestInterval = 200;
        /// <summary>
        /// 找到通路后继续应答对方请求的时间，让对方也收到应答。
        /// </summary>
        private const int AnswerLingerTime = 1000;
        private const int PollTimeout = 50 * 1000;

        // 打洞包: "P2PH", 类型(1), 角色(1), 文件传输ID(16), 发送方SID(8)
        private static readonly byte[] Magic = { (byte)'P', (byte)'2', (byte)'P', (byte)'H' };
        private const int PacketSize = 30;
        private const byte KindRequest = 1;
        private const byte KindAnswer = 2;

        private readonly Peer localPeer;
        private readonly Peer remotePeer;
        private readonly bool isSender;
        private readonly object sync = new object();
        private Socket udpSocket;
        private AllEndPoints localEndPoints;
        private volatile bool canStop;

        public P2PSessionFinder(long remoteSid, bool isSender)
        {
            User user = P2PManager.Instace.LocalUser;
            localPeer = new Peer(user == null ? 0 : user.Sid);
            remotePeer = new Peer(remoteSid);
            this.isSender = isSender;
        }

        public Peer LocalPeer
        {
            get { return localPeer; }
        }

        public Peer RemotePeer
        {
            get { return remotePeer; }
        }

        /// <summary>
        /// 置为 true 时正在进行的打洞即结束 (例如已经得到了TCP连接)。
        /// </summary>
        public bool CanStop
        {
            get { return canStop; }
            set { canStop = value; }
        }

        /// <summary>
        /// 绑定本地UDP端口，返回本机各地址上的该端口及 STUN 得到的外网端点；绑定失败返回 null。
        /// 重复调用返回同一组端点。
        /// </summary>
        public AllEndPoints GetLocalEndpoints()
        {
            lock (sync)
            {
                if (localEndPoints != null)
                    return localEndPoints;
                try
                {
                    Socket socket = OpenSocket(0);
                    int port = ((IPEndPoint)socket.LocalEndPoint).Port;
                    AllEndPoints points = new AllEndPoints();
                    foreach (IPAddress address in GetLocalAddresses())
                    {
                        points.InnerEndPoints.Add(new IPEndPoint(address, port));
                    }
                    string host;
                    int stunPort;
                    if (TryGetStunServer(out host, out stunPort))
                    {
                        points.OuterEndPoint = StunClient.GetPublicEndpoint(socket, host, stunPort);
                    }
                    localPeer.AddUsableEndPoint(new IPEndPoint(IPAddress.Any, port));
                    udpSocket = socket;
                    localEndPoints = points;
                    return points;
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteException("绑定P2P本地端口失败", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 与对方打洞，最多 10 秒或直到 CanStop。成功时 Remote 的首个端点为对方应答的来源端点，
        /// Local 的首个端点为本地绑定的端点。
        /// </summary>
        public PunchingResult SendPunchingRequests(ShareContent.OtherSideOption option)
        {
            if (option == null || option.EndPorints == null || GetLocalEndpoints() == null)
                return new PunchingResult(localPeer, remotePeer, false);

            List<IPEndPoint> targets = new List<IPEndPoint>();
            if (option.EndPorints.InnerEndPoints != null)
                targets.AddRange(option.EndPorints.InnerEndPoints);
            if (option.EndPorints.OuterEndPoint != null && !targets.Contains(option.EndPorints.OuterEndPoint))
                targets.Add(option.EndPorints.OuterEndPoint);
            if (targets.Count == 0)
                return new PunchingResult(localPeer, remotePeer, false);

            Guid sessionId = ParseId(option.Id);
            IPEndPoint found = null;
            lock (sync)
            {
                try
                {
                    if (udpSocket == null)
                        udpSocket = OpenSocket(localPeer.FirstEndPoint.Port);
                    byte[] request = CreatePacket(KindRequest, sessionId);
                    byte[] answer = CreatePacket(KindAnswer, sessionId);
                    byte[] buffer = new byte[512];
                    Stopwatch total = Stopwatch.StartNew();
                    Stopwatch sinceRequest = null;
                    Stopwatch sinceFound = null;
                    while (!canStop && total.ElapsedMilliseconds < PunchingTimeout)
                    {
                        if (sinceFound != null && sinceFound.ElapsedMilliseconds > AnswerLingerTime)
                            break;
                        if (found == null && (sinceRequest == null || sinceRequest.ElapsedMilliseconds >= RequestInterval))
                        {
                            foreach (IPEndPoint target in targets)
                            {
                                SendTo(request, target);
                            }
                            sinceRequest = Stopwatch.StartNew();
                        }
                        if (!udpSocket.Poll(PollTimeout, SelectMode.SelectRead))
                            continue;
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int length;
                        try
                        {
                            length = udpSocket.ReceiveFrom(buffer, ref from);
                        }
                        catch (SocketException)
                        {
                            // ICMP 端口不可达等，继续
                            continue;
                        }
                        byte kind;
                        if (!IsPeerPacket(buffer, length, sessionId, out kind))
                            continue;
                        if (kind == KindRequest)
                        {
                            SendTo(answer, (IPEndPoint)from);
                        }
                        else if (kind == KindAnswer && found == null)
                        {
                            found = (IPEndPoint)from;
                            sinceFound = Stopwatch.StartNew();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteException("P2P打洞失败", ex);
                }
                finally
                {
                    // 释放端口，传输用的 socket 将绑定同一端口
                    if (udpSocket != null)
                    {
                        udpSocket.Close();
                        udpSocket = null;
                    }
                }
            }
            if (found == null)
                return new PunchingResult(localPeer, remotePeer, false);
            remotePeer.AddUsableEndPoint(found);
            ClientLogger.WriteGeneral("P2P打洞成功", string.Format("local:{0}, remote:{1}", localPeer.FirstEndPoint, found));
            return new PunchingResult(localPeer, remotePeer, true);
        }

        private static Socket OpenSocket(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
                return socket;
            }
            catch
            {
                socket.Close();
                throw;
            }
        }

        private void SendTo(byte[] data, IPEndPoint target)
        {
            try
            {
                udpSocket.SendTo(data, target);
            }
            catch (SocketException)
            {
                // 不可达的候选端点
            }
        }

        private byte[] CreatePacket(byte kind, Guid sessionId)
        {
            byte[] packet = new byte[PacketSize];
            Buffer.BlockCopy(Magic, 0, packet, 0, Magic.Length);
            packet[4] = kind;
            packet[5] = (byte)(isSender ? 1 : 0);
            Buffer.BlockCopy(sessionId.ToByteArray(), 0, packet, 6, 16);
            Buffer.BlockCopy(BitConverter.GetBytes(localPeer.Sid), 0, packet, 22, 8);
            return packet;
        }

        /// <summary>
        /// 是否为对方 (另一角色、同一文件传输、对方SID) 发来的打洞包。
        /// </summary>
        private bool IsPeerPacket(byte[] data, int length, Guid sessionId, out byte kind)
        {
            kind = 0;
            if (length != PacketSize)
                return false;
            for (int i = 0; i < Magic.Length; i++)
            {
                if (data[i] != Magic[i])
                    return false;
            }
            if (data[5] == (byte)(isSender ? 1 : 0))
                return false;
            byte[] id = new byte[16];
            Buffer.BlockCopy(data, 6, id, 0, 16);
            if (new Guid(id) != sessionId)
                return false;
            if (BitConverter.ToInt64(data, 22) != remotePeer.Sid)
                return false;
            kind = data[4];
            return true;
        }

        private static Guid ParseId(string id)
        {
            try
            {
                return string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id);
            }
            catch (FormatException)
            {
                return Guid.Empty;
            }
        }

        private static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> addresses = new List<IPAddress>();
            List<IPAddress> loopback = new List<IPAddress>();
            foreach (NetworkInterface inf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (inf.OperationalStatus != OperationalStatus.Up)
                    continue;
                foreach (UnicastIPAddressInformation info in inf.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    if (IPAddress.IsLoopback(info.Address))
                        loopback.Add(info.Address);
                    else
                        addresses.Add(info.Address);
                }
            }
            // 只有回环地址时 (同一台机器上的两端) 公布回环地址
            return addresses.Count > 0 ? addresses : loopback;
        }

        /// <summary>
        /// STUN 服务器取自调试设置 Debug_STUNServerUrl，否则取自服务器下发的 stun-urls；
        /// 形如 "host:port"，多个以 ';' 或 ',' 分隔时用第一个，无端口时用 3478。
        /// </summary>
        private static bool TryGetStunServer(out string host, out int port)
        {
            host = null;
            port = DefaultStunPort;
            string urls = FixedClientSetting.Instance.Debug_STUNServerUrl;
            if (string.IsNullOrEmpty(urls))
            {
                User user = P2PManager.Instace.LocalUser;
                if (user == null)
                    return false;
                urls = user.Configuration.SystemSetting.ServerUriSetting.UriStun;
            }
            if (string.IsNullOrEmpty(urls))
                return false;
            string[] entries = urls.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (entries.Length == 0)
                return false;
            string url = entries[0];
            if (url.StartsWith("stun:", StringComparison.OrdinalIgnoreCase))
                url = url.Substring(5).TrimStart('/');
            int colon = url.LastIndexOf(':');
            if (colon > 0)
            {
                if (!int.TryParse(url.Substring(colon + 1), out port))
                    return false;
                url = url.Substring(0, colon);
            }
            host = url;
            return host.Length > 0;
        }
    }
}
