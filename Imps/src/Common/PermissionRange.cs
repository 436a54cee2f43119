namespace Imps.Common
{
    /// <summary>
    /// Where a permission value applies: for everyone, for one contact, or the value in force.
    /// </summary>
    public enum PermissionRange
    {
        Global = 0,
        Personal = 1,
        FinalValue = 2
    }
}
