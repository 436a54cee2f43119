using System;

namespace Imps.Client.Utils
{
    /// <summary>
    /// Facts about the environment the client runs in.
    /// </summary>
    public static class EnvHelper
    {
        private static volatile bool _dynamicGifCtlRegistered;

        /// <summary>
        /// Whether the host has registered a control that shows animated GIFs in conversations;
        /// false until the host says so.
        /// </summary>
        public static bool DynamicGifCtlRegistered
        {
            get { return _dynamicGifCtlRegistered; }
            set { _dynamicGifCtlRegistered = value; }
        }

        /// <summary>
        /// The operating system, as sent to the servers (e.g. "Microsoft Windows NT 6.1.7601
        /// Service Pack 1").
        /// </summary>
        public static string GetOsString()
        {
            return Environment.OSVersion.ToString();
        }
    }
}
