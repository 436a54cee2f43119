namespace Imps.Client.Core
{
    /// <summary>
    /// 表示联系人的关系状态类型
    /// </summary>
    public enum ContactRelationStatus
    {
        /// <summary>
        /// Default value 0, meaning the other party has not yet answered.
        /// </summary>
        NoResponse,
        /// <summary>
        /// 已同意。
        /// </summary>
        Agree,

        /// <summary>
        /// 已拒绝。
        /// </summary>
        Reject
    }
}
