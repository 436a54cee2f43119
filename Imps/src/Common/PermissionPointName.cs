namespace Imps.Common.Permission
{
    /// <summary>
    /// Permission points; PermissionPointNameHelper gives their wire names. Identity is the default
    /// value that an unknown name maps to.
    /// </summary>
    public enum PermissionPointName
    {
        Identity = 0,
        Phone = 1,
        Email = 2,
        Birthday = 3,
        Business = 4,
        Contact = 5,
        Buddy = 6,
        Ivr = 7,
        Location = 8,
        Presence = 9
    }
}
