namespace Imps.Common
{
    /// <summary>
    /// Status of the user's mobile phone (extended presence "mobile-device-status").
    /// </summary>
    public enum PhoneStatus
    {
        Unknown = 0,
        On = 1,
        Off = 2,
        OnThePhone = 3,
        OnTheMetting = 4
    }
}
