using System;
using System.Net;

namespace Imps.Client.Base
{
    /// <summary>
    /// Process-wide access to the registered connection manager: the host registers one (the
    /// SDK does so once it is loaded) and every SIP connection and web request of the core is
    /// made through it.
    /// </summary>
    public static class ConnectionFactory
    {
        private static readonly object _syncRoot = new object();
        private static IConnectionManager _manager;

        public static bool HasRegisteredConnectionManager()
        {
            return _manager != null;
        }

        public static void RegisterConnectionManager(IConnectionManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            lock (_syncRoot)
            {
                _manager = manager;
            }
        }

        private static IConnectionManager Manager
        {
            get
            {
                IConnectionManager manager = _manager;
                if (manager == null)
                {
                    throw new InvalidOperationException("No connection manager is registered.");
                }
                return manager;
            }
        }

        /// <summary>
        /// Makes the registered manager resolve its web proxy again on next use.
        /// </summary>
        public static void Reset()
        {
            IConnectionManager manager = _manager;
            if (manager != null)
            {
                manager.Reset();
            }
        }

        public static ISipConnection CreateSipConnection(object context)
        {
            return Manager.CreateSipConnection(context);
        }

        public static HttpWebRequest CreateHttpWebRequest(string url, object context, bool doPost, bool withCookie)
        {
            return Manager.CreateHttpWebRequest(url, context, doPost, withCookie);
        }

        public static IWebProxy WebProxy
        {
            get { return Manager.WebProxy; }
        }
    }
}
