namespace Imps.Client.Core
{
    /// <summary>
    /// Horoscope in personal info ("horoscope" attribute); 0 when not set.
    /// </summary>
    public enum Horoscope
    {
        Unknown = 0
    }
}
