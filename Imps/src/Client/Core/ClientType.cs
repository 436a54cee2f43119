namespace Imps.Client.Core
{
    /// <summary>
    /// Client software a contact is logged in with (presence "device-type").
    /// </summary>
    public enum ClientType
    {
        Unknown = 0,
        PC = 1,
        J2MER1 = 2,
        SymbianR1 = 3
    }
}
