/*
 * Runs the SOCKS5 client handshake in three request/reply rounds: method selection, an optional
 * username/password check, then a CONNECT for the target host and port. Each request is a message
 * object sent with the base class's SendSocksMessage, and the returned bytes go to the matching
 * reply class's Parse. Success raises the connected event. Every failure, including socket errors
 * and parse errors, is wrapped as a SocksConnectionException and reported through the failed
 * event, so ConsultToProxy itself does not throw.
 */
#region

using System;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    internal sealed class Socks5 : SocksBase {
        public Socks5(SocksSipConnectionOption option) : base(option) {}

        protected override void ConsultToProxy(string host, int port) {
            try {
                //第一个请求
                //请求支持的验证方式和appsocks server的协商
                SocksMethod[] socks5MethodRequestMethodType;
                QueryMethodSocks5Message request;
                // An empty UserName offers only NoAuth. Otherwise both NoAuth and Password are
                // offered and the proxy chooses between them.
                if (Option.UserName.Length == 0) {
                    socks5MethodRequestMethodType = new[] {SocksMethod.NoAuth};
                    request = new QueryMethodSocks5Message(socks5MethodRequestMethodType);
                }
                else {
                    socks5MethodRequestMethodType = new[] {SocksMethod.NoAuth, SocksMethod.Password};
                    request = new QueryMethodSocks5Message(socks5MethodRequestMethodType);
                }

                byte[] receiveBuffer = SendSocksMessage(request);
                // receive and parse response
                ReplyQueryMethodSocks5Message response = ReplyQueryMethodSocks5Message.Parse(receiveBuffer);
                //第一个响应

                if (response.Method == SocksMethod.Password) {
                    //第二个请求
                    //请求客户端认证
                    string username = Option.UserName;
                    string password = Option.Password;
                    var passwordRequest = new PasswordMethodSocks5Message(username, password);
                    byte[] receiceBuffer2 = SendSocksMessage(passwordRequest);
                    //第二个响应
                    ReplyPasswordMethodSocks5Message passwordResponse = ReplyPasswordMethodSocks5Message.Parse(receiceBuffer2);
                    // A non-zero status byte from the proxy means the credentials were rejected.
                    if (!passwordResponse.IsSuccessed) {
                        throw new SocksConnectionException("用户名不存在或密码错误", SocksConnectionErrorCode.PasswordError);
                    }
                }
                else {
                    //根据指定的方法分别处理连接请求
                    if (response.Method != SocksMethod.NoAuth) {
                        // Any method other than Password or NoAuth cannot be handled, so the
                        // handshake stops here.
                        throw new SocksConnectionException("代理服务器不支持用户名/密码验证方式",
                                                           SocksConnectionErrorCode.PasswordAuthNotSupported);
                    }
                }

                // The CONNECT is sent only after authentication has passed. The host string
                // decides the address type written (see RequirmentSocks5Message.DstAddr).
                var reqRequestObj = new ConnectToServerSocks5Message(host, port);
                byte[] receiceBuffer4 = SendSocksMessage(reqRequestObj);
                ReplyRequirmentSocks5Message reqResponseObj = ReplyRequirmentSocks5Message.Parse(receiceBuffer4);
                if (!reqResponseObj.IsSuccessed) {
                    throw new SocksConnectionException("代理服务器与最终服务器的连接失败", SocksConnectionErrorCode.ServerFailure);
                }

                RaiseConnectedEvent();
            }
            catch (System.Net.Sockets.SocketException ex) {
                // Socket errors raised during any round are reported as ServerFailure.
                RaiseFailedEvent(new SocksConnectionException("在协商过程中出现错误", ex, SocksConnectionErrorCode.ServerFailure));
            }
            catch (SocksConnectionException ex) {
                // Already-wrapped protocol errors, including those from the Parse methods, are
                // forwarded unchanged. This catch must stay ahead of the general Exception catch.
                RaiseFailedEvent(ex);
            }
            catch (Exception ex) {
                //协商过程中,属于SOCKS服务器本身的可捕获异常
                RaiseFailedEvent(new SocksConnectionException("与代理服务器的协商过程失败", ex, SocksConnectionErrorCode.ServerFailure));
            }
        }

        /// <summary>
        /// Returns a localized display name from the string table rather than any connection
        /// details.
        /// </summary>
        public override string ToString() {
            return Imps.Client.Resource.StringTable.ClientCommLayerString.Socks5Proxy;
        }
    }
}
