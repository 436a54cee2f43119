/*
 * Fetches the user's personal information, services, configuration and mobile-device data in one
 * SIP request during login. Execute builds an "S" request with a GetPersonalInfo event header and
 * an XML body listing each section with the locally known version. It sends the request and blocks
 * on waitPersonalInfo. Exactly one of three handlers ends the wait: final response, send failure
 * or response timeout. Each sets the shared result flag first and then signals the event. The
 * final-response handler parses a 200 body, updates the user's configuration, services and
 * personal info, and saves the changed parts through the persistent manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Imps.Client.Base;
using Imps.Client.Core.Login;
using Imps.Utils;

namespace Imps.Client.Core
{
    public sealed class PersonalInfoAction : LoginAction
    {
        /// <summary>
        /// 错误提示消息
        /// </summary>
        private const string errorMessage = "获取个人信息过程中出现错误";

        /// <summary>
        /// 操作完成状态
        /// </summary>
        private bool result = false;

        /// <summary>
        /// 是否通过了本地缓存的测试
        /// </summary>
        private bool? localCacheHit;

        /// <summary>
        /// 等待个人信息响应
        /// </summary>
        private AutoResetEvent waitPersonalInfo;


        /// <summary>
        /// 获取个人信息的Action
        /// </summary>
        /// <param name="user"></param>
        public PersonalInfoAction(User user, ILoginListner listener)
            :base(user, listener)
        {
        }

        /// <summary>
        /// 获取登录阶段
        /// </summary>
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.RetrivePersonalInfo;
            }
        }

        /// <summary>
        /// 是否通过本地缓存的检测
        /// </summary>
        public override bool LocalCacheHit
        {
            get
            {
                if (!this.localCacheHit.HasValue)
                {
                    try
                    {
                        NotifyMessage("开始加载个人信息本地缓存");
                        // The cache counts as hit only when the stored version parses to a
                        // positive integer. For example, "15" gives 15 and a hit, while "", "abc"
                        // or "-3" give 0 or less and a miss.
                        int verNum = 0;
                        if (!string.IsNullOrEmpty(User.PersonalInfo.Version))
                            int.TryParse(User.PersonalInfo.Version, out verNum);
                        this.localCacheHit = verNum > 0;
                        NotifyMessage("个人信息本地缓存加载完毕");
                    }
                    catch (Exception ex)
                    {
                        NotifyException(errorMessage, ex);
                    }
                }
                return this.localCacheHit.Value;
            }
        }

        /// <summary>
        /// 重试操作
        /// </summary>
        /// <param name="retryResult">重试结果</param>
        public override void Retry(RetryResult retryResult)
        {
            try
            {
                // A previous successful Execute only marks the retry completed, with no new
                // request. Otherwise Execute runs again and its return value becomes IsSucceed.
                if(result)
                {
                    retryResult.IsCompleted = true;
                    return;
                }
                else
                {
                    retryResult.IsSucceed = Execute();//重试.
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 执行登录
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            try
            {
                // result is cleared first, so a thread abort or an exception before any response
                // makes Execute return false.
                result = false;
                NotifyMessage("开始获取个人信息");
                SipRequest req = User.CreateSipRequest("S");
                req.Message.AddHeader(new Imps.Base.Sipc.SipcEventHeader("GetPersonalInfo"));
                using (System.IO.StringWriter writer = new System.IO.StringWriter())
                {
                    XmlHelper.CreateXmlWriterForSipRequest(writer, null, (innerWriter, state) =>
                    {
                        //personal信息
                        innerWriter.WriteStartElement("personal");
                        // The personal version attribute is written only when a local version
                        // exists. An empty version leaves the attribute out rather than sending it
                        // empty.
                        if (!string.IsNullOrEmpty(User.PersonalInfo.Version))
                        {
                            innerWriter.WriteAttributeString("version", User.PersonalInfo.Version);
                        }
                        innerWriter.WriteAttributeString("attributes", "all");
                        innerWriter.WriteEndElement();

                        //Service信息
                        innerWriter.WriteStartElement("services");
                        innerWriter.WriteAttributeString("version", User.ServiceVersion);
                        innerWriter.WriteAttributeString("attributes", "all");
                        innerWriter.WriteEndElement();

                        //config info
                        innerWriter.WriteStartElement("config");
                        // The config version comes from the user's setting, converted with
                        // ToString, while the services version is sent as stored.
                        innerWriter.WriteAttributeString("version", User.Configuration.UserSetting.CfgVersion.ToString());
                        innerWriter.WriteAttributeString("attributes", "all");
                        innerWriter.WriteEndElement();

                        // mobile device
                        innerWriter.WriteStartElement("mobile-device");
                        innerWriter.WriteAttributeString("attributes", "all");
                        innerWriter.WriteEndElement();
                    });

                    // The body is read from the writer only after the callback has written all
                    // four elements.
                    req.Message.Body = writer.ToString();
                }
                // Handlers are attached before SendSipMessage, so a fast response or failure is
                // not missed.
                req.FinalResponseReceived += this.req_FinalResponseReceived;
                req.SendMessageFailed += this.req_SendMessageFailed;
                req.WaitResponseTimeout += this.req_WaitResponseTimeout;
                if (waitPersonalInfo == null)
                    waitPersonalInfo = new AutoResetEvent(false);
                User.SendSipMessage(req);
                // A timeout here is separate from the request's own WaitResponseTimeout event. The
                // handlers on req are removed first, so a late answer cannot set result after
                // Execute returns.
                if (!waitPersonalInfo.WaitOne(TimeOut, false))
                {
                    ReflectionHelper.ClearAllEvents(req);
                    NotifyLoginFailed("获取个人信息超时", ExceptionType.SipCException, null);
                }
                NotifyMessage("获取个人信息结束");
            }
            catch (ThreadAbortException tex)
            {
                NotifyWarning(errorMessage, tex);
            }
            catch (Exception ex)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, ex);
            }

            return result;
        }

        /// <summary>
        /// The request reported that no response came in time: failure is reported with code 901,
        /// result is false and the waiter is released.
        /// </summary>
        private void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            NotifyLoginFailed(errorMessage, ExceptionType.SipCException, new SipCException(901, errorMessage));
            result = false;
            waitPersonalInfo.Set();
        }

        /// <summary>
        /// Sending failed: the same steps, with code 900.
        /// </summary>
        private void req_SendMessageFailed(object sender, FailedEventArgs e)
        {
            NotifyLoginFailed(errorMessage, ExceptionType.CommonException, new SipCException(900, errorMessage));
            result = false;
            waitPersonalInfo.Set();
        }

        private void req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            try
            {
                int statusCode = resp.Message.StatusCode;
                // Only status 200 is parsed. Any other code is reported as a failure carrying that
                // status code.
                if (statusCode == 200)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(e.Response.Message.Body);

                    // Each child of the response root is dispatched by element name, and names
                    // other than the three below are ignored.
                    foreach (XmlNode childNode in doc.DocumentElement.ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            case "config"://如果是configurtion则处理之
                                try
                                {
                                    // The save-message attribute is removed from the config node,
                                    // and then the whole document element is passed to
                                    // LoadUserSetting. A failure here is only reported and does
                                    // not fail the stage.
                                    childNode.Attributes.Remove(childNode.Attributes["save-message"]);
                                    this.User.Configuration.LoadUserSetting(doc.DocumentElement);
                                }
                                catch (Exception ex)
                                {
                                    NotifyException("加载用户配置过程中出现错误", ex);
                                }
                                break;
                            case "service"://如果是service则处理之
                                if (childNode.Attributes.Count > 0)
                                {
                                    string verStr = XmlHelper.ReadXmlAttributeString(childNode, "version", true);
                                    // When the returned version equals the current ServiceVersion,
                                    // continue moves on to the next child and skips reloading and
                                    // saving.
                                    if (verStr == User.ServiceVersion)
                                        continue;
                                    User.LoadServicesNode(childNode);
                                    User.ServiceVersion = verStr;
                                    // The saved node receives the new version attribute and the
                                    // services serialized back from the user, so the stored copy
                                    // matches what was just loaded.
                                    User.PersistentManager.SaveSubscribedServiceInfos(delegate(XmlNode node)
                                    {
                                        XmlHelper.SetNodeAttribute(node, "version", User.ServiceVersion);
                                        node.InnerXml = User.ToServiceNodeXml();               
                                    });
                                }
                                break;
                            case "personal":
                                if (childNode.Attributes.Count > 0)
                                {
                                    string verStr = XmlHelper.ReadXmlAttributeString(childNode, "version", true);
                                    // Personal data is reloaded and saved only when the server's
                                    // version differs from the local one.
                                    if (verStr != User.PersonalInfo.Version)
                                    {
                                        User.PersonalInfo.LoadPersonalXmlNode(childNode);
                                        User.PersistentManager.SaveUserInfo(User.PersonalInfo.SaveToXmlNode);
                                    }
                                }
                                break;
                        }
                    }
                    // Success is set after every child is handled, even if the config part failed
                    // above.
                    result = true;
                    waitPersonalInfo.Set();
                }
                else
                {
                    NotifyLoginFailed(errorMessage, ExceptionType.SipCException, new SipCException(resp.Message.StatusCode, errorMessage));
                    result = false;
                    this.waitPersonalInfo.Set();
                }
            }
            catch (Exception ex)
            {
                // A malformed body or any other error while handling the response counts as
                // failure and releases the waiter.
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, ex);
                result = false;
                this.waitPersonalInfo.Set();
            }
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// 对象销毁
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// 清空内存变量
        /// </summary>
        public override void Clear()
        {
        }
    }
}
