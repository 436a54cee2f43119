/*
 * Six transfer modes, with Block as 0, the default value.
 */
namespace Imps.Client.Core
{
    public enum TransportMode
    {
        Block,
        Relay,
        RelayV2,
        P2P,
        P2PV2,
        P2PV3
    }
}
