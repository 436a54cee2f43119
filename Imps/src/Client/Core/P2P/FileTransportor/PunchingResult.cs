using System.Net;
using System.Net.Sockets;
using Imps.Client.Core.P2P.ICE;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// P2P打洞的结果: 本端和对端 (各自的首个端点为通路两端)，以及是否成功。
    /// 传输用的 socket 由 CreateSocket 在本端端点上建立: UDP打洞的结果用可靠UDP连接。
    /// </summary>
    public class PunchingResult
    {
        private readonly Peer local;
        private readonly Peer remote;
        private readonly bool succeed;

        public PunchingResult(Peer local, Peer remote, bool succeed)
        {
            this.local = local;
            this.remote = remote;
            this.succeed = succeed;
        }

        public Peer Local
        {
            get { return local; }
        }

        public Peer Remote
        {
            get { return remote; }
        }

        public bool Succeed
        {
            get { return succeed; }
        }

        public virtual ILogicSocket CreateSocket(IPEndPoint localEndPoint)
        {
            return new ReliableUdpSocket(localEndPoint);
        }
    }

    /// <summary>
    /// 已经建立的TCP连接 (局域网内对方连入的侦听端口) 作为通路。
    /// </summary>
    public class TcpConnectingResult : PunchingResult
    {
        private readonly Socket socket;

        public TcpConnectingResult(Peer local, Peer remote, Socket socket)
            : base(local, remote, socket != null && socket.Connected)
        {
            this.socket = socket;
        }

        /// <summary>
        /// 返回已连接的TCP socket，不另行绑定。
        /// </summary>
        public override ILogicSocket CreateSocket(IPEndPoint localEndPoint)
        {
            return new TcpLogicSocket(socket);
        }
    }
}
