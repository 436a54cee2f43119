/*
 * Special SIP status codes. None is 0, so it is also the default value of the type.
 */
using Imps.Client.CommLayer.SocksSipConnection;

namespace Imps.Client.CommLayer
{
    /// <summary>
    /// 特殊的SipStatus
    /// </summary>
    public enum SipStatus
    {
        None=0,
        SkipRetry = 1,		// 指令的处理返回成功，但是应该终止重试过程
        CloseImmediately = 2, // 指令应该被终止重试，并且立即关闭Sip连接
    }
}
