/*
 * Internal HTTP and SOCKS proxy kinds, 1 and 5; default 0 matches neither.
 */
namespace Imps.Client.Core
{
    internal enum ProxyType
    {
        HttpProxy = 1,
        SocksProxy = 5
    }
}
