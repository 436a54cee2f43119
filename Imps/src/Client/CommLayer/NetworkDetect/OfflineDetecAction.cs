/*
 * Checks whether Internet Explorer's global offline mode is switched on by reading the
 * GlobalUserOffline value under the current user's Internet Settings registry key. The work runs
 * on a thread pool thread queued by BeginDetectAction. IsOfflineSetting adds a single DetectResult
 * to the detail list and fires the finished event from each of its branches. When this stage is
 * not stopped, detection goes on with the host-file stage.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    public class OfflineDetecAction : DetectAction
    {
        private const string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const string RegistryKeyName = "GlobalUserOffline";

        public  OfflineDetecAction()
        {
            this.Description = "Internet Explorer(R)脱机设置";
            this.NextStage = NetworkDetectStage.HostFile;
        }

        public override NetworkDetectStage CurrentStage
        {
            get
            {
                return NetworkDetectStage.IeOffline;
            }
        }

        public override void BeginDetectAction()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.StartDetect), this);
        }

        /// <summary>
        /// IsOfflineSetting raises the finished event itself for the detail list.
        /// </summary>
        private void StartDetect(object state)
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.OfflineDetecAction";
            }
            List<DetectResult> detail = new List<DetectResult>();
            IsOfflineSetting(detail);
        }

        /// <summary>
        /// Outcome table. A missing key gives Failed with CanResume true. The value "1" after
        /// trimming gives Failed with CanResume false, which stops further detection. Any other
        /// value, or no value, gives Passed. A SecurityException gives Failed with the
        /// permission-denied text and CanResume true. Any other exception gives Failed with
        /// CanResume true.
        /// </summary>
        private void IsOfflineSetting(List<DetectResult> details)
        {
            bool isOffline = false;
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath);
                if (key != null)
                {
                    object val = key.GetValue(RegistryKeyName);
                    // The value is compared as text, so a DWORD 1 and the string " 1 " both count
                    // as offline, while 0, other text or a missing value do not.
                    if (val != null && val.ToString().Trim() == "1")
                    {
                        isOffline = true;
                    }
                    if (isOffline)
                    {
                        //检测失败,不可继续检测
                        details.Add(new DetectResult(DetectStatus.Failed, StringTable.NetworkDetect.IeOffline));
                        this.CanResume = false;
                        FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
                    }
                    else
                    {
                        //检测成功,可继续检测
                        details.Add(new DetectResult(DetectStatus.Passed, StringTable.NetworkDetect.IeNotOffline));
                        // CanResume is not assigned here, so it keeps whatever value it already
                        // had.
                        FireDetecFinsihedEvent(this, new DetectEventArgs(true, details));
                    }
                }
                else
                {
                    //检测失败,可继续检测
                    details.Add(new DetectResult(DetectStatus.Failed, StringTable.NetworkDetect.ErrorOccour));
                    this.CanResume = true;
                    FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
                }
            }
            catch (System.Security.SecurityException ex)
            {
                // A SecurityException means the current account may not read the registry key. It
                // is logged and reported as a permission problem rather than as a general error.
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, StringTable.NetworkDetect.AclPermissionDenied));
                this.CanResume = true;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
            catch (Exception ex)
            {
                ClientLogger.WriteGeneral(ex.ToString());
                details.Add(new DetectResult(DetectStatus.Failed, StringTable.NetworkDetect.ErrorOccour));
                this.CanResume = true;
                FireDetecFinsihedEvent(this, new DetectEventArgs(false, details));
            }
        }

        public override void CancelDetectAction()
        {

        }
    }
}
