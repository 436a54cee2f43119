/*
 * Values returned by IFileTransportor.State; Init is 0, the default.
 */
namespace Imps.Client.Core
{
    public enum TransportState
    {
        Init,
        Transporting,
        Paused,
        Transported,
        Failed,
        Stoped
    }
}
