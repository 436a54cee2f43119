/*
 * Builds the client's network plumbing: HTTP requests that carry the user agent, the proxy and an
 * optional ssic cookie; SIP connection objects with an ordered list of transport types registered
 * on them; and interactive connectivity tests for direct, SOCKS and HTTP proxy setups. WebProxy
 * computes the effective proxy lazily through FixWebProxy, which may probe the test URL, and
 * caches it until NetworkSetting raises Changed; that event runs Instance_Changed and Reset, which
 * clear the cache flag. TestConnection dispatches to TestDirect, TestSocksProxy or TestHttpProxy.
 * Each of these queries the navigator server for the SIP proxy address and reports its progress
 * through DoCallBack.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using Imps.Client.Utils;
using Imps.Client.Core;
using Imps.Client.CommLayer.Common;
using Imps.Client.CommLayer.TcpSipConnection;
using Imps.Client.CommLayer.HttpSipConnection;
using Imps.Client.Base;
using Imps.Client.Resource;
using System.Threading;
using System.Net.Security;
using System.Diagnostics;
using Imps.Common;


namespace Imps.Client.CommLayer
{
    public class ConnectionManagerImp : IConnectionManager
    {
        /// <summary>
        /// Sent as the mobile-no attribute in navigator queries, and used to build the temporary
        /// user URI during the direct TCP test.
        /// </summary>
        const string NoExistMobileNo = "13910000000";
        /// <summary>
        /// Accepts 1 to 15 letters, digits or hyphens. VerfiyProxyHost additionally rejects names
        /// made only of digits, such as "8080".
        /// </summary>
        const string NETBIOS_REGEX = "^[a-zA-Z0-9\\-]{1,15}$";
        /// <summary>
        /// Matches a dotted host name: one or more labels of up to 63 characters, each starting and
        /// ending with a letter or digit, followed by a final label of 2 to 6 letters. A single
        /// bare label does not match.
        /// </summary>
        const string HOST_REGEX_STRING = @"^([a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?\.)+[a-zA-Z]{2,6}$";
        const int MAX_NETBIOS_NAME_LENGTH = 15;

        /// <summary>
        /// Built once in the constructor from the client version and set on every request made by
        /// CreateHttpWebRequest.
        /// </summary>
        private string _userAgent;
        /// <summary>
        /// Supplies the SSI credential cookie and the server URIs; its Uri is swapped out
        /// temporarily while TestDirect runs.
        /// </summary>
        private User _User;

        public ConnectionManagerImp(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            _User = user;
            // Subscribes so that any change to the network settings invalidates the cached proxy.
            NetworkSetting.Instance.Changed += new EventHandler(Instance_Changed);
            // ServicePointManager holds a single callback for the whole process, so this
            // validation applies to every HTTPS request the application makes, not only to this
            // manager's.
            ServicePointManager.ServerCertificateValidationCallback = ValidateSSLCert;
            _userAgent = string.Format("IIC2.0/PC {0}", Imps.Client.Core.Configuration.FixedClientSetting.Version);
        }



        #region IConnectionManager 成员

        public void Instance_Changed(object sender, EventArgs e)
        {
            // The next read of WebProxy re-runs FixWebProxy with the new settings.
            Reset();
        }


        /// <summary>
        /// 创建http请求，并设置UserAgent、代理和Cookie
        /// </summary>
        public HttpWebRequest CreateHttpWebRequest(string url, object context, bool doPost, bool withCookie)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            http.UserAgent = _userAgent;

            if (doPost)
                http.Method = "POST";

            // Reading WebProxy can trigger lazy proxy detection, which may block on a probe
            // request the first time after a reset.
            http.Proxy = WebProxy;

            if (withCookie)
            {
                // CookieContainer.Add with the request URI scopes the ssic cookie to that URI's
                // host.
                CookieCollection ccs = new CookieCollection();
                Cookie ck = new Cookie("ssic", _User.SsiCredential);
                ccs.Add(ck);
                http.CookieContainer = new CookieContainer();
                http.CookieContainer.Add(http.RequestUri, ccs);
            }

            // Expect100Continue is set on the ServicePoint, which is shared per host, so POST
            // bodies to that host are sent immediately instead of waiting for an interim 100
            // response.
            http.ServicePoint.Expect100Continue = false;
            return http;
        }

        /// <summary>
        /// Registers HTSipConnection unless HTMode is "off" (case-insensitive), or HTMode is "nav"
        /// and no SipcSslProxy is configured; any other HTMode value registers it. It shares the
        /// TCP option object with the plain TCP type.
        /// </summary>
        private void RegHTSipConnection(SipConnectionImp myImp, TcpSipConnectionOption tcpOption)
        {
            if (string.Compare(FixedClientSetting.Instance.HTMode, "off", true) == 0)
            {
                return;
            }
            if (string.Compare(FixedClientSetting.Instance.HTMode, "nav", true) == 0 &&
                                    string.IsNullOrEmpty(_User.Configuration.SystemSetting.ServerUriSetting.SipcSslProxy)) // only "nav" mode
            {
                return;
            }
            myImp.RegisterConnectionType(typeof(HTSipConnection.HTSipConnection), tcpOption);
        }
        /// <summary>
        /// The registration order builds SipConnectionImp's candidate list. In the normal path that
        /// is TCP (only when direct use is allowed), then HT when enabled, then the HTTP tunnel;
        /// the debug switch replaces all of this with the HTTP tunnel alone. strDescription
        /// collects one line per registered type and is logged as the connection list.
        /// </summary>
        public ISipConnection CreateSipConnection(object context)
        {
            string strDescription = string.Empty;

            NetworkSetting setttings = NetworkSetting.Instance;
            SipConnectionImp myImp = new SipConnectionImp(context);

            if (FixedClientSetting.Instance.Debug_TestHttpConnection)
            {
                HttpSipConnectionOption httpOption = new HttpSipConnectionOption();
                httpOption.HttpTurnal = _User.Configuration.SystemSetting.ServerUriSetting.UriHttpTunnel;
                myImp.RegisterConnectionType(typeof(HttpSipConnection.HttpSipConnection), httpOption);

                strDescription += "HttpSipConnection: HttpTunnel=" + httpOption.HttpTurnal + " (No Proxy) \r\n";
            }
            else
            {
                TcpSipConnectionOption tcpOption = new TcpSipConnectionOption(_User.Configuration.SystemSetting.ServerUriSetting);
                if (setttings.UseDirect)
                {
                    myImp.RegisterConnectionType(typeof(TcpSipConnection.TcpSipConnection), tcpOption);
                    strDescription += "TcpSipConnection: (No Parameters) \r\n";
                }

                //增加 HT, TCP + SSL
                RegHTSipConnection(myImp, tcpOption);

                // The HTTP tunnel is registered unconditionally, so it is always the last
                // candidate in the normal path.
                HttpSipConnectionOption httpOption = new HttpSipConnectionOption();


                httpOption.HttpTurnal = _User.Configuration.SystemSetting.ServerUriSetting.UriHttpTunnel;
                myImp.RegisterConnectionType(typeof(HttpSipConnection.HttpSipConnection), httpOption);

                // GetProxyHost and GetProxyPort describe the cached WebProxy for the log line
                // only.
                strDescription += "HttpSipConnection: HttpTunnel=" + httpOption.HttpTurnal + " ProxyHost=" + CommHelper.GetProxyHost(WebProxy) +
                    " ProxyPort=" + CommHelper.GetProxyPort(WebProxy) + " \r\n";
            }
            ClientLogger.WriteConnection("ConnectionList", 0, strDescription, 0);
            return myImp;
        }

        public void Reset()
        {
            // Only clears the flag; _webProxy keeps its old value until the next WebProxy read
            // replaces it.
            if (IsHttpConnectionInitialized) IsHttpConnectionInitialized = false;
        }

        public event HttpConnectionModeChangedDelegate ConnectionModeChanged;


        #endregion


        /// <summary>
        /// Double-checked lazy initialization. The volatile flag lets readers skip the lock once it
        /// is set, and the second check inside lock(this) stops two threads from both running
        /// FixWebProxy. The flag is written after _webProxy, so a reader that sees true also sees
        /// the proxy. A null result means "no proxy" and is cached like any other result.
        /// </summary>
        public IWebProxy WebProxy
        {
            get
            {
                if (!IsHttpConnectionInitialized)
                {
                    lock (this)
                    {
                        if (!IsHttpConnectionInitialized)
                        {
                            _webProxy = FixWebProxy();
                            LogProxyInfo();
                            IsHttpConnectionInitialized = true;
                        }
                    }
                }
                return _webProxy;
            }
        }

        /// <summary>
        /// Logs which proxy the cached IWebProxy would choose for the test URL. Any exception, such
        /// as a missing HttpProxy setting or a URL that cannot be parsed, is swallowed so that
        /// logging cannot make the WebProxy getter fail.
        /// </summary>
        private void LogProxyInfo()
        {
            try
            {
                if (_webProxy == null) return;

                System.Uri proxyUri = _webProxy.GetProxy(new System.Uri(Imps.Client.Core.Configuration.FixedClientSetting.TestConnectionUrl));

                ClientLogger.WriteGeneral(
                    "Http proxy setting",
                    string.Format("Proxy address - {0}:{1}\r\nUser name - [{2}]", proxyUri.Host, proxyUri.Port, NetworkSetting.Instance.HttpProxy.UserName));
            }
            catch { }
        }


        /// <summary>
        /// Reads the current NetworkSetting proxy values and delegates to the overload that takes
        /// parameters.
        /// </summary>
        private static IWebProxy FixWebProxy()
        {
            NetworkSetting setttings = NetworkSetting.Instance;
            return FixWebProxy(setttings.HttpProxy.ServerUri, setttings.HttpProxy.ServerPort, 
                setttings.HttpProxy.UserName, setttings.HttpProxy.Password, setttings.UseDirect,
                setttings.UseHttpProxy, setttings.UseIeProxy);
        }

        /// <summary>
        /// 修补一下httpproxy，以防otproxy写的不对
        /// </summary>
        private static IWebProxy FixWebProxy(string proxyHost, int proxyPort, string username, string password, bool useDirect, bool useHttpProxy, bool useIeProxy)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[{0:HH-mm-ss.ffff}]FixWebProxy - useDirect={1}, useHttpProxy={2}, useIeProxy={3}",
                DateTime.Now, useDirect, useHttpProxy, useIeProxy));
            // Decision order: with useDirect, no proxy is returned if the HTTP proxy is off or a
            // direct probe of the test URL succeeds; otherwise an HTTP proxy is built when
            // enabled. For example, useDirect=true, useHttpProxy=true and a failing probe fall
            // through and return a proxy, while useDirect=false and useHttpProxy=false return
            // null.
            if (useDirect)
            {
                //try no proxy
                if (!useHttpProxy || TestWebProxy(null))
                    return null;
            }

            if (useHttpProxy)
            {
                // With no explicit host and no system proxy there is nothing to build, so no proxy
                // is used.
                if (string.IsNullOrEmpty(proxyHost) && !useIeProxy)
                    return null;

                // With useIeProxy, WebRequest.DefaultWebProxy is used and proxyHost and proxyPort
                // are ignored.
                IWebProxy proxy = useIeProxy ? (IWebProxy)WebRequest.DefaultWebProxy : new WebProxy(proxyHost, proxyPort);
                if (!string.IsNullOrEmpty(username) && useHttpProxy)
                {
                    int index = username.IndexOf('\\');
                    if (index >= 0)
                    {
                        proxy.Credentials = new NetworkCredential(username.Substring(index + 1),
                                                                        password, username.Substring(0, index));
                    }
                    else
                    {
                        proxy.Credentials = new NetworkCredential(username, password);
                    }
                }
                else
                {
                    // With no user name, the proxy authenticates as the current Windows user.
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                return proxy;
            }

            return null;
        }

        /// <summary>
        /// 测试Http代理是否真的可用
        /// </summary>
        /// <remarks>
        /// 有些WebProxy对象明明是不可用的(如直接连接时因timeout属性而产生的异常)，
        /// 却在HttpWebRequest.Proxy属性中得到确认。导致连接至服务器的步骤失败。
        /// </remarks>
        private static bool TestWebProxy(IWebProxy webProxy)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(string.Format("[{0:HH-mm-ss.ffff}]TestWebProxy - " + FixedClientSetting.Instance.TestConnectionUrl,
                    DateTime.Now));
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(FixedClientSetting.Instance.TestConnectionUrl);
                // Only the direct probe gets an 8-second timeout; a proxied probe keeps the
                // HttpWebRequest default of 100 seconds.
                if (webProxy == null)
                {
                    http.Timeout = 8000;
                }
                http.Method = "GET";
                http.Proxy = webProxy;
                http.KeepAlive = false;
                HttpWebResponse res = (HttpWebResponse)http.GetResponse();
                res.Close();
                LogTestHttpProxy(webProxy, true);
                return true;
            }
            catch (Exception)
            {
                LogTestHttpProxy(webProxy, false);
                return false;
            }

        }

        /// <summary>
        /// Identifies the proxy by reference: the process default proxy object gets a fixed label,
        /// an explicit WebProxy gets its address, and any other IWebProxy type keeps the "(No
        /// Proxy)" text.
        /// </summary>
        private static void LogTestHttpProxy(IWebProxy webProxy, bool successed)
        {
            string proxyString = "(No Proxy)";
            if (webProxy != null)
            {
                if (webProxy == WebRequest.DefaultWebProxy)
                {
                    proxyString = "使用浏览器默认代理";
                }
                else if (webProxy is WebProxy)
                {
                    WebProxy wp = (WebProxy)webProxy;
                    proxyString = wp.Address.ToString();
                }
            }
            if (successed)
            {
                ClientLogger.WriteGeneral("测试Http代理成功 : ", proxyString);
            }
            else
            {
                ClientLogger.WriteGeneral("测试Http代理失败 : ", proxyString);
            }
        }
        /// <summary>
        /// Overload that discards the tunnel and SSI URLs.
        /// </summary>
        private bool QueryNavigator(out string serverHost, out int serverPort, IWebProxy webProxy)
        {
            string httpTurnal;
            string ssiUrl;

            return QueryNavigator(out serverHost, out serverPort, out httpTurnal, out ssiUrl, webProxy);
        }

        /// <summary>
        /// Posts a small XML config request to NavigatorServerUri through the given proxy, which
        /// replaces the one CreateHttpWebRequest set. It then scans the elements from the first
        /// servers element to the end of the document for three addresses. Any failure returns
        /// false, and the outputs then hold whatever had been read so far, starting from empty
        /// strings and 0.
        /// </summary>
        private bool QueryNavigator(out string serverHost, out int serverPort,
            out string httpTurnal, out string ssiUrl, IWebProxy webProxy)
        {
            serverHost = string.Empty;
            serverPort = 0;
            httpTurnal = string.Empty;
            ssiUrl = string.Empty;

            try
            {
                // No ssic cookie is sent with this request.
                HttpWebRequest http = this.CreateHttpWebRequest(FixedClientSetting.Instance.NavigatorServerUri, null, true, false);
                http.Proxy = webProxy;
                using (Stream stream = http.GetRequestStream())
                {
                    // Writes config > user(mobile-no), client(type, version, platform),
                    // servers(version="0") as UTF-8; disposing the request stream ends the body
                    // before GetResponse.
                    XmlTextWriter xmlw = new XmlTextWriter(stream, Encoding.UTF8);
                    xmlw.WriteStartElement("config");
                    xmlw.WriteStartElement("user");
                    xmlw.WriteAttributeString("mobile-no", NoExistMobileNo);
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("client");
                    xmlw.WriteAttributeString("type", "PC");
                    xmlw.WriteAttributeString("version", Imps.Client.Core.Configuration.FixedClientSetting.Version);
                    xmlw.WriteAttributeString("platform", EnvHelper.GetOsString());
                    xmlw.WriteEndElement();
                    xmlw.WriteStartElement("servers");
                    xmlw.WriteAttributeString("version", "0");
                    xmlw.WriteEndElement();
                    xmlw.WriteEndElement();
                    xmlw.Flush();
                }

                using (HttpWebResponse resp = (HttpWebResponse)http.GetResponse())
                {
                    using (Stream sm = resp.GetResponseStream())
                    {
                        XmlReader r = XmlReader.Create(sm);
                        r.ReadToFollowing("servers");
                        while (r.Read())
                        {
                            if (r.NodeType == XmlNodeType.Element)
                            {
                                switch (r.Name)
                                {
                                    case "http-tunnel":
                                        httpTurnal = r.ReadString();
                                        break;
                                    case "sipc-proxy":  // 获取 sipc-proxy 节点
                                        // Expects "host:port", for example "proxy1:8080" gives
                                        // host "proxy1" and port 8080. A value without a colon
                                        // throws IndexOutOfRangeException and a non-numeric port
                                        // throws FormatException; both end in the catch and return
                                        // false.
                                        string[] serverAddr = r.ReadString().Split(':');
                                        serverHost = serverAddr[0];
                                        serverPort = int.Parse(serverAddr[1]);
                                        break;
                                    case "ssi-app-sign-in":
                                        ssiUrl = r.ReadString();
                                        break;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The same GET of the test URL as TestWebProxy, but with no logging and no custom timeout;
        /// returns true only if a response arrives without an exception.
        /// </summary>
        private static bool TestHttps(IWebProxy webProxy)
        {
            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(FixedClientSetting.Instance.TestConnectionUrl);
                http.Method = "GET";
                http.KeepAlive = false;
                http.Proxy = webProxy;
                HttpWebResponse response = (HttpWebResponse)http.GetResponse();
                response.Close();
                return true;
            }
            catch { return false; }
        }

        #region 测试部分
        /// <summary>
        /// Reset to false before each direct test and set to false on connect failure; TestDirect
        /// reads it after the wait. It is public, together with TcpTestWaitEvent, and this manager
        /// is passed to TcpConnectivityTester.
        /// </summary>
        public bool DoTcpTestSuccessed { get; set; }
        public ManualResetEvent TcpTestWaitEvent { get { return _tcpTestWaitEvent; } }

        /// <summary>
        /// Builds the proxy from the passed configuration rather than from NetworkSetting, then
        /// queries the navigator. It then opens a plain TCP SIP connection to the returned
        /// sipc-proxy and waits on _tcpTestWaitEvent. If that test does not report success, a final
        /// direct GET of the test URL decides the reported result.
        /// </summary>
        private void TestDirect(TestConnectionCallBack callback, IConnectionConfigation configation)
        {
            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.QueryNavigator);
            IWebProxy webProxy = FixWebProxy(configation.HttpProxyHost, configation.HttpProxyPort, configation.HttpProxyUserName,
                    configation.HttpProxyPassword, configation.UseDirect, configation.UseHttpProxy, configation.UseIeProxy);

            string serverHost;
            int serverPort;
            if (!QueryNavigator(out serverHost, out serverPort, webProxy))
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.QueryNatigatorFailed);
                return;
            }
            DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.QueryNavigatorSuccessed);

            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.TestConnectServer);
            TcpSipConnectionOption tcpOption = new TcpSipConnectionOption();
            TcpSipConnection.TcpSipConnection connection = new TcpSipConnection.TcpSipConnection(null, tcpOption);
            // A new event is created for each run. ConnectFailed sets it, and the Connected path
            // hands control to TcpConnectivityTester.
            _tcpTestWaitEvent = new ManualResetEvent(false);
            DoTcpTestSuccessed = false;
            IicUri uri = _User.Uri;
            // _User.Uri is replaced while the test runs and restored afterwards on every path
            // shown below.
            _User.Uri = new IicUri("sip:" + NoExistMobileNo + "@im.example");
            // DoTest starts only on the transition to Connected, on whichever thread raises
            // StateChanged.
            connection.StateChanged += delegate(object sender, StateChangedEventArgs e)
            {
                if (e.NewState == ConnectionState.Connected)
                {
                    TcpConnectivityTester tcpTest = new TcpConnectivityTester(_User, connection, this, callback);
                    tcpTest.DoTest();
                }
            };
            connection.ConnectFailed += delegate(object sender, FailedEventArgs e)
            {
                DoTcpTestSuccessed = false;
                _tcpTestWaitEvent.Set();
            };
            // This return restores _User.Uri itself, because it happens before the restore
            // below.
            if (webProxy != null && !TestHttps(webProxy))
            {
                _User.Uri = uri;
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                return;
            }
            connection.Connect(serverHost, serverPort);

            // WaitOne gives up after 600000 ms (10 minutes); its return value is ignored, so only
            // DoTcpTestSuccessed decides the outcome.
            _tcpTestWaitEvent.WaitOne(60 * 10 * 1000, true);   //10 min
            // Restored whether the wait ended by signal or by timeout.
            _User.Uri = uri;

            if (DoTcpTestSuccessed)
                return;

            // Fallback: a direct GET with no proxy. Success here is still reported as overall
            // success.
            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(FixedClientSetting.Instance.TestConnectionUrl);
                http.Proxy = null;
                http.KeepAlive = false;
                HttpWebResponse response = (HttpWebResponse)http.GetResponse();
                response.Close();
                DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionSuccessed);
                DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionAllSuccessed);
            }
            catch
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                return;
            }
        }

        private void TestSocksProxy(TestConnectionCallBack callback, IConnectionConfigation configaion)
        {
            // Fails at once when both the HTTP proxy and direct use are off, before any navigator
            // request is made.
            if (!configaion.UseHttpProxy && !configaion.UseDirect)
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.ClientCommLayerString.OnSelectSocksConnectionTypeError);
                return;
            }

            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.QueryNavigator);
            IWebProxy webProxy = FixWebProxy(configaion.HttpProxyHost, configaion.HttpProxyPort, configaion.HttpProxyUserName,
                    configaion.HttpProxyPassword, configaion.UseDirect, configaion.UseHttpProxy, configaion.UseIeProxy);
            string serverHost;
            int serverPort;
            if (!QueryNavigator(out serverHost, out serverPort, webProxy))
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.QueryNatigatorFailed);
                return;
            }
            DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.QueryNavigatorSuccessed);

            if (webProxy != null && !TestHttps(webProxy))
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                return;
            }
            SocksSipConnection.SocksSipConnectionOption socksOption = new SocksSipConnection.SocksSipConnectionOption(configaion.SocksProxyHost, configaion.SocksProxyPort,
                configaion.SocksProxyUserName, configaion.SocksProxyPassword);
            SocksSipConnection.SocksSipConnection connection = new SocksSipConnection.SocksSipConnection(null, socksOption);
            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.TestConnectServer);

            ManualResetEvent waitEvent = new ManualResetEvent(false);
            // Unlike TestDirect, the outcome is decided right here. Reaching Connected reports
            // success, closes the connection and releases the wait; ConnectFailed reports failure.
            // If neither happens within 10 minutes, the method returns without a final callback.
            connection.StateChanged += delegate(object sender, StateChangedEventArgs e)
            {
                if (connection.State == ConnectionState.Connected)
                {
                    DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionSuccessed);
                    DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionAllSuccessed);
                    connection.Close();
                    waitEvent.Set();
                }
            };
            connection.ConnectFailed += delegate(object sender, FailedEventArgs e)
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                waitEvent.Set();
            };

            connection.Connect(serverHost, serverPort);

            waitEvent.WaitOne(60 * 10 * 1000, true);
        }

        private static bool QueryTestPage(string orgUrl, IWebProxy webProxy, bool hasTestPage)
        {
            if (string.IsNullOrEmpty(orgUrl)) throw new ArgumentNullException("orgUrl");
            string newUrl = orgUrl;
            if (hasTestPage)
            {
                int posSla = orgUrl.LastIndexOf('/');
                string httpHost = orgUrl.Substring(0, posSla + 1);
                newUrl = httpHost + "tc.htm";
            }

            try
            {
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(newUrl);
                http.Proxy = webProxy;
                http.KeepAlive = false;
                HttpWebResponse response = (HttpWebResponse)http.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void TestHttpProxy(TestConnectionCallBack callback, IConnectionConfigation configation)
        {
            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.QueryNavigator);
            // Passing false for useDirect skips the direct probe, so the proxy depends only on the
            // HTTP proxy settings.
            IWebProxy webProxy = FixWebProxy(configation.HttpProxyHost, configation.HttpProxyPort, configation.HttpProxyUserName,
                    configation.HttpProxyPassword, false, configation.UseHttpProxy, configation.UseIeProxy);
            string serverHost;
            int serverPort;

            string httpTurnal;
            string ssiUrl;

            if (!QueryNavigator(out serverHost, out serverPort, out httpTurnal, out ssiUrl, webProxy))
            {
                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.QueryNatigatorFailed);
                return;
            }
            DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.QueryNavigatorSuccessed);
            DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.TestConnectServer);

            try
            {
                // Both checks go through the same proxy, and the second is skipped if the first
                // fails. An empty httpTurnal or ssiUrl from the navigator makes QueryTestPage
                // throw ArgumentNullException, which reaches the catch below.
                if (QueryTestPage(httpTurnal, webProxy, true) &&
                    QueryTestPage(ssiUrl, webProxy, true))
                {
                    DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionSuccessed);
                    DoCallBack(callback, TestConnectionStatus.Successed, StringTable.NetworkSettingOption.TestConnectionAllSuccessed);
                }
                else
                {
                    DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                    return;
                }

            }
            catch (Exception e)
            {
                // For one WebException status, an informational message is reported before the
                // failure callback.
                if (e is WebException && ((WebException)e).Status == (WebExceptionStatus)502)
                {
                    DoCallBack(callback, TestConnectionStatus.Info, StringTable.NetworkSettingOption.TestConnectionHttpsNotSupported);
                }

                DoCallBack(callback, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.TestConnectionFailed);
                return;
            }
        }
        #endregion

        /// <summary>
        /// Replaced at the start of every TestDirect run and exposed through TcpTestWaitEvent.
        /// </summary>
        private ManualResetEvent _tcpTestWaitEvent;
        private IWebProxy _webProxy;
        /// <summary>
        /// Together with _webProxy, this forms the WebProxy cache; volatile is what makes the
        /// unlocked first check in the getter valid.
        /// </summary>
        private volatile bool IsHttpConnectionInitialized = false;

        #region helper


        /// <summary>
        /// A null callback disables progress reporting; an exception thrown by the callback
        /// propagates to the caller.
        /// </summary>
        internal static void DoCallBack(TestConnectionCallBack callback, TestConnectionStatus status, string desc)
        {
            if (callback == null) return;
            callback(status, desc);
        }

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric character, not only ASCII digits; null or
        /// empty returns false.
        /// </summary>
        public static bool AreAllCharsNumber(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;

            foreach (char c in s)
            {
                if (!char.IsNumber(c)) return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts a host in one of three forms, tried in order: a NetBIOS-style name that is not
        /// all digits, an address that contains a dot and parses with IPAddress.TryParse, or a
        /// dotted DNS name. For example, "proxy1" passes the first test, while "8080" fails it, has
        /// no dot and matches no host pattern, so it is rejected.
        /// </summary>
        public static bool VerfiyProxyHost(string host)
        {
            try
            {
                if (string.IsNullOrEmpty(host))
                    return false;
                Regex r = new Regex(NETBIOS_REGEX);
                if (r.IsMatch(host) && !AreAllCharsNumber(host))
                    return true;
                IPAddress ip;
                // IndexOf('.') > 0 requires a dot that is not the first character, so bare numbers
                // like "12", which TryParse accepts as an address, are excluded.
                if (host.IndexOf('.') > 0 && IPAddress.TryParse(host, out ip))
                    return true;
                Regex r1 = new Regex(HOST_REGEX_STRING);
                if (r1.IsMatch(host))
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion 
        /// <remarks>
        /// 测试代理设置的步骤： 
        ///     1.尝试请求访问服务器获取导航文件 
        ///     2.导航文件中获取服务器的回调地址，使用这个地址测试连接.
        ///     成功后显示成功，失败的话显示失败。
        ///     直连的时候，还要多测试一次直接请求 .
        /// </remarks>
        public void TestConnection(TestConnectionCallBack callBack, IConnectionConfigation configation, ConnectionType connectionType)
        {
            // Runs synchronously and can block for up to 10 minutes in the direct and SOCKS paths.
            // Any exception becomes one generic failure callback, and a second throw from the
            // callback is ignored. Unknown connectionType values do nothing.
            try
            {
                switch (connectionType)
                {
                    case ConnectionType.Direct:
                        TestDirect(callBack, configation);
                        break;
                    case ConnectionType.SocksProxy:
                        if (VerfiyProxyHost(configation.SocksProxyHost))
                        {
                            TestSocksProxy(callBack, configation);
                        }
                        else
                        {
                            DoCallBack(callBack, TestConnectionStatus.Failed, StringTable.NetworkSettingOption.SocksProxyHostError);
                        }
                        break;
                    case ConnectionType.HttpProxy:
                        // With the system proxy selected, no host needs to be checked.
                        if (configation.UseIeProxy || VerfiyProxyHost(configation.HttpProxyHost))
                        {
                            TestHttpProxy(callBack, configation);
                        }
                        else
                        {
                            DoCallBack(callBack, TestConnectionStatus.Failed, "HTTP 代理服务器地址不正确！");
                        }
                        break;
                }
            }
            catch
            {
                try
                {
                    DoCallBack(callBack, TestConnectionStatus.Failed, "未知原因导致连接测试失败！");
                }
                catch { }
            }

        }

        static bool ValidateSSLCert(object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the framework reports no name-mismatch, chain
            // or unavailability errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }



}
