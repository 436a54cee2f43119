/*
 * Obtains the user's Uri, and the mobile number when the server sends one, as one step of login.
 * The values come either from locally persisted data or from a configured HTTP endpoint.
 * LocalCacheHit loads the stored user info and subscribed services once, remembers whether a valid
 * Uri was found, and loads the user configuration on a hit. Otherwise Execute fetches the Uri over
 * HTTP unless it is already known. It retries on retryable web errors and on a 404 result code,
 * and it always attempts the user configuration load in its finally block. Clear resets the Uri to
 * an empty IicUri.
 */
using System;
using System.Threading;
using Imps.Common;
using Imps.Client.Base;
using Imps.Utils;
using System.Xml;
using System.Xml.XPath;
using System.Net;

namespace Imps.Client.Core
{
    public sealed class GetUriAction : LoginAction
    {
        #region Constants
        private const string NN_Uri = "uri";
        private const string NN_MobileNoe = "mobile-no";
        private const string errorMessage = "获取Uri发生错误";
        private const string regUri = "(?<=if-none-match:\\s)[0-9\"#]*";
        private const string AN_Uri = "uri";
        private const string SsiCookieKey = "ssic";
        #endregion

        #region Variables
        private string getUriUrl;
        /// <summary>
        /// Null until LocalCacheHit first runs. After that, the cached answer is returned without
        /// reading persisted data again.
        /// </summary>
        private bool? localCacheHit = null;
        /// <summary>
        /// Set only after DoLoadImpsUserConfiguration succeeds, so a failed load is attempted again
        /// on the next call.
        /// </summary>
        private bool userConfigLoaded = false;
        #endregion

        #region Constructors
        public GetUriAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }
        #endregion

