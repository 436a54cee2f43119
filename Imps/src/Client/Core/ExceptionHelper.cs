/*
 * Turns network failures into integer error codes, decides whether a failed web request is worth
 * retrying, and pairs a SIP request with an AsyncBizOperation. HandleWebException and
 * HandleSocketException each pick a three-digit code and then put the digit 1 in front of it. The
 * code comes from the HTTP status, the WebExceptionStatus or the SocketError. For example, a web
 * timeout with no response becomes 604 and is returned as 1604. IsRetryNeeded reads the same two
 * sources as HandleWebException but returns yes or no instead of a code. The static methods keep
 * no state and can be called in any order.
 */
namespace Imps.Client.Core
{
    using System.Net;
    using System.Net.Sockets;
    using Imps.Client.Base;

    /// <summary>
    /// SIP请求报文
    /// </summary>
    public class SipRequestEx : SipRequest
    {
        /// <summary>
        /// Only the constructors assign this field, and neither checks it for null, so AsyncBizOp
        /// returns exactly what was passed in.
        /// </summary>
        private AsyncBizOperation _op;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="method">请求命令</param>
        /// <param name="uri">目标资源</param>
        /// <param name="op">当前对象</param>
        public SipRequestEx(string method, string uri, AsyncBizOperation op)
            : base(method, uri)
        {
            // The base class builds the request from the method and target URI; this layer only
            // records the operation beside it.
            _op = op;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sipcRequest">公共请求对象</param>
        /// <param name="op">当前对象</param>
        public SipRequestEx(Imps.Base.Sipc.SipcRequest sipcRequest, AsyncBizOperation op)
            : base(sipcRequest)
        {
            // Wraps an existing SipcRequest through the base constructor and records the operation
            // beside it.
            _op = op;
        }

        /// <summary>
        /// 外部请求的对象
        /// </summary>
        public AsyncBizOperation AsyncBizOp
        {
            // Read-only, so code holding the request can get the operation back but cannot swap
            // it.
            get
            {
                return _op;
            }
        }
    }

    /// <summary>
    /// 异常处理器
    /// </summary>
    public class ExceptionHandler
    {
        /// <summary>
        /// Joins two values with no separator; here it puts the digit 1 in front of a three-digit
        /// code, so 607 becomes the string 1607.
        /// </summary>
        const string TwoIntString = "{0}{1}";

        /// <summary>
        /// 处理Web请求异常
        /// </summary>
        /// <param name="wEx">Web请求异常</param>
        /// <returns>异常编码</returns>
        static public int HandleWebException(WebException wEx)
        {
            // A null exception returns 1629 at once and skips the prefix step, so this value is
            // already in its final form.
            if (wEx == null)
                return 1629;

            // A response object is present when the server answered; its HTTP status then takes
            // the place of the exception's Status field.
            HttpWebResponse webResponse = wEx.Response as HttpWebResponse;
            // Fallback used when the status cannot be read or no case below matches; after the
            // prefix step it is returned as 1630.
            int exceptionType = 630;
            if (webResponse != null)
            {
                // If reading StatusCode throws, the exception is swallowed and the fallback 630 is
                // kept.
                try
                {
                    // The raw HTTP status becomes the code, so a 404 response is returned as 1404.
                    exceptionType = (int)webResponse.StatusCode;
                }
                catch
                {
                }
            }
            else
            {
                // With no response, each listed WebExceptionStatus gets its own code from 601 to
                // 621. Success is mapped too, to 620, so it still yields an error code.
                switch (wEx.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        exceptionType = 601;
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        exceptionType = 602;
                        break;
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        exceptionType = 603;
                        break;
                    case WebExceptionStatus.Timeout:
                        exceptionType = 604;
                        break;
                    case WebExceptionStatus.SecureChannelFailure:
                        exceptionType = 605;
                        break;
                    case WebExceptionStatus.SendFailure:
                        exceptionType = 606;
                        break;
                    case WebExceptionStatus.ConnectionClosed:
                        exceptionType = 607;
                        break;
                    case WebExceptionStatus.KeepAliveFailure:
                        exceptionType = 608;
                        break;
                    case WebExceptionStatus.MessageLengthLimitExceeded:
                        exceptionType = 609;
                        break;
                    case WebExceptionStatus.Pending:
                        exceptionType = 610;
                        break;
                    case WebExceptionStatus.PipelineFailure:
                        exceptionType = 611;
                        break;
                    case WebExceptionStatus.ProtocolError:
                        exceptionType = 612;
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        exceptionType = 613;
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        exceptionType = 614;
                        break;
                    case WebExceptionStatus.RequestProhibitedByCachePolicy:
                        exceptionType = 615;
                        break;
                    case WebExceptionStatus.RequestProhibitedByProxy:
                        exceptionType = 616;
                        break;
                    case WebExceptionStatus.ServerProtocolViolation:
                        exceptionType = 617;
                        break;
                    case WebExceptionStatus.TrustFailure:
                        exceptionType = 618;
                        break;
                    case WebExceptionStatus.UnknownError:
                        exceptionType = 619;
                        break;
                    case WebExceptionStatus.Success:
                        exceptionType = 620;
                        break;
                    case WebExceptionStatus.CacheEntryNotFound:
                        exceptionType = 621;
                        break;
                }
            }
            // Adds the prefix by formatting and reparsing: 604 gives the string 1604, which parses
            // to 1604. The parse writes back into exceptionType, so if it failed the method would
            // return 0.
            int.TryParse(string.Format(TwoIntString, "1", exceptionType.ToString()), out exceptionType);
            return exceptionType;
        }

