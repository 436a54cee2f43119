namespace Imps.Common
{
    /// <summary>
    /// Gender as the server codes it in personal info ("gender" attribute).
    /// </summary>
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }
}
