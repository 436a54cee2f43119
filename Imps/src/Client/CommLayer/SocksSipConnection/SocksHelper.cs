/*
 * Byte-valued enums holding the SOCKS4 and SOCKS5 wire values for version, authentication method,
 * command, address type and replies. A separate set of client-side error codes covers proxy
 * connection failures.
 */
using Imps.Client.CommLayer;

namespace Imps.Client.CommLayer.SocksSipConnection
{
    // Socks 协议版本
    internal enum SocksVer : byte
    {
        Socks4 = 0x04,
        Socks5 = 0x05
    }

    // 认证方法
    internal enum SocksMethod : byte
    {
        NoAuth = 0x00,
        GssApi = 0x01,
        Password = 0x02,
        NoAcceptable = 0xFF
    }

    // 请求操作类型
    internal enum RequirementType : byte
    {
        Connect = 0x01,
        Bind = 0x02,
        UdpAssociate = 0x03
    }

    // 目的地址类型
    internal enum HostNameType : byte
    {
        Ip4 = 0x01,
        Ip6 = 0x04,
        HostName = 0x03
    }

    // Socks4代理返回类型
    internal enum Socks4RequirmentReplyType : byte
    {
        Granted = 0x5A,
        RejectedOrFailed = 0x5B,
        ServerError = 0x5C,
        UserIdError = 0x5D
    }

    // Socks5代理返回类型
    internal enum Socks5RequirmentReplyType : byte
    {
        Succeeded = 0x00,
        ServerFailure = 0x01,
        ConnectionNotAllowed = 0x02,
        NetworkUnreachable = 0x03,
        HostUnreachable = 0x04,
        ConnectionRefused = 0x05,
        TtlExpired = 0x06,
        CommandNotSupported = 0x07,
        AddressTypeNotSupported = 0x08
    }

    // 与代理服务器连接错误的类型
    internal enum SocksConnectionErrorCode
    {
        ServerFailure = 0x00,
        ProxyConnectionError = 0x01,
        NoAuthNotSupported = 0x02,
        PasswordAuthNotSupported = 0x03,
        PasswordError = 0x04,
        ConnectToServerError = 0x05,
        ReplyError = 0x06,

        Timeout = 0x07
    }
}
