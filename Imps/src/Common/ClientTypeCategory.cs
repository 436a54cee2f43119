namespace Imps.Common
{
    /// <summary>
    /// Kind of device a contact is logged in with, as the presence icons tell them apart.
    /// </summary>
    public enum ClientTypeCategory
    {
        PC = 0,
        SmartPhone = 1,
        WAP = 2,
        SMS = 3
    }
}