        #region Properties
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.RetriveUri;
            }
        }

        public override bool LocalCacheHit
        {
            get
            {
                if (!this.localCacheHit.HasValue)
                {
                    try
                    {
                        // A Sid of zero or less means there is no stored user to read, so the
                        // cache counts as a miss.
                        if (this.User.Sid > 0)
                        {
                            NotifyMessage("开始加载用户个人信息，获取Uri的本地缓存");
                            bool hit = false;
                            this.User.PersistentManager.LoadUserInfo(delegate(XmlNode node)
                            {
                                // The Uri comes from the uri attribute of the parent of the node
                                // handed to the callback. It is taken only when IicUri reports it
                                // valid. The personal info is loaded from the node in either case.
                                XmlNode userNode = node.ParentNode;
                                if (userNode != null && userNode.Attributes[AN_Uri] != null)
                                {
                                    IicUri s = new IicUri(userNode.Attributes[AN_Uri].Value);
                                    if (s.IsValid)
                                    {
                                        this.User.Uri = s;
                                        hit = true;
                                    }
                                }
                                this.User.PersonalInfo.LoadPersonalXmlNode(node);
                            });
                            this.User.PersistentManager.LoadSubscribedServiceInfos(this.User.LoadServicesNode);
                            // hit is set only inside the callback, so it reads true here only if
                            // the callback ran before LoadUserInfo returned.
                            this.localCacheHit = hit;
                            NotifyMessage("加载用户个人信息，获取Uri的本地缓存结束");
                        }
                        else
                        {
                            this.localCacheHit = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any error during loading is cached as a miss, so the stored data is not
                        // read again on later calls.
                        this.localCacheHit = false;
                        NotifyException("加载用户个人信息，获取Uri的本地缓存结束过程中出错", e);
                    }
                }

                // Runs on every read that sees a hit. LoadUserConfig returns early once it has
                // succeeded.
                if (this.localCacheHit.Value)
                {
                    LoadUserConfig();
                }
                return this.localCacheHit.Value;
            }
        }

        private void LoadUserConfig()
        {
            if (userConfigLoaded)
            {
                return;
            }

            try
            {
                this.User.DoLoadImpsUserConfiguration();
                userConfigLoaded = true;
            }
            catch (Exception e)
            {
                NotifyException(errorMessage, e);
            }
        }
        #endregion

        #region Methods
        public override bool PostLoginExecute()
        {
            return true;
        }

        private void GetUriFromServer()
        {
            // The request is skipped only when all three conditions hold: the provisioning status
            // is known, the Uri differs from the empty IicUri, and the mobile number is non-empty.
            // If any one is missing, the server is asked.
            if (this.User.ProvisionStatus != UserProvisionStatus.Unknown && //之前已经启动过了，配置信息都是可用的
                !new IicUri(string.Empty).Equals(this.User.Uri) &&
                !string.IsNullOrEmpty(this.User.MobileNo))
            {
                NotifyMessage("已经在SSIAction中成功获取Uri等属性");
                return;
            }

            NotifyMessage("开始获取Uri");
            Init();

            // Init throws when no UriGet address is configured. That exception ends in the generic
            // catch in Execute and becomes a CommonException failure.
            HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(getUriUrl, User, true, true);
            request.ContentLength = 0;
            request.KeepAlive = false;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                XmlDocument doc = GetResponseDOM(response);
                XmlNode uriNode = doc.DocumentElement.SelectSingleNode(NN_Uri);
                XmlNode mobileNode = doc.DocumentElement.SelectSingleNode(NN_MobileNoe);

                this.User.Uri = new IicUri(XmlHelper.ReadXmlAttributeString(uriNode, "value"));
                // The mobile number is replaced only when the server sends a non-empty one, so a
                // stored number survives a response that lacks it.
                if (mobileNode != null)
                {
                    string mobileNo = XmlHelper.ReadXmlAttributeString(mobileNode, "value");
                    if (!string.IsNullOrEmpty(mobileNo))
                    {
                        this.User.PersonalInfo.MobileNo = mobileNo;
                    }
                }
            }
        }

        public override bool Execute()
        {
            bool result = false;

            try 
            {
                GetUriFromServer();

                SaveUri();

                result = true;

                NotifyMessage("获取Uri完成");
            }
            catch (WebException e)
            {
                // tryTimes is an inherited counter, decremented before the check. For example,
                // with tryTimes at 3 the first two retryable failures call Execute again, and the
                // third falls through to the status checks below. Each recursive call runs its own
                // finally block, and LoadUserConfig skips work once it has succeeded.
                if ((--this.tryTimes) > 0 && ExceptionHandler.IsRetryNeeded(e))
                {
                    NotifyException(errorMessage, e);
                    result = Execute();
                }
                else
                {
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    if (response != null)
                    {
                        // A 404 status whose body result code is also "404" sends a stored user
                        // (Sid > 0) down a path that clears the Uri and runs Execute again.
                        // Because the Uri is then empty, the next GetUriFromServer cannot skip the
                        // request. A 404 status with any other result code fails at once.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            string resultCode = GetResultCode(GetResponseDOM(response));
                            if (!string.Equals("404", resultCode))
                            {
                                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e);
                                return false;
                            }

                            if (this.User.Sid > 0)
                            {
                                ClearUri();
                                result = Execute();
                            }
                            else
                            {
                                NotifyLoginFailed(errorMessage, ExceptionType.WebException, e);
                            }
                        }
                        else
                        {
                            NotifyLoginFailed(errorMessage, ExceptionType.WebException, e);
                        }
                    }
                    else
                    {
                        NotifyLoginFailed(errorMessage, ExceptionType.WebException, e);
                    }
                }
            }
            catch (XmlException e)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.XmlException, e);
            }
            catch (XPathException e)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.XPathException, e);
            }
            catch (ThreadAbortException e)
            {
                NotifyWarning(errorMessage, e);
            }
            catch (Exception e)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e);
            }
            finally 
            {
                // Runs after success, failure or abort alike, so the user configuration load is
                // attempted even when no Uri was fetched.
                LoadUserConfig();
            }
            

            return result;
        }

        private void Init()
        {
            getUriUrl = this.User.Configuration.SystemSetting.ServerUriSetting.UriGet;

            if (string.IsNullOrEmpty(getUriUrl))
            {
                    throw new NullReferenceException("getUriUri should not be null!");
            }
        }

        public override void Cancel()
        {
            
        }

        public override void Dispose()
        {

        }

        public override void Clear()
        {
            // An IicUri built from an empty string is the same value GetUriFromServer compares
            // against to decide whether the Uri is already known.
            this.User.Uri = new IicUri(string.Empty);
        }
        #endregion
    }
}
