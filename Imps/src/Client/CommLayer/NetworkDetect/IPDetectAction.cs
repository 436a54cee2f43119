/*
 * Checks whether the machine holds at least one usable unicast address, as the IP stage of network
 * detection. BeginDetectAction queues StartDetect on a thread-pool thread. StartDetect walks every
 * unicast address of every interface and lists each non-loopback one as passed or failed. It then
 * fires the finished event once, and the number of usable addresses decides both the result and
 * whether detection can go on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using static Imps.Client.Resource.StringTable;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    using NetworkDetectString = Imps.Client.Resource.StringTable.NetworkDetect;

    /// <summary>
    /// 检测本机可用IP
    /// </summary>
    public class IPDetectAction : DetectAction
    {
        /// <summary>
        /// 构造
        /// </summary>
        public IPDetectAction()
        {
            Description = "IP地址";
            NextStage = NetworkDetectStage.GateWay;
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public override NetworkDetectStage CurrentStage
        {
            get { return NetworkDetectStage.IPEndPoint; }
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        public override void BeginDetectAction()
        {
            // Returns at once; the result is delivered only through the finished event raised from
            // StartDetect.
            ThreadPool.QueueUserWorkItem(StartDetect, this);
        }

        private void StartDetect(object state)
        {
            // Thread-pool threads are reused and a name can be set only once, so the name is
            // assigned only when none is present.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.IPDetectAction";
            }
            List<DetectResult> details = new List<DetectResult>();

            try
            {
                int legalIpCount = 0;
                NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in NICs)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddress in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        // The text form is taken before the checks because it is used both for the
                        // "169" prefix test and as the detail shown.
                        string ip = unicastIPAddress.Address.ToString();
                        // Loopback addresses, IPv4 and IPv6, are skipped.
                        if (!IPAddress.IsLoopback(unicastIPAddress.Address))
                        {
                            // Addresses starting with "169" and IPv6 link-local addresses are listed
                            // as failed and not counted as usable.
                            if (ip.StartsWith("169") || unicastIPAddress.Address.IsIPv6LinkLocal)
                            {
                                details.Add(new DetectResult(DetectStatus.Failed, ip));
                            }
                            else
                            {
                                details.Add(new DetectResult(DetectStatus.Passed, ip));
                                legalIpCount++;
                            }
                        }
                    }
                }

                // With no usable address, the stage fails and detection stops.
                CanResume = legalIpCount > 0;
                FireDetecFinsihedEvent(this, new DetectEventArgs(legalIpCount > 0, details));
            }
            catch (PlatformNotSupportedException ex)
            {
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.PlatformNotSupport));
                // A platform that cannot list interfaces fails this stage but still lets detection
                // continue.
                CanResume = true;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
            catch (Exception ex)
            {
                // Both catch paths log the exception and keep detection resumable; they differ
                // only in the result they report.
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.ErrorOccour));
                CanResume = true;
                // An unexpected error is reported as passed so that detection can go on.
                FireDetecFinsihedEvent(this, new DetectEventArgs(true, details));
            }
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
