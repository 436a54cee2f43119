namespace Imps.Client.Resource
{
    /// <summary>
    /// Values the code keeps encoded. Their content is not part of these sources, so they stay
    /// unset (null) here.
    /// </summary>
    public static class NativeConstants
    {
        /// <summary>
        /// A Base64-encoded emoticon pattern read by ImpsEmoticons.ResetEmotions; not supplied.
        /// </summary>
        public static readonly string In_ANSI;
    }
}
