namespace Imps.Client.Core
{
    /// <summary>
    /// Whether presence changes are shown for everyone, for no one, or per contact.
    /// </summary>
    public enum GlobalOnlineNotify
    {
        /// <summary>
        /// 全部显示
        /// </summary>
        AllYes,
        /// <summary>
        /// 都不显示
        /// </summary>
        AllNo,
        /// <summary>
        /// 按联系人设置
        /// </summary>
        ByContact
    }
}
