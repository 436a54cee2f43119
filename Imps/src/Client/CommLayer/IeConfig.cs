using System;
using Microsoft.Win32;

namespace Imps.Client.CommLayer
{
    /// <summary>
    /// Reads the HTTP proxy that Internet Explorer is set to use, from the current user's
    /// Internet Settings in the registry.
    /// </summary>
    static class IeConfig
    {
        private const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// True when a proxy is enabled and names a server. ProxyServer is either "host[:port]" for
        /// all protocols or "http=host:port;https=host:port;...", of which the http entry is taken.
        /// The port is null when the setting names none.
        /// </summary>
        public static bool ReadIeHttpProxySetting(out string server, out int? port)
        {
            server = null;
            port = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InternetSettingsKey))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    object enable = key.GetValue("ProxyEnable");
                    string proxy = key.GetValue("ProxyServer") as string;
                    if (enable == null || Convert.ToInt32(enable) == 0 || string.IsNullOrEmpty(proxy))
                    {
                        return false;
                    }
                    string entry = proxy;
                    if (proxy.IndexOf('=') >= 0)
                    {
                        entry = null;
                        foreach (string item in proxy.Split(';'))
                        {
                            if (item.Trim().StartsWith("http=", StringComparison.OrdinalIgnoreCase))
                            {
                                entry = item.Trim().Substring(5);
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(entry))
                        {
                            return false;
                        }
                    }
                    int p = entry.LastIndexOf(':');
                    int n;
                    if (p > 0 && int.TryParse(entry.Substring(p + 1), out n))
                    {
                        server = entry.Substring(0, p).Trim();
                        port = n;
                    }
                    else
                    {
                        server = entry.Trim();
                    }
                    return server.Length > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
