namespace Imps.Client.Core
{
    /// <summary>
    /// 状态
    /// </summary>
    public enum PersonalGroupStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Natural = 0,

        /// <summary>
        /// 禁止加入任何成员
        /// </summary>
        Prohibit = 1
    }
}
