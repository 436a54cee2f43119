namespace Imps.Client.Core
{
    /// <summary>
    /// Numeric values are fixed: Enable is 1 and Disable is 0.
    /// </summary>
    public enum LongSMSSetting
    {
        /// <summary>
        /// 启动长短信
        /// </summary>
        Enable = 1,
        /// <summary>
        /// 禁止长短信
        /// </summary>
        Disable = 0
    }
}
