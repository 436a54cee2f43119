/*
 * Checks the configured HTTP proxy by sending a test request through it. StartDetect runs on a
 * thread pool thread and takes the proxy address either from the Internet Explorer settings or
 * from the client's own setting. If an address is found, TryConnectHttpProxy requests the fixed
 * test URL through it and records a Passed or Failed result. The stage passes when every recorded
 * result is Passed, and it is followed directly by Finished.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    public class ProxyDetectAction : DetectAction
    {
        public override void Dispose()
        {
        }

        public ProxyDetectAction()
        {
            this.Description = "代理服务器";
            this.NextStage = NetworkDetectStage.Finished;
        }

        public override NetworkDetectStage CurrentStage
        {
            get
            {
                return NetworkDetectStage.Proxy;
            }
        }

        public override void BeginDetectAction()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.StartDetect), this);
        }

        private void StartDetect(object state)
        {
            List<DetectResult> detail = new List<DetectResult>();
            NetworkProxy prox = DetectData.NetworkSetting.HttpProxy;

            // When the HTTP proxy is disabled, or enabled with no server address, the stage passes
            // without any network traffic.
            if (DetectData.NetworkSetting.UseHttpProxy)
            {
                int? port = null;
                string serverUr = string.Empty;
                if (DetectData.NetworkSetting.UseIeProxy)
                {
                    IeConfig.ReadIeHttpProxySetting( out serverUr, out port);
                }
                else
                {
                    serverUr = DetectData.NetworkSetting.HttpProxy.ServerUri;
                    port = DetectData.NetworkSetting.HttpProxy.ServerPort;
                }

                // A missing port falls back to 8080, and a null address becomes empty, so the
                // Length test below cannot throw.
                prox.ServerPort = port ?? 8080;
                prox.ServerUri = (serverUr == null) ? string.Empty : serverUr;
                if (prox.ServerUri.Length > 0)
                {
                    TryConnectHttpProxy( prox.ServerUri, prox.ServerPort, prox.UserName,
                        prox.Password, detail);
                }
                else
                {
                    detail.Add(new DetectResult(DetectStatus.Passed, StringTable.NetworkDetect.NoHttpProxy));
                }
            }
            else
            {
                detail.Add(new DetectResult(DetectStatus.Passed, StringTable.NetworkDetect.HttpProxyNotEnabled));
            }

            // Stays true for an empty list. In the shown paths the list holds one entry, so passed
            // mirrors that entry.
            bool passed = true;
            foreach (DetectResult each in detail)
            {
                if (each.Status != DetectStatus.Passed)
                {
                    passed = false;
                    break;
                }
            }

            FireDetecFinsihedEvent(this, new DetectEventArgs(passed, detail));
        }

        /// <summary>
        /// Any exception ends as a Failed entry and is logged. This covers a null user name, a DNS
        /// or connection failure, and an HTTP error status raised by GetResponse.
        /// </summary>
        private static void TryConnectHttpProxy( string ServerUri, int port,
            string UserName, string Password, List<DetectResult> details)
        {
            try
            {
                WebProxy proxy = new WebProxy(
                    string.Format("{0}:{1}", ServerUri, port),
                    (UserName.Length > 0));

                // A user name of the form domain\name is split at the first backslash: "dom\name"
                // yields domain "dom" and user "name".
                if (UserName.IndexOf('\\') > -1)
                {
                    string domain = UserName.Substring(0, UserName.IndexOf('\\'));
                    UserName = UserName.Substring(UserName.IndexOf('\\') + 1);

                    proxy.Credentials = new NetworkCredential(
                        UserName, Password, domain);
                }
                else
                {
                    proxy.Credentials = new NetworkCredential(
                        UserName, Password);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FixedClientSetting.Instance.TestConnectionUrl);
                request.Proxy = proxy;
                request.KeepAlive = false;
                // Only reaching the test URL matters; the response is disposed straight away
                // without its body being read.
                using (HttpWebResponse ret = (HttpWebResponse)request.GetResponse())
                {
                    details.Add(new DetectResult(DetectStatus.Passed, StringTable.NetworkDetect.HttpProxyPassed));
                }
            }
            catch (Exception ex)
            {
                details.Add(new DetectResult(DetectStatus.Failed, StringTable.NetworkDetect.HttpProxyNotPassed));
                ClientLogger.WriteGeneral(ex.ToString());
            }
        }

        public override void CancelDetectAction()
        {

        }
    }
}
