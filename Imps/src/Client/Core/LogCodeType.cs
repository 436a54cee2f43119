namespace Imps.Client.Core
{
    /// <summary>
    /// Codes that tell ClientLogger what kind of failure a log entry is about.
    /// </summary>
    public static class LogCodeType
    {
        public const int DataAccess = 30;
    }
}
