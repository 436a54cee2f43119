namespace Imps.Client.Core
{
    /// <summary>
    /// 定义终止连接的类型。
    /// </summary>
    public enum SignoutMode
    {
        /// <summary>
        /// 正常终止连接。
        /// </summary>
        Normal,

        /// <summary>
        /// 标识为short off时终止连接。
        /// </summary>
        Standby,

        /// <summary>
        /// 取消订阅时断开连接。
        /// </summary>
        Unsubsribed
    }
}
