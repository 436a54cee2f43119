/*
 * Detection step for the key-port stage, the last stage before Finished. Beginning it queues work
 * on the thread pool, and that work reports the stage as passed with an empty detail list.
 * Cancelling has no effect.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    public class KeyPortDetectAction : DetectAction
    {
        public  KeyPortDetectAction()
        {
            this.Description = "主要端口";
            this.NextStage = NetworkDetectStage.Finished;
        }

        public override NetworkDetectStage CurrentStage
        {
            get
            {
                return NetworkDetectStage.KeyPort;
            }
        }

        public override void BeginDetectAction()
        {
            // Returns at once; the result arrives later through the finished event on a pool
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.StartDetect), this);
        }

        private void StartDetect(object state)
        {
            // Pool threads are reused, so the name is set only when the thread has none yet.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Imps.Client.Pc.NetworkDetect.KeyPortDetectAction";
            }
            List<DetectResult> detail = new List<DetectResult>();
            FireDetecFinsihedEvent(this, new DetectEventArgs(true, detail));
        }

        public override void CancelDetectAction()
        {
        }
    }
}