        /// <summary>
        /// 判断是否需要重试
        /// </summary>
        /// <param name="wEx">自定义异常</param>
        /// <returns>false不需要重试 true需要重试</returns>
        static public bool IsRetryNeeded(WebException wEx)
        {
            // A null exception gives nothing to retry.
            if (wEx == null)
                return false;
            // As in HandleWebException, a server response takes priority over the transport
            // status.
            HttpWebResponse webResponse = wEx.Response as HttpWebResponse;
            bool retryNeeded = false;
            if (webResponse != null)
            {
                // Any status from 400 to 505 inclusive asks for a retry, so 404 and 503 both
                // return true, while 302 or 506 returns false.
                int statusCode = (int)webResponse.StatusCode;
                retryNeeded = (statusCode >= 400 && statusCode <= 505);//根据RFC2616，[400,505]包含大部分错误，可以尝试重试
            }
            else
            {
                // With no response, the transport status decides the result. Name resolution,
                // send, receive, closed connection, secure channel, keep-alive and timeout
                // failures ask for a retry; the second group does not.
                switch (wEx.Status)
                {
                    // Success is grouped with the retryable cases, so a WebException that carries
                    // Success status returns true.
                    case WebExceptionStatus.Success:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.SecureChannelFailure:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.Timeout:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        retryNeeded = true;
                        break;
                    // ConnectFailure is not retried here, unlike NameResolutionFailure and Timeout
                    // above.
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.RequestCanceled:
                    case WebExceptionStatus.ProtocolError:
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.ServerProtocolViolation:
                    case WebExceptionStatus.Pending:
                    case WebExceptionStatus.UnknownError:
                    case WebExceptionStatus.MessageLengthLimitExceeded:
                    case WebExceptionStatus.CacheEntryNotFound:
                    case WebExceptionStatus.RequestProhibitedByCachePolicy:
                    case WebExceptionStatus.RequestProhibitedByProxy:
                        retryNeeded = false;
                        break;
                }
            }
            // Any status named in neither group keeps the initial false.
            return retryNeeded;
        }

