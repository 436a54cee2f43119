namespace Imps.Common
{
    /// <summary>
    /// Values of a permission point that shows or hides personal information.
    /// </summary>
    public enum InformationPermissionValue
    {
        Hide = 0,
        Open = 1,
        OpenToBuddy = 2
    }
}
