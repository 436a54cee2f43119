/*
 * Event arguments that carry a ConnectionInfo; the parameterless constructor leaves it null, and
 * Info can be replaced after construction.
 */
using System;
using static Imps.Client.Resource.StringTable;
using Imps.Client.Base;

using Imps.Client.Utils;

namespace Imps.Client.CommLayer
{
    internal class ConnectionInfoArgs : EventArgs
    {
        public ConnectionInfoArgs()
            : this(null)
        {
        }

        public ConnectionInfoArgs(ConnectionInfo info)
        {
            _info = info;
        }

        private ConnectionInfo _info;

        public ConnectionInfo Info
        {
            get { return _info; }
            set { _info = value; }
        }
    }
}
