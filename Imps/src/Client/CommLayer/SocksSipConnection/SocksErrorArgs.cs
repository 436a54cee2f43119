/*
 * Wraps the exception passed by a SOCKS client's Failed or Error event so that handlers can log or
 * forward it.
 */
#region

using System;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    internal class SocksErrorArgs : EventArgs {
        private readonly Exception _exception;

        public SocksErrorArgs(Exception exception) {
            _exception = exception;
        }

        public Exception Exception {
            get { return _exception; }
        }
    }
}
