namespace Imps.Common
{
    /// <summary>
    /// Values of a permission point that allows or denies.
    /// </summary>
    public enum AllowPermissionValue
    {
        Deny = 0,
        Allow = 1,
        AllowBuddy = 2
    }
}
