/*
 * Checks whether the default gateways of this machine answer a ping, as the gateway stage of
 * network detection. BeginDetectAction queues StartDetect on a thread-pool thread. StartDetect
 * gathers the gateway addresses of all interfaces into a queue and hands it to TestGateWay, which
 * pings each address in turn and records one result per address. Each path fires the finished
 * event with the collected details and sets CanResume to true. Whether the stage passes depends on
 * whether any gateway failed.
 */
namespace Imps.Client.CommLayer.NetworkDetect
{
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Threading;
    using Imps.Client.Core;
    using static Imps.Client.Resource.StringTable;
    using Imps.Client.Utils;
    using NetworkDetectString = Imps.Client.Resource.StringTable.NetworkDetect;

    /// <summary>
    /// Ping网关
    /// </summary>
    public class GateWayDetectAction : DetectAction
    {
        /// <summary>
        /// Ping工具
        /// </summary>
        private Ping _ping;

        /// <summary>
        /// 构造
        /// </summary>
        public GateWayDetectAction()
        {
            Description = "网关";
            NextStage = NetworkDetectStage.IeOffline;
            // A single Ping instance is reused for every gateway, one after another.
            _ping = new Ping();
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public override NetworkDetectStage CurrentStage
        {
            get { return NetworkDetectStage.GateWay; }
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        public override void BeginDetectAction()
        {
            // Returns at once; the results arrive only through the finished event raised from
            // StartDetect or TestGateWay.
            ThreadPool.QueueUserWorkItem(StartDetect, this);
        }

        private void StartDetect(object state)
        {
            // Thread-pool threads are reused and a thread name can be set only once, so the name
            // is assigned only when none is present.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.GateWayDetectAction";
            }
            List<DetectResult> details = new List<DetectResult>();
            // Gateways from every interface go into one queue, so an address shared by several
            // interfaces is pinged once for each occurrence.
            Queue<GatewayIPAddressInformation> gateways = new Queue<GatewayIPAddressInformation>();
            try
            {
                NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in NICs)
                {
                    foreach (GatewayIPAddressInformation gatewayIPAddress in networkInterface.GetIPProperties().GatewayAddresses)
                    {
                        gateways.Enqueue(gatewayIPAddress);
                    }
                }

                // With gateways present, TestGateWay fires the finished event itself, so this
                // method must not fire it again on that path.
                if (gateways.Count > 0)
                {
                    TestGateWay(gateways, details);
                }
                else
                {
                    // Having no gateway is only suspect; the stage still passes and detection
                    // continues.
                    details.Add(new DetectResult(DetectStatus.Suspect, NetworkDetectString.NoGateWay));
                    CanResume = true;
                    FireDetecFinsihedEvent(this, new DetectEventArgs(true, details));
                }
            }
            catch (PlatformNotSupportedException ex)
            {
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.PlatformNotSupport));
                // Unlike the no-gateway case, an error marks the stage as not passed while still
                // letting detection continue.
                CanResume = true;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
            catch (Exception ex)
            {
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.ErrorOccour));
                CanResume = true;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
        }

        /// <summary>
        /// Drains the queue one address at a time and counts real failures; the finished event is
        /// fired once, after the last address.
        /// </summary>
        private void TestGateWay(Queue<GatewayIPAddressInformation> gateways, List<DetectResult> details)
        {
            int failedCount = 0;
            while (gateways.Count > 0)
            {
                GatewayIPAddressInformation gateway = gateways.Dequeue();
                string ip = gateway.Address.ToString();
                try
                {
                    // Addresses starting with "169" count as failed without a ping.
                    if (ip.StartsWith("169"))
                    {
                        details.Add(new DetectResult(DetectStatus.Failed, ip));
                        failedCount++;
                    }
                    else
                    {
                        // Each ping waits up to 1000 ms.
                        PingReply pingReply = _ping.Send(ip, 1000);
                        // Any reply status other than Success counts as a failure. For example,
                        // one gateway that replies and one that times out give a failedCount of 1,
                        // so the stage is reported as not passed.
                        if (pingReply.Status == IPStatus.Success)
                        {
                            details.Add(new DetectResult(DetectStatus.Passed, ip));
                        }
                        else
                        {
                            details.Add(new DetectResult(DetectStatus.Failed, ip));
                            failedCount++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientLogger.WriteGeneral(ex.ToString());
                    // A ping that throws is listed as failed but does not count toward
                    // failedCount, so it alone does not fail the stage.
                    details.Add(new DetectResult(DetectStatus.Failed, ip));
                }
            }

            // Gateway results never stop detection; only Passed reflects the failures.
            CanResume = true;
            // The stage passes only when no address failed. An empty queue cannot reach this
            // point, because StartDetect handles that case.
            FireDetecFinsihedEvent(this, new DetectEventArgs(failedCount==0, details));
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
