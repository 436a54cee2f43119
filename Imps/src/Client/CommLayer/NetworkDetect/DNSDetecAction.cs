/*
 * Resolves each server name in DetectData.ServerDnsName on a pool thread and reports one detail
 * per name. The stage passes only if every name resolves, so an empty list passes with no details.
 * The next stage is the proxy check.
 */
namespace Imps.Client.CommLayer.NetworkDetect
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using Imps.Client.Core;
    using static Imps.Client.Resource.StringTable;
    using NetworkDetectString = Imps.Client.Resource.StringTable.NetworkDetect;

    /// <summary>
    /// Dns解析
    /// </summary>
    public class DNSDetecAction : DetectAction
    {
        /// <summary>
        /// 构造
        /// </summary>
        public DNSDetecAction()
        {
            Description = "域名";
            NextStage = NetworkDetectStage.Proxy;
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public override NetworkDetectStage CurrentStage
        {
            get { return NetworkDetectStage.DNS; }
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        public override void BeginDetectAction()
        {
            ThreadPool.QueueUserWorkItem(StartDetect, this);
        }

        private void StartDetect(object state)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.DNSDetecAction";
            }
            List<DetectResult> details = new List<DetectResult>();
            int failedCount = 0;
            // Names are tried in list order, and a failure does not stop the rest from being
            // tried.
            for (int i = 0; i < DetectData.ServerDnsName.Count; i++)
            {
                string str = DetectData.ServerDnsName[i];
                try
                {
                    IPHostEntry ipHostEntry = Dns.GetHostEntry(str);
                    IPAddress[] addrs = ipHostEntry.AddressList;

                    string ipAddrs = string.Empty;
                    foreach (IPAddress ipVal in addrs)
                    {
                        // Each address gets a leading comma, and Substring(1) drops the first one,
                        // so two addresses give "name<-->a,b".
                        ipAddrs += "," + ipVal.ToString();
                    }

                    // A name that resolves to no addresses leaves an empty string, so Substring(1)
                    // throws and the name is counted as failed.
                    details.Add(new DetectResult(DetectStatus.Passed, str + "<-->" + ipAddrs.Substring(1)));

                }
                catch
                {
                    details.Add(new DetectResult(DetectStatus.Failed, string.Format(NetworkDetectString.CanNotParse, str)));
                    failedCount++;
                }
            }

            // The stage passes only when no name failed.
            FireDetecFinsihedEvent(this, new DetectEventArgs(failedCount == 0, details));
        }

        /// <summary>
        /// 取消检测
        /// </summary>
        public override void CancelDetectAction()
        {
            // do nothing
        }
    }
}
