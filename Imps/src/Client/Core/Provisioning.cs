/*
 * Runs the client's provisioning steps over HTTP: fetching system configuration, subscribing to
 * the basic service, fetching a picture code, requesting an SMS code, saving and reading the
 * profile, and fetching fee text and the service agreement. Each public method queues its internal
 * counterpart on the thread pool with a ProvsionData argument and returns at once. The worker
 * builds the request from that argument's URLs and fields and reads the response body, including
 * the body of an HTTP error response. It parses that body as XML, fills a step-specific event-args
 * object, and raises the matching static event through FuncDispatcher.InvokeEventHandlerInUiThread
 * with a null sender. Subscribe and the profile retrieval also write into pd.CurrentUser, so that
 * object is shared with the thread-pool worker while the call runs.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Text;
using System.Threading;

using Imps.Common;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Client.Base;
using Imps.Client.Base.Comm;

namespace Imps.Client.Core
{
    /// <summary>
    /// Provisioning服务调用方法集
    /// </summary>
    public static class Provisioning
    {
        #region 常量定义
        /// <summary>
        /// Mobile number sent in the system-configuration request when the caller's ProvsionData
        /// has an empty MobileNo.
        /// </summary>
        private const string NoExisitMobileNo = "13910000000";
        /// <summary>
        /// Sent as RequestSource in the subscribe form body.
        /// </summary>
        private const string RequestSource = "Client.Pc.RichClient.";
        /// <summary>
        /// Sent as ExternalOrderFlag in the subscribe form body.
        /// </summary>
        private const string externalOrderFlag = "0";
        /// <summary>
        /// Sent as SendSuccessNotifySms in the subscribe form body; formatting the int gives the
        /// digit as text.
        /// </summary>
        private const int SendSuccssNotify = 1;
        /// <summary>
        /// Sent as p1 in the fee-information query string.
        /// </summary>
        private const string BasicServiceEnum = "Imps";
        /// <summary>
        /// Sent as T in the agreement query string.
        /// </summary>
        private const string SvcAgreement = "SvcAgreement";
        /// <summary>
        /// Sent as T in the fee-information query string.
        /// </summary>
        private const string FeeText = "FeeText";
        /// <summary>
        /// Sent as p2 in both the fee and the agreement query strings.
        /// </summary>
        private const string SizeValue = "L";
        #endregion

        #region 事件定义
        /// <summary>
        /// 设置获取系统配置后的回调函数
        /// </summary>
        public static event EventHandler<SysCfgEventArgs> OnSysCfgRecived;

        /// <summary>
        /// 设置调用开通服务后的回调函数
        /// </summary>
        public static event EventHandler<SubscribeEventArgs> OnSubscribe;

        /// <summary>
        /// 设置获取图片验证码后的回调函数
        /// </summary>
        public static event EventHandler<CertPicEventArgs> OnCertPicRecived;
        /// <summary>
        /// 设置请求发送短信验证码后的回调函数
        /// </summary>
        public static event EventHandler<CertSmsEventArgs> OnSmsCertCodeRequestSended;

        /// <summary>
        /// 设置调用修改个人资料http事件后的回调函数
        /// </summary>
        public static event EventHandler<HttpAppEventArgs> OnPorfileUpdated;

        /// <summary>
        /// 设置获取服务协议内容后的回调函数
        /// </summary>
        public static event EventHandler<AgreementEventArgs> OnAgreementRecived;

        /// <summary>
        /// 设置获取资费信息后的回调函数
        /// </summary>
        public static event EventHandler<FeeInfoEventArgs> OnFeeInformationRecived;

        /// <summary>
        /// 设置获取个人资料后的回调函数
        /// </summary>
        public static event EventHandler<ProfileRetrivedEventArgs> OnProfileRetrived;
        #endregion
        #region 公有方法
        #region 获取系统配置
        /// <summary>
        /// 向指定的服务器发送http post请求，获取系统配置
        /// </summary>
        public static void GetSysCfg(ProvsionData args)
        {
            // Returns before any network work. The outcome arrives only through OnSysCfgRecived,
            // which every caller shares, so two overlapping calls reach the same handlers with
            // nothing in the args to tell them apart.
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetSysCfg), args);
        }
        /// <summary>
        /// Posts a small XML document to UriGetSysCfg and hands the raw status code and body to
        /// OnSysCfgRecived without parsing them. A null argument or an empty URL still raises the
        /// event, with a default SysCfgEventArgs.
        /// </summary>
        internal static void InnerGetSysCfg(object args)
        {
            // Names a pool thread only while it has no name yet; a pool thread is reused later, so
            // the name stays on it after this work item ends.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[GetSysCfg]";

            // A state object that is not a ProvsionData becomes null here and takes the same path
            // as a null argument.
            ProvsionData pd = args as ProvsionData;
            var result = new SysCfgEventArgs();

            // This check uses IsNullOrEmpty on the URL, while the other workers test Length, which
            // throws on a null URL instead of skipping.
            if (pd != null && !String.IsNullOrEmpty(pd.ProvsionUrl.UriGetSysCfg))
            {
                int httpStatusCode = 0;
                string responseHeader = string.Empty;
                // Any non-empty caller number replaces the default constant, so the constant is
                // sent only when MobileNo has length zero.
                string noExisitMobileNo = NoExisitMobileNo;
                if (pd.MobileNo.Length > 0)
                {
                    noExisitMobileNo = pd.MobileNo;
                }

                try
                {
                    // The third argument is true here and in the other calls that write a request
                    // body, and false in the calls that write none.
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(pd.ProvsionUrl.UriGetSysCfg, null, true, false);

                    using (var rs = request.GetRequestStream())
                    {
                        using (var sw = new XmlTextWriter(rs, System.Text.Encoding.UTF8))
                        {
                            // Produces <config><user mobile-no=".."/><client type="PC"
                            // version="1.0.0" platform="W5.1"/><servers
                            // version="0"/><http-applications version="0"/></config>. No
                            // WriteStartDocument call is made, so no XML declaration is written.
                            // The writer must be disposed before GetResponse so the body is
                            // flushed and the request stream closed.
                            sw.WriteStartElement(@"config");
                            sw.WriteStartElement(@"user");
                            sw.WriteAttributeString(@"mobile-no", noExisitMobileNo);
                            sw.WriteEndElement();
                            sw.WriteStartElement(@"client");
                            sw.WriteAttributeString(@"type", "PC");
                            sw.WriteAttributeString(@"version", "1.0.0");
                            sw.WriteAttributeString(@"platform", "W5.1");
                            sw.WriteEndElement();
                            sw.WriteStartElement(@"servers");
                            sw.WriteAttributeString(@"version", "0");
                            sw.WriteEndElement();
                            sw.WriteStartElement(@"http-applications");
                            sw.WriteAttributeString(@"version", "0");
                            sw.WriteEndElement();
                            sw.WriteEndElement();
                        }
                    }

                    // GetResponse throws WebException for non-success statuses, so only success
                    // responses are read on this path.
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        httpStatusCode = Convert.ToInt32(response.StatusCode);

                        using (var sr = response.GetResponseStream())
                        {
                            using (var sread = new StreamReader(sr))
                            {
                                responseHeader = sread.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    // An HTTP error still carries a response, so its status and body are kept and
                    // the caller can inspect the server's error document. A null Response means no
                    // HTTP reply arrived, for example a connection failure.
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            httpStatusCode = Convert.ToInt32(r.StatusCode);

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            // Set only when no response arrived. When the server answered with an
                            // error status, ErrorMessage stays empty and the caller must judge the
                            // status and body.
                            result.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }
                    // Stored in both WebException branches, with or without a response.
                    result.WebException = uriEx;
                    ClientLogger.WriteBizOperation("开通服务——获取系统配置", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    // Covers failures outside the web stack. Because the status was never assigned
                    // here, it reaches the event as 0.
                    ClientLogger.WriteBizOperation("开通服务——获取系统配置", ex.ToString(), Imps.Base.Level.UserOperaError);
                    result.ErrorMessage = "未知错误！";
                }

                // Assigned after the try, so the event always carries the last status and body
                // seen, or 0 and an empty string when nothing was read.
                result.HttpStautsCode = httpStatusCode;
                result.ResponseBody = responseHeader;
            }
            // Raised on every path of this method, whether or not a request was sent.
            FuncDispatcher.InvokeEventHandlerInUiThread<SysCfgEventArgs>(null, OnSysCfgRecived, result);
        }

        #endregion

        #region 开通基础服务
        /// <summary>
        /// 向指定的服务器发送http post请求，开通基础服务
        /// </summary>
        public static void Subscribe(ProvsionData args)
        {
            // Queues the subscribe work and returns; OnSubscribe delivers the outcome.
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerSubscribe), args);
        }
        /// <summary>
        /// Posts a URL-encoded form with the mobile number, password and SMS code to UriSubSvc. It
        /// then parses the reply's user or error element into SubscribeEventArgs and, on a user
        /// element, updates pd.CurrentUser. The event is raised even when pd is null or the URL is
        /// empty.
        /// </summary>
        internal static void InnerSubscribe(object data)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[Subscribe]";

            ProvsionData pd = data as ProvsionData;
            var result = new SubscribeEventArgs();
            if (pd != null)
            {
                int httpStatusCode = 0;
                string responseHeader = string.Empty;
                // The repeated null test is redundant inside the outer check, but the Length test
                // still decides whether any request is made.
                if (pd != null && pd.ProvsionUrl.UriSubSvc.Length > 0)
                {
                    // Only the password goes through HttpWebRequestHelper.UrlEncode; MobileNo,
                    // SmsValiCode and the OEM tag are inserted as given. Example:
                    // MobileNo=M&Password=P'&ValidateCode=C&RequestSource=Client.Pc.RichClient.&ExternalOrderFlag=0&SendSuccessNotifySms=1&OemTag=T,
                    // where P' is the encoded password.
                    string requestParam = String.Format("MobileNo={0}&Password={1}&ValidateCode={2}&RequestSource={3}&ExternalOrderFlag={4}&SendSuccessNotifySms={5}&OemTag={6}"
                        , pd.MobileNo
                        , HttpWebRequestHelper.UrlEncode(pd.Password)
                        , pd.SmsValiCode
                        , RequestSource
                        , externalOrderFlag
                        , SendSuccssNotify
                        , Configuration.FixedClientSetting.OemSetting.OemTag);
                    // ContentLength is set from this byte array, not from the string, so
                    // multi-byte UTF-8 characters are counted correctly.
                    byte[] requestBody = System.Text.Encoding.UTF8.GetBytes(requestParam);

                    try
                    {
                        string uriToSubscribe = pd.ProvsionUrl.UriSubSvc;

                        // Same factory call as the other POST requests, with a form content type
                        // set just below.
                        HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uriToSubscribe, null, true, false);
                        request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                        request.ContentLength = requestBody.Length;
                        using (var rs = request.GetRequestStream())
                        {
                            rs.Write(requestBody, 0, requestBody.Length);
                        }
                        // Reads the success body so the XML parse further down can run on it.
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            httpStatusCode = Convert.ToInt32(response.StatusCode);

                            using (var sr = response.GetResponseStream())
                            {
                                using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sread.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch (WebException uriEx)
                    {
                        // The error response body is kept so that its XML error element can still
                        // set ProvisionErrorCode below.
                        using (var r = uriEx.Response as HttpWebResponse)
                        {
                            if (r != null)
                            {
                                httpStatusCode = Convert.ToInt32(r.StatusCode);

                                using (var rs = r.GetResponseStream())
                                {
                                    using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                    {
                                        responseHeader = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                        // Builds the message from ProvisionBizCode.GetErrorCode with the step
                        // number 1105 and the caught exception, whether or not a response arrived.
                        result.ErrorMessage = String.Format("开通服务过程中发生错误（错误码：{0})！", ProvisionBizCode.GetErrorCode(1105, uriEx));
                        result.WebException = uriEx;
                        ClientLogger.WriteBizOperation("开通服务——开通基础服务", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    catch (Exception ex)
                    {
                        // No ErrorMessage is set on this path, so the caller sees status 0 and an
                        // empty message unless the parse below changes them.
                        ClientLogger.WriteBizOperation("开通服务——开通基础服务", ex.ToString(), Imps.Base.Level.UserOperaError);
                    }

                    // Stays 0 when the request failed before any response, which lets a handler
                    // tell a network failure from an HTTP error.
                    result.HttpStautsCode = httpStatusCode;

                    // Parses any body that was read, success or error alike.
                    if (responseHeader.Length > 0)
                    {
                        XmlDocument xd = new XmlDocument();
                        try
                        {
                            xd.LoadXml(responseHeader);
                            // Both elements are looked up directly under the root; the response
                            // may contain one, both or neither.
                            XmlNode userNode = xd.DocumentElement.SelectSingleNode("user");
                            XmlNode errorNode = xd.DocumentElement.SelectSingleNode("error");

                            if (userNode != null)
                            {
                                // Attributes[...] yields null for a missing attribute, so reading
                                // .Value on it throws. The catch below then replaces ErrorMessage,
                                // including the one set for a WebException.
                                result.Sid = userNode.Attributes["sid"].Value;
                                result.Uri = userNode.Attributes["uri"].Value;
                                bool isFreshUser = false;
                                // A value that is not "true" or "false" in any casing leaves the
                                // flag false.
                                bool.TryParse(userNode.Attributes["is-fresh-user"].Value, out isFreshUser);
                                result.IsFreshUser = isFreshUser;
                                bool isFreeUser = false;
                                bool.TryParse(userNode.Attributes["is-free-user"].Value, out isFreeUser);
                                result.IsFreeUser = isFreeUser;

                                // These writes to pd.CurrentUser happen before free-end-month is
                                // read, so a reply missing that attribute still changes the user's
                                // mobile number and password.
                                pd.CurrentUser.PersonalInfo.MobileNo = pd.MobileNo;

                                // When SSIEncryptLoginLimited is off, the stored password is the
                                // result of HashPassword over the UTF-8 bytes of the entered
                                // password; when it is on, the entered text is stored as given.
                                if (!FuncLimitedSetting.SSIEncryptLoginLimited)
                                {
                                    pd.CurrentUser.Password = pd.CurrentUser.HashPassword(Encoding.UTF8.GetBytes(pd.Password));
                                }
                                else
                                {
                                    pd.CurrentUser.Password = pd.Password;
                                }

                                // Read last, after the user object has been updated.
                                result.FreeEndMonth = userNode.Attributes["free-end-month"].Value;
                            }
                            // Evaluated independently of the user element, so a reply holding both
                            // sets the user fields and the error code.
                            if (errorNode != null)
                            {
                                int errorCode = 0;
                                int.TryParse(errorNode.Attributes["code"].Value, out errorCode);
                                result.ProvisionErrorCode = errorCode;
                            }
                        }
                        catch (Exception ex)
                        {
                            result.ErrorMessage = "开通服务过程中出现未知错误，请重试！";
                            ClientLogger.WriteBizOperation("开通服务——开通基础服务", ex.ToString(), Imps.Base.Level.UserOperaError);
                        }
                    }
                }
            }
            // Raised on every path, including a null argument, with whatever fields were filled.
            FuncDispatcher.InvokeEventHandlerInUiThread<SubscribeEventArgs>(null, OnSubscribe, result);
        }
        #endregion

        #region 获取图片验证码
        /// <summary>
        /// 向指定的服务器发送http get请求，获取图片验证码
        /// </summary>
        public static void GetCertPic(ProvsionData args)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetCertPic), args);
        }
        /// <summary>
        /// Fetches the picture verification code with a bodyless request to UriGetPic and decodes
        /// the pic-certificate element into a session id and an image for OnCertPicRecived.
        /// </summary>
        internal static void InnerGetCertPic(object args)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[GetCertPic]";

            ProvsionData pd = args as ProvsionData;
            var result = new CertPicEventArgs();

            if (pd != null && pd.ProvsionUrl.UriGetPic.Length > 0)
            {
                int httpStatusCode = 0;
                string responseHeader = string.Empty;
                try
                {
                    // Passes false as the third argument, like the other calls that write no
                    // request body.
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(pd.ProvsionUrl.UriGetPic, null, false, false);

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        httpStatusCode = Convert.ToInt32(response.StatusCode);

                        using (var sr = response.GetResponseStream())
                        {
                            using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                            {
                                responseHeader = sread.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    // Keeps an error response's status and body so its error element can still be
                    // parsed below.
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            httpStatusCode = (int)r.StatusCode;

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            result.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }
                    result.WebException = uriEx;
                    ClientLogger.WriteBizOperation("开通服务——获取图片验证码", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = "未知错误！";
                    ClientLogger.WriteBizOperation("开通服务——获取图片验证码", ex.ToString(), Imps.Base.Level.UserOperaError);
                }
                finally
                {
                    // The finally block stores status and body on every outcome of the request,
                    // even after a generic exception.
                    result.HttpStautsCode = httpStatusCode;
                    result.ResponseBody = responseHeader;
                }

                // An error status that came back with an XML body is parsed the same way as a
                // success body.
                if (responseHeader.Length > 0)
                {

                    XmlDocument xd = new XmlDocument();
                    try
                    {
                        xd.LoadXml(responseHeader);
                        XmlNode xn = xd.DocumentElement.SelectSingleNode("pic-certificate");
                        XmlNode errs = xd.DocumentElement.SelectSingleNode("error");
                        // A missing id or pic attribute throws on .Value and ends in the catch
                        // below with a generic message. Base64ToImage failures land there too.
                        if (xn != null)
                        {
                            result.SessionID = xn.Attributes["id"].Value;
                            result.CertPic = ImageHelper.Base64ToImage(xn.Attributes["pic"].Value);
                        }

                        // Checked after the picture, so a reply with both elements ends with
                        // CertPic null and the error code and message set.
                        if (null != errs)
                        {
                            int err;
                            int.TryParse(errs.Attributes["code"].Value, out err);
                            result.ProvisionErrorCode = err;
                            result.ErrorMessage = "获取图片验证码失败！";
                            result.CertPic = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ErrorMessage = "未知错误！";
                        ClientLogger.WriteBizOperation("开通服务——获取图片验证码", ex.ToString(), Imps.Base.Level.UserOperaError);
                    }
                }
            }

            // Raised on every path, including when pd is null or the URL is empty.
            FuncDispatcher.InvokeEventHandlerInUiThread<CertPicEventArgs>(null, OnCertPicRecived, result);
        }

        #endregion

        #region 获取短信验证码
        /// <summary>
        /// 向指定的服务器发送http post请求，获取短信验证码
        /// </summary>
        public static void GetSmsCertCode(ProvsionData args)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetSmsCertCode), args);
        }
        /// <summary>
        /// Asks the server to send an SMS code by posting the picture-code session id, the typed
        /// picture code and the mobile number to UriGetSms. OnSmsCertCodeRequestSended reports the
        /// outcome.
        /// </summary>
        internal static void InnerGetSmsCertCode(object args)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[Get SMS]";

            ProvsionData pd = args as ProvsionData;
            var result = new CertSmsEventArgs();
            if (pd != null && pd.ProvsionUrl.UriGetSms.Length > 0)
            {
                string responseHeader = string.Empty;
                // No field is URL-encoded. With session id S, code C and number M the body is
                // PicCertSessionId=S&PicCertCode=C&MobileNo=M.
                string requestParam = String.Format("PicCertSessionId={0}&PicCertCode={1}&MobileNo={2}"
                    , pd.PicCertSessionId
                    , pd.CertPicCode
                    , pd.MobileNo);
                byte[] requestBody = System.Text.Encoding.UTF8.GetBytes(requestParam);

                try
                {
                    // A POST with a form content type; ContentLength again comes from the UTF-8
                    // byte count.
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(pd.ProvsionUrl.UriGetSms, null, true, false);
                    request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    request.ContentLength = requestBody.Length;

                    using (var rs = request.GetRequestStream())
                    {
                        rs.Write(requestBody, 0, requestBody.Length);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // The status goes straight into the result here, unlike the steps that use
                        // a local variable first.
                        result.HttpStautsCode = Convert.ToInt32(response.StatusCode);

                        using (var sr = response.GetResponseStream())
                        {
                            using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                            {
                                responseHeader = sread.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            result.HttpStautsCode = Convert.ToInt32(r.StatusCode);

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                    }
                    result.WebException = uriEx;
                    // The status is still 0 when no response arrived, so that case takes the
                    // default branch. 400 gets the wrong-code text; 423 and every other status
                    // share one generic text. All three include the code from GetErrorCode for
                    // step 1103.
                    switch (result.HttpStautsCode)
                    {
                        case 400:
                            result.ErrorMessage = String.Format("验证码填写错误，请您认真核对后，重新填写！错误码：{0}", ProvisionBizCode.GetErrorCode(1103, uriEx));
                            break;
                        case 423:
                            result.ErrorMessage = String.Format("获取短信验证码过程中出现错误，错误码：{0}", ProvisionBizCode.GetErrorCode(1103, uriEx));
                            break;
                        default:
                            result.ErrorMessage = String.Format("获取短信验证码过程中出现错误，错误码：{0}", ProvisionBizCode.GetErrorCode(1103, uriEx));
                            break;
                    }
                    ClientLogger.WriteBizOperation("开通服务——获取短信验证码", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    // Sets no message, so a non-web failure with no body reaches the handler with
                    // an empty ErrorMessage.
                    ClientLogger.WriteBizOperation("开通服务——获取短信验证码", ex.ToString(), Imps.Base.Level.UserOperaError);
                }
                finally
                {
                    // Stored on every outcome, so the handler receives the raw body next to any
                    // parsed code.
                    result.ResponseBody = responseHeader;
                }

                // Only the error element is read from the body; nothing else in a reply is used.
                if (!String.IsNullOrEmpty(responseHeader))
                {
                    XmlDocument xd = new XmlDocument();
                    try
                    {
                        xd.LoadXml(responseHeader);
                        XmlNode errs = xd.DocumentElement.SelectSingleNode("error");
                        if (null != errs)
                        {
                            int err;
                            int.TryParse(errs.Attributes["code"].Value, out err);
                            result.ProvisionErrorCode = err;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.WriteBizOperation("开通服务——获取短信验证码",ex.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    // Fills ErrorMessage with a generic retry text when the WebException branch
                    // has not already set one.
                    if (String.IsNullOrEmpty(result.ErrorMessage))
                    {
                        result.ErrorMessage = "获取短信验证码过程中出现错误，请重试！";
                    }
                }
            }
            // Raised on every path, including a null argument or an empty URL.
            FuncDispatcher.InvokeEventHandlerInUiThread<CertSmsEventArgs>(null, OnSmsCertCodeRequestSended, result);
        }

        #endregion

        #region 设置个人资料

        /// <summary>
        /// 向指定的服务器发送http post请求，设置个人资料
        /// </summary>
        public static void SetProfile(ProvsionData args)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerSetProfile), args);
        }
        /// <summary>
        /// Posts the user's proposed profile changes to UriSetProfile and reports through
        /// OnPorfileUpdated. A reply is taken as accepted only when a non-empty body parses as XML.
        /// </summary>
        internal static void InnerSetProfile(object args)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[SetProfile]";

            ProvsionData pd = args as ProvsionData;
            var result = new HttpAppEventArgs(); 
            if (pd != null && pd.ProvsionUrl.UriSetProfile.Length > 0)
            {
                // With no pending change (IsModified false and no proposed nickname or gender),
                // nothing is sent and the event is raised with an empty result.
                if(pd.IsModified || pd.CurrentUser.PersonalInfo.Nickname.HasProposedValue || pd.CurrentUser.PersonalInfo.Gender.HasProposedValue)
                { 
                    string responseHeader = string.Empty;
                    // CommitProposedString on the user's personal info supplies the request body.
                    string requestParam = pd.CurrentUser.PersonalInfo.CommitProposedString();
                    byte[] requestBody = System.Text.Encoding.UTF8.GetBytes(requestParam);

                    // new Uri throws UriFormatException for a string that is not an absolute URI.
                    // This runs outside the try block, so such an exception is not caught by this
                    // method.
                    string sipUri = pd.ProvsionUrl.UriSetProfile;
                    string bizHost = new Uri(sipUri).Host;

                    try
                    {
                        // This call and the one in InnerRetriveProfile pass true as the fourth
                        // argument, while the other calls here pass false.
                        HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(pd.ProvsionUrl.UriSetProfile, null, true, true);
                        request.ContentType = "text/xml; charset=utf-8";
                        request.ContentLength = requestBody.Length;

                        using (var rs = request.GetRequestStream())
                        {
                            rs.Write(requestBody, 0, requestBody.Length);
                        }

                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            int httpStatusCode = Convert.ToInt32(response.StatusCode);

                            using (var sr = response.GetResponseStream())
                            {
                                using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sread.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch (WebException uriEx)
                    {
                        // On an HTTP error the status is copied into the result and the error body
                        // is kept for the parse check below.
                        using (var r = uriEx.Response as HttpWebResponse)
                        {
                            if (r != null)
                            {
                                result.HttpStautsCode = Convert.ToInt32(r.StatusCode);

                                using (var rs = r.GetResponseStream())
                                {
                                    using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                    {
                                        responseHeader = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                        result.WebException = uriEx;
                        // The message offers retrying or skipping this step; the code comes from
                        // GetErrorCode for step 1109.
                        result.ErrorMessage = String.Format("保存您的个人资料的时候发生错误（错误码：{0})。\r\n您可以选择继续重试，或者跳过此步骤。", ProvisionBizCode.GetErrorCode(1109, uriEx));
                        ClientLogger.WriteBizOperation("开通服务——设置个人信息",uriEx.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    catch (Exception ex)
                    {
                        // No message is set here; the empty-body branch below fills one in when no
                        // body was read.
                        ClientLogger.WriteBizOperation("开通服务——设置个人信息",ex.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    finally
                    {
                        result.ResponseBody = responseHeader;
                    }

                    // The body is loaded only to confirm it is well-formed XML; no element from it
                    // is read.
                    if (responseHeader.Length > 0)
                    {
                        try
                        {
                            XmlDocument xd = new XmlDocument();
                            // A parse failure adds the generic message only when no WebException
                            // message is already present.
                            xd.LoadXml(responseHeader);
                        }
                        catch (Exception ex)
                        {
                            if (string.IsNullOrEmpty(result.ErrorMessage))
                            {
                                result.ErrorMessage = "保存您的个人资料的时候发生错误。\r\n您可以选择继续重试，或者跳过此步骤。！";
                            }
                            ClientLogger.WriteBizOperation("开通服务——设置个人信息",ex.ToString(), Imps.Base.Level.UserOperaError);
                        }
                    }
                    else if (string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        // An empty body with no earlier message also counts as a failure, so the
                        // handler always gets a message when the server sent nothing.
                        result.ErrorMessage = "保存您的个人资料的时候发生错误。\r\n您可以选择继续重试，或者跳过此步骤。！";
                    }
                }
            }

            // Raised whether or not a request was sent.
            FuncDispatcher.InvokeEventHandlerInUiThread<HttpAppEventArgs>(null, OnPorfileUpdated, result);
        }
        #endregion

        #region 获取资费信息
        /// <summary>
        /// 向指定的服务器发送http get请求，获取资费信息
        /// </summary>
        public static void GetFeeInformation(ProvsionData args)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetFeeInformation), args);
        }
        /// <summary>
        /// Fetches fee text with a bodyless request to UriGetGeneralInfo and reads version, text
        /// and second-text from the fee element into FeeInfoEventArgs.
        /// </summary>
        internal static void InnerGetFeeInformation(object args)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[GetFeeInformation]";

            ProvsionData pd = args as ProvsionData;
            var result = new FeeInfoEventArgs();
            // OnFeeInformationRecived is raised only inside this block. A null argument or an
            // empty URL ends the call without calling any handler.
            if (pd != null && pd.ProvsionUrl.UriGetGeneralInfo.Length > 0)
            {
                string responseHeader = string.Empty;

                try
                {
                    // With base URL B this yields B?T=FeeText&p1=Imps&p2=L.
                    string uriToGetFeeInfo = string.Format("{0}?T={1}&p1={2}&p2={3}", pd.ProvsionUrl.UriGetGeneralInfo, FeeText, BasicServiceEnum, SizeValue);

                    // Reads the body on success; the status is kept only in a local and is not
                    // copied into the result on this path.
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uriToGetFeeInfo, null, false, false);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        int httpStatusCode = Convert.ToInt32(response.StatusCode);

                        using (var sr = response.GetResponseStream())
                        {
                            using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                            {
                                responseHeader = sread.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    // Error responses fill HttpStautsCode and the body; a missing response sets
                    // the connection message.
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            result.HttpStautsCode = Convert.ToInt32(r.StatusCode);

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            result.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }
                    result.WebException = uriEx;
                    ClientLogger.WriteBizOperation("开通服务——获取资费信息", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteBizOperation("开通服务——获取资费信息", ex.ToString(), Imps.Base.Level.UserOperaError);
                }

                // Parses success and error bodies alike.
                if (responseHeader.Length > 0)
                {
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(responseHeader);
                        XmlNode feeNode = xd.DocumentElement.SelectSingleNode("fee");
                        XmlNode errs = xd.DocumentElement.SelectSingleNode("error");
                        // Each attribute is checked for presence before it is read, so a partial
                        // fee element never throws here. A version that does not parse leaves
                        // Version at 0.
                        if (feeNode != null)
                        {
                            if (feeNode.Attributes["version"] != null)
                            {
                                int fver = 0;
                                int.TryParse(feeNode.Attributes["version"].Value, out fver);
                                result.Version = fver;
                            }
                            if (feeNode.Attributes["text"] != null)
                            {
                                result.Text = feeNode.Attributes["text"].Value;
                            }
                            if (feeNode.Attributes["second-text"] != null)
                            {
                                result.Secondtext = feeNode.Attributes["second-text"].Value;
                            }
                        }

                        // An error element sets a fixed failure message and the numeric code, 0 if
                        // it does not parse, alongside any fee fields already read.
                        if (null != errs)
                        {
                            int err;
                            int.TryParse(errs.Attributes["code"].Value, out err);
                            result.ProvisionErrorCode = err;
                            result.ErrorMessage = "获取资费信息失败！";
                        }
                    }
                    catch (XmlException xmlEx)
                    {
                        // ResponseBody is filled only when the body is not valid XML, so the
                        // handler can see the raw text.
                        result.ResponseBody = responseHeader;
                        result.ErrorMessage = "未知错误，请重试！";
                        ClientLogger.WriteBizOperation("开通服务——获取资费信息", xmlEx.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    catch (Exception ex)
                    {
                        result.ErrorMessage = "未知错误！";
                        ClientLogger.WriteBizOperation("开通服务——获取资费信息",ex.ToString(), Imps.Base.Level.UserOperaError);
                    }
                }
                // Raised after parsing, inside the guarded block.
                FuncDispatcher.InvokeEventHandlerInUiThread<FeeInfoEventArgs>(null, OnFeeInformationRecived, result);
            }
        }
        #endregion

        #region 获取服务协议内容
        /// <summary>
        /// 向指定的服务器发送http get请求，获取服务协议内容
        /// </summary>
        public static void GetAgreement(ProvsionData args)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetAgreement), args);
        }
        /// <summary>
        /// Fetches the named service agreement from UriGetGeneralInfo and passes its text to
        /// OnAgreementRecived. The request and error handling follow the same pattern as the fee
        /// step.
        /// </summary>
        internal static void InnerGetAgreement(object args)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "[Provsion]--[GetAgreement]";

            ProvsionData pd = args as ProvsionData;
            var result = new AgreementEventArgs();
            // As in the fee step, a null argument or an empty URL returns without raising
            // OnAgreementRecived.
            if (pd != null && pd.ProvsionUrl.UriGetGeneralInfo.Length > 0)
            {
                string responseHeader = string.Empty;

                try
                {
                    // With base URL B and agreement name N this yields B?T=SvcAgreement&p1=N&p2=L.
                    // N is inserted without encoding.
                    string uriToGetFeeInfo = string.Format("{0}?T={1}&p1={2}&p2={3}", pd.ProvsionUrl.UriGetGeneralInfo, SvcAgreement, pd.AgreementName, SizeValue);

                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uriToGetFeeInfo, null, false, false);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        int httpStatusCode = Convert.ToInt32(response.StatusCode);

                        using (var sr = response.GetResponseStream())
                        {
                            using (var sread = new StreamReader(sr, System.Text.Encoding.UTF8))
                            {
                                responseHeader = sread.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            result.HttpStautsCode = Convert.ToInt32(r.StatusCode);

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            result.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }
                    result.WebException = uriEx;
                    ClientLogger.WriteBizOperation("开通服务——获取服务协议", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteBizOperation("开通服务——获取服务协议",ex.ToString(), Imps.Base.Level.UserOperaError);
                }

                if (responseHeader.Length > 0)
                {
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(responseHeader);
                        // Both elements are looked up under the root; either, both or neither may
                        // be present.
                        XmlNode agreementNode = xd.DocumentElement.SelectSingleNode("agreement");
                        XmlNode errs = xd.DocumentElement.SelectSingleNode("error");
                        if (agreementNode != null)
                        {
                            // InnerText joins all text inside the agreement element, so nested
                            // markup contributes only its text.
                            result.Agreement = agreementNode.InnerText;
                        }

                        // Sets the code and a fixed message even when agreement text was also
                        // found.
                        if (null != errs)
                        {
                            int err;
                            int.TryParse(errs.Attributes["code"].Value, out err);
                            result.ProvisionErrorCode = err;
                            result.ErrorMessage = "获取服务协议失败！";
                        }
                    }
                    catch (XmlException xmlEx)
                    {
                        // Keeps the unparsable body for the handler, as the fee step does.
                        result.ResponseBody = responseHeader;
                        result.ErrorMessage = "未知错误，请重试！";
                        ClientLogger.WriteBizOperation("开通服务——获取服务协议", xmlEx.ToString(), Imps.Base.Level.UserOperaError);
                    }
                    catch (Exception ex)
                    {
                        result.ErrorMessage = "未知错误！";
                        ClientLogger.WriteBizOperation("开通服务——获取服务协议",ex.ToString(), Imps.Base.Level.UserOperaError);
                    }
                }

                // Raised only within the guarded block.
                FuncDispatcher.InvokeEventHandlerInUiThread<AgreementEventArgs>(null, OnAgreementRecived, result);
            }

        }
        #endregion

        #region 获取个人信息
        /// <summary>
        /// 向指定的服务器发送http post请求，获取个人资料
        /// </summary>
        public static void RetriveProfile(ProvsionData args)
        {
            // Queues profile retrieval; the profile is written into pd.CurrentUser, and
            // OnProfileRetrived only signals completion and carries error details.
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerRetriveProfile), args);
        }
        /// <summary>
        /// Unlike the other workers this one does not name its thread. It posts an attribute list
        /// to UriGetProfile, loads the personal element into pd.CurrentUser.PersonalInfo, and then
        /// refreshes the portrait.
        /// </summary>
        private static void InnerRetriveProfile(object args)
        {
            // Only HttpStautsCode and WebException are ever set on this object here; the profile
            // fields it declares are not filled by this method.
            var result = new ProfileRetrivedEventArgs();

            ProvsionData pd = args as ProvsionData;
            if (pd != null && pd.ProvsionUrl.UriGetProfile.Length > 0)
            {
                string responseHeader = string.Empty;

                // GetAttributeListString on pd supplies the request body listing the attributes to
                // fetch.
                string requestParam = pd.GetAttributeListString();
                byte[] requestBody = System.Text.Encoding.UTF8.GetBytes(requestParam);

                string sipUri = pd.ProvsionUrl.UriGetProfile;
                string bizHost = new Uri(sipUri).Host;

                try
                {
                    // Posted as text/xml with no charset, while the body bytes are UTF-8.
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(pd.ProvsionUrl.UriGetProfile, null, true, true);
                    request.ContentType = "text/xml";
                    request.ContentLength = requestBody.Length;

                    using (var rs = request.GetRequestStream())
                    {
                        rs.Write(requestBody, 0, requestBody.Length);
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        int httpStatusCode = Convert.ToInt32(response.StatusCode);

                        using (var rs = response.GetResponseStream())
                        {
                            using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                            {
                                responseHeader = sr.ReadToEnd();
                            }
                        }
                    }
                }
                catch (WebException uriEx)
                {
                    // An HTTP error copies the status and keeps the error body, which is then
                    // parsed like a success body.
                    using (var r = uriEx.Response as HttpWebResponse)
                    {
                        if (r != null)
                        {
                            result.HttpStautsCode = Convert.ToInt32(r.StatusCode);

                            using (var rs = r.GetResponseStream())
                            {
                                using (var sr = new StreamReader(rs, System.Text.Encoding.UTF8))
                                {
                                    responseHeader = sr.ReadToEnd();
                                }
                            }
                        }
                    }
                    result.WebException = uriEx;
                    ClientLogger.WriteBizOperation("开通服务——获取个人资料", uriEx.ToString(), Imps.Base.Level.UserOperaError);
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteBizOperation("开通服务——获取个人资料",ex.ToString(), Imps.Base.Level.UserOperaError);
                }
                // An error body that parses but has no personal element leaves PersonalInfo
                // unchanged.
                if (responseHeader.Length > 0)
                {
                    try
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(responseHeader);
                        XmlNode perNode = xd.DocumentElement.SelectSingleNode("personal");
                        if (perNode != null)
                        {
                            // Changes pd.CurrentUser from this pool thread while the caller may
                            // still hold the same object.
                            pd.CurrentUser.PersonalInfo.LoadPersonalXmlNode(perNode);
                        }
                    }
                    catch (XmlException xme)
                    {
                        ClientLogger.WriteBizOperation("开通服务——获取个人资料",xme.ToString(), Imps.Base.Level.UserOperaError);

                        // Clearing the body on any parse or load failure is what stops the
                        // portrait step below from running.
                        responseHeader = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.WriteBizOperation("开通服务——获取个人资料",ex.ToString(), Imps.Base.Level.UserOperaError);

                        responseHeader = string.Empty;
                    }
                }

                // Runs whenever a body was read and parsed, even when the body held no personal
                // element.
                if (responseHeader.Length > 0)
                {
                    PortraitHelper ph = new PortraitHelper(pd.CurrentUser);

                    // PortraitHelper is built around the current user, and GetPortrait is given
                    // the personal info just loaded. Its result is set with an empty second
                    // argument.
                    pd.CurrentUser.PersonalInfo.SetPortrait(ph.GetPortrait((PersonalInfoBase)pd.CurrentUser.PersonalInfo), string.Empty);
                }
            }
            // Raised on every path, including a null argument or an empty URL.
            FuncDispatcher.InvokeEventHandlerInUiThread<ProfileRetrivedEventArgs>(null, OnProfileRetrived, result);
        }
        #endregion

        #region 内部辅助成员
        /// <summary>
        /// Copies the attributes of a personal element into a ProfileRetrivedEventArgs by attribute
        /// name. Names not listed in the switch are ignored, and attributes missing from the node
        /// leave the matching fields unchanged.
        /// </summary>
        private static void LoadPersonalXmlNode(XmlNode personalNode, ProfileRetrivedEventArgs pea)
        {
            foreach (XmlAttribute xa in personalNode.Attributes)
            {
                switch (xa.Name)
                {
                    case "nickname":
                        pea.Nickname = xa.Value;
                        break;
                    case "name":
                        pea.Name = xa.Value;
                        break;
                    case "portrait-crc":
                        pea.PortraitCrc = xa.Value;
                        break;
                    case "gender":
                        pea.Gender = EnumHelper.IntStrToEnum<Gender>(xa.Value);
                        break;
                    case "birthday-valid":
                        // Only the exact string "1" gives true; "true", "0" or any other text
                        // gives false.
                        pea.BirthDateValid = (xa.Value == "1") ? true : false;
                        break;
                    case "birth-date":
                        DateTime birthDate;
                        // A value that TryParse rejects becomes 1 January 1900 rather than leaving
                        // the field unset; the catch falls back to the same date.
                        try
                        {
                            if (!DateTime.TryParse(xa.Value, out birthDate)) 
                            {
                                birthDate = new DateTime(1900, 1, 1);
                            }
                        }
                        catch
                        {
                            birthDate = new DateTime(1900, 1, 1);
                        }
                        pea.BirthDate = birthDate;
                        break;
                    case "profile":
                        pea.Notes = xa.Value;
                        break;
                    case "blood-type":
                        pea.BloodType = EnumHelper.IntStrToEnum<BloodType>(xa.Value);
                        break;
                    case "job-title":
                        pea.JobTitle = xa.Value;
                        break;
                    case "home-phone":
                        pea.HomePhone = xa.Value;
                        break;
                    case "work-phone":
                        pea.WorkPhone = xa.Value;
                        break;
                    case "other-phone":
                        pea.OtherPhone = xa.Value;
                        break;
                    case "work-email":
                        pea.WorkEmail = xa.Value;
                        break;
                    case "personal-email":
                        pea.PersonalEmail = xa.Value;
                        break;
                    case "other-email":
                        pea.OtherEmail = xa.Value;
                        break;
                    case "primary-email":
                        // Parsing first normalises the text: "2" stays "2", while "abc" or an
                        // empty value becomes 0 and so "0".
                        int priEmail = 0;
                        int.TryParse(xa.Value, out priEmail);
                        // The normalised digit string is what IntStrToEnum receives, so a
                        // non-numeric attribute maps to the same value as "0".
                        pea.PrimaryEmail = EnumHelper.IntStrToEnum<EmailUseType>(priEmail.ToString());
                        break;
                    case "company":
                        pea.Company = xa.Value;
                        break;
                    case "company-website":
                        pea.CompanyWebsite = xa.Value;
                        break;
                }
            }
        }
        #endregion
        #endregion
    }
}
