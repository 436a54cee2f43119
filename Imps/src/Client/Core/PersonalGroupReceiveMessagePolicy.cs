namespace Imps.Client.Core
{
    /// <summary>
    /// 接收信息策略
    /// </summary>
    public enum PersonalGroupReceiveMessagePolicy
    {
        /// <summary>
        /// 接收信息，并提示
        /// </summary>
        Accept = 1,
        /// <summary>
        /// 接收信息，但不提示
        /// </summary>
        AcceptButNotShow = 2,
        /// <summary>
        /// 拒绝接收消息
        /// </summary>
        Reject = 3,
        /// <summary>
        /// 忽略信息
        /// </summary>
        MSG_IGNORE = 4
    }
}
