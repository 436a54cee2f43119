/*
 * SOCKS4 connection that negotiates with the proxy by sending one connect request for the target
 * host and port and reading the reply. A granted reply raises the connected event. Any failure,
 * including a refused reply, an invalid reply or a socket error, is reported through the failed
 * event instead of being thrown.
 */
using System;
using System.Net.Sockets;

using Res=Imps.Client.Resource.StringTable;

namespace Imps.Client.CommLayer.SocksSipConnection
{
    /// <summary>
    /// 表示 Socks 4 代理连接的类
    /// </summary>
    sealed class Socks4 : SocksBase
    {
        public Socks4(SocksSipConnectionOption option):base(option)
        {
        }

        protected override void ConsultToProxy(string host, int port)
        {
            try
            {
                ConnectToServerSocks4Message socksInitMessage = new ConnectToServerSocks4Message(host, port);
                byte[] recvBuffer = SendSocksMessage(socksInitMessage);

                ReplyRequirmentSocks4Message replyMessage = ReplyRequirmentSocks4Message.Parse(recvBuffer);
                if (!replyMessage.Succeeded)
                {
                    throw new SocksConnectionException("代理服务器与最终服务器的连接失败", SocksConnectionErrorCode.ServerFailure);
                }

                this.RaiseConnectedEvent();
            }
            catch (SocketException socketEx)
            {
                this.RaiseFailedEvent(new SocksConnectionException("在协商过程中出现错误", socketEx, SocksConnectionErrorCode.ServerFailure));
            }
            catch (SocksConnectionException ex)
            {
                // This exception already carries its own error code, such as ReplyError from Parse
                // or ServerFailure for a refusal, so it is passed on unchanged.
                this.RaiseFailedEvent(ex);
            }
            catch (Exception ex)
            {
                this.RaiseFailedEvent(new SocksConnectionException("与代理服务器的协商过程失败", ex, SocksConnectionErrorCode.ServerFailure));
            }
        }

        public override string ToString()
        {
            return Res.ClientCommLayerString.Socks4Proxy;
        }
    }
}