        /// <summary>
        /// 异常处理机
        /// </summary>
        /// <param name="sEx">sokect级别错误报告</param>
        /// <returns>异常编码</returns>
        static public int HandleSocketException(SocketException sEx)
        {
            // Null returns 1750 directly, the same value an unmatched socket error produces after
            // the prefix step.
            if (sEx == null)
                return 1750;
            // Fallback for SocketError values that match no case below.
            int exceptionType = 750;
            SocketError socketErrorCode = sEx.SocketErrorCode;
            // Each listed SocketError value gets its own code between 701 and 747. Success is
            // mapped too, to 740, so a SocketException reporting Success still yields a code.
            switch (socketErrorCode)
            {
                case SocketError.AccessDenied:
                    exceptionType = 701;
                    break;
                case SocketError.AddressAlreadyInUse:
                    exceptionType = 702;
                    break;
                case SocketError.AddressFamilyNotSupported:
                    exceptionType = 703;
                    break;
                case SocketError.AddressNotAvailable:
                    exceptionType = 704;
                    break;
                case SocketError.AlreadyInProgress:
                    exceptionType = 705;
                    break;
                case SocketError.ConnectionAborted:
                    exceptionType = 706;
                    break;
                case SocketError.ConnectionRefused:
                    exceptionType = 707;
                    break;
                case SocketError.ConnectionReset:
                    exceptionType = 708;
                    break;
                case SocketError.DestinationAddressRequired:
                    exceptionType = 709;
                    break;
                case SocketError.Disconnecting:
                    exceptionType = 710;
                    break;
                case SocketError.HostDown:
                    exceptionType = 712;
                    break;
                case SocketError.Fault:
                    exceptionType = 711;
                    break;
                case SocketError.HostNotFound:
                    exceptionType = 713;
                    break;
                case SocketError.HostUnreachable:
                    exceptionType = 714;
                    break;
                case SocketError.InProgress:
                    exceptionType = 715;
                    break;
                case SocketError.Interrupted:
                    exceptionType = 716;
                    break;
                case SocketError.IOPending:
                    exceptionType = 718;
                    break;
                case SocketError.IsConnected:
                    exceptionType = 719;
                    break;
                case SocketError.InvalidArgument:
                    exceptionType = 717;
                    break;
                case SocketError.MessageSize:
                    exceptionType = 720;
                    break;
                case SocketError.NetworkDown:
                    exceptionType = 721;
                    break;
                case SocketError.NetworkReset:
                    exceptionType = 722;
                    break;
                case SocketError.NetworkUnreachable:
                    exceptionType = 723;
                    break;
                case SocketError.NoBufferSpaceAvailable:
                    exceptionType = 724;
                    break;
                case SocketError.NoData:
                    exceptionType = 725;
                    break;
                case SocketError.NoRecovery:
                    exceptionType = 726;
                    break;
                case SocketError.NotConnected:
                    exceptionType = 727;
                    break;
                case SocketError.NotInitialized:
                    exceptionType = 728;
                    break;
                case SocketError.NotSocket:
                    exceptionType = 729;
                    break;
                case SocketError.OperationAborted:
                    exceptionType = 730;
                    break;
                case SocketError.OperationNotSupported:
                    exceptionType = 731;
                    break;
                case SocketError.ProcessLimit:
                    exceptionType = 732;
                    break;
                case SocketError.ProtocolFamilyNotSupported:
                    exceptionType = 733;
                    break;
                case SocketError.ProtocolNotSupported:
                    exceptionType = 734;
                    break;
                case SocketError.ProtocolOption:
                    exceptionType = 735;
                    break;
                case SocketError.ProtocolType:
                    exceptionType = 736;
                    break;
                case SocketError.Shutdown:
                    exceptionType = 737;
                    break;
                case SocketError.SocketError:
                    exceptionType = 738;
                    break;
                case SocketError.SocketNotSupported:
                    exceptionType = 739;
                    break;
                case SocketError.Success:
                    exceptionType = 740;
                    break;
                case SocketError.SystemNotReady:
                    exceptionType = 741;
                    break;
                case SocketError.TimedOut:
                    exceptionType = 742;
                    break;
                case SocketError.TooManyOpenSockets:
                    exceptionType = 743;
                    break;
                case SocketError.TryAgain:
                    exceptionType = 744;
                    break;
                case SocketError.TypeNotFound:
                    exceptionType = 745;
                    break;
                case SocketError.VersionNotSupported:
                    exceptionType = 746;
                    break;
                case SocketError.WouldBlock:
                    exceptionType = 747;
                    break;
            }
            // Same prefixing as in HandleWebException: TimedOut maps to 742 and is returned as
            // 1742.
            int.TryParse(string.Format(TwoIntString, "1", exceptionType.ToString()), out exceptionType);
            return exceptionType;
        }
    }
}
