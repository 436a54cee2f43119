namespace Imps.Common.Permission
{
    /// <summary>
    /// Values of the Ivr permission point. A contact's final value is 1 (accept), 0 (decline) or 2
    /// (ask, the default); the buddy-dependent values are global settings only.
    /// </summary>
    public enum PermissionValue_Ivr
    {
        Reject = 0,
        Allow = 1,
        Apply = 2,
        BuddyAllow_ElseApply = 3,
        BuddyAllow_ElseReject = 4,
        BuddyApply_ElseReject = 5
    }
}
