/*
 * Turns a stream-style SIP connection into a two-thread pipeline: once the state becomes
 * Connected, a sending thread drains two queues and a receiving thread feeds bytes from the
 * abstract ReceiveMessage into ParseMessage. Send only enqueues and signals an auto-reset event.
 * The sending thread wakes on that event, or after a 30-second timeout, when a virtual hook runs
 * instead. Responses and ACKs sit in the first queue and are read before other requests. Close
 * reports every still-queued message as failed, and Stop, run on Disconnecting or Dispose, wakes
 * the sender, waits for it to end and aborts the receiver.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Imps.Client.Base;
using Imps.Client.Base.Comm;
using Imps.Client.Resource;
using Imps.Client.Utils;
using System.Text;
using System.Runtime.CompilerServices;

namespace Imps.Client.CommLayer.Common
{
    /// <summary>
    /// 线程请求连接基实现
    /// </summary>
    internal abstract class ThreadSipConnectionBase : SipConnectionBase
    {
        /// <summary>
        /// Milliseconds the sending thread waits for a signal before calling
        /// OnSendingMessageListEventTimeout; 30000 is 30 seconds.
        /// </summary>
        protected const int SendingMessageListEventTimeOut = 30000;
        /// <summary>
        /// Static UTF-8 bytes of a bare CRLF, exposed to derived classes.
        /// </summary>
        protected static readonly byte[] physicalHeartbeat = System.Text.Encoding.UTF8.GetBytes("\r\n");

        /// <summary>
        /// 初始化连接基实现的新实例
        /// </summary>
        public ThreadSipConnectionBase(object context)
            : base(context)
        {
        }

        /// <summary>
        /// Two queues guarded by locking the array itself: index 0 holds responses and ACK
        /// requests, index 1 everything else, and ReadMessageItem always empties index 0 first.
        /// </summary>
        Queue<SipMessageBase>[] SendingMessageList = new Queue<SipMessageBase>[] 
            {
                new Queue<SipMessageBase>(), new Queue<SipMessageBase>()
            };
        /// <summary>
        /// Auto-reset, so each Set wakes the sending thread once; several Sends before it wakes
        /// collapse into one wake-up, which the thread handles by draining both queues fully.
        /// </summary>
        AutoResetEvent SendingMessageListEvent = new AutoResetEvent(false);

        /// <summary>
        /// 连接之后开始事件
        /// </summary>
        protected override void AfterStateFieldUpdated(ConnectionState oldState, ConnectionState newState)
        {
            // Threads start only on entering Connected and stop only on entering Disconnecting;
            // other transitions do nothing here.
            if (newState == ConnectionState.Connected)
            {
                Start();
            }
            else if (newState == ConnectionState.Disconnecting)
            {
                Stop();
            }
        }

        Thread SendingMessageThread;
        Thread ReceivingMessageThread;
        /// <summary>
        /// Starts signalled, so Stop, and therefore Dispose, does not block when no sending thread
        /// was ever started; Start resets it and the thread's finally block sets it again.
        /// </summary>
        ManualResetEvent SendingMessageThreadDownEvent = new ManualResetEvent(true);

        /// <summary>
        /// 连接后动作
        /// </summary>
        private void Start()
        {
            SendingMessageThread = new Thread(SendingMessageProcess);
            SendingMessageThread.Name = "Imps.Client.Pc.SendingMessageThread";
            SendingMessageThread.IsBackground = true;
            // Reset before the thread starts, so a Stop that follows waits for this thread rather
            // than seeing a stale signal.
            SendingMessageThreadDownEvent.Reset();
            SendingMessageThread.Start();

            ReceivingMessageThread = new Thread(ReceivingMessageProcess);
            ReceivingMessageThread.Name = "Imps.Client.Pc.ReceivingMessaggeThread";
            ReceivingMessageThread.IsBackground = true;
            ReceivingMessageThread.Start();
        }

        /// <summary>
        /// 终止连接
        /// </summary>
        private void Stop()
        {
            // Wakes the sender so it re-checks State; it leaves its loop only when State is
            // neither Connected nor Connecting, as after the Disconnecting transition that calls
            // Stop.
            SendingMessageListEvent.Set();
            // Blocks until the sending thread's finally block sets the event.
            SendingMessageThreadDownEvent.WaitOne();
            var receivingMessageThread = ReceivingMessageThread;
            if (receivingMessageThread != null && receivingMessageThread.IsAlive)
            {
                // The receiving thread may be blocked inside ReceiveMessage, so it is aborted
                // rather than waited for.
                receivingMessageThread.Abort();
                ReceivingMessageThread = null;
            }
        }

        /// <summary>
        /// 添加一个消息项
        /// </summary>
        /// <param name="msg">基本消息</param>
        private void AppendMessageItem(SipMessageBase msg)
        {
            lock (SendingMessageList)
            {
                // Responses and ACKs go to the priority queue so they are sent ahead of requests
                // already waiting.
                if (msg is SipResponse || msg is SipAckRequest)
                {
                    SendingMessageList[0].Enqueue(msg);
                }
                else
                {
                    SendingMessageList[1].Enqueue(msg);
                }
            }
        }

        /// <summary>
        /// 清空所以的消息项
        /// </summary>
        private void ClearMessageItems()
        {
            lock (SendingMessageList)
            {
                foreach (Queue<SipMessageBase> list in SendingMessageList)
                {
                    list.Clear();
                }
            }
        }

        /// <summary>
        /// 取一个消息项，若消息队列为空则返回空
        /// </summary>
        /// <returns>基本消息</returns>
        protected SipMessageBase ReadMessageItem()
        {
            lock (SendingMessageList)
            {
                // Scanning in array order gives queue 0 strict priority; the lock is held for a
                // single dequeue, so Send is not held up for long.
                foreach (Queue<SipMessageBase> list in SendingMessageList)
                {
                    if (list.Count > 0)
                    {
                        return list.Dequeue();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 关闭所有未及时发出连接请求
        /// </summary>
        private void RaiseAllMessageSendFaild()
        {
            string failedText;
            SipMessageBase msg;
            // Each message is dequeued before its failure is raised, so no message is reported
            // twice; an empty queue ends the loop at once.
            while ((msg = ReadMessageItem()) != null)
            {
                failedText = StringTable.ClientCommLayerString.DefaultSendFaildText;
                SipMessageHelper.RaiseSendMessageFailed(msg,
                    new ApplicationException(failedText),
                    failedText,
                    RaiseSendFailed
                );
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="msg">基本信息</param>
        public sealed override void Send(SipMessageBase msg)
        {
            AppendMessageItem(msg);
            // Signalling after enqueuing means the message is already queued when the sender
            // wakes.
            SendingMessageListEvent.Set();
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public override void Close()
        {
            base.Close();
            // Failures are raised while draining; ClearMessageItems afterwards only drops messages
            // enqueued during that drain.
            RaiseAllMessageSendFaild();
            ClearMessageItems();
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // If no sending thread ever ran, the initially signalled down event lets Stop return
            // at once.
            Stop();
        }

        #region ///事件

        private EventHandler<SendFailedEventArgs> _SendFailed;

        /// <summary>
        /// 发送数据错误事件
        /// </summary>
        public sealed override event EventHandler<SendFailedEventArgs> SendFailed
        {
            // Synchronized locks the instance for add and remove, so concurrent subscriptions do
            // not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _SendFailed = (EventHandler<SendFailedEventArgs>)Delegate.Combine(_SendFailed, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _SendFailed = (EventHandler<SendFailedEventArgs>)Delegate.Remove(_SendFailed, value);
            }
        }

        #endregion

        /// <summary>
        /// Called by the sending thread when 30 seconds pass without a Send signal while State is
        /// Connected or Connecting; empty here, an override point for idle-time work.
        /// </summary>
        protected virtual void OnSendingMessageListEventTimeout()
        {

        }

        /// <summary>
        /// 发送消息线程过程
        /// </summary>
        private void SendingMessageProcess()
        {
            try
            {
                try
                {
                    // Throttles the loop: SendRateControl is called before each message is sent.
                    SendWindow sendWin = new SendWindow(SendCtrlPeriod, 100);
                    while (true)
                    {
                        // False from WaitOne means the 30-second wait expired without a Send.
                        bool isTimeOut = !SendingMessageListEvent.WaitOne(SendingMessageListEventTimeOut, true);
                        // State is checked after every wake and before the timeout hook, so
                        // leaving Connected or Connecting ends the thread even when the wait timed
                        // out.
                        if (State != ConnectionState.Connected && State != ConnectionState.Connecting)
                        {
                            break;
                        }

                        if (isTimeOut)
                        {
                            OnSendingMessageListEventTimeout();
                            continue;
                        }

                        SipMessageBase msg;
                        // Drains every queued message per wake, since one Set may stand for
                        // several Sends.
                        while ((msg = ReadMessageItem()) != null)
                        {
                            sendWin.SendRateControl();
                            SendMessage(msg);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }
            finally
            {
                // Lets a waiting Stop continue however the loop ended.
                SendingMessageThreadDownEvent.Set();
            }
        }

        private void SendMessage(SipMessageBase msg)
        {
            base.SendMessage(msg);
        }

        private void SendMessage(SipMessageBase[] msgs)
        {
            base.SendMessage(msgs);
        }

        private void ReceivingMessageProcess()
        {
            // 4096-byte buffer reused for every read; ParseMessage gets only the first count
            // bytes.
            byte[] buffer = new byte[4096];
            while (State == ConnectionState.Connected)
            {
                try
                {
                    int count = ReceiveMessage(buffer);
                    // A read of zero bytes ends the loop, and a Close is scheduled below if still
                    // connected.
                    if (count == 0)
                    {
                        ClientLogger.WriteConnection("接收数据", 10, "收到 0 字节数据！", 0);
                        break;
                    }
                    ParseMessage(buffer, 0, count);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    break;
                }
            }
            // When the loop ended while State is still Connected, Close is queued on the thread
            // pool so it runs apart from this thread, which Stop aborts.
            if (State == ConnectionState.Connected)
            {
                WaitCallback func = delegate
                {
                    Close();
                };
                ThreadPool.QueueUserWorkItem(func);
            }
        }

        /// <summary>
        /// Reads raw bytes into buffer and returns the count; 0 ends the receive loop, and an
        /// exception is logged and also ends it.
        /// </summary>
        protected abstract int ReceiveMessage(byte[] buffer);

        /// <summary>
        /// Sealed so derived classes cannot change parsing-failure handling; it only defers to the
        /// base.
        /// </summary>
        protected sealed override void OnMessageParsingFailed()
        {
            base.OnMessageParsingFailed();
        }
    }
}
