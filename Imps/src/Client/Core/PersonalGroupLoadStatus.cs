/*
 * Load status of a personal group; None is 0, the default value.
 */
namespace Imps.Client.Core
{
    public enum PersonalGroupLoadStatus
    {
        None = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

}
