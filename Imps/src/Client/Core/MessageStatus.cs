namespace Imps.Client.Core
{
    /// <summary>
    /// 消息发送状态
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>
        /// 未知, 默认值
        /// </summary>
        Unknow = 0,

        /// <summary>
        /// 发送成功
        /// </summary>
        Successed = 1,

        /// <summary>
        /// 发送失败
        /// </summary>
        Failed = 2

    }

}
