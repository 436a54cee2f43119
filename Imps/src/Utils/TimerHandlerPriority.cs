namespace Imps.Utils
{
    /// <summary>
    /// Order in which GlobalTimer runs its handlers: Highest first, on its own list.
    /// </summary>
    public enum TimerHandlerPriority
    {
        Lowest = 0,
        Normal = 1,
        Highest = 2,
    }
}
