namespace Imps.Client.Core
{
    /// <summary>
    /// 表示<see cref="ContactGroup"/>集合事件的类型。
    /// </summary>
    public enum ContactGroupEventType
    {
        /// <summary>
        /// 增加分组信息。
        /// </summary>
        Added,

        /// <summary>
        /// 删除分组信息。
        /// </summary>
        Deleted,

        /// <summary>
        /// 分组的名称更改。
        /// </summary>
        NameChanged,

        /// <summary>
        /// 分组的成员数量发生变化。
        /// </summary>
        ContactCountChanged
    }
}
