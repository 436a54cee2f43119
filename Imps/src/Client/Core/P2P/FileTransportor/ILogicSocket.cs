using System;
using System.Net;
using System.Net.Sockets;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 文件传输所用的一条逻辑连接，与 System.Net.Sockets.Socket 同样的用法，
    /// 底层为TCP或可靠UDP。
    /// </summary>
    public interface ILogicSocket
    {
        bool Connected { get; }
        IPEndPoint LocalEndPoint { get; }

        void Listen(int backlog);
        /// <summary>
        /// 等待对方连入，返回承载该连接的逻辑 socket。
        /// </summary>
        ILogicSocket Accept();
        void Connect(IPEndPoint remoteEP);
        bool Poll(int microSeconds, SelectMode mode);

        int Send(byte[] buffer);
        int Send(byte[] buffer, int size, SocketFlags socketFlags);
        int Receive(byte[] buffer, int size, SocketFlags socketFlags);

        IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
        int EndSend(IAsyncResult asyncResult);
        IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
        int EndReceive(IAsyncResult asyncResult);

        void Close();
    }
}
