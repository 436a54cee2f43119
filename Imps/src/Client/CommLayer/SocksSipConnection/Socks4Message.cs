/*
 * Defines the SOCKS4 messages. An abstract base fixes the version to Socks4. A request type holds
 * the command, target address, port and user id and serializes them into the wire format, and a
 * connect request presets the command to Connect. ToBinary resolves the target address through DNS
 * and accepts only an IPv4 result. Any failure while serializing is thrown as a
 * SipConnectionException.
 */
using System;
using System.Text;
using System.IO;

namespace Imps.Client.CommLayer.SocksSipConnection
{
    /// <summary>
    /// socks4协议的数据
    /// </summary>
    abstract class Socks4Message: SocksMessage
    {
        public Socks4Message() : base(SocksVer.Socks4) { }
    }

    /// <summary>
    /// 描述 socks 4 初始化请求的数据
    /// </summary>
    abstract class RequirmentSocks4Message : Socks4Message
    {
        int _dstPort;
        string _dstAddr = "0.0.0.0";
        /// <summary>
        /// Starts empty, and the setter refuses null, so an empty user id produces just the
        /// terminating zero byte.
        /// </summary>
        string _userId = string.Empty;
        RequirementType _cmd;

        /// <summary>
        /// 初始化socks4请求数据的新实例。
        /// </summary>
        /// <param name="cmd">请求的模式</param>
        /// <param name="dstAddr">目标地址为一域名或点分十进制IP地址</param>
        /// <param name="dstPort">目标端口</param>
        public RequirmentSocks4Message(RequirementType cmd, string dstAddr, int dstPort)
        {
            this.Cmd = cmd;
            this.DstAddr = dstAddr;
            this.DstPort = dstPort;
        }

        /// <summary>
        /// 获取和设置目标地址,为一域名或点分十进制IP地址
        /// </summary>
        public string DstAddr
        {
            get
            {
                return this._dstAddr;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("DstAddr");
                }
                this._dstAddr = value;
            }
        }


        /// <summary>
        /// 获取和设置目标端口
        /// </summary>
        public int DstPort
        {
            get
            {
                return this._dstPort;
            }
            set
            {
                // Not checked here; ToBinary writes only the low 16 bits.
                this._dstPort = value;
            }
        }


        /// <summary>
        /// 获取和设置接入用户Id
        /// </summary>
        public string UserId
        {
            get
            {
                return this._userId;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("UserId");
                }
                this._userId = value;
            }
        }


        /// <summary>
        /// 获取和设置请求模式
        /// </summary>
        public RequirementType Cmd
        {
            get
            {
                return this._cmd;
            }
            set
            {
                this._cmd = value;
            }
        }


        /// <summary>
        /// 序列化socks init request到byte数组
        /// </summary>
        public override byte[] ToBinary()
        {
            try
            {
                // Layout: a version byte, a command byte, the port as two big-endian bytes, four
                // IPv4 address bytes, the user id bytes, then a zero byte. For port 8080 the port
                // bytes are 0x1F and 0x90.
                using (MemoryStream stream = new MemoryStream())
                {
                    //写入VER
                    stream.WriteByte((byte)this.Ver);
                    //写入CMD
                    stream.WriteByte((byte)this.Cmd);
                    //写入目标端口
                    stream.WriteByte((byte)(this.DstPort >> 8));
                    stream.WriteByte((byte)(this.DstPort));
                    //写入目标地址
                    System.Net.IPAddress[] addrs = System.Net.Dns.GetHostEntry(DstAddr).AddressList;
                    // Prefers an IPv4 entry from the DNS result. If there is none, the first
                    // address is used, and an IPv6 address then fails the length check below.
                    System.Net.IPAddress addr = Array.Find(addrs, delegate(System.Net.IPAddress a) { return a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork; });
                    // An empty address list makes addrs[0] throw, which the catch below turns into
                    // a SipConnectionException.
                    byte[] ipAdd = (addr ?? addrs[0]).GetAddressBytes();
                    if (ipAdd.Length != 4)
                    {
                        throw new NotSupportedException("Socks4仅支持IP4方式登录");
                    }
                    stream.Write(ipAdd, 0, ipAdd.Length);
                    //写入用户名
                    byte[] user = System.Text.Encoding.UTF8.GetBytes(this.UserId);
                    stream.Write(user, 0, user.Length);
                    // The zero byte terminates the user id field.
                    stream.WriteByte((byte)0);

                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new SipConnectionException("产生序列化错误", ex);
            }
        }

        /// <summary>
        /// Lists the version, command, address and port on separate lines; the user id is not
        /// included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.AppendFormat("VER : {0}\n", Ver);
            buf.AppendFormat("CMD : {0}\n", Cmd);
            buf.AppendFormat("DST.ADDR : {0}\n", DstAddr);
            buf.AppendFormat("DST.PORT : {0}", DstPort);
            return buf.ToString();
        }
    }

    /// <summary>
    /// 描述 socks 4 连接请求的数据
    /// </summary>
    sealed class ConnectToServerSocks4Message : RequirmentSocks4Message
    {
        /// <summary>
        /// 初始化socks4 连接请求数据的新实例。
        /// </summary>
        /// <param name="dstAddr">目标地址为一域名或点分十进制IP地址</param>
        /// <param name="dstPort">目标端口</param>
        public ConnectToServerSocks4Message(string dstAddr, int dstPort)
            : base(RequirementType.Connect, dstAddr, dstPort) { }
    }
}
