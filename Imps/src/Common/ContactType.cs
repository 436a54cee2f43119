namespace Imps.Common
{
    /// <summary>
    /// Kind of a contact of the user.
    /// </summary>
    public enum ContactType
    {
        Buddy = 0,
        MobileBuddy = 1,
        ChatFriend = 2,
        Stranger = 3,
        PersonalGroupMember = 4,
        Galrotro = 5
    }
}
