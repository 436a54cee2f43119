/*
 * Pairs a connection implementation Type with the SipConnectionOption that configures it; both are
 * set once in the constructor, exposed read-only, and not checked for null.
 */
using System;
using Imps.Client.Base;
using Imps.Client.CommLayer.Common;

namespace Imps.Client.CommLayer
{
    class ConnectionInfo
    {
        public ConnectionInfo(Type type, SipConnectionOption option)
        {
            _type = type;
            _option = option;
        }

        public Type Type { get { return _type; } }
        public SipConnectionOption Option { get { return _option; } }

        private Type _type;
        private SipConnectionOption _option;
    }



}
