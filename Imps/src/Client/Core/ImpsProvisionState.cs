namespace Imps.Client.Core
{
    /// <summary>
    /// Values of a contact's "provisioning" attribute; OFF means the contact has not opened the
    /// service and is reachable by SMS only.
    /// </summary>
    public static class ImpsProvisionState
    {
        public const int OFF = 0;
    }
}
