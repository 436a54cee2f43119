namespace Imps.Common
{
    /// <summary>
    /// Values of the voice chat permission point.
    /// </summary>
    public enum VoiceChatPermissionValue
    {
        DenyAll = 0,
        CanDirectCall = 1,
        ShouldRequest = 2,
        BuddyCanDirectCall_StrangerShouldRequest = 3,
        BuddyCanDirectCall_DenyStranger = 4,
        BuddyShouldRequest_DenyStranger = 5
    }
}
