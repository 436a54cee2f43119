using System;
using System.Net;
using System.Net.Sockets;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 以TCP socket 为底层的逻辑连接。
    /// </summary>
    internal class TcpLogicSocket : ILogicSocket
    {
        private readonly Socket socket;

        public TcpLogicSocket(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");
            this.socket = socket;
        }

        public bool Connected
        {
            get { return socket.Connected; }
        }

        public IPEndPoint LocalEndPoint
        {
            get { return (IPEndPoint)socket.LocalEndPoint; }
        }

        public void Listen(int backlog)
        {
            socket.Listen(backlog);
        }

        public ILogicSocket Accept()
        {
            return new TcpLogicSocket(socket.Accept());
        }

        public void Connect(IPEndPoint remoteEP)
        {
            socket.Connect(remoteEP);
        }

        public bool Poll(int microSeconds, SelectMode mode)
        {
            return socket.Poll(microSeconds, mode);
        }

        public int Send(byte[] buffer)
        {
            return socket.Send(buffer);
        }

        public int Send(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return socket.Send(buffer, size, socketFlags);
        }

        public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        {
            return socket.Receive(buffer, size, socketFlags);
        }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            return socket.BeginSend(buffer, offset, size, socketFlags, callback, state);
        }

        public int EndSend(IAsyncResult asyncResult)
        {
            return socket.EndSend(asyncResult);
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            return socket.BeginReceive(buffer, offset, size, socketFlags, callback, state);
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            return socket.EndReceive(asyncResult);
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
