/*
 * Reports the host and port of the HTTP proxy in use. An explicit WebProxy gives its Address, and
 * any other IWebProxy falls back to the Internet Explorer proxy setting read by IeConfig.
 */
using System.Net;

using Imps.Client.CommLayer.Common;
using Imps.Utils;

namespace Imps.Client.CommLayer
{
    static class CommHelper
    {
        public static string GetProxyHost(IWebProxy webProxy)
        {
            // No proxy gives an empty host, which pairs with the default port 80 from
            // GetProxyPort.
            if (webProxy == null)
                return string.Empty;

            if (webProxy is WebProxy)
            {
                return ((WebProxy)webProxy).Address.Host;
            }
            else
            {
                string server;
                int? port;
                if (IeConfig.ReadIeHttpProxySetting(out server, out port))
                    return server;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Works the same way as GetProxyHost, and returns port 80 whenever no proxy setting can be
        /// found.
        /// </summary>
        public static int GetProxyPort(IWebProxy webProxy)
        {
            if (webProxy == null)
                return 80;

            if (webProxy is WebProxy)
            {
                return ((WebProxy)webProxy).Address.Port;
            }
            else
            {
                string server;
                int? port;
                if (IeConfig.ReadIeHttpProxySetting(out server, out port))
                    return port.Value;
                else
                    return 80;
            }
        }
    }
}
