namespace Imps.Client.Core
{
    /// <summary>
    /// 表示联系人事件的类型。
    /// </summary>
    public enum ContactEventType
    {
        /// <summary>
        /// 增加联系人。
        /// </summary>
        Added,

        /// <summary>
        /// 删除联系人。
        /// </summary>
        Deleted,

        /// <summary>
        /// 属性已更改。
        /// </summary>
        PropertiesChanged,

        /// <summary>
        /// 联系人状态改变。
        /// </summary>
        /// <example>用户登录、退出等状态改变</example>
        PresenceChanged,

        /// <summary>
        /// 联系人分组发生变化。
        /// </summary>
        BelongGroupChanged,

        /// <summary>
        /// 联系人的屏蔽属性发生变化。
        /// </summary>
        BlockChanged,

        /// <summary>
        /// 联系人个人信息发生变化。
        /// </summary>
        InfoChanged
    }
}
