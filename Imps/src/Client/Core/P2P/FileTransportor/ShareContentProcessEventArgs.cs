using System;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 文件传输进度，0 到 1 之间的完成比例。
    /// </summary>
    public class ShareContentProcessEventArgs : EventArgs
    {
        private readonly float percent;

        public ShareContentProcessEventArgs(float percent)
        {
            this.percent = percent;
        }

        public float Percent
        {
            get { return percent; }
        }
    }
}
