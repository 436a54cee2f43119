namespace Imps.Client.Core
{
    public enum ShareContentTransmitType
    {
        /// <summary>
        /// First value, 0, is the default.
        /// </summary>
        Block,
        /// <summary>
        /// 服务器中转
        /// </summary>
        Relay,

        /// <summary>
        /// 点对点传送
        /// </summary>
        P2P
    }
}
