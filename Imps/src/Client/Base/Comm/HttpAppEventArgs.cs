/*
 * Defines the result objects handed to HTTP request callbacks. The base type holds what every
 * response shares: status code, provisioning error code, error text, raw body and any
 * WebException. The status code and error code have internal setters, so only code in this
 * assembly fills them and callers only read them. Each derived type adds one payload: agreement
 * text, a verification picture with its session id, or nothing for SMS verification. Strings
 * default to empty so readers need no null checks, while WebException and CertPic stay null until
 * something assigns them.
 */
using System;
using System.Net;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Client.Base;
using System.Drawing;


namespace Imps.Client.Base.Comm {
    /// <summary>
    /// http回应结果基类
    /// </summary>
    public class HttpAppEventArgs: EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public HttpAppEventArgs() {
            _errorMessage = string.Empty;
            _responseBody = string.Empty;
        }

        /// <summary>
        /// Stays null unless the code that performs the request stores the exception here.
        /// </summary>
        private WebException wEx = null;
        public WebException WebException {
            get { return wEx; }
            set { wEx = value; }
        }

        private int _httpStautsCode;
        /// <summary>
        /// http回应code
        /// </summary>
        public int HttpStautsCode {
            get { return _httpStautsCode; }
            internal set { _httpStautsCode = value; }
        }
	
        private int _errorCode;
        /// <summary>
        /// http回应 error code
        /// </summary>
        public int ProvisionErrorCode {
            get { return _errorCode; }
            internal set { _errorCode = value; }
        }
    	
        private string _errorMessage;
        /// <summary>
        /// http回应错误消息
        /// </summary>
        public string ErrorMessage {
            get { return _errorMessage; }
            set  { _errorMessage = value;}
        }

    	private string _responseBody;
        /// <summary>
        /// http responsebody
        /// </summary>
        public string ResponseBody
        {
            get { return _responseBody; }
            set { _responseBody = value; }
        }

    }

    /// <summary>
    /// 条款的http回应结果
    /// </summary>
    public class AgreementEventArgs : HttpAppEventArgs
    {
        public AgreementEventArgs()
            : base() {
            this._agreement = string.Empty;
        }

        private string _agreement;
        public string Agreement {
            get { return _agreement; }
            set { _agreement = value; }
        }
    }

    /// <summary>
    /// 验证码图片返回结果
    /// </summary>
    public class CertPicEventArgs : HttpAppEventArgs
    {
        public CertPicEventArgs()
            : base() {
            _sessionID = string.Empty;
        }

        /// <summary>
        /// Starts empty and has an internal setter, so only code in this assembly can fill it
        /// alongside CertPic.
        /// </summary>
        private string _sessionID;
        public string SessionID {
            get { return _sessionID; }
            internal set { _sessionID = value; }
        }

        private Image _certPic;
        public Image CertPic {
            get { return _certPic; }
            internal set { _certPic = value; }
        }
    }

    /// <summary>
    /// 验证请求的http回应结果
    /// </summary>
    public class CertSmsEventArgs : HttpAppEventArgs
    {
        public CertSmsEventArgs()
            : base() {
        }
    }
}
