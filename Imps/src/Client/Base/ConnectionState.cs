/*
 * Connection lifecycle states numbered by decade, so a test such as state >= Disconnecting covers
 * both closing states.
 */
using Imps.Client.Base.Comm;
using Imps.Client.CommLayer;
using Imps.Client.CommLayer.SocksSipConnection;
using Imps.Common;



namespace Imps.Client.Base
{
    public enum ConnectionState
    {
        Initialized=0,
        Connecting=10,
        Connected=11,
        Disconnecting=20,
        Disconnected=21
    }
}
