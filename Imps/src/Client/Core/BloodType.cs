namespace Imps.Client.Core
{
    /// <summary>
    /// Blood type in personal info ("blood-type" attribute); 0 when not set.
    /// </summary>
    public enum BloodType
    {
        Unknown = 0
    }
}
