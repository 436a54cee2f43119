namespace Imps.Client.Core
{
    /// <summary>
    /// Values of the Contact permission point: 2 blocks the contact (Contact.IsBlocked).
    /// </summary>
    public enum PermissionValue_Contact
    {
        Approve = 1,
        Reject = 2
    }
}
