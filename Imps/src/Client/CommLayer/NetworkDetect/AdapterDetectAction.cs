/*
 * Checks the machine's network adapters on a thread-pool thread and reports the outcome through
 * the finished event. Loopback and unknown-type adapters are ignored. The stage passes when at
 * least one remaining adapter is up. CanResume tells the caller whether detection may go on after
 * a failure, and the next stage is the IP endpoint check.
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
    /// 网卡检测
    /// </summary>
    public class AdapterDetectAction : DetectAction
    {
        /// <summary>
        /// 构造
        /// </summary>
        public AdapterDetectAction()
        {
            Description = "网卡信息";
            NextStage = NetworkDetectStage.IPEndPoint;
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public override NetworkDetectStage CurrentStage
        {
            get { return NetworkDetectStage.NetworkAdapter; }
        }

        /// <summary>
        /// 开始检测
        /// </summary>
        public override void BeginDetectAction()
        {
            // Returns at once; the work runs on a pool thread and the result arrives only through
            // the finished event.
            ThreadPool.QueueUserWorkItem(StartDetect, this);
        }

        private void StartDetect(object state)
        {
            // Pool threads are reused and a thread name can be set only once, so it is set only on
            // a thread that has none.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.AdapterDetectAction";
            }
            List<DetectResult> details = new List<DetectResult>();

            try
            {
                NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
                int nicCount = 0;
                foreach (NetworkInterface networkInterface in NICs)
                {
                    // Each adapter that is counted adds one detail: Passed when it is up, Failed
                    // otherwise. Only adapters that are up raise nicCount, so one up and one down
                    // adapter give a passing result with two details.
                    if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                    {
                        if (networkInterface.OperationalStatus == OperationalStatus.Up)
                        {
                            details.Add(new DetectResult(DetectStatus.Passed, networkInterface.Name));
                            nicCount++;
                        }
                        else
                        {
                            details.Add(new DetectResult(DetectStatus.Failed, networkInterface.Name));
                        }
                    }
                }

                if (nicCount == 0)
                {
                    // The NoAdapter detail is added only when no adapter was listed at all;
                    // adapters that are down keep their own Failed entries instead.
                    if (details.Count == 0)
                    {
                        details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.NoAdapter));
                    }

                    // With no adapter up, detection cannot go on.
                    CanResume = false;
                    FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
                }
                else
                {
                    FireDetecFinsihedEvent(this, new DetectEventArgs(true, details));
                }
            }
            catch (PlatformNotSupportedException)
            {
                // The platform cannot list adapters, so detection stops.
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.PlatformNotSupport));
                CanResume = false;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
            catch (Exception)
            {
                // Any other error is recorded as a Failed detail, yet the event still reports a
                // pass and detection may go on.
                details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.ErrorOccour));
                CanResume = true;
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
