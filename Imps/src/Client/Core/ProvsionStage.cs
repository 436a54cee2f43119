namespace Imps.Client.Core
{
    /// <summary>
    /// Numbered provisioning steps; values are not consecutive and must stay as they are.
    /// </summary>
    public enum ProvsionStage
    {
        /// <summary>
        /// 获取系统设置
        /// </summary>
        License = 1,
        /// <summary>
        /// 注册
        /// </summary>
        Registered = 3,
        /// <summary>
        /// 设置密码
        /// </summary>
        Password = 5,
        /// <summary>
        /// Steps without a description in this file.
        /// </summary>
        Resume = 7,
        CompactProfile = 10,
    }
}
