namespace Imps.Client.Core
{
    /// <summary>
    /// 会话参与者的状态。
    /// </summary>
    public enum ParticipantState
    {
        /// <summary>
        /// 无。
        /// </summary>
        None,

        /// <summary>
        /// 键盘输入中。
        /// </summary>
        Typing,
    }
}
