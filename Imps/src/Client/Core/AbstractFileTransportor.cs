using System;
using System.Diagnostics;
using System.Threading;
using Imps.Client.Core.P2P.BlockingTransportor;
using Imps.Client.Core.P2P.FileTransportor;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 文件传输引擎的基类: 状态、暂停门、已传字节数与速率，以及进度/完成/失败事件。
    /// CreateSender/CreateReceiver 在打洞成功的通路上建立发送方/接收方。
    /// </summary>
    public abstract class AbstractFileTransportor : IFileTransportor
    {
        protected TransportingFile targetFile;
        protected volatile TransportState state = TransportState.Init;
        /// <summary>
        /// 暂停时复位，传输循环在此等待。
        /// </summary>
        protected readonly ManualResetEvent pauseEvent = new ManualResetEvent(true);
        /// <summary>
        /// 本次启动以来传输的字节数。
        /// </summary>
        protected long transportedBytes;
        private readonly Stopwatch transportTime = new Stopwatch();

        public event EventHandler<BlockTranEventArgs> BlockTransported;
        public event EventHandler<TranFailedEventArgs> TransportFailed;
        public event EventHandler TransportCompleted;

        /// <summary>
        /// 在打洞结果的通路上建立发送方，失败时返回 null。
        /// </summary>
        public static AbstractFileTransportor CreateSender(PunchingResult result, TransportingFile file)
        {
            if (result == null || !result.Succeed)
                return null;
            try
            {
                return new Sender(result, file);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException("建立P2P发送方失败", ex);
                return null;
            }
        }

        /// <summary>
        /// 在打洞结果的通路上建立接收方，失败时返回 null。
        /// </summary>
        public static AbstractFileTransportor CreateReceiver(PunchingResult result, TransportingFile file)
        {
            if (result == null || !result.Succeed)
                return null;
            try
            {
                return new Receiver(result, file);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException("建立P2P接收方失败", ex);
                return null;
            }
        }

        public TransportingFile TargetFile
        {
            get { return targetFile; }
            set { targetFile = value; }
        }

        public TransportState State
        {
            get { return state; }
        }

        /// <summary>
        /// 启动以来的平均速率，字节/秒。
        /// </summary>
        public virtual int Rate
        {
            get
            {
                long ms = transportTime.ElapsedMilliseconds;
                if (ms <= 0)
                    return 0;
                return (int)(Interlocked.Read(ref transportedBytes) * 1000 / ms);
            }
        }

        public virtual void Start()
        {
            state = TransportState.Transporting;
            transportTime.Reset();
            transportTime.Start();
        }

        public virtual void Pause()
        {
            if (state != TransportState.Transporting)
                return;
            pauseEvent.Reset();
            transportTime.Stop();
            state = TransportState.Paused;
        }

        public virtual void Resume()
        {
            if (state != TransportState.Paused)
                return;
            state = TransportState.Transporting;
            transportTime.Start();
            pauseEvent.Set();
        }

        public virtual void Stop()
        {
            transportTime.Stop();
            if (state != TransportState.Transported && state != TransportState.Failed)
                state = TransportState.Stoped;
            // 让暂停中的传输循环醒来并结束
            pauseEvent.Set();
        }

        protected void FireBlockTransported(BlockTranEventArgs e)
        {
            EventHandler<BlockTranEventArgs> handler = BlockTransported;
            if (handler != null)
                handler(this, e);
        }

        protected void FireTransportCompleted()
        {
            transportTime.Stop();
            state = TransportState.Transported;
            EventHandler handler = TransportCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void FireTransportFailed(TranFailedEventArgs e)
        {
            transportTime.Stop();
            state = TransportState.Failed;
            EventHandler<TranFailedEventArgs> handler = TransportFailed;
            if (handler != null)
                handler(this, e);
        }
    }
}
