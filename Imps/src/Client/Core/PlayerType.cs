namespace Imps.Client.Core
{
    /// <summary>
    /// 参与者类型。
    /// </summary>
    public enum PlayerType
    {
        /// <summary>
        /// 系统参与者。
        /// </summary>
        System = 9,

        /// <summary>
        /// 联系人类型。
        /// </summary>
        Contact = 0,

        /// <summary>
        /// 用户自身。
        /// </summary>
        User = 1,

        /// <summary>
        /// 组类型。
        /// </summary>
        Group = 8
    }
}
