namespace Imps.Client.Core
{
    /// <summary>
    /// Larger values are downloaded sooner; Normal is 0 so a default value gets normal priority.
    /// </summary>
    public enum DownloadPortraitPriority
    {
        /// <summary>
        /// 更低
        /// </summary>
        Min = -10,
        /// <summary>
        /// 普通
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 较高
        /// </summary>
        Medium = 0x05,
        /// <summary>
        /// 高
        /// </summary>
        High = 0x0A,
        /// <summary>
        /// 最先
        /// </summary>
        Max = 0x64 
    }
}
