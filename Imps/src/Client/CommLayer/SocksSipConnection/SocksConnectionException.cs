#region

using System;

#endregion

namespace Imps.Client.CommLayer.SocksSipConnection {
    /// <summary>
    /// A SOCKS handshake failed; ErrorCode says at which step.
    /// </summary>
    internal class SocksConnectionException : Exception {
        private readonly SocksConnectionErrorCode _errorCode;

        public SocksConnectionException(string message, SocksConnectionErrorCode errorCode)
            : base(message) {
            _errorCode = errorCode;
        }

        public SocksConnectionException(string message, Exception innerException, SocksConnectionErrorCode errorCode)
            : base(message, innerException) {
            _errorCode = errorCode;
        }

        public SocksConnectionErrorCode ErrorCode {
            get { return _errorCode; }
        }
    }
}
