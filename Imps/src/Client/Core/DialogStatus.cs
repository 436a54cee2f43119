namespace Imps.Client.Core
{
    /// <summary>
    /// 指定当前会话的状态。
    /// </summary>
    public enum DialogStatus
    {
        /// <summary>
        /// Default value 0, meaning no invite is pending in either direction.
        /// </summary>
        None,
        /// <summary>
        /// SIP Invite消息已经发送，等待响应。
        /// </summary>
        Inviting,

        /// <summary>
        /// 已接收到SIP Invite消息，等待用户处理。
        /// </summary>
        Invited,
    }
}
