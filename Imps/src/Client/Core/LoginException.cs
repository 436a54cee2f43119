/*
 * Turns a failed login into a message for the user. LoginException records the login stage that
 * failed (Stage) and the kind of failure (ExType), and PlainText builds the text from those plus
 * InnerException. For web and SipC failures it derives a stage code and an error code, and maps
 * certain statuses to fixed messages. Otherwise it formats both codes with an explanation from
 * GetErrorExplain. ErrorCode, BizCode and the cached text are filled in only as a side effect of
 * reading PlainText. ExServiceEventArgs is a separate event argument that carries a service object
 * and its ID.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Imps.Client.Core
{
    /// <summary>
    /// Stage and ExType must be set before PlainText is read. The serialization constructor
    /// restores only the base Exception data, not these fields.
    /// </summary>
    [Serializable]
    public class LoginException : System.Exception
    {
        #region 成员变量
        private string plainText;
        private LoginStage stage;
        private int bizCode;
        private int errorCode;
        /// <summary>
        /// This is the status used when a WebException carries no HTTP response. It matches none of
        /// the 401 or 404 cases below.
        /// </summary>
        private const int httpOk = 200;
        #endregion

        #region 构造函数
        public LoginException()
        {
        }

        public LoginException(string message) : base(message)
        {
        }

        public LoginException(string message, System.Exception inner) : base(message, inner)
        {
        }

        protected LoginException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        #region 成员属性
        /// <summary>
        /// Defaults to WebException, so an instance whose ExType is never set is handled as a web
        /// failure.
        /// </summary>
        private ExceptionType exType = ExceptionType.WebException;
        public ExceptionType ExType
        {
            get
            {
                return exType;
            }
            set
            {
                this.exType = value;
            }
        }
        public LoginStage Stage
        {
            get
            {
                return stage;
            }
            set
            {
                stage = value;
            }
        }

        /// <summary>
        /// ErrorCode and BizCode stay 0 until PlainText has been read for a web, SipC, XML or XPath
        /// type.
        /// </summary>
        public int ErrorCode
        {
            get { return errorCode; }
        }

        public int BizCode
        {
            get { return bizCode; }
        }

        #endregion

        #region 处理异常
        /// <summary>
        /// The codes are recomputed on every read, but plainText is a cached field. For web and
        /// SipC types, text from an earlier read is kept unless a status-specific case replaces it.
        /// CommonException falls through to the generic failure text.
        /// </summary>
        public string PlainText
        {
            get
            {
                switch (ExType)
                {
                    case ExceptionType.SipCException:
                        HandleSipCException();
                        break;
                    case ExceptionType.SSIAuthException:
                        plainText = Resource.StringTable.User.MsgUnauthorization;
                        break;
                    case ExceptionType.WebException:
                        HandleWebException();
                        break;
                    case ExceptionType.XmlException:
                    case ExceptionType.XPathException:
                        // The stage becomes bizCode and the ExType enum value becomes the error
                        // code. Values below 1000 get a leading 1: for example 5 becomes 15 and
                        // 123 becomes 1123.
                        bizCode = (int)Stage;
                        errorCode = (int)ExType;
                        if (errorCode < 1000)
                        {
                            int.TryParse(string.Format("1{0}", errorCode), out errorCode);
                        }
                        plainText = string.Format(Resource.StringTable.MsgLoginFailedWithCode,GetErrorExplain(bizCode, errorCode));
                        break;
                    case ExceptionType.CommonException:
                        break;
                }
                

                // Fallback used when no branch produced any text, for example for CommonException.
                if (string.IsNullOrEmpty(plainText))
                {
                    plainText = Resource.StringTable.MsgLoginFailed;
                }
                return plainText;
            }
        }

        /// <summary>
        /// The stage becomes bizCode. Without an inner WebException the error code is 1999;
        /// otherwise ExceptionHandler.HandleWebException supplies it.
        /// </summary>
        private void HandleWebException()
        {
            bizCode = (int)Stage;
            var webExcp = InnerException as WebException;
            if (webExcp == null)
            {
                errorCode = 1999;
            }
            else
            {
                //error code
                errorCode = ExceptionHandler.HandleWebException(webExcp);
                // statusCode stays 200 when the failure carries no HTTP response, so no
                // status-specific message applies in that case.
                int statusCode = httpOk;
                var httpResponse = webExcp.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                   statusCode = (int)httpResponse.StatusCode;
                }

                // Only 401 and 404 at LoginToSSIPortal, and 404 at RetriveUri, get their own
                // message. Every other combination of stage and status falls through to the coded
                // message.
                switch (Stage)
                {
                    case LoginStage.LoginToSSIPortal:
                        switch (statusCode)
                        {
                            case 401:
                                {
                                    plainText = Resource.StringTable.User.MsgUnauthorization;
                                    break;
                                }
                            case 404:
                                {
                                    plainText = Resource.StringTable.MsgLoginNotIicUser;
                                    break;
                                }
                        }
                        break;
                    case LoginStage.RetriveUri:
                        switch (statusCode)
                        {
                            case 404:
                                {
                                    plainText =
                                        Resource.StringTable.MsgLoginServiceClosed;
                                    break;
                                }
                        }
                        break;
                }
            }
            // Example: stage value 1010 with error code 1502 gives an explanation that starts
            // "10101502。", followed by the 1502 sentence and then the 1010 sentence.
            if (string.IsNullOrEmpty(plainText))
            {
                plainText = string.Format(Resource.StringTable.MsgLoginFailedWithCode, GetErrorExplain(bizCode, errorCode));
            }
        }

        /// <summary>
        /// Builds the explanation from the two codes run together and a full stop, then a sentence
        /// chosen by the error code, then a closing sentence chosen by the stage code. Either
        /// lookup adds nothing when its code is not listed, so an unknown pair yields just the
        /// digits.
        /// </summary>
        private string GetErrorExplain(int _bizCode , int _errorCode)
        {
            string errorText = string.Format("{0}{1}。", _bizCode, _errorCode);

            switch (_errorCode)
            {
                case 1400:
                case 1401:
                case 1402:
                case 1403:
                case 1404:
                case 1405:
                case 1406:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1407:
                    errorText += "由于网络问题，无法链接服务器，";
                    break;
                case 1408:
                    errorText += "您遇到了临时性网络故障，请稍候重试，";
                    break;
                case 1409:
                case 1410:
                case 1411:
                case 1412:
                case 1413:
                case 1414:
                case 1415:
                case 1416:
                case 1417:
                case 1500:
                case 1501:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1502:
                    errorText += "您的计算机网络连接出现问题,导致连接服务器错误，";
                    break;
                case 1503:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1504:
                    errorText += "您的计算机网络连接出现问题，客户端没有响应服务器的请求，";
                    break;
                case 1505:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1601:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1602:
                    errorText += "您的网络环境或防火墙限制了访问服务器的请求，";
                    break;
                case 1603:
                    errorText += "您的计算机网络连接出现问题，无法连接代理服务器域名，";
                    break;
                case 1604:
                    errorText += "您可能遇到了临时性的网络故障，";
                    break;
                case 1605:
                    errorText += "您的网络环境对链接进行了特殊的限制。或者代理服务器不允许https（安全通道）访问外部网页，";
                    break;
                case 1606:
                case 1607:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1608:
                    errorText += "您遇到了数据传输错误，";
                    break;
                case 1609:
                    errorText += "您使用的代理服务器/路由器/防火墙上限制了网络数据包的大小，";
                    break;
                case 1610:
                    errorText += "您的网络繁忙，导致请求失败，";
                    break;
                case 1611:
                    errorText += "您和服务器之间无法建立链接，";
                    break;
                case 1612:
                    errorText += "您的联网设置或代理错误，导致协议错误，";
                    break;
                case 1613:
                    errorText += "您的计算机网络连接出现问题，客户端没有接收到完整的信息，";
                    break;
                case 1614:
                    errorText += "您遇到了异常错误，客户端取消了服务器的请求，";
                    break;
                case 1616:
                    errorText += "您的计算机网络连接出现问题，无法连接服务器并运行客户端请求，";
                    break;
                case 1617:
                case 1618:
                    errorText += "您可能遇到了网络问题或服务器故障，";
                    break;
                case 1619:
                    errorText += "您遇到了一般性网络故障，";
                    break;
                case 1620:
                case 1621:
                case 1805:
                    errorText += "您的计算机网络连接出现问题，";
                    break;
                case 1800:
            		errorText += "您当时可能遇到了网络设备（网卡、网线、无线网络）故障，";
                    break;
                case 2900:
                    errorText += "您可能遇到了短暂网络错误，";
                    break;
                case 2901:
                    errorText += "您遇到了短暂的网络错误或服务器故障，";
                    break;                
            }

            // Stage codes 1000 to 1005 get general network advice. The other listed codes also
            // name what could not be loaded: registration info, the contact list, or personal
            // info.
            switch (_bizCode)
            {
                case 1000:
                case 1001:
                case 1002:
                case 1003:
                case 1004:
                case 1005:
                    errorText += "请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
                case 1010:
                    errorText += "无法获取您的注册信息。请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
                case 1015:
                    errorText += "无法获取您的联系人列表。请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
                case 1017:
                    errorText += "无法获取您的联系人列表。请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
                case 1025:
                case 1020:
                    errorText += "无法获取您的联系人列表。请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
                case 1030:
                    errorText += "无法获取您的个人信息。请您检查网络设置后再次尝试。如需帮助,请拨打客服电话000-0000。";
                    break;
            }
            return errorText;
        }

        /// <summary>
        /// The stage becomes bizCode. Without an inner SipCException the error code is 2999.
        /// Statuses 404 and 522 keep the raw status and set a fixed message. Any other status gets
        /// a leading 2: for example 900 becomes 2900, which GetErrorExplain explains as a brief
        /// network error.
        /// </summary>
        private void HandleSipCException()
        {
            bizCode = (int)Stage;
            var ex = InnerException as SipCException;
            if (ex == null)
            {
                errorCode = 2999;
            }
            else
            {
                switch (ex.SipCStatusCode)
                {
                    case 404:
                        errorCode = 404;
                        plainText = Resource.StringTable.MsgLoginServiceClosed;
                        break;
                    case 522:
                        errorCode = 522;
                        plainText = Resource.StringTable.MsgLoginNotIicUser;
                        break;
                    default:
                        // If the prefixed text does not fit in an int, TryParse sets errorCode to
                        // 0.
                        int.TryParse(string.Format("2{0}", ex.SipCStatusCode), out errorCode);
                        break;
                }
            }
            if (string.IsNullOrEmpty(plainText))
            {
                plainText = string.Format(Resource.StringTable.MsgLoginFailedWithCode, GetErrorExplain(bizCode, errorCode));
            }
        }
        #endregion
    }

    /// <summary>
    /// 事件类型基类（针对业务）
    /// </summary>
    public class ExServiceEventArgs : EventArgs
    {
        #region 私有成员
        /// <summary>
        /// Fixed at construction. ServiceID reads Service.ID on every access, so it throws if the
        /// service is null.
        /// </summary>
        private ImpsService _service;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数（默认）
        /// </summary>
        /// <param name="service">业务对象</param>
        internal ExServiceEventArgs(ImpsService service)
        {
            _service = service;
        }
        #endregion


        #region 成员属性
        /// <summary>
        /// 业务对象
        /// </summary>
        public ImpsService Service
        {
            get
            {
                return _service;
            }
        }
        /// <summary>
        /// 业务ID
        /// </summary>
        public string ServiceID
        {
            get
            {
                return Service.ID;
            }
        }
        #endregion
    }
}
