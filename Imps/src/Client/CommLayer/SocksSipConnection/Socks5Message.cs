/*
 * Builds and reads the SOCKS5 wire messages. Request classes write their byte layout in ToBinary,
 * and reply classes rebuild themselves from received bytes through a static Parse. Every Parse
 * wraps any failure, including a short buffer, in a SocksConnectionException with ReplyError, so
 * callers handle a single exception type. The version byte comes from Ver, which the Socks5Message
 * constructor sets to Socks5. The CONNECT, BIND and UDP ASSOCIATE requests share one layout and
 * differ only in the command byte.
 */
#region

using System;
using System.Text;
using System.IO;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    internal abstract class Socks5Message : SocksMessage {
        public Socks5Message() : base(SocksVer.Socks5) {}
    }

    /// <summary>
    /// Method-selection request listing the authentication methods the client accepts. The default
    /// list offers NoAuth and Password.
    /// </summary>
    internal sealed class QueryMethodSocks5Message : Socks5Message {
        //MethodSelectionMessage---请求身份验证方法
        private SocksMethod[] _methods = new[] {SocksMethod.NoAuth, SocksMethod.Password};

        public QueryMethodSocks5Message() {}

        /// <summary>
        /// A null array throws, but an empty array is accepted and is sent with a method count of
        /// zero.
        /// </summary>
        public QueryMethodSocks5Message(params SocksMethod[] methods) {
            if (methods == null) {
                throw new ArgumentNullException("methods");
            }

            Methods = methods;
        }

        public SocksMethod[] Methods {
            get { return _methods; }
            set { _methods = value; }
        }

        /// <summary>
        /// Layout is version, method count, then one byte per method. Offering NoAuth and Password
        /// gives 4 bytes: version, 2, then the two method codes. The checked cast throws
        /// OverflowException if more than 255 methods are listed.
        /// </summary>
        public override byte[] ToBinary() {
            var messageStream = new MemoryStream();
            messageStream.WriteByte((byte) Ver);
            messageStream.WriteByte(checked((byte) Methods.Length));
            foreach (SocksMethod method in Methods) {
                messageStream.WriteByte((byte) method);
            }

            return messageStream.ToArray();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.AppendFormat("VER : {0}\n", Ver);
            sb.Append("METHODS : ");
            foreach (SocksMethod method in Methods) {
                sb.AppendFormat("{0},", method);
            }
            // Trims only the trailing comma left by the loop, giving for example "METHODS :
            // NoAuth,Password".
            return sb.ToString().TrimEnd(new[] {','});
        }
    }

    /// <summary>
    /// The proxy's reply naming the chosen method. Parse always passes a null AuthKey, so
    /// IsNeedAuthKey is false for every parsed reply.
    /// </summary>
    internal sealed class ReplyQueryMethodSocks5Message : Socks5Message {
        private byte[] _authKey;
        private SocksMethod _method;

        private ReplyQueryMethodSocks5Message(SocksMethod method, byte[] authKey) {
            Method = method;
            AuthKey = authKey;
        }

        public SocksMethod Method {
            get { return _method; }
            private set { _method = value; }
        }

        public byte[] AuthKey {
            get { return _authKey; }
            private set { _authKey = value; }
        }

        public bool IsNeedAuthKey {
            get { return AuthKey != null; }
        }

        public override byte[] ToBinary() {
            return new byte[2] {(byte) Ver, (byte) Method};
        }

        /// <summary>
        /// Only bytes 0 and 1 are read, so any extra bytes are ignored. A buffer shorter than 2
        /// bytes throws IndexOutOfRangeException, which is wrapped like every other error.
        /// </summary>
        public static ReplyQueryMethodSocks5Message Parse(byte[] buffer) {
            try {
                if (buffer == null) {
                    throw new ArgumentException("MethodSelectionReplySocksMessage.Parse()的参数buffer无效！");
                }

                if (buffer[0] != (byte) SocksVer.Socks5) {
                    throw new ArgumentException("协议版本不符");
                }

                // The method byte is cast without range checking. A value outside the enum still
                // produces a reply, and Socks5.ConsultToProxy then rejects it as unsupported.
                var method = (SocksMethod) buffer[1];
                byte[] authKey = null;
                return new ReplyQueryMethodSocks5Message(method, authKey);
            }
            catch (Exception ex) {
                throw new SocksConnectionException("代理服务器对验证方法查询的应答无效", ex, SocksConnectionErrorCode.ReplyError);
            }
        }

        public override string ToString() {
            return "VER : " + Ver + "METHOD : " + Method;
        }
    }

    /// <summary>
    /// Username/password sub-negotiation request, sent only when the proxy selects the Password
    /// method.
    /// </summary>
    internal sealed class PasswordMethodSocks5Message : Socks5Message {
        //UsernamePasswordRequest---客户端认证
        private string _password = string.Empty;
        private string _userName = string.Empty;

        public PasswordMethodSocks5Message() {}

        public PasswordMethodSocks5Message(string username, string password) {
            UserName = username;
            Password = password;
        }

        public string UserName {
            get { return _userName; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("UserName");
                }

                _userName = value;
            }
        }

        public string Password {
            get { return _password; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Password");
                }

                _password = value;
            }
        }

        /// <summary>
        /// Layout is sub-negotiation version 0x01, username length, username bytes, password
        /// length, password bytes. For user "bob" the first bytes are 0x01, 3, 'b', 'o', 'b'.
        /// Lengths count UTF-8 bytes rather than characters. The checked casts throw
        /// OverflowException when either value exceeds 255 bytes.
        /// </summary>
        public override byte[] ToBinary() {
            var messageStream = new MemoryStream();
            messageStream.WriteByte(0x01);
            byte[] buffer = Encoding.UTF8.GetBytes(UserName);
            messageStream.WriteByte(checked((byte) buffer.Length));
            messageStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.UTF8.GetBytes(Password);
            messageStream.WriteByte(checked((byte) buffer.Length));
            messageStream.Write(buffer, 0, buffer.Length);

            return messageStream.ToArray();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.AppendFormat("VER{0}\n", Ver);
            sb.AppendFormat("METHOD : PasswordAuthType({0})\n", SocksMethod.Password);
            sb.AppendFormat("USERNAME : {0}\n", UserName);
            sb.AppendFormat("PASSWORD : {0}", Password);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Reply to the username/password request, holding a single status byte.
    /// </summary>
    internal sealed class ReplyPasswordMethodSocks5Message : Socks5Message {
        private byte _status;

        private ReplyPasswordMethodSocks5Message(byte status) {
            Status = status;
        }

        public byte Status {
            get { return _status; }
            private set { _status = value; }
        }

        public bool IsSuccessed {
            // Only status 0x00 counts as success; any other value is treated as a rejection.
            get { return Status == 0x00; /*success*/ }
        }

        public override byte[] ToBinary() {
            return new byte[2] {0x01, Status};
        }

        public override string ToString() {
            return "VER : " + Ver + "\n" + "STATUS : " + Status;
        }

        public static ReplyPasswordMethodSocks5Message Parse(byte[] buffer) {
            try {
                // The reply must be exactly 2 bytes and start with the sub-negotiation version
                // 0x01. Anything else is reported as an invalid reply.
                if (buffer == null || buffer.Length != 2 || buffer[0] != 0x01) {
                    throw new ArgumentException("ReplyPasswordMethodSocks5Message.Parse()的参数buffer无效！");
                }

                byte status = buffer[1];
                return new ReplyPasswordMethodSocks5Message(status);
            }
            catch (Exception ex) {
                throw new SocksConnectionException("代理服务器对用户名/密码方式验证的应答无效", ex, SocksConnectionErrorCode.ReplyError);
            }
        }
    }

    /// <summary>
    /// Shared request layout for CONNECT, BIND and UDP ASSOCIATE. The address type is derived from
    /// DstAddr whenever it is set, so Atyp has no setter.
    /// </summary>
    internal abstract class RequirmentSocks5Message : Socks5Message {
        private int _dstPort;
        private string _dstAddr = "0.0.0.0";

        private HostNameType _atyp = HostNameType.Ip4;

        private RequirementType _cmd = RequirementType.Connect;

        public RequirmentSocks5Message() {}

        public RequirmentSocks5Message(RequirementType requirementType, string dstAddr, int dstPort) {
            Cmd = requirementType;
            DstAddr = dstAddr;
            DstPort = dstPort;
        }

        public RequirementType Cmd {
            get { return _cmd; }
            set { _cmd = value; }
        }

        public string DstAddr {
            get { return _dstAddr; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("DstAddr");
                }

                int len = value.Split('.').Length;
                bool numeric = IsNumericAddress(value);
                if (len == 4 && numeric) {
                    _atyp = HostNameType.Ip4;
                }
                else if (len == 16 && numeric) {
                    _atyp = HostNameType.Ip6;
                }
                else if (!numeric || len <= 2) {
                    _atyp = HostNameType.HostName;
                }
                else {
                    throw new ArgumentException("指定的服务器无效");
                }

                _dstAddr = value;
            }
        }

        private static bool IsNumericAddress(string value) {
            foreach (string segment in value.Split('.')) {
                byte b;
                if (!byte.TryParse(segment, out b)) {
                    return false;
                }
            }
            return true;
        }

        public HostNameType Atyp {
            get { return _atyp; }
        }

        public int DstPort {
            get { return _dstPort; }
            set { _dstPort = value; }
        }

        /// <summary>
        /// Layout is version, command, reserved 0x00, address type, address, then the port as two
        /// bytes.
        /// </summary>
        public override byte[] ToBinary() {
            var messageStream = new MemoryStream();
            messageStream.WriteByte((byte) Ver);
            messageStream.WriteByte((byte) Cmd);
            messageStream.WriteByte(0x00); //RSV字段
            messageStream.WriteByte((byte) Atyp);
            if (Atyp == HostNameType.HostName) {
                messageStream.WriteByte(checked((byte) DstAddr.Length));
                byte[] buffer = Encoding.UTF8.GetBytes(DstAddr);
                messageStream.Write(buffer, 0, buffer.Length);
            }
            else {
                try {
                    foreach (string segment in DstAddr.Split('.')) {
                        messageStream.WriteByte(byte.Parse(segment));
                    }
                }
                catch (Exception ex) {
                    throw new ArgumentException("所指定的目标服务器无效！", ex);
                }
            }

            // Port is written big-endian: 8080 (0x1F90) writes 0x1F then 0x90. Bits above 16 are
            // dropped.
            messageStream.WriteByte((byte) (DstPort >> 8));
            messageStream.WriteByte((byte) DstPort);

            return messageStream.ToArray();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.AppendFormat("VER : {0}\n", Ver);
            sb.AppendFormat("CMD : {0}\n", Cmd);
            sb.AppendFormat("RSV : {0}\n", 0x00);
            sb.AppendFormat("ATYP : {0}\n", Atyp);
            sb.AppendFormat("BND.ADDR : {0}\n", DstAddr);
            sb.AppendFormat("BND.PORT : {0}", DstPort);
            return sb.ToString();
        }
    }

    /// <summary>
    /// CONNECT request, the one used by the SOCKS5 handshake to reach the final server.
    /// </summary>
    internal sealed class ConnectToServerSocks5Message : RequirmentSocks5Message {
        public ConnectToServerSocks5Message() {}

        public ConnectToServerSocks5Message(string serverHost, int serverPort)
            : base(RequirementType.Connect, serverHost, serverPort) {}
    }

    /// <summary>
    /// BIND request; it differs from CONNECT only in the command byte.
    /// </summary>
    internal sealed class BindToServerSocks5Message : RequirmentSocks5Message {
        public BindToServerSocks5Message() {}

        public BindToServerSocks5Message(string serverHost, int serverPort)
            : base(RequirementType.Bind, serverHost, serverPort) {}
    }

    /// <summary>
    /// UDP ASSOCIATE request; it uses the same layout with a different command byte.
    /// </summary>
    internal sealed class UdpAssociateSocks5Message : RequirmentSocks5Message {
        public UdpAssociateSocks5Message() {}
        public UdpAssociateSocks5Message(string dstAddr, int dstPort) : base(RequirementType.UdpAssociate, dstAddr, dstPort) {}
    }

    /// <summary>
    /// The proxy's reply to a CONNECT, BIND or UDP ASSOCIATE request, carrying a reply code and the
    /// bound address and port.
    /// </summary>
    internal sealed class ReplyRequirmentSocks5Message : Socks5Message {
        private int _bndPort;
        private string _bndHost = "0.0.0.0";

        private HostNameType _atyp = HostNameType.Ip4;

        private Socks5RequirmentReplyType _rep;

        private ReplyRequirmentSocks5Message(Socks5RequirmentReplyType rep, string bndHost, int bndPort) {
            Rep = rep;
            BndHost = bndHost;
            BndPort = bndPort;
        }

        public Socks5RequirmentReplyType Rep {
            get { return _rep; }
            set { _rep = value; }
        }

        public string BndHost {
            get { return _bndHost; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("ServerHost");
                }

                // Unlike DstAddr, this setter classifies by segment count alone. Four segments
                // mean Ip4 and sixteen mean Ip6; a dotted name with 3 or 5 to 15 segments throws.
                int len = value.Split('.').Length;
                if (len == 4) {
                    _atyp = HostNameType.Ip4;
                }
                else if (len == 16) {
                    _atyp = HostNameType.Ip6;
                }
                else if (len <= 2) {
                    _atyp = HostNameType.HostName;
                }
                else {
                    throw new ArgumentException("指定的服务器无效");
                }

                _bndHost = value;
            }
        }

        public HostNameType Atyp {
            get { return _atyp; }
        }

        public int BndPort {
            get { return _bndPort; }
            set { _bndPort = value; }
        }

        /// <summary>
        /// Only the Succeeded reply code counts as success; Socks5 treats anything else as a failed
        /// connection to the final server.
        /// </summary>
        public bool IsSuccessed {
            get { return Rep == Socks5RequirmentReplyType.Succeeded; }
        }

        public override byte[] ToBinary() {
            var messageStream = new MemoryStream();
            messageStream.WriteByte((byte) Ver);
            messageStream.WriteByte((byte) Rep);
            messageStream.WriteByte(0x00); //RSV字段
            messageStream.WriteByte((byte) Atyp);
            if (Atyp == HostNameType.HostName) {
                messageStream.WriteByte(checked((byte) BndHost.Length));
                byte[] buffer = Encoding.UTF8.GetBytes(BndHost);
                messageStream.Write(buffer, 0, buffer.Length);
            }
            else {
                try {
                    foreach (string segment in BndHost.Split('.')) {
                        messageStream.WriteByte(byte.Parse(segment));
                    }
                }
                catch (Exception ex) {
                    throw new ArgumentException("所指定的主机名无效！", ex);
                }
            }

            messageStream.WriteByte((byte) (BndPort >> 8));
            messageStream.WriteByte((byte) BndPort);

            return messageStream.ToArray();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            sb.AppendFormat("VER : {0}\n", Ver);
            sb.AppendFormat("REP : {0}\n", Rep);
            sb.AppendFormat("RSV : {0}\n", 0x00);
            sb.AppendFormat("BND.HOST : {0}\n", BndHost);
            sb.AppendFormat("BND.PORT : {0}", BndPort);
            return sb.ToString();
        }

        /// <summary>
        /// Reads version, reply code, reserved byte, address type, address and a big-endian port.
        /// The first byte must be the Socks5 version.
        /// </summary>
        public static ReplyRequirmentSocks5Message Parse(byte[] messageBuffer) {
            try {
                if (messageBuffer == null) {
                    throw new ArgumentNullException("messageBuffer");
                }

                if (messageBuffer[0] != (byte) SocksVer.Socks5) {
                    throw new ArgumentException("当前Socks代理未支持Socks5");
                }

                // The inner catch turns read errors into ArgumentException, and the outer catch
                // wraps everything in a SocksConnectionException with ReplyError.
                try {
                    var stream = new MemoryStream(messageBuffer);
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.ReadByte();
                    //VER
                    var rep = (Socks5RequirmentReplyType) (byte) stream.ReadByte();
                    //rep code
                    stream.ReadByte();
                    //RSV为保留字
                    var atyp = (HostNameType) (byte) stream.ReadByte();
                    string bndhost;
                    if (atyp == HostNameType.HostName) {
                        int hostLen = stream.ReadByte();
                        var byteHost = new byte[hostLen];
                        stream.Read(byteHost, 0, byteHost.Length);
                        bndhost = Encoding.UTF8.GetString(byteHost);
                    }
                    else {
                        int ipLenInByte = (atyp == HostNameType.Ip4) ? 4 : 16;
                        var ipaddr = new StringBuilder();
                        for (int i = 0; i < ipLenInByte; i++) {
                            if (i > 0) {
                                ipaddr.Append('.');
                            }
                            ipaddr.Append(stream.ReadByte());
                        }
                        bndhost = ipaddr.ToString();
                    }
                    // The high byte is read first: bytes 0x1F, 0x90 give port 8080.
                    int bndport = (stream.ReadByte() << 8) | stream.ReadByte();

                    // The constructor runs the BndHost setter, so a host name with an unsupported
                    // dot count throws here and is wrapped by the surrounding catches.
                    return new ReplyRequirmentSocks5Message(rep, bndhost, bndport);
                }
                catch (Exception ex) {
                    throw new ArgumentException("转换过程中出现错误", ex);
                }
            }
            catch (Exception ex) {
                throw new SocksConnectionException("代理服务器对连接请求的应答无效", ex, SocksConnectionErrorCode.ReplyError);
            }
        }
    }
}
