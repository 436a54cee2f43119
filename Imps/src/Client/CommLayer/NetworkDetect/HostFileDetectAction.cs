namespace Imps.Client.CommLayer.NetworkDetect
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using static Imps.Client.Resource.StringTable;
    using Imps.Client.Utils;
    using Imps.Utils;
    using NetworkDetectString = Imps.Client.Resource.StringTable.NetworkDetect;

    /// <summary>
    /// 检测主机文件
    /// </summary>
    public class HostFileDetectAction : DetectAction
    {
        /// <summary>
        /// win nt以上的文件名
        /// </summary>
        private const string NTHostFileName = @"drivers\etc\hosts";

        /// <summary>
        /// win 9X/Me以下的文件名
        /// </summary>
        private const string WinHostFileName = "Hosts";

        /// <summary>
        /// 构造
        /// </summary>
        public HostFileDetectAction()
        {
            Description = "主机文件";
            NextStage = NetworkDetectStage.DNS;
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public override NetworkDetectStage CurrentStage
        {
            get { return NetworkDetectStage.HostFile; }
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
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.HostFileDetectAction";
            }
            List<DetectResult> details = new List<DetectResult>();

            string hostFilePath = string.Empty;

            // Windows 2000 and later keep the file under drivers\etc in the system folder; older
            // systems keep a file named Hosts directly in it.
            if (Environment.OSVersion.Version >= OS.Windows2000)
            {
                hostFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), NTHostFileName);
            }
            else
            {
                hostFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), WinHostFileName);
            }

            bool ok = true;

            if (!string.IsNullOrEmpty(hostFilePath))
            {
                ok = ParseHosts(hostFilePath, details);
            }
            else
            {
                details.Add(new DetectResult(DetectStatus.Passed, NetworkDetectString.HostFileNotExist));
            }

            // The event's pass flag is the result of ParseHosts.
            FireDetecFinsihedEvent(this, new DetectEventArgs(ok, details));
        }

        private bool ParseHosts(string file, List<DetectResult> details)
        {
            // Lines are split on spaces and tabs, and the last token is taken as the host name.
            char[] splitLineChar = new char[] { ' ', '\t' };
            if (File.Exists(file))
            {
                try
                {
                    bool isOk = true;
                    using (FileStream sr = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader hosts = new StreamReader(sr))
                        {
                            string line;
                            while ((line = hosts.ReadLine()) != null)
                            {
                                // Lines that start with # after trimming are skipped.
                                if (line.Trim().StartsWith("#"))
                                {
                                    continue;
                                }

                                if (line.Trim().StartsWith("127.0.0.1") || line.Trim().StartsWith("169"))
                                {
                                    string[] pair = line.Split(splitLineChar);
                                    if (pair.Length > 1 && DetectData.ServerDnsName.IndexOf(pair[pair.Length - 1]) > -1)
                                    {
                                        details.Add(new DetectResult(DetectStatus.Failed, pair[pair.Length - 1].Trim()));
                                        isOk = false;
                                        CanResume = false;
                                    }
                                }
                                else
                                {
                                    // Any other address given for a server name is only marked
                                    // Suspect; isOk and CanResume are left as they are.
                                    string[] pair = line.Split(splitLineChar);
                                    if (pair.Length > 1 && DetectData.ServerDnsName.IndexOf(pair[pair.Length - 1]) > -1)
                                    {
                                        details.Add(new DetectResult(DetectStatus.Suspect, pair[pair.Length - 1].Trim()));

                                    }
                                }
                            }
                        }
                    }
                    return isOk;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // A hosts file that cannot be read stops detection.
                    ClientLogger.WriteGeneral(ex.ToString());
                    details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.CanNotReadHostFile));
                    CanResume = false;
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other read error fails the stage but still lets detection go on.
                    ClientLogger.WriteGeneral(ex.ToString());
                    details.Add(new DetectResult(DetectStatus.Failed, NetworkDetectString.ErrorOccour));
                    CanResume = true;
                    return false;
                }
            }
            else
            {
                // With no hosts file, no entry can redirect the names, so the stage passes.
                details.Add(new DetectResult(DetectStatus.Passed, NetworkDetectString.HostFileNotExist));
                return true;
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
