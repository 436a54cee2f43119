using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 打洞得到的UDP通路上的一条可靠连接 (一个UDP端口只承载一个对端)。
    /// 连接: 一方 Listen/Accept，另一方 Connect 重发 SYN 直到收到 SYNACK。
    /// 数据: 每次 Send 按包切分，包带序号，窗口内连续发送 (go-back-N)，接收方按序接收并回送
    /// 累积确认，超时未确认的包重发。Close 时先等待已发数据被确认，再发送同样可靠传送的 FIN；
    /// 对方收到 FIN 后 Receive 返回 0。Accept 返回本身，同一对象既是侦听者也是数据连接。
    /// </summary>
    internal class ReliableUdpSocket : ILogicSocket
    {
        private const byte Syn = 1;
        private const byte SynAck = 2;
        private const byte Data = 3;
        private const byte Ack = 4;
        private const byte Fin = 5;

        private const int HeaderSize = 5;
        private const int MaxPayload = 1400;
        private const int Window = 64;
        private const int RetransmitTimeout = 300;
        private const int SynInterval = 250;
        private const int ConnectTimeout = 30000;
        /// <summary>
        /// 这么久没有任何新的确认则认为对方已断开。
        /// </summary>
        private const int DeadPeerTimeout = 30000;
        private const int CloseLinger = 2000;
        private const int PollInterval = 20 * 1000;

        private class Outgoing
        {
            public uint Seq;
            public byte[] Datagram;
        }

        private readonly object sync = new object();
        private readonly Socket udp;
        private readonly IPEndPoint localEndPoint;
        private readonly Thread worker;

        private IPEndPoint peer;
        private bool listening;
        private bool connected;
        private bool closed;
        private bool remoteClosed;
        private bool broken;

        private uint sendBase;
        private uint sendNext;
        private readonly LinkedList<Outgoing> unacked = new LinkedList<Outgoing>();
        private readonly Stopwatch sinceProgress = new Stopwatch();
        private readonly Stopwatch sinceTransmit = new Stopwatch();

        private uint recvNext;
        private readonly Queue<byte[]> received = new Queue<byte[]>();
        private int headOffset;

        public ReliableUdpSocket(IPEndPoint localEndPoint)
        {
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Bind(localEndPoint ?? new IPEndPoint(IPAddress.Any, 0));
            }
            catch
            {
                udp.Close();
                throw;
            }
            this.localEndPoint = (IPEndPoint)udp.LocalEndPoint;
            worker = new Thread(WorkerProc);
            worker.IsBackground = true;
            worker.Start();
        }

        #region ILogicSocket

        public bool Connected
        {
            get { lock (sync) { return connected && !broken && !closed; } }
        }

        public IPEndPoint LocalEndPoint
        {
            get { return localEndPoint; }
        }

        public void Listen(int backlog)
        {
            lock (sync)
            {
                CheckNotClosed();
                listening = true;
            }
        }

        public ILogicSocket Accept()
        {
            lock (sync)
            {
                CheckNotClosed();
                if (!listening)
                    throw new InvalidOperationException("Listen must be called before Accept.");
                while (!connected && !closed)
                    Monitor.Wait(sync);
                CheckNotClosed();
                return this;
            }
        }

        public void Connect(IPEndPoint remoteEP)
        {
            if (remoteEP == null)
                throw new ArgumentNullException("remoteEP");
            Stopwatch sw = Stopwatch.StartNew();
            lock (sync)
            {
                CheckNotClosed();
                peer = remoteEP;
                while (!connected)
                {
                    CheckNotClosed();
                    if (sw.ElapsedMilliseconds > ConnectTimeout)
                    {
                        peer = null;
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                    SendControl(Syn, 0);
                    Monitor.Wait(sync, SynInterval);
                }
            }
        }

        public bool Poll(int microSeconds, SelectMode mode)
        {
            Stopwatch sw = Stopwatch.StartNew();
            long timeout = microSeconds < 0 ? -1 : microSeconds / 1000;
            lock (sync)
            {
                CheckNotClosed();
                while (true)
                {
                    bool ready;
                    switch (mode)
                    {
                        case SelectMode.SelectRead:
                            ready = received.Count > 0 || remoteClosed || broken;
                            break;
                        case SelectMode.SelectWrite:
                            ready = broken || (connected && !remoteClosed && sendNext - sendBase < Window);
                            break;
                        default:
                            ready = broken;
                            break;
                    }
                    if (ready)
                        return true;
                    long left = timeout < 0 ? Timeout.Infinite : timeout - sw.ElapsedMilliseconds;
                    if (timeout >= 0 && left <= 0)
                        return false;
                    Monitor.Wait(sync, timeout < 0 ? Timeout.Infinite : (int)left);
                    CheckNotClosed();
                }
            }
        }

        public int Send(byte[] buffer)
        {
            return Send(buffer, buffer.Length, SocketFlags.None);
        }

        public int Send(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return Send(buffer, 0, size);
        }

        public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return Receive(buffer, 0, size);
        }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            Func<byte[], int, int, int> send = Send;
            return send.BeginInvoke(buffer, offset, size, callback, state);
        }

        public int EndSend(IAsyncResult asyncResult)
        {
            return ((Func<byte[], int, int, int>)((AsyncResult)asyncResult).AsyncDelegate).EndInvoke(asyncResult);
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            Func<byte[], int, int, int> receive = Receive;
            return receive.BeginInvoke(buffer, offset, size, callback, state);
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            return ((Func<byte[], int, int, int>)((AsyncResult)asyncResult).AsyncDelegate).EndInvoke(asyncResult);
        }

        public void Close()
        {
            lock (sync)
            {
                if (closed)
                    return;
                if (connected && !broken)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    Enqueue(Fin, new byte[0], 0, 0);
                    while (unacked.Count > 0 && !broken && sw.ElapsedMilliseconds < CloseLinger)
                        Monitor.Wait(sync, 50);
                }
                closed = true;
                udp.Close();
                Monitor.PulseAll(sync);
            }
        }

        #endregion

        private int Send(byte[] buffer, int offset, int size)
        {
            lock (sync)
            {
                CheckNotClosed();
                if (!connected)
                    throw new SocketException((int)SocketError.NotConnected);
                int sent = 0;
                while (sent < size)
                {
                    while (sendNext - sendBase >= Window && !broken && !closed)
                        Monitor.Wait(sync);
                    CheckNotClosed();
                    if (broken)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    int chunk = Math.Min(MaxPayload, size - sent);
                    Enqueue(Data, buffer, offset + sent, chunk);
                    sent += chunk;
                }
                return sent;
            }
        }

        private int Receive(byte[] buffer, int offset, int size)
        {
            lock (sync)
            {
                while (received.Count == 0 && !remoteClosed && !broken && !closed)
                    Monitor.Wait(sync);
                if (received.Count == 0)
                {
                    CheckNotClosed();
                    if (remoteClosed)
                        return 0;
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                byte[] head = received.Peek();
                int n = Math.Min(size, head.Length - headOffset);
                Buffer.BlockCopy(head, headOffset, buffer, offset, n);
                headOffset += n;
                if (headOffset == head.Length)
                {
                    received.Dequeue();
                    headOffset = 0;
                }
                return n;
            }
        }

        /// <summary>
        /// 加入待确认队列并发出 (调用时已持有锁)。
        /// </summary>
        private void Enqueue(byte type, byte[] buffer, int offset, int count)
        {
            byte[] datagram = new byte[HeaderSize + count];
            datagram[0] = type;
            WriteSeq(datagram, sendNext);
            Buffer.BlockCopy(buffer, offset, datagram, HeaderSize, count);
            if (unacked.Count == 0)
            {
                sinceProgress.Reset();
                sinceProgress.Start();
                sinceTransmit.Reset();
                sinceTransmit.Start();
            }
            unacked.AddLast(new Outgoing { Seq = sendNext, Datagram = datagram });
            sendNext++;
            Transmit(datagram);
        }

        private void SendControl(byte type, uint seq)
        {
            byte[] datagram = new byte[HeaderSize];
            datagram[0] = type;
            WriteSeq(datagram, seq);
            Transmit(datagram);
        }

        private void Transmit(byte[] datagram)
        {
            if (peer == null || closed)
                return;
            try
            {
                udp.SendTo(datagram, peer);
            }
            catch (SocketException)
            {
                // 丢包同样处理，由重发补上
            }
        }

        private void WorkerProc()
        {
            byte[] buffer = new byte[HeaderSize + MaxPayload + 64];
            while (true)
            {
                try
                {
                    if (udp.Poll(PollInterval, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int length = udp.ReceiveFrom(buffer, ref from);
                        if (length >= HeaderSize)
                            Handle(buffer, length, (IPEndPoint)from);
                    }
                    CheckRetransmit();
                }
                catch (SocketException)
                {
                    // 例如 ICMP 端口不可达
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (sync)
                {
                    if (closed)
                        return;
                }
            }
        }

        private void Handle(byte[] buffer, int length, IPEndPoint from)
        {
            byte type = buffer[0];
            uint seq = ReadSeq(buffer);
            lock (sync)
            {
                if (type == Syn)
                {
                    if (peer == null && listening && !connected)
                    {
                        peer = from;
                        connected = true;
                        Monitor.PulseAll(sync);
                    }
                    if (from.Equals(peer))
                        SendControl(SynAck, 0);
                    return;
                }
                if (!from.Equals(peer))
                    return;
                switch (type)
                {
                    case SynAck:
                        if (!connected)
                        {
                            connected = true;
                            Monitor.PulseAll(sync);
                        }
                        break;
                    case Data:
                    case Fin:
                        // SYNACK 丢失时，对方的数据同样表明连接已建立
                        connected = true;
                        if (seq == recvNext)
                        {
                            recvNext++;
                            if (type == Data)
                            {
                                byte[] payload = new byte[length - HeaderSize];
                                Buffer.BlockCopy(buffer, HeaderSize, payload, 0, payload.Length);
                                received.Enqueue(payload);
                            }
                            else
                            {
                                remoteClosed = true;
                            }
                            Monitor.PulseAll(sync);
                        }
                        SendControl(Ack, recvNext);
                        break;
                    case Ack:
                        // 累积确认: 序号小于 seq 的包都已收到
                        uint acked = seq - sendBase;
                        if (acked > 0 && acked <= sendNext - sendBase)
                        {
                            while (unacked.Count > 0 && unacked.First.Value.Seq - sendBase < acked)
                                unacked.RemoveFirst();
                            sendBase = seq;
                            sinceProgress.Reset();
                            sinceProgress.Start();
                            sinceTransmit.Reset();
                            sinceTransmit.Start();
                            Monitor.PulseAll(sync);
                        }
                        break;
                }
            }
        }

        private void CheckRetransmit()
        {
            lock (sync)
            {
                if (unacked.Count == 0 || broken || closed)
                    return;
                if (sinceProgress.ElapsedMilliseconds > DeadPeerTimeout)
                {
                    broken = true;
                    Monitor.PulseAll(sync);
                    return;
                }
                if (sinceTransmit.ElapsedMilliseconds > RetransmitTimeout)
                {
                    foreach (Outgoing o in unacked)
                        Transmit(o.Datagram);
                    sinceTransmit.Reset();
                    sinceTransmit.Start();
                }
            }
        }

        private void CheckNotClosed()
        {
            if (closed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        private static void WriteSeq(byte[] datagram, uint seq)
        {
            datagram[1] = (byte)(seq >> 24);
            datagram[2] = (byte)(seq >> 16);
            datagram[3] = (byte)(seq >> 8);
            datagram[4] = (byte)seq;
        }

        private static uint ReadSeq(byte[] datagram)
        {
            return ((uint)datagram[1] << 24) | ((uint)datagram[2] << 16) | ((uint)datagram[3] << 8) | datagram[4];
        }
    }
}
