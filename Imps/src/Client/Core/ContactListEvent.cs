namespace Imps.Client.Core
{
    /// <summary>
    /// 定义<see cref="ContactList"/>的事件
    /// </summary>
    public enum ContactListEvent
    {
        /// <summary>
        /// 列表初始化完成。
        /// </summary>
        Initialized
    }
}
