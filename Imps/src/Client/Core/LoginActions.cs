/*
 * Four login stages, each a LoginAction whose Execute returns success as a bool and reports
 * progress and failures through the Notify methods. SSIAuthAction makes a blocking HTTP sign-in
 * request, stores the returned ssic cookie in User.SsiCredential, and reads the user's uri, mobile
 * number and status from the response body. SipCTunnelAction creates User.SipConnection and
 * connects it to the SipC proxy on a thread-pool thread. SipCRegAction sends a register request
 * over that connection and answers a 401 with a second, authorized request. The SipC and
 * subscription actions start asynchronous work, block on an AutoResetEvent for up to TimeOut, and
 * rely on event handlers to set a result field and then signal the event; Clear undoes each
 * stage's state on User.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Core.Login;
using Imps.Client.Utils;
using static Imps.Client.Core.UserAccounts;
using Imps.Common;
using Imps.Utils;
using System.Configuration;

namespace Imps.Client.Core
{
    /// <summary>
    /// Sipc注册
    /// </summary>
    public sealed class SipCRegAction : LoginAction
    {
        #region field

        /// <summary>
        /// Shared failure text for most notifications and SipCException instances raised during
        /// registration; the two authentication-error paths use their own messages.
        /// </summary>
        const string errorMessage = "SipC注册过程中发生错误";

        /// <summary>
        /// 用于确定注册是否成功的等待事件
        /// </summary>
        AutoResetEvent waitRegResult;

        /// <summary>
        /// 注册是否成功
        /// </summary>
        bool result;

        /// <summary>
        /// sipc返回的状态码
        /// </summary>
        int sipResponseCode;

        /// <summary>
        /// Set by InnerBuidRegBody to the server-mapped login presence while the request body is
        /// written, then applied to User.Presence when a 200 response reports IsSetPresenceOK.
        /// </summary>
        Imps.Common.MainPresence curPresence;

        #endregion

        /// <summary>
        /// Execute replaces this event with a new instance on every call, so a reference taken
        /// before a call never sees that call's signal.
        /// </summary>
        public AutoResetEvent WaitRegResult
        {
            get
            {
                return waitRegResult;
            }
        }

        #region ctor

        public SipCRegAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// The one wait in Execute has to cover the first register request and, after a 401, the
        /// authorized re-send, so it allows twice the base timeout.
        /// </summary>
        public override int TimeOut
        {
            get
            {
                return base.TimeOut * 2;
            }
        }

        public override LoginStage LoginStage
        {
            get { return Imps.Client.Core.LoginStage.SipcRegister; }
        }

        public override bool LocalCacheHit
        {
            get { return false; }
        }

        #endregion

        #region Execute methods

        /// <summary>
        /// 单连接的SipC注册
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool Execute(ISipConnection connection)
        {
            // Sends the first request directly on the given connection and passes reg1Only as
            // true, so a wait timeout returns false without a login-failed notification. A 401
            // re-send from SipcAuth still goes through User.SendSipMessage, not through this
            // connection.
            return this.Execute(
                new EventHandler<SipResponseReceivedEventArgs>(this.req_FinalResponseReceived),
                new EventHandler<FailedEventArgs>(this.req_SendMessageFailed),
                new EventHandler(this.req_WaitResponseTimeout),
                connection, true);
        }

        public override bool Execute()
        {
            // Normal login path: the request goes through User.SendSipMessage, the connection
            // argument is User.SipConnection, and a wait timeout is reported as a login failure.
            return this.Execute(
                new EventHandler<SipResponseReceivedEventArgs>(this.req_FinalResponseReceived),
                new EventHandler<FailedEventArgs>(this.req_SendMessageFailed),
                new EventHandler(this.req_WaitResponseTimeout),
                User.SipConnection, false);
        }

        /// <summary>
        /// Builds and sends the first register request, then blocks until a handler signals
        /// waitRegResult or TimeOut elapses, and returns whatever result the handlers left. The
        /// caller's handlers are attached only to this first request; the authorized re-send made
        /// in SipcAuth always uses this class's own handlers, and those also end the same wait.
        /// </summary>
        public bool Execute(EventHandler<SipResponseReceivedEventArgs> finalResponseReceived,
            EventHandler<FailedEventArgs> sendMessageFailed,
            EventHandler waitResponseTimeout, ISipConnection connection, bool reg1Only)
        {
            SipRequest request = null;
            try
            {
                // A fresh event ensures that a signal left over from an earlier run cannot release
                // this wait.
                this.waitRegResult = new AutoResetEvent(false);
                this.NotifyMessage("开始SipC注册");
                // Only the 200 branch of req_FinalResponseReceived sets this to true, so a timeout
                // or exception leaves it false.
                this.result = false;

                // Init calls Clear, which runs User.ClearRegState before the new request is built.
                this.Init();

                //首次注册
                request = User.CreateSipRequest("R");
                // The call id and CSeq are stored on User so that SipcAuth can send the authorized
                // request in the same call with the next sequence number; for example, first CSeq
                // 1 means the re-send uses 2.
                User.RegCallId = request.Message.CallId.CallId;
                User.RegCSeq = request.Message.CSeq.Number;

                using (StringWriter sWriter = new StringWriter())
                {
                    // The body comes from InnerBuidRegBody, which treats its context argument as
                    // the User and also sets curPresence as a side effect.
                    XmlHelper.CreateXmlWriterForSipRequest(sWriter, User,
                        InnerBuidRegBody);

                    request.Message.Body = sWriter.ToString();
                }

                // Handlers are attached before the send so that a fast response cannot arrive with
                // nobody listening.
                request.FinalResponseReceived += finalResponseReceived;
                request.SendMessageFailed += sendMessageFailed;
                request.WaitResponseTimeout += waitResponseTimeout;

                if (reg1Only)
                {
                    connection.Send(request);
                }
                else
                {
                    User.SendSipMessage(request);
                }

                // WaitOne returns false only on timeout; a signal means a handler has already set
                // result.
                if (!this.waitRegResult.WaitOne(TimeOut, false) && !reg1Only)
                {
                    this.NotifyLoginFailed(
                       "等待SipC注册事件通知超时",
                       ExceptionType.CommonException, null);
                }

                this.NotifyMessage("SipC注册完成");
            }
            catch (ThreadAbortException te)
            {
                this.NotifyWarning(errorMessage, te);
            }
            catch (Exception e)
            {
                this.NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e);
            }
            finally
            {
                // Events on the first request are cleared through ReflectionHelper after the wait
                // ends; any error here is swallowed so that cleanup cannot change the returned
                // result.
                if (request != null)
                {
                    try
                    {
                        ReflectionHelper.ClearAllEvents(request);
                    }
                    catch
                    { }
                }
            }

            // True only if a 200 response arrived before the wait ended.
            return result;
        }
        #endregion

        private void Init()
        {
            this.Clear();
        }

        /// <summary>
        /// 注册超时事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            // A response timeout becomes SipCException code 901, separate from 900 for a send
            // failure; result is written before Set, so Execute reads the final value.
            this.NotifyLoginFailed(errorMessage, ExceptionType.SipCException,
                new SipCException(901, errorMessage));
            this.result = false;
            this.waitRegResult.Set();
        }

        /// <summary>
        /// 发送消息出错
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void req_SendMessageFailed(object sender, FailedEventArgs e)
        {
            // Send failures are reported with code 900 and end the wait with result false.
            this.NotifyLoginFailed(errorMessage, ExceptionType.SipCException,
                new SipCException(900, errorMessage));
            this.result = false;
            this.waitRegResult.Set();
        }

        /// <summary>
        /// Holds the status of the latest final response; after a 401 followed by a 200 it holds
        /// 200.
        /// </summary>
        public int SipResponseCode
        {
            get
            {
                return sipResponseCode;
            }
        }

        /// <summary>
        /// Handles final responses to both the first and the authorized request. 200 finishes
        /// successfully, 401 triggers SipcAuth without ending the wait, and every other code drops
        /// User.SipConnection and fails.
        /// </summary>
        private void req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse response = e.Response;
            // Recorded before the switch, so the code is kept even if handling it throws.
            sipResponseCode = response.Message.StatusCode;
            try
            {
                switch (response.Message.StatusCode)
                {
                    case 200:
                        //获取sipc到期时间
                        SipcExpiresHeader header = e.Response.Message.Expires;
                        // The expiry comes from the Expires header, or 600 seconds when the
                        // response has none.
                        if (header != null)
                        {
                            User.ExpiredSeconds = header.Seconds;
                        }
                        else
                        {
                            User.ExpiredSeconds = 600;
                        }

                        // Failures while loading Reg2Result or the user settings are only
                        // notified; registration still counts as successful at the result = true
                        // below.
                        try
                        {
                            XmlDocument document = new XmlDocument();
                            document.LoadXml(response.Message.Body);
                            User.Reg2Result.LoadFromXml(document);
                            ClientLogger.WriteGeneral("Reg2 Result", User.Reg2Result.ToString(), 0);
                            // SelectSingleNode returns null when there is no client element, and
                            // that null is passed to LoadUserSetting as is.
                            XmlNode configNode = document.DocumentElement.SelectSingleNode("client");
                            User.Configuration.LoadUserSetting(configNode);

                            // Applies the presence sent in the request body. An existing
                            // last-presence record passes on its priority; otherwise a new
                            // UserLastPresence is created.
                            if (User.Reg2Result.IsSetPresenceOK)
                            {
                                User.Presence.RealValue = (int)curPresence;
                                if (User._lastPresence != null)
                                {
                                    User.Presence.PreviousPresencePriority = User._lastPresence._priority;
                                }
                                else
                                {
                                    User._lastPresence = new UserLastPresence(User);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            NotifyException("加载用户配置过程中出现错误", ex);
                        }
                        result = true;
                        waitRegResult.Set();
                        break;
                    //sip认证
                    case 401:
                        // The wait is not signalled here; Execute keeps blocking until the
                        // authorized request's response comes back through this same handler.
                        SipcAuth(e.Response);
                        break;
                    //无此用户名
                    case 404:
                        // Besides dropping the connection as the default case does, a 404 also
                        // calls ClearUri before failing with SipCException 404.
                        User.SipConnection = null;
                        ClearUri();
                        NotifyLoginFailed(
                           errorMessage,
                           ExceptionType.SipCException,
                           new SipCException(response.Message.StatusCode, errorMessage));
                        this.result = false;
                        waitRegResult.Set();
                        break;

                    default:
                        // Any other final code, such as 403 or 500, drops the connection and is
                        // reported as a SipCException carrying that code.
                        User.SipConnection = null;
                        NotifyLoginFailed(
                            errorMessage,
                            ExceptionType.SipCException,
                            new SipCException(response.Message.StatusCode, errorMessage));
                        this.result = false;
                        waitRegResult.Set();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while handling the response, other than during the settings
                // load, fails the login and releases the wait.
                this.NotifyLoginFailed(
                   "Sip认证过程中出现错误",
                   ExceptionType.CommonException, ex);
                this.result = false;
                waitRegResult.Set();
            }
        }

        /// <summary>
        /// Answers a 401 challenge by sending a new register request in the same call that carries
        /// an Authorization header, computed from Sid, password, domain and the server nonce.
        /// </summary>
        private void SipcAuth(SipResponse sipResponse)
        {
            try
            {
                NotifyMessage("开始SipC认证");
                SipcWWWAuthenticateHeader authenticateHeader = sipResponse.Message.WWWAuthenticate;
                // Without a WWW-Authenticate header the wait ends with result false and no
                // login-failed notification.
                if (authenticateHeader == null)
                {
                    result = false;
                    waitRegResult.Set();
                    return;
                }

                // Pre-increment writes the new CSeq back to User: RegCSeq 1 becomes 2, and the
                // request is sent with 2.
                var request = User.CreateSipRequest("R", User.RegCallId, ++User.RegCSeq);
                // The last argument is true when SSIEncryptLoginLimited is false, which is also
                // the case that selects SHA1-sess below.
                var computeAuthResponse = new ComputeAuthResponse(User.Sid.ToString(), User.Password,
                    User.Domain, authenticateHeader.Nonce, (!FuncLimitedSetting.SSIEncryptLoginLimited));

                var cNonce = computeAuthResponse.GetCNonce();
                var response = computeAuthResponse.ComputeResponse();
                // When encrypted login is not limited, the header uses SHA1-sess and also carries
                // the first eight characters of User.Password; otherwise it uses MD5-sess with no
                // extra value.
                if (!FuncLimitedSetting.SSIEncryptLoginLimited)
                {
                    request.Message.AddHeader(new SipcAuthorizationHeader("Digest", "SHA1-sess", response, cNonce
                        , User.Password.Substring(0, 8)));
                }
                else
                {
                    request.Message.AddHeader(new SipcAuthorizationHeader("Digest", "MD5-sess", response, cNonce));
                }

                // The body is written again by InnerBuidRegBody, so curPresence is recomputed for
                // this request.
                using (StringWriter sWriter = new StringWriter())
                {
                    XmlHelper.CreateXmlWriterForSipRequest(sWriter, User, InnerBuidRegBody);
                    request.Message.Body = sWriter.ToString();
                }

                // This class's own handlers, not those passed into Execute, so a 200 or an error
                // here ends the wait in Execute.
                request.FinalResponseReceived += req_FinalResponseReceived;
                request.WaitResponseTimeout += req_WaitResponseTimeout;
                request.SendMessageFailed += req_SendMessageFailed;

                User.SendSipMessage(request);
            }
            catch (Exception ex)
            {
                // Errors while building or sending the authorized request fail the login and
                // release the wait.
                NotifyLoginFailed("SipC认证过程中出现错误", ExceptionType.CommonException, ex);
                result = false;
                waitRegResult.Set();
                return;
            }
        }


        /// <summary>
        /// 构造sipc注册请求的body体
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="context"></param>
        private void InnerBuidRegBody(XmlWriter writer, Object context)
        {
            // context must be a User. The elements are written in order: device, caps, events, an
            // optional oem-tag, user-info and presence.
            User user = context as User;

            //device element
            writer.WriteStartElement("device");
            writer.WriteAttributeString("type", "PC");
            writer.WriteAttributeString("version", user.Configuration.UserSetting.CustomerCfgVersion.ToString());
            writer.WriteAttributeString("client-version", Configuration.FixedClientSetting.Version);
            writer.WriteEndElement();

            //caps element
            writer.WriteStartElement("caps");
            writer.WriteAttributeString("value", "simple-im;im-session;temp-group;personal-group");
            writer.WriteEndElement();

            //events element
            writer.WriteStartElement("events");
            writer.WriteAttributeString("value", "contact;permission;system-message;personal-group");
            writer.WriteEndElement();

            //附加OEM的标记
            string tag = OemSetting.Instance.OemTag;
            // The oem-tag element appears only when OemSetting supplies a non-empty tag.
            if (!string.IsNullOrEmpty(tag))
            {
                writer.WriteStartElement("oem-tag");
                writer.WriteAttributeString("value", tag);
                writer.WriteEndElement();
            }

            //user info element
            writer.WriteStartElement("user-info");
            writer.WriteAttributeString("attributes", "all");
            writer.WriteEndElement();

            //presenceelement
            writer.WriteStartElement("presence");
            // The local login presence is mapped by Presence.GetServerPresence, and the mapped
            // value is both stored in curPresence and written as the basic value, with an empty
            // desc.
            this.curPresence = GetCurrentLoginPresence();

            int value = Presence.GetServerPresence((int)curPresence);
            curPresence = (Imps.Common.MainPresence)value;
            writer.WriteStartElement("basic");
            writer.WriteAttributeString("value", value.ToString());
            writer.WriteAttributeString("desc", string.Empty);
            writer.WriteEndElement();
            // Closes basic, then presence.
            writer.WriteEndElement();
        }
        /// <summary>
        /// Nothing to cancel; the pending wait ends only through a handler signal or the timeout.
        /// </summary>
        public override void Cancel()
        {
        }

        #region IDisposable 成员

        public override void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// 注册成功后的初始化登录步骤，和其他路径统一成原来的路径。
        /// </summary>
        public override void Clear()
        {
            // Because Init calls this at the start of every Execute, registration state is also
            // reset before each attempt, not only on explicit clears.
            User.ClearRegState();
        }
    }

    /// <summary>
    /// sipc连自适应
    /// </summary>
    public sealed class SipCTunnelAction : LoginAction
    {
        #region field

        const string errorMessage = "连接自适应过程中发生错误";
        /// <summary>
        /// 180000 ms, i.e. 180 seconds, returned directly as TimeOut without using the base
        /// timeout.
        /// </summary>
        const int CONNECT_TIMEOUT = 180000;

        /// <summary>
        /// Created once, on the first Execute, and reused afterwards; as an AutoResetEvent, each
        /// Set releases a single wait.
        /// </summary>
        AutoResetEvent waitConn;
        /// <summary>
        /// tagHost and tagPort are parsed from the configured proxy by Init, which runs on the
        /// worker thread just before Connect.
        /// </summary>
        string tagHost;
        int tagPort;

        /// <summary>
        /// Set when any state change leaves Connected; nothing shown resets it, so it stays true
        /// for the life of this action.
        /// </summary>
        bool connectionBroken;
        #endregion

        #region ctor

        public SipCTunnelAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }

        #endregion

        internal bool ConnectionBroken { get { return this.connectionBroken; } }

        #region properties
        public override LoginStage LoginStage
        {
            get { return Imps.Client.Core.LoginStage.ConnectToSipc; }
        }

        public override bool LocalCacheHit
        {
            get { return false; }
        }

        public override int TimeOut
        {
            get
            {
                return CONNECT_TIMEOUT;
            }
        }
        #endregion

        /// <summary>
        /// Creates User.SipConnection, hooks its events, runs InnerExecute on the thread pool, and
        /// waits for a Connected state, a failure signal or the timeout. Success requires the
        /// connection to exist and be Connected when the wait returns.
        /// </summary>
        public override bool Execute()
        {
            bool bRet = false;
            try
            {
                NotifyMessage("开始连接自适应");
                //创建sip连接
                this.User.SipConnection = ConnectionFactory.CreateSipConnection(User);
                //自适应连接事件处理
                this.User.SipConnection.StateChanged +=
                    new EventHandler<StateChangedEventArgs>(SipConnection_StateChanged);
                this.User.SipConnection.ConnectFailed +=
                    new EventHandler<FailedEventArgs>(SipConnection_ConnectFailed);
                if (waitConn == null)
                {
                    waitConn = new AutoResetEvent(false);
                }
                ThreadPool.QueueUserWorkItem(new WaitCallback(InnerExecute), User);
                // exitContext is true. The wait is also released by failure paths, which is why
                // the state is checked again below.
                if (waitConn.WaitOne(TimeOut, true))
                {
                    bRet = User.SipConnection != null && User.SipConnection.State == ConnectionState.Connected;
                }
                else
                {
                    // Only a timeout lands here; failures have already been reported by the
                    // handler or by InnerExecute.
                    NotifyLoginFailed(
                      errorMessage,
                      ExceptionType.CommonException, null);
                }
                NotifyMessage("连接自适应结束");
            }
            catch (ThreadAbortException te)
            {
                NotifyWarning(errorMessage, te);
            }
            catch (Exception e)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e);
            }
            return bRet;
        }

        /// <summary>
        /// sip连接连接失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SipConnection_ConnectFailed(object sender, FailedEventArgs e)
        {
            // Reports the connection's own exception, then releases Execute, which returns false
            // because the state is not Connected.
            try
            {
                NotifyLoginFailed(
                   errorMessage,
                   ExceptionType.CommonException, e.FailedException);
                waitConn.Set();
            }
            catch (Exception ex)
            {
                NotifyException(errorMessage, ex);
            }
        }

        /// <summary>
        /// sip连接状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SipConnection_StateChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                // A drop from Connected marks the connection as broken; reaching Connected
                // releases the waiting Execute.
                if (e.OldState == ConnectionState.Connected)
                {
                    this.connectionBroken = true;
                }

                if (e.NewState == ConnectionState.Connected)
                {
                    waitConn.Set();
                }
            }
            catch (Exception ex)
            {
                NotifyException(errorMessage, ex);
            }
        }


        /// <summary>
        /// 执行内部连接方法。
        /// </summary>
        /// <param name="state"></param>
        public void InnerExecute(object state)
        {
            // Runs on a thread-pool thread. Exceptions from Init or Connect are reported and the
            // wait is released, so Execute does not sit out the full 180 seconds.
            try
            {
                User curUser = state as User;

                Init(curUser);
                curUser.SipConnection.Connect(this.tagHost, this.tagPort);
            }
            catch (Exception ex)
            {
                NotifyLoginFailed(errorMessage,
                    ExceptionType.CommonException, ex);
                waitConn.Set();
            }
        }

        /// <summary>
        /// The proxy must have the form host:port; for example host:8080 gives tagHost host and
        /// tagPort 8080. A non-numeric port leaves tagPort at 0, and any pieces after a second
        /// colon are ignored.
        /// </summary>
        private void Init(User curUser)
        {
            string address = curUser.Configuration.SystemSetting.ServerUriSetting.SipcProxy;
            if (string.IsNullOrEmpty(address))
            {
                throw new NullReferenceException("sipc proxy address should not be null!");
            }

            string[] splits = address.Split(new char[] { ':' });
            if (splits.Length < 2)
            {
                throw new Exception(string.Format("sipc proxy adress is invalid: {0}", address));
            }
            this.tagHost = splits[0];
            int.TryParse(splits[1], out this.tagPort);
        }

        public override void Cancel()
        {
        }

        #region IDisposable 成员

        public override void Dispose()
        { }

        #endregion

        /// <summary>
        /// 清空信息
        /// </summary>
        public override void Clear()
        {
            // Handlers are removed before User.SipConnection is cleared, so events from the old
            // connection no longer reach this action.
            ISipConnection connection = User.SipConnection;
            if (connection != null)
            {
                connection.StateChanged -= this.SipConnection_StateChanged;
                connection.ConnectFailed -= this.SipConnection_ConnectFailed;
            }
            User.SipConnection = null;
        }
    }

    /// <summary>
    /// ssi登录
    /// </summary>
    public sealed class SSIAuthAction : LoginAction
    {
        #region field

        /// <summary>
        /// Name of the cookie whose value becomes User.SsiCredential.
        /// </summary>
        private const string ssiHeaderName = "ssic";

        const string errorMessage = "登录到SSI的时候发生错误";

        /// <summary>
        /// Built by Init as the configured sign-in URI plus a sid or mobileno query; Execute then
        /// appends the digest parameter.
        /// </summary>
        string ssiUri;

        #endregion

        #region ctor

        public SSIAuthAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }

        #endregion

        #region properties
        public override LoginStage LoginStage
        {
            get { return Imps.Client.Core.LoginStage.LoginToSSIPortal; }
        }

        public override bool LocalCacheHit
        {
            get { return false; }
        }
        #endregion

        #region Execute methods

        /// <summary>
        /// ssi登录
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            // Performs the HTTP sign-in, stores the ssic cookie as the credential, and loads the
            // user configuration. A WebException is retried while the base's tryTimes stays
            // positive and ExceptionHandler.IsRetryNeeded allows it; otherwise it is classified by
            // HTTP status and by the result code in the body.
            bool bRet = false;
            try
            {
                Init();
                NotifyMessage("开始执行SSI登录, SSI Url: " + ssiUri);

                // For an SID account the final URL has the form base?sid=N&digest= followed by
                // User.Password.
                string ssiParameters = string.Format("&digest={0}", User.Password);
                string url = ssiUri + ssiParameters;
                // HttpWebResponse.Cookies is populated only when the request has a
                // CookieContainer, so one is added if the factory did not set it.
                HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(url, User, false, false);

                if (request.CookieContainer == null)
                {
                    request.CookieContainer = new CookieContainer();
                }

                Cookie ssicCookie;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    //获得ssic cookie
                    ssicCookie = response.Cookies[ssiHeaderName];

                    //读取响应body体，获得uri
                    this.ProcessResponseBody(response);
                }

                //cookie为空则报错
                if (ssicCookie == null)
                {
                        // A missing cookie, or one with an empty value, raises SSIAuthException,
                        // which the handler below reports as SSIAuthException.
                        throw new SSIAuthException(Imps.Client.Resource.StringTable.MsgLoginFailed);
                }

                User.SsiCredential = ssicCookie.Value;

                if (!string.IsNullOrEmpty(User.SsiCredential))
                {
                    bRet = true;
                }
                else
                {
                    //登录到SSI的时候发生错误
                    throw new SSIAuthException(Imps.Client.Resource.StringTable.MsgLoginFailed);
                }
                // A failure to load the user configuration is only notified; bRet stays true.
                try
                {
                    User.DoLoadImpsUserConfiguration();
                }
                catch (Exception ex) { NotifyException(errorMessage, ex); }
                NotifyMessage("SSI登录完成");
            }
            //超时或者404未找到等原因，重试
            catch (WebException webex)
            {
                //如果重试次数大于0且异常为超时需要重试
                if ((--tryTimes) > 0 && ExceptionHandler.IsRetryNeeded(webex))
                {
                    // The retry re-enters Execute, which runs Init again and rebuilds ssiUri from
                    // configuration, so the query is not appended twice; the nested call's result
                    // becomes this call's result.
                    NotifyException(errorMessage, webex);
                    bRet = Execute();
                }
                else
                {
                    // A WebException with no HTTP response is reported as a network-level
                    // WebException.
                    HttpWebResponse response = webex.Response as HttpWebResponse;
                    if (response != null)
                    {

                        //获得error
                        string resultCode = GetResultCode(GetResponseDOM(response));
                        // For 401, a body result code of 401 is reported as SSIAuthException and
                        // anything else as CommonException. For 404, body code 404 becomes
                        // WebException and anything else CommonException. All other statuses
                        // become WebException.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            if (!string.Equals("401", resultCode))
                            {
                                NotifyLoginFailed(
                                errorMessage,
                                ExceptionType.CommonException, webex);
                                return false;
                            }
                            else
                            {
                                NotifyLoginFailed(
                                    errorMessage,
                                    ExceptionType.SSIAuthException,
                                    new SSIAuthException(errorMessage, webex));
                                return false; // 认证失败不需要提示
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (!string.Equals("404", resultCode))
                            {
                                NotifyLoginFailed(
                                errorMessage,
                                ExceptionType.CommonException, webex);
                                return false;
                            }
                            else
                            {
                                // This branch does not return early; it falls through to return
                                // bRet, which is still false.
                                NotifyLoginFailed(
                                   errorMessage,
                                    ExceptionType.WebException, webex); // 请检查SSI地址
                            }
                        }
                        else
                        {
                            NotifyLoginFailed(
                              errorMessage,
                              ExceptionType.WebException, webex); // 请检查SSI地址
                        }
                    }
                    else
                    {
                        NotifyLoginFailed(
                        errorMessage,
                        ExceptionType.WebException, webex); // 请检查网络连接
                    }          
                }
            }
            catch (SSIAuthException e)
            {
                // Raised for a missing or empty ssic cookie.
                NotifyLoginFailed(
                    errorMessage,
                    ExceptionType.SSIAuthException, e); // 认证失败不需要提示
            }
            catch (ThreadAbortException te)
            {
                NotifyWarning(errorMessage, te);
            }
            catch (Exception e)
            {
                NotifyLoginFailed(
                   errorMessage,
                    ExceptionType.CommonException, e);
            }
            return bRet;
        }

        /// <summary>
        /// Reads the body only when ContentLength is positive, so an unknown length (-1) is just
        /// logged. Fields are read only if the body's result code is 200. A missing attribute
        /// throws inside the try and is logged, keeping any values already set, such as User.Uri.
        /// </summary>
        private void ProcessResponseBody(HttpWebResponse rsp)
        {
            try
            {
                if (rsp.ContentLength > 0)
                {
                    XmlDocument document = GetResponseDOM(rsp);

                    //获取uri
                    string resultCode = GetResultCode(document);
                    if (!"200".Equals(resultCode))
                        return; //200确认为有效
                    XmlNode nodeUser = document.DocumentElement.SelectSingleNode("user");
                    string curUri = nodeUser.Attributes["uri"].Value;
                    User.Uri = new IicUri(curUri);
                    // The new uri is saved right after it is set, before the remaining attributes
                    // are read.
                    SaveUri();

                    //读取手机号
                    string mobileno = nodeUser.Attributes["mobile-no"].Value;
                    User.PersonalInfo.MobileNo = mobileno;

                    //"user-status"
                    string userStatus = nodeUser.Attributes["user-status"].Value;
                    int userStatusValue = 0;
                    // A non-numeric user-status leaves ProvisionStatus unchanged.
                    if ( int.TryParse(userStatus, out userStatusValue))
                    {
                        User.ProvisionStatus = (UserProvisionStatus)userStatusValue;
                    }

                }
                else
                {
                    ClientLogger.WriteGeneral("SSI Response body is empty.", "", 0);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteGeneral("Process SSI Response body failed.", ex.ToString());
            }
        }

        private void Init()
        {
            // Rebuilt from configuration on each call, which keeps retries from stacking query
            // strings.
            ssiUri = User.Configuration.SystemSetting.ServerUriSetting.UriSsiAppSignIn;
            if (string.IsNullOrEmpty(ssiUri))
            {
                throw new NullReferenceException("ssiUri should not be null.");
            }

            AccountData accountData = User.CurrentAccount;
            if (accountData == null)
            {
                throw new NullReferenceException("User.CurrentAccount should not be null.");
            }
            string userId = accountData.Id;
            string password = accountData.Password;
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("password should not be null!");
            }
            // An SID must parse to a positive long, so "0" or non-digits throw; a MobileNo must be
            // non-empty. Any other account type leaves ssiUri as the base URI.
            switch (accountData.AccountType)
            {
                case AccountType.SID:
                    long sid = 0;
                    long.TryParse(userId, out sid);
                    if (sid > 0)
                    {
                        ssiUri = string.Format("{0}?sid={1}", ssiUri, sid);
                    }
                    else
                    {
                        throw new Exception("sid or mobileno should not be null together");
                    }
                    break;
                case AccountType.MobileNo:
                    if (!string.IsNullOrEmpty(userId))
                    {
                        ssiUri = string.Format("{0}?mobileno={1}", ssiUri, userId);
                    }
                    else
                    {
                        throw new Exception("sid or mobileno should not be null together");
                    }
                    break;
            }
        }

        #region IDisposable 成员

        public override void Cancel()
        {
        }

        public override void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// 清空ssi登录产生的信息
        /// </summary>
        public override void Clear()
        {
            // Drops the credential that Execute stored from the ssic cookie.
            User.ClearSsiCredential();
        }

        #endregion
    }

    /// <summary>
    /// 订阅联系人状态
    /// </summary>
    public sealed class SubscribePresenceAction : LoginAction
    {
        #region field

        private const string errorMessage = "订阅联系人状态出现错误";
        /// <summary>
        /// Written by op_Successed or op_ImpsError before they signal waitSubscribe; false if the
        /// wait times out.
        /// </summary>
        private bool result;

        /// <summary>
        /// Created on the first Execute and reused by later calls.
        /// </summary>
        private AutoResetEvent waitSubscribe;

        #endregion

        #region ctor
        public SubscribePresenceAction(User user, ILoginListner listner)
            : base(user, listner)
        {
        }
        #endregion

        #region properties
        public override LoginStage LoginStage
        {
            get { return Imps.Client.Core.LoginStage.SubscribePresence; }
        }

        /// <summary>
        /// Retries go straight to the contact list with the given RetryResult.
        /// </summary>
        public override void Retry(RetryResult result)
        {
            User.ContactList.RetrySubscribe(result);
        }

        public override bool LocalCacheHit
        {
            get { return true; }
        }

        public override int TimeOut
        {
            get
            {
                // Uses the base's SubscribeTimeOut rather than the general TimeOut.
                return SubscribeTimeOut;
            }
        }
        #endregion

        /// <summary>
        /// 执行联系人的订阅
        /// </summary>
        public override bool Execute()
        {
            // Starts a batch subscription for all contacts, with op reporting the outcome, then
            // waits for op_Successed or op_ImpsError; the handlers are attached before the batch
            // starts.
            try
            {
                result = false;
                NotifyMessage("开始订阅联系人状态");

                //订阅联系人状态
                AsyncBizOperation op = new AsyncBizOperation(User);
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
                op.Successed += new EventHandler(op_Successed);

                if (waitSubscribe == null)
                {
                    waitSubscribe = new AutoResetEvent(false);
                }

                User.ContactList.AsyncSubscribePresenceBatchAll(true, op);

                // On timeout, op's events are cleared through ReflectionHelper before the failure
                // is reported, and result stays false.
                if (!waitSubscribe.WaitOne(TimeOut, false))
                {

                                    ReflectionHelper.ClearAllEvents(op);
                    //超时处理
                    NotifyLoginFailed(
                         errorMessage,
                         ExceptionType.CommonException, null);

                }
                NotifyMessage("订阅联系人状态结束");
            }
            catch (Exception ex)
            {
                NotifyLoginFailed(
                  errorMessage,
                  ExceptionType.CommonException, ex);
            }

            return result;
        }

        private void op_Successed(object sender, EventArgs e)
        {
            // result is set before the signal so that Execute returns true.
            result = true;
            waitSubscribe.Set();
        }

        private void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            // The error's own details are not passed on; a generic CommonException failure is
            // reported and the wait ends with result false.
            NotifyLoginFailed(
                  errorMessage,
                  ExceptionType.CommonException, null);

            result = false;
            waitSubscribe.Set(); // 需要系统默认失败
        }

        #region IDisposable 成员

        public override void Cancel()
        {
        }

        public override void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// 清空订阅过的信息
        /// </summary>
        /// <returns></returns>
        public override void Clear()
        {
            // Resets this action's result along with User's subscription flags.
            result = false;
            User.SubscribePresenceOK = false;
            User.BeenSubscribedPresence = false;
        }
    }
}
