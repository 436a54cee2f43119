namespace Imps.Client.Core
{
    /// <summary>
    /// 用户的身份
    /// </summary>
    public enum UserIdentity
    {
        /// <summary>
        /// 超级管理员
        /// </summary>
        SuperManager = 1,

        /// <summary>
        /// 管理员
        /// </summary>
        Manager = 2,

        /// <summary>
        /// 普通成员
        /// </summary>
        Member = 3,

        /// <summary>
        /// 等待审核
        /// </summary>
        WaitingApprove = 4,

        /// <summary>
        /// 拒绝加入
        /// </summary>
        Rejct = 5
    }
}
