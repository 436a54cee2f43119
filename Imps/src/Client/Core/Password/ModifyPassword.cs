/*
 * Runs a password change over HTTP as four steps: fetch system configuration, fetch a picture
 * code, request an SMS code, and submit the new password. Each step is started by a public static
 * method that queues its Inner worker on the thread pool and returns at once, so nothing here
 * enforces the order of the steps. Each worker reads its URL and inputs from a PasswordData, sends
 * the request, and captures the status code and body, including those of error responses. It
 * parses the XML reply where needed and reports only through its static event via
 * FuncDispatcher.InvokeEventHandlerInUiThread. ModifyPasswordCode holds the form-body templates,
 * ModifyPasswordBizCode builds error codes, and PasswordData with PasswordFlag carries the
 * caller's state between steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Drawing;
using System.Net;
using System.Xml;
using System.Runtime.CompilerServices;

using Imps.Utils;
using Imps.Client.Base;
using Imps.Client.Base.Comm;
using Imps.Client.Utils;


namespace Imps.Client.Core.Password
{
    /// <summary>
    /// 提供了IMPS用户来修改密码的功能
    /// </summary>
    public class ModifyPassword
    {
        #region Field
        /// <summary>
        /// Static handlers shared by all callers of this class; each is passed with a null sender
        /// to FuncDispatcher when the matching worker finishes.
        /// </summary>
        private static EventHandler<SysCfgEventArgs> _eventSysCfgHandler;
        private static EventHandler<CertPicEventArgs> _eventCertPicHandler;
        private static EventHandler<CertSmsEventArgs> _eventSmsHandler;
        private static EventHandler<HttpAppEventArgs> _eventSubmit;
        /// <summary>
        /// Sent as the mobile-no attribute by InnerGetSysCfg when PasswordData.MobileNo is empty.
        /// </summary>
        private const string NoExisitMobileNo = "13910000000";
        private const string RequestSource = "Client.Pc.RichClient.";
        private const string externalOrderFlag = "0";
        private const int SendSuccssNotify = 1;
        private const string BasicServiceEnum = "Imps";
        private const string SvcAgreement = "SvcAgreement";
        private const string FeeText = "FeeText";
        private const string SizeValue = "L";
        #endregion

        #region Event关联信令通路
        /// <summary>
        /// 系统配置回复
        /// </summary>
        public static event EventHandler<SysCfgEventArgs> OnSysCfgRecived
        {
            // Synchronized on a static accessor locks the ModifyPassword type, which keeps
            // concurrent += and -= on the shared static delegate from losing a subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _eventSysCfgHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _eventSysCfgHandler -= value;
            }
        }

        /// <summary>
        /// 图片验证码
        /// </summary>
        public static event EventHandler<CertPicEventArgs> OnCertPicRecived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _eventCertPicHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _eventCertPicHandler -= value;
            }
        }

        /// <summary>
        /// 请求短信验证码
        /// </summary>
        public static event EventHandler<CertSmsEventArgs> OnSmsCertCodeRequestSended
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _eventSmsHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _eventSmsHandler -= value;
            }
        }

        /// <summary>
        /// SMS短信验证回复
        /// </summary>
        public static event EventHandler<HttpAppEventArgs> OnSubmit
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _eventSubmit += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _eventSubmit -= value;
            }
        }
        #endregion
        #region Public Method

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="args"></param>
        public static void GetSysCfg(PasswordData args)
        {

            // Returns immediately; the result arrives later, only through OnSysCfgRecived, so
            // subscribe before calling.
            ThreadPool.QueueUserWorkItem(InnerGetSysCfg, args);

        }

        /// <summary>
        /// 获取图片验证码
        /// </summary>
        /// <param name="args"></param>
        public static void GetCertPic(PasswordData args)
        {

            // Needs UriGetPic; the reply arrives later, only through OnCertPicRecived.
            ThreadPool.QueueUserWorkItem(InnerGetCertPic, args);

        }

        /// <summary>
        /// 获取短信验证码
        /// </summary>
        /// <param name="args"></param>
        public static void GetSmsCertCode(PasswordData args)
        {

            // Needs UriGetSms plus PicCertSessionId, CertPicCode and MobileNo; the reply arrives
            // later, only through OnSmsCertCodeRequestSended.
            ThreadPool.QueueUserWorkItem(InnerGetSmsCertCode, args);

        }

        /// <summary>
        /// 提交验证码
        /// </summary>
        /// <param name="args"></param>
        public static void Submit(PasswordData args)
        {
            // Needs UriModifyPassword, MobileNo, Password and SmsValiCode; the reply arrives
            // later, only through OnSubmit.
            ThreadPool.QueueUserWorkItem(InnerSubmit, args);

        }
        #endregion
        #region Internal Method
        /// <summary>
        /// Posts an XML configuration request and reports the raw status and body without parsing
        /// them. With a null param or an empty UriGetSysCfg no request is made, and the handler
        /// still fires with a freshly constructed SysCfgEventArgs.
        /// </summary>
        internal static void InnerGetSysCfg(object args)
        {
            // Pool threads are reused, and in the .NET Framework a thread's Name can be set only
            // once, so only an unnamed thread is named; this avoids InvalidOperationException on a
            // later work item.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "[ModifyPassword]--[GetSysCfg]";
            }
            // as yields null for anything that is not a PasswordData, and the check below treats
            // that like a missing URL.
            PasswordData param = args as PasswordData;
            SysCfgEventArgs eCArgs = new SysCfgEventArgs();

            if (param != null && !(string.IsNullOrEmpty(param.UriGetSysCfg)))
            {
                int statuscode = 0;
                string responseString = string.Empty;
                #region 业务流程
                // An empty MobileNo falls back to the NoExisitMobileNo constant, so the user
                // element carries a mobile-no value either way.
                string mobileNo = ModifyPassword.NoExisitMobileNo;
                if (param.MobileNo.Length > 0)
                {
                    mobileNo = param.MobileNo;
                }

                try
                {
                    // The third argument is true here and for the two form posts, which all write
                    // a request body, and false for the picture request, which writes none.
                    HttpWebRequest wReq = ConnectionFactory.CreateHttpWebRequest(param.UriGetSysCfg, null, true, false);
                    //提交webrequest的XML正文
                    using (Stream writer = wReq.GetRequestStream())
                    {
                        // Writes a config root holding user (mobile-no), client (type PC, version
                        // 1.0.0, platform W5.1), servers (version 0) and http-applications
                        // (version 0) elements, with no XML declaration. Disposing the writer
                        // flushes it into the request stream before GetResponse is called.
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(writer, Encoding.UTF8))
                        {
                            xmlWriter.WriteStartElement("config");

                            xmlWriter.WriteStartElement("user");
                            xmlWriter.WriteAttributeString("mobile-no", mobileNo);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("client");
                            xmlWriter.WriteAttributeString("type", "PC");
                            xmlWriter.WriteAttributeString("version", "1.0.0");
                            xmlWriter.WriteAttributeString("platform", "W5.1");
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("servers");
                            xmlWriter.WriteAttributeString("version", "0");
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("http-applications");
                            xmlWriter.WriteAttributeString("version", "0");
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }
                    }

                    //获取response的XML正文
                    using (HttpWebResponse httpResponse = (HttpWebResponse)wReq.GetResponse())
                    {
                        // Convert.ToInt32 on an HttpStatusCode yields the numeric code, for
                        // example 200 for OK.
                        statuscode = Convert.ToInt32(httpResponse.StatusCode);

                        using (Stream reader = httpResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(reader))
                            {
                                responseString = sr.ReadToEnd();
                            }
                        }
                    }


                }
                catch (WebException ex)
                {
                    // A WebException with a Response means the server answered with an error
                    // status such as 500, and its status and body are still read so the handler
                    // can inspect them. With no Response, as when the connection fails, only the
                    // connection message is set. A using block accepts the null that as may
                    // return.
                    using (HttpWebResponse httpResponse = ex.Response as HttpWebResponse)
                    {
                        if (httpResponse != null)
                        {
                            statuscode = Convert.ToInt32(httpResponse.StatusCode);

                            using (Stream reader = httpResponse.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(reader, System.Text.Encoding.UTF8))
                                {
                                    responseString = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            eCArgs.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }

                    // Stored for both kinds of WebException, so handlers can tell a transport or
                    // HTTP failure from a reply that only reports an error in its body.
                    eCArgs.WebException = ex;
                    //工作日志：获取系统配置的请求未成功
                    ClientLogger.WriteBizOperation("修改密码——获取系统配置", ex.ToString());
                }
                catch (Exception ex)
                {
                    //工作日志：获取系统配置的请求未成功
                    ClientLogger.WriteBizOperation("修改密码——获取系统配置", ex.ToString());

                    // Status and body keep whatever they held when the throw happened: 0 and empty
                    // if no response had been read yet.
                    eCArgs.ErrorMessage = "未知错误！";
                }

                // Assigned after the try, so they are reported alike for success and for each
                // caught failure.
                eCArgs.HttpStautsCode = statuscode;
                eCArgs.ResponseBody = responseString;
                #endregion
            }

            //回调
            FuncDispatcher.InvokeEventHandlerInUiThread<SysCfgEventArgs>(null, _eventSysCfgHandler, eCArgs);
        }
        /// <summary>
        /// Fetches the picture code, then parses the body, from either a success or an error
        /// response, for a pic-certificate element (id and Base64 pic) and an error element (code).
        /// </summary>
        internal static void InnerGetCertPic(object args)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "[ModifyPassword]--[GetCertPic]";
            }
            
            PasswordData param = args as PasswordData;
            CertPicEventArgs eCArgs = new CertPicEventArgs();

            if (param != null && param.UriGetPic.Length > 0)
            {
                int statuscode = 0;
                string responseString = string.Empty;
                #region 业务流程
                try
                {
                    // No request stream is opened, so GetResponse sends the request with no body.
                    HttpWebRequest wReq = ConnectionFactory.CreateHttpWebRequest(param.UriGetPic, null, false, false);

                    //获取response的正文
                    using (HttpWebResponse httpResponse = (HttpWebResponse)wReq.GetResponse())
                    {
                        statuscode = Convert.ToInt32(httpResponse.StatusCode);
                        using (Stream reader = httpResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                            {
                                responseString = sr.ReadToEnd();
                            }

                        }
                    }


                }
                catch (WebException ex)
                {
                    using (HttpWebResponse httpResponse = ex.Response as HttpWebResponse)
                    {
                        if (httpResponse != null)
                        {
                            statuscode = (int)httpResponse.StatusCode;

                            using (Stream reader = httpResponse.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                                {
                                    responseString = sr.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            eCArgs.ErrorMessage = "无法连接服务器，请检查您电脑的网络环境！";
                        }
                    }

                    eCArgs.WebException = ex;
                    ClientLogger.WriteBizOperation("修改密码——获取图片验证码", ex.ToString());
                }
                catch (Exception ex)
                {
                    eCArgs.ErrorMessage = "未知错误！";
                    ClientLogger.WriteBizOperation("修改密码——获取图片验证码", ex.ToString());
                }
                finally
                {
                    // Runs after either catch as well, so status and body are set before the body
                    // is parsed below.
                    eCArgs.HttpStautsCode = statuscode;
                    eCArgs.ResponseBody = responseString;
                }

                // A body read on the WebException path is parsed too, so an error element sent
                // with an HTTP error status still reaches ProvisionErrorCode.
                if (responseString.Length > 0)
                {
                    XmlDocument reCert = new XmlDocument();

                    try
                    {
                        // The lookups below are relative to the root element, so only its direct
                        // children named pic-certificate or error are found.
                        reCert.LoadXml(responseString);

                        //获取图片验证码的结果
                        XmlNode nodeRes = reCert.DocumentElement.SelectSingleNode("pic-certificate");

                        //是否失败
                        XmlNode nodeErr = reCert.DocumentElement.SelectSingleNode("error");

                        //结果
                        if (nodeRes != null)
                        {
                            // The id is the value the SMS request expects back in
                            // PasswordData.PicCertSessionId; the pic attribute is decoded from
                            // Base64 into an Image.
                            eCArgs.SessionID = nodeRes.Attributes["id"].Value;
                            eCArgs.CertPic = ImageHelper.Base64ToImage(nodeRes.Attributes["pic"].Value);
                        }

                        //失败
                        if (nodeErr != null)
                        {
                            // TryParse leaves errorCode at 0 when the code attribute is not an
                            // integer; for example, code="abc" reports 0.
                            int errorCode = 0;
                            int.TryParse(nodeErr.Attributes["code"].Value, out errorCode);
                            eCArgs.ProvisionErrorCode = errorCode;

                            eCArgs.ErrorMessage = "获取图片验证码失败！";
                            // Checked after the result node, so a reply carrying both elements
                            // reports the error with no image, while the session id taken from
                            // pic-certificate is kept.
                            eCArgs.CertPic = null;
                        }
                    }
                    catch (Exception se)
                    {
                        // Malformed XML, or a missing id, pic or code attribute whose null entry
                        // fails on .Value, ends up here.
                        eCArgs.ErrorMessage = "未知错误！";
                        ClientLogger.WriteBizOperation("修改密码——获取图片验证码", se.ToString());
                    }

                }
                #endregion

            }
            //回调
            FuncDispatcher.InvokeEventHandlerInUiThread<CertPicEventArgs>(null, _eventCertPicHandler, eCArgs);
        }
        /// <summary>
        /// Posts a form built from GetSmsValiCode and reports the status, the body, any code from
        /// an error element, and an error message.
        /// </summary>
        internal static void InnerGetSmsCertCode(object args)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "[ModifyPassword]--[Get SMS]";
            }
            PasswordData param = args as PasswordData;
            CertSmsEventArgs eCArgs = new CertSmsEventArgs();

            if (param != null && param.UriGetSms.Length > 0)
            {
                string responseString = string.Empty;

                #region 业务流程

                StringBuilder request = new StringBuilder();

                // Example: session s1, code ab12 and mobile M give
                // PicCertSessionId=s1&PicCertCode=ab12&MobileNo=M; the values are inserted as
                // given, without URL encoding.
                request.Append(string.Format(Imps.Client.Core.Password.ModifyPasswordCode.GetSmsValiCode, param.PicCertSessionId, param.CertPicCode, param.MobileNo));

                byte[] bReq = System.Text.Encoding.UTF8.GetBytes(request.ToString());

                try
                {
                    HttpWebRequest wReq = ConnectionFactory.CreateHttpWebRequest(param.UriGetSms, null, true, false);

                    wReq.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    // ContentLength must be the UTF-8 byte count rather than the string length,
                    // because non-ASCII characters take several bytes each.
                    wReq.ContentLength = bReq.Length;

                    //POST
                    using (Stream reqStream = wReq.GetRequestStream())
                    {
                        // The request stream is disposed before GetResponse, which completes the
                        // upload of the form body.
                        reqStream.Write(bReq, 0, bReq.Length);
                    }

                    //返回结果
                    using (HttpWebResponse httpResponse = (HttpWebResponse)wReq.GetResponse())
                    {
                        eCArgs.HttpStautsCode = Convert.ToInt32(httpResponse.StatusCode);

                        using (Stream reader = httpResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                            {
                                responseString = sr.ReadToEnd();

                            }
                        }
                    }


                }
                catch (WebException ex)
                {
                    // An HTTP error reply still yields its status and body; with no Response, only
                    // the exception and the message below are recorded.
                    using (HttpWebResponse httpResponse = ex.Response as HttpWebResponse)
                    {
                        if (httpResponse != null)
                        {
                            eCArgs.HttpStautsCode = Convert.ToInt32(httpResponse.StatusCode);

                            using (Stream reader = httpResponse.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                                {
                                    responseString = sr.ReadToEnd();
                                }
                            }
                        }
                    }

                    eCArgs.WebException = ex;
                    // Only a WebException builds a message here, from the 1103 step code joined to
                    // the exception handler's result.
                    eCArgs.ErrorMessage =
                        string.Format(
                            "获取短信验证码过程中出现错误，错误码：{0}",
                            ModifyPasswordBizCode.GetErrorCode(ModifyPasswordBizCode.SendSmsCertCode, ex)
                        );
                    ClientLogger.WriteBizOperation("修改密码——获取短信验证码", ex.ToString());
                }
                catch (Exception ex)
                {
                    // Other failures, such as an exception while sending, are only logged;
                    // ErrorMessage is filled later only if a body was read.
                    ClientLogger.WriteBizOperation("修改密码——获取短信验证码", ex.ToString());
                }
                finally
                {
                    eCArgs.ResponseBody = responseString;
                }


                // Reached with a body from a success or an error response; an empty body skips
                // parsing and leaves ErrorMessage as set above, possibly empty.
                if (!string.IsNullOrEmpty(responseString))
                {
                    XmlDocument respDocument = new XmlDocument();

                    try
                    {
                        // Only an error child of the root is read, and its code becomes
                        // ProvisionErrorCode; when no error element is present, ProvisionErrorCode
                        // is not assigned.
                        respDocument.LoadXml(responseString);
                        //result
                        XmlNode respResult = respDocument.DocumentElement.SelectSingleNode("error");

                        //是否修改成功
                        if (respResult != null)
                        {
                            int errorCode = 0;
                            int.TryParse(respResult.Attributes["code"].Value, out errorCode);

                            eCArgs.ProvisionErrorCode = errorCode;
                        }
                    }
                    catch (Exception se)
                    {
                        // Malformed XML or an error element without a code attribute is logged
                        // here, and the generic message below still applies.
                        ClientLogger.WriteBizOperation("修改密码——获取短信验证码", se.ToString());
                    }

                    // Whenever a body came back and no WebException message was set, the generic
                    // retry message is filled in, whether or not an error element was found.
                    if (string.IsNullOrEmpty(eCArgs.ErrorMessage))
                    {
                        eCArgs.ErrorMessage = "获取短信验证码过程中出现错误，请重试！";
                    }
                }



                #endregion

            }
            //回调
            FuncDispatcher.InvokeEventHandlerInUiThread<CertSmsEventArgs>(null, _eventSmsHandler, eCArgs);
        }

        /// <summary>
        /// Posts the new password with the SMS code and reads the status-code attribute of the
        /// reply's root into ProvisionErrorCode, choosing an error message when that code differs
        /// from StatusOK.
        /// </summary>
        internal static void InnerSubmit(object args)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "[ModifyPassword]--[Submit]";
            }
            
            PasswordData param = args as PasswordData;
            HttpAppEventArgs eCArgs = new HttpAppEventArgs();

            if (param != null && param.UriModifyPassword.Length > 0)
            {
                string responseString = string.Empty;

                #region 业务流程

                StringBuilder request = new StringBuilder();

                // Only the password is URL-encoded, so characters such as & or = in it cannot
                // split the form into extra fields; a password a&b is sent encoded rather than
                // ending the Password value after a.
                request.Append(
                    string.Format(
                        Imps.Client.Core.Password.ModifyPasswordCode.Submit,
                        param.MobileNo,
                        HttpWebRequestHelper.UrlEncode(param.Password),
                        param.SmsValiCode
                    )
                );

                byte[] bReq = System.Text.Encoding.UTF8.GetBytes(request.ToString());

                try
                {
                    // Same creation arguments as the SMS post, since this request also writes a
                    // form body.
                    HttpWebRequest wReq = ConnectionFactory.CreateHttpWebRequest(param.UriModifyPassword, null, true, false);

                    wReq.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    wReq.ContentLength = bReq.Length;

                    //POST
                    using (Stream reqStream = wReq.GetRequestStream())
                    {
                        reqStream.Write(bReq, 0, bReq.Length);
                    }

                    //返回结果
                    using (HttpWebResponse httpResponse = (HttpWebResponse)wReq.GetResponse())
                    {
                        eCArgs.HttpStautsCode = Convert.ToInt32(httpResponse.StatusCode);

                        using (Stream reader = httpResponse.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                            {
                                responseString = sr.ReadToEnd();

                            }
                        }
                    }


                }
                catch (WebException ex)
                {
                    // An HTTP error reply still yields its status and body for the parsing below;
                    // with no Response, only the exception and message are kept.
                    using (HttpWebResponse httpResponse = ex.Response as HttpWebResponse)
                    {
                        if (httpResponse != null)
                        {
                            eCArgs.HttpStautsCode = Convert.ToInt32(httpResponse.StatusCode);

                            using (Stream reader = httpResponse.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                                {
                                    responseString = sr.ReadToEnd();
                                }
                            }
                        }
                    }

                    eCArgs.WebException = ex;
                    // The message joins the 1105 step code with the exception handler's result
                    // through GetErrorCode.
                    eCArgs.ErrorMessage = 
                        string.Format(
                              "修改密码过程中出现错误，错误码：{0}"
                            , ModifyPasswordBizCode.GetErrorCode(ModifyPasswordBizCode.SubmitModifyPassword, ex)
                        );
                    ClientLogger.WriteBizOperation("修改密码——修改密码", ex.ToString());
                }
                catch (Exception ex)
                {
                    // Non-web failures are only logged; a message is chosen below only if a body
                    // was read.
                    ClientLogger.WriteBizOperation("修改密码——修改密码", ex.ToString());

                }
                finally
                {
                    // Runs after either catch as well, so the body reaches the handler even when
                    // parsing is skipped.
                    eCArgs.ResponseBody = responseString;
                }


                if (!string.IsNullOrEmpty(responseString))
                {
                    XmlDocument respDocument = new XmlDocument();

                    try
                    {
                        // Here the root element itself carries status-code, unlike the SMS reply,
                        // which reports through an error child.
                        respDocument.LoadXml(responseString);
                        //result
                        XmlNode respResult = respDocument.DocumentElement;

                        //是否修改成功
                        if (respResult != null)
                        {
                            int errorCode = 0;
                            // A missing status-code attribute throws on .Value and is logged by
                            // the catch below; a non-numeric value parses to 0.
                            int.TryParse(respResult.Attributes["status-code"].Value, out errorCode);

                            eCArgs.ProvisionErrorCode = errorCode;
                        }

                    }
                    catch (Exception se)
                    {
                        ClientLogger.WriteBizOperation("修改密码——修改密码", se.ToString());
                    }

                    // Example: a reply whose status-code equals StatusSmsValiFailed, with no
                    // WebException message set, gets the SMS-code message; any other code that is
                    // not OK gets the generic one, and an existing WebException message is kept.
                    if (eCArgs.ProvisionErrorCode != (int)StatusCode.StatusOK)
                    {
                        if (string.IsNullOrEmpty(eCArgs.ErrorMessage))
                        {
                            if (eCArgs.ProvisionErrorCode == (int)StatusCode.StatusSmsValiFailed)
                            {
                                eCArgs.ErrorMessage = "短信验证码错误，请检查后重试！";
                            }
                            else
                            {
                                eCArgs.ErrorMessage = "修改密码过程中出现错误，请稍后重试！";
                            }
                        }
                    }
                }



                #endregion

            }
            //回调
            FuncDispatcher.InvokeEventHandlerInUiThread<HttpAppEventArgs>(null, _eventSubmit, eCArgs);
        }
        #endregion
    }
    /// <summary>
    /// 需要的request xml块
    /// </summary>
    public class ModifyPasswordCode
    {
        #region 获取 短信验证码SMS validation code
        /// <summary>
        /// 获取短信验证码需要的request xml块
        /// </summary>
        public const string GetSmsValiCode = "PicCertSessionId={0}&PicCertCode={1}&MobileNo={2}";
        #endregion
        #region 提交 SMS validation submit
        /// <summary>
        /// 验证短信验证码需要的request xml块
        /// </summary>
        public const string Submit = "MobileNo={0}&Password={1}&SmsCode={2}";
        #endregion
        #region 获取 服务协议
        /// <summary>
        /// 获取服务协议，url格式化字符串
        /// </summary>
        public const string GetGeneralInfo = "{0}?T={1}&p1={2}&p2={3}";
        #endregion


    }
    /// <summary>
    /// 错误码
    /// </summary>
    public class ModifyPasswordBizCode
    {
        #region 初始化 申请验证码 Initialization
        /// <summary>
        /// 初始化系统配置
        /// </summary>
        public const int InitSysCfg = 1100;
        #endregion
        #region 获取图片验证码 GetCertPic
        /// <summary>
        /// 获取图片验证码
        /// </summary>
        public const int GetCertPic = 1101;
        #endregion
        #region 获取短信验证码 SMS validation code
        /// <summary>
        /// 获取短信验证码
        /// </summary>
        public const int SendSmsCertCode = 1103;
        #endregion
        #region 修改密码 
        /// <summary>
        /// 修改。。。
        /// </summary>
        public const int SubmitModifyPassword = 1105;

        #endregion

        #region 错误代码
        /// <summary>
        /// Joins the step code and the result of ExceptionHandler.HandleWebException with no
        /// separator; for example, 1103 and a result of 42 give 110342.
        /// </summary>
        public static string GetErrorCode(int bizCode, WebException wEx)
        {
            return string.Format("{0}{1}", bizCode, ExceptionHandler.HandleWebException(wEx));
        }
        #endregion
    }
    /// <summary>
    /// 存储用户的状态
    /// </summary>
    public class PasswordData
    {
        #region 设置相关参数
        /// <summary>
        /// Strings start as string.Empty, so the Length tests in the workers work on a fresh
        /// instance without null checks.
        /// </summary>
        private string _mobileNo = string.Empty;
        private string _uriGetSysCfg = string.Empty;
        private string _uriGetPic = string.Empty;
        /// <summary>
        /// Target of the final form post; an empty value makes InnerSubmit skip the request and
        /// report an untouched HttpAppEventArgs.
        /// </summary>
        private string _uriModifyPassword = string.Empty;

        /// <summary>
        /// Each PasswordData gets its own PasswordFlag instance, with every flag starting false.
        /// </summary>
        private PasswordFlag _flag = new PasswordFlag();
        #endregion
        #region 获取验证码相关

        /// <summary>
        /// Sent together with CertPicCode in the SMS request as the PicCertSessionId field.
        /// </summary>
        private string _picCertSessionId = string.Empty;
        private Image _imgCertCode;
        private string _certPicCode = string.Empty;

        #endregion
        #region 获取服务协议
        private string _uriGetGeneralInfo = string.Empty;
        #endregion
        #region 发送验证码到手机

        /// <summary>
        /// Target of the SMS-code form post; it must be non-empty for InnerGetSmsCertCode to send
        /// anything.
        /// </summary>
        private string _uriGetSms = string.Empty;

        #endregion

        #region 校验短信验证码
        /// <summary>
        /// Sent by InnerSubmit as the SmsCode form field.
        /// </summary>
        private string _smsValiCode = string.Empty;
        #endregion

        #region 提交修改密码
        /// <summary>
        /// Sent by InnerSubmit, URL-encoded, as the Password form field.
        /// </summary>
        private string _password = string.Empty;

        #endregion

        #region Property
        /// <summary>
        /// 手机号码
        /// </summary>
        public string MobileNo
        {
            get { return _mobileNo; }
            set { _mobileNo = value; }

        }
        /// <summary>
        /// 获取系统配置url
        /// </summary>
        public string UriGetSysCfg
        {
            get { return _uriGetSysCfg; }
            set { _uriGetSysCfg = value; }
        }

        /// <summary>
        /// 获取图片验证码url
        /// </summary>
        public string UriGetPic
        {
            get { return _uriGetPic; }
            set { _uriGetPic = value; }
        }
        /// <summary>
        /// 修改密码url
        /// </summary>
        public string UriModifyPassword
        {
            get { return _uriModifyPassword; }
            set { _uriModifyPassword = value; }
        }
        /// <summary>
        /// 状态标志
        /// </summary>
        public PasswordFlag Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }


        /// <summary>
        /// 图片验证码
        /// </summary>
        public Image ImgCertCode
        {
            get { return _imgCertCode; }
            set { _imgCertCode = value; }
        }

        /// <summary>
        /// 图片验证码ID
        /// </summary>
        public string PicCertSessionId
        {
            get { return _picCertSessionId; }
            set { _picCertSessionId = value; }
        }

        /// <summary>
        /// 用户在图片验证码中输入的字符
        /// </summary>
        public string CertPicCode
        {
            get { return _certPicCode; }
            set { _certPicCode = value; }
        }
        /// <summary>
        /// 获取服务协议url
        /// </summary>
        public string UriGetGeneralInfo
        {
            get { return _uriGetGeneralInfo; }
            set { _uriGetGeneralInfo = value; }
        }

        /// <summary>
        /// 获取短信验证码url
        /// </summary>
        public string UriGetSms
        {
            get { return _uriGetSms; }
            set { _uriGetSms = value; }
        }

        /// <summary>
        /// 短信验证码
        /// </summary>
        public string SmsValiCode
        {
            get { return _smsValiCode; }
            set { _smsValiCode = value; }
        }

        /// <summary>
        /// 新密码
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion
    }
    /// <summary>
    /// 标志位
    /// </summary>
    public class PasswordFlag
    {
        /// <summary>
        /// Plain get/set flags with no logic of their own; each starts false.
        /// </summary>
        private bool _SysCfgInited;
        /// <summary>
        /// 申请验证码成功
        /// </summary>
        public bool SysCfgInited
        {
            get { return _SysCfgInited; }
            set { _SysCfgInited = value; }
        }
        private bool _SmsRequestSended;

        /// <summary>
        /// 发送短信验证码成功
        /// </summary>
        public bool SmsRequestSended
        {
            get { return _SmsRequestSended; }
            set { _SmsRequestSended = value; }
        }
        private bool _certPicRecived;

        /// <summary>
        /// 接收验证码url获取验证图片可以用了
        /// </summary>
        public bool CertPicRecived
        {
            get { return _certPicRecived; }
            set { _certPicRecived = value; }
        }

        private bool _AgreementRecived = false;

        /// <summary>
        /// 完成获取服务协议
        /// </summary>
        public bool AgreementRecived
        {
            get { return _AgreementRecived; }
            set { _AgreementRecived = value; }
        }


        private bool _SysCfgRefreshed;

        /// <summary>
        /// 刷新验证码
        /// </summary>
        public bool SysCfgRefreshed
        {
            get { return _SysCfgRefreshed; }
            set { _SysCfgRefreshed = value; }
        }

        private bool _isOldProfileRetrived;

        /// <summary>
        /// 是否获取到老用户的信息
        /// </summary>
        public bool IsOldProfileRetrived
        {
            get { return _isOldProfileRetrived; }
            set { _isOldProfileRetrived = value; }
        }
        
    }
}
