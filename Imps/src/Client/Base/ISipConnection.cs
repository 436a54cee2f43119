/*
 * The contract for a disposable SIP connection: connect, reconnect, close, send messages and hand
 * out call ids, with incoming requests, failures and state changes reported through events.
 */
using System;
using Imps.Client.Base.Comm;
using Imps.Client.CommLayer;
using Imps.Client.CommLayer.SocksSipConnection;
using Imps.Common;


using System.Net;
using System.Net.Sockets;

namespace Imps.Client.Base
{
    public interface ISipConnection : IDisposable
    {
        object Context { get; }
        long CurrentAdapterSpeed { get; }
        IPEndPoint LocalEndPoint { get; }
        IPEndPoint RemoteEndPoint { get; }
        ConnectionState State { get; }
        /// <summary>
        /// Takes no host or port, unlike Connect, so it depends on whatever endpoint the
        /// implementation has kept.
        /// </summary>
        void ReConnect ();
        void Connect(String host, int port);
        void Close();
        void Send(SipMessageBase msg);

        long NextCallId();

        //直接从对方收到SIP报文时引发
        event EventHandler<SipRequestReceivedEventArgs> RequestReceived;

        //报文发送失败时引发
        event EventHandler<SendFailedEventArgs> SendFailed;

        //建立连接失败时触发
        event EventHandler<FailedEventArgs> ConnectFailed;

        //连接状态变化时触发
        event EventHandler<StateChangedEventArgs> StateChanged;
    }

}
