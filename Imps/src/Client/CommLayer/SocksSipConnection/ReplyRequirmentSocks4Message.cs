/*
 * Represents a SOCKS4 proxy's reply to a connect request, filled in by Parse from raw bytes. Parse
 * checks the leading zero byte and reads the reply code. For a granted reply it also decodes the
 * two-byte port and four-byte IPv4 address that follow. Every parsing error surfaces as a
 * SocksConnectionException with the ReplyError code.
 */
using System;
using System.IO;

namespace Imps.Client.CommLayer.SocksSipConnection
{
    /// <summary>
    /// 描述 socks 4 应答请求的数据
    /// </summary>
    sealed class ReplyRequirmentSocks4Message : Socks4Message
    {
        /// <summary>
        /// 初始化应答请求数据的新实例。
        /// </summary>
        /// <param name="rep">回复码</param>
        /// <param name="dstHost">目的主机</param>
        /// <param name="dstPort">目的端口</param>
        public ReplyRequirmentSocks4Message(Socks4RequirmentReplyType rep, string dstHost, int dstPort)
        {
            this.Rep = rep;
            this.DstHost = dstHost;
            this.DstPort = dstPort;
        }

        Socks4RequirmentReplyType _rep;
        /// <summary>
        /// 获取请求应答类型
        /// </summary>
        public Socks4RequirmentReplyType Rep
        {
            get { return this._rep; }
            private set { this._rep = value; }
        }

        /// <summary>
        /// 获取一个值,该值表示Socks代理服务器是否允许连接
        /// </summary>
        public bool Succeeded
        {
            get
            {
                return this.Rep == Socks4RequirmentReplyType.Granted;
            }
        }

        string _dstHost;
        /// <summary>
        /// 获取 Socks4 代理服务器业务外网IP
        /// </summary>
        public string DstHost
        {
            get { return this._dstHost; }
            private set { this._dstHost = value; }
        }

        int _dstPort;
        /// <summary>
        /// 获取 Socks4 代理服务器业务外网端口
        /// </summary>
        public int DstPort
        {
            get { return this._dstPort; }
            private set { this._dstPort = value; }
        }

        /// <summary>
        /// Yields null rather than a byte encoding; this type is only filled in by parsing.
        /// </summary>
        public override byte[] ToBinary()
        {
            return null;
        }

        public static ReplyRequirmentSocks4Message Parse(byte[] messageBuffer)
        {
            try
            {
                if (messageBuffer == null)
                {
                    throw new ArgumentException("messageBuffer");
                }

                // The first byte of a SOCKS4 reply must be zero; anything else is rejected before
                // any field is read.
                if (messageBuffer[0] != 0)
                {
                    throw new System.ArgumentException("messageBuffer");
                }
                try
                {
                    using (System.IO.MemoryStream ms = new MemoryStream(messageBuffer))
                    {
                        ms.Seek(1, SeekOrigin.Begin);
                        Socks4RequirmentReplyType rep = (Socks4RequirmentReplyType)ms.ReadByte();
                        string host = "";
                        int port = 0;
                        // For any code other than Granted, the host stays empty and the port stays
                        // 0.
                        if (rep == Socks4RequirmentReplyType.Granted)
                        {
                            // The port is big-endian: bytes 0x1F then 0x90 give (0x1F << 8) | 0x90
                            // = 8080.
                            port |= ms.ReadByte() << 8;
                            port |= ms.ReadByte();
                            for (int i = 0; i < 4; i++)
                            {
                                if (host != "")
                                {
                                    host += ".";
                                }
                                host += ms.ReadByte().ToString();
                            }
                        }
                        return new ReplyRequirmentSocks4Message(rep, host, port);
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("转换过程中出现错误", ex);
                }
            }
            catch (Exception ex)
            {
                // Both the explicit checks and the inner wrapper end up here. Callers therefore
                // see one exception type with the ReplyError code, with the original error as the
                // inner exception.
                throw new SocksConnectionException("代理服务器对连接请求的应答无效", ex, SocksConnectionErrorCode.ReplyError);
            }
        }
    }
}
