namespace SolleRel.TalraTor.Event
{
    /// <summary>
    /// 错误类型：SDK_Error 报告的是哪一类操作
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// 登录、注销
        /// </summary>
        Login,
        /// <summary>
        /// 发送短信
        /// </summary>
        SendSMS,
        /// <summary>
        /// 发送即时消息
        /// </summary>
        SendIM,
        /// <summary>
        /// 其它（SDK 没有窗口，要显示的错误、警告和提示都由此报告）
        /// </summary>
        General
    }
}
