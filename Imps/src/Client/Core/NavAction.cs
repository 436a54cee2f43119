/*
 * Retrieves the client's system configuration from the navigator server, or decides that the
 * locally cached copy can be used instead. LocalCacheHit loads the cached configuration once,
 * discarding caches when the navigator address or the client version has changed, and reports
 * whether the cache is complete enough to use. Execute repeats DoExecute until an attempt marks
 * itself completed. Each attempt posts an XML description of the user, the client and the versions
 * of the cached configuration sections, then passes the response XML to
 * User.Configuration.InitSysSetting. Failures are reported through the notification methods
 * inherited from LoginAction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Net.Sockets;
using System.Threading;

using Imps.Client.Utils;
using Imps.Client.Resource;
using Imps.Client.Base;
using Imps.Common;

namespace Imps.Client.Core
{
    public sealed class NavAction : LoginAction
    {
        private const string errorMessage = "获取系统配置发生错误";
        private string navUri;
        /// <summary>
        /// This stays null until LocalCacheHit has evaluated the cache; after that it holds the
        /// result, so later reads skip the reload.
        /// </summary>
        private bool? localCacheHit;

        public override LoginStage LoginStage
        {
            get { return LoginStage.RetriveSystemConfig; }
        }

        public NavAction(User user, ILoginListner listener)
            : base(user, listener)
        {
            // Rejecting an empty address here lets the rest of the class call navUri.Equals and
            // build requests without null checks.
            navUri = FixedClientSetting.Instance.NavigatorServerUri;
            if (string.IsNullOrEmpty(navUri))
            {
                throw new ArgumentNullException("navigator uri should not be null!");
            }
        }

        public override bool LocalCacheHit
        {
            get
            {
                if (!localCacheHit.HasValue)
                {
                    try
                    {
                        this.NotifyMessage("开始加载系统配置本地缓存");
                        // 确保有用户ID
                        long userId = User.Sid;
                        if (userId <= 0)
                        {
                            userId = UserAccounts.GetMappedSid(User.MobileNo);
                            this.User.Sid = userId;
                        }

                        User.Configuration.LoadSysCfg();

                        // Offline login accepts whatever was loaded. This early return, like the
                        // version-mismatch return below, leaves localCacheHit unset, so a later
                        // read repeats the whole check.
                        if (GetCurrentLoginPresence() == MainPresence.OfflineLogin)
                        {
                            return true;
                        }

                        // A changed navigator address deletes the cached settings, the stored
                        // URIs, and the persisted configuration, user info, contacts and
                        // permissions for the persisted user ID. The remaining cache is then still
                        // tested by CheckLocalCache.
                        if (!navUri.Equals(
                            User.Configuration.SystemSetting.NavigatorServerUri,
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            NotifyMessage("导航地址发生变化，清除本地相关缓存");
                            User.Configuration.ClearSysCfg();

                            long userID = User.PersistentManager.UserId;
                            string userIdStr = userID.ToString();
                            User.PersistentManager.DelUserCfgById(
                                userIdStr);
                            User.PersistentManager.DelUserInfoById(
                                userIdStr);
                            User.PersistentManager.DelContactsInfoById(
                                userIdStr);
                            User.PersistentManager.DelPermissionById(
                                userIdStr);
                            ClearUri();
                        }
                        else if (!User.Configuration.SystemSetting.ClientVersion.Equals(
                            FixedClientSetting.Instance.Version))
                        {
                            // When only the client version differs, the cached system
                            // configuration is cleared and the cache is reported as missed, so the
                            // configuration is fetched again.
                            User.Configuration.ClearSysCfg();

                            return false;
                        }

                        this.NotifyMessage("系统配置本地缓存加载完成");
                        this.localCacheHit = CheckLocalCache();
                    }
                    catch (Exception ex)
                    {
                        // Any failure while loading counts as a miss and is stored as one, so the
                        // configuration is fetched from the server instead.
                        this.localCacheHit = false;
                        this.NotifyException("系统配置本地缓存加载过程中出现错误", ex);
                    }
                }

                return localCacheHit.GetValueOrDefault(false);
            }
        }

        private bool CheckLocalCache()
        {
            bool isHit = false;
            var set = User.Configuration.SystemSetting.ServerUriSetting;
            // The cache is usable only when a server URI version above zero is recorded and both
            // the SIP-C proxy and the HTTP tunnel addresses are present. For example, a version of
            // 0 or an empty tunnel address gives a miss.
            if (User.Configuration.SystemSetting.SvrUriVerion > 0 &&
                !string.IsNullOrEmpty(set.SipcProxy) && !string.IsNullOrEmpty(set.UriHttpTunnel))
            {
                isHit = true;
            }

            return isHit;
        }

        /// <summary>
        /// 获取系统配置
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            var isCompleted = false;
            var ret = false;

            // DoExecute sets isCompleted to false only for a retryable web error, so the loop ends
            // after the first success or non-retryable failure and returns that attempt's result.
            while (!isCompleted)
            {
                ret = DoExecute(ref isCompleted);
            }

            return ret;
        }
        
        /// <summary>
        /// 获取系统配置
        /// </summary>
        /// <returns></returns>
        public bool DoExecute(ref bool isCompleted)
        {
            bool isSuccess = false;
            isCompleted = true;
            try
            {
                string postBody = GetReqStr();
                byte[] paramBytes = Encoding.UTF8.GetBytes(postBody);
                string configXml = string.Empty;
                NotifyMessage("开始获取系统配置，导航Url：" + navUri);

                HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(
                    navUri, this.User, true, false);

                ClientLogger.WriteLogin("获取系统配置的参数:", 0,
                    string.Format("Url:{0}, Post body:{1}", navUri, postBody));
                request.KeepAlive = false;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(paramBytes, 0, paramBytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // 尝试用服务器时间初始化本地时间
                    try
                    {
                        // Thu, 30 Sep 2010 06:28:11 GMT
                        string dateStr = response.Headers["Date"];
                        if (!string.IsNullOrEmpty(dateStr))
                        {
                            // The server's Date header, when present and parseable, becomes
                            // User.ServerTime. A parse failure is only reported and does not fail
                            // the fetch.
                            User.ServerTime =
                                DateTime.Parse(dateStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        NotifyException("解析服务器时间的时候发生错误", ex);
                    }

                    Stream respStream = response.GetResponseStream();

                    using (StreamReader sr = new StreamReader(respStream))
                    {
                        configXml = sr.ReadToEnd();
                    }
                }

                ClientLogger.WriteLogin("获取系统配置的服务器响应信息:", 0, configXml);
                // isSuccess is set only after InitSysSetting returns, so any exception while
                // applying the response leaves the attempt failed.
                User.Configuration.InitSysSetting(configXml);

                isSuccess = true;
                NotifyMessage("获取系统配置完成");
            }
            catch (WebException wex)
            {
                // tryTimes is inherited and decremented on every web failure. A retry requires it
                // to stay above zero after the decrement and requires
                // ExceptionHandler.IsRetryNeeded to accept the error. For example, with tryTimes 2
                // the first failure can retry and the second becomes a login failure.
                if (--tryTimes > 0 && ExceptionHandler.IsRetryNeeded(wex))
                {
                    NotifyException(errorMessage, wex);
                    isCompleted = false;
                }
                else
                {
                    NotifyLoginFailed(errorMessage, ExceptionType.WebException, wex);
                }
            }
            catch (XmlException xmlEx)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.XmlException, xmlEx);
            }
            catch (XPathException xpathEx)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.XPathException, xpathEx);
            }
            catch (ThreadAbortException abortEx)
            {
                // An aborted thread is reported only as a warning, not as a login failure.
                NotifyWarning(errorMessage, abortEx);
            }
            catch (Exception otherEx)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, otherEx);
            }

            return isSuccess;
        }

        private string GetReqStr()
        {
            string reqStr = string.Empty;
            using (StringWriter writer = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.WriteStartElement("config");

                    xmlWriter.WriteStartElement("user");
                    // The user is identified by mobile number when one is set, otherwise by Sid,
                    // which is the reverse of the preference used in the login log header.
                    if (string.IsNullOrEmpty(User.MobileNo))
                    {
                        xmlWriter.WriteAttributeString("sid", User.Sid.ToString());
                    }
                    else
                    {
                        xmlWriter.WriteAttributeString("mobile-no", User.MobileNo);
                    }
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("client");
                    xmlWriter.WriteAttributeString("type", "PC");
                    xmlWriter.WriteAttributeString("version", FixedClientSetting.Instance.Version);
                    xmlWriter.WriteAttributeString("platform", EnvHelper.GetOsString());
                    xmlWriter.WriteEndElement();

                    // This element and the ones after it carry the versions held in SystemSetting,
                    // as left by whatever LocalCacheHit loaded or cleared.
                    xmlWriter.WriteStartElement("servers");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.SvrUriVerion.ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("service-no");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.SvcNoVerion.ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("parameters");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.ParamsVerion.ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("hints");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.HintsVerion.ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("http-applications");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.HttpAppUriVerion.ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("client-config");
                    xmlWriter.WriteAttributeString(
                        "version", User.Configuration.SystemSetting.SysClientConfigVersion.ToString());
                    xmlWriter.WriteEndElement();



                    xmlWriter.WriteEndElement();
                }

                reqStr = writer.ToString();
            }

            return reqStr;
        }

        public override void Cancel()
        {
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Drops only the cached system configuration; the persisted user data deleted in
        /// LocalCacheHit is left alone.
        /// </summary>
        public override void Clear()
        {
            User.Configuration.ClearSysCfg();
        }
    }
}
