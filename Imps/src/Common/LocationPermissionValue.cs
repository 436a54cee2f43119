namespace Imps.Common
{
    /// <summary>
    /// Values of the location permission point.
    /// </summary>
    public enum LocationPermissionValue
    {
        Hide = 0,
        Open = 1,
        OpenToBuddy = 2,
        AskMeEveryTime = 3
    }
}
