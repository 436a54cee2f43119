/*
 * Carries the local and remote IP endpoints reported when a SOCKS connection is established.
 * SocksSipConnection copies them into its own fields when the Connected event fires.
 */
#region

using System;
using System.Net;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    internal class SocksConnectedEventArgs : EventArgs {
        private readonly IPEndPoint _localEndPoint;
        private readonly IPEndPoint _remoteEndPoint;

        public SocksConnectedEventArgs(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint) {
            _localEndPoint = localEndPoint;
            _remoteEndPoint = remoteEndPoint;
        }

        public IPEndPoint RemoteEndPoint {
            get { return _remoteEndPoint; }
        }

        public IPEndPoint LocalEndPoint {
            get { return _localEndPoint; }
        }
    }
}
