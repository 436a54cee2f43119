namespace Imps.Base
{
    /// <summary>
    /// Levels that ClientLogger.WriteBizOperation records a business failure with.
    /// </summary>
    public static class Level
    {
        public const int UserOperaError = 20;
    }
}
