/*
 * Carries the new HttpConnectionMode to handlers of a connection-mode change; it is set once in
 * the constructor and read-only afterwards.
 */
using System;

namespace Imps.Client.Base
{
    public class HttpConnectionModeChangedEventArgs : EventArgs
    {
        private HttpConnectionMode _ConnectionMode;

        public HttpConnectionModeChangedEventArgs(HttpConnectionMode connectionMode)
        {
            _ConnectionMode = connectionMode; 
        }

        public HttpConnectionMode ConnectionMode
        {
            get { return _ConnectionMode; }
        }
    }
}
