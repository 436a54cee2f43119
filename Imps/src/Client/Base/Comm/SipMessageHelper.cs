/*
 * Raises SIP message events (sent, response received, timeouts, ack received, send failure) on
 * thread-pool threads and swallows any exception the handler throws, logging it with Trace.
 * RaiseEventInThreadPool queues a RaiseMethodWrapper and then blocks the caller on one shared
 * AutoResetEvent. The wrapper sets that event in a finally block, so the caller waits until the
 * handler returns or one second passes, whichever comes first. Send failures go through
 * SendMessageFailedWrapper instead, which is queued without any wait.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Imps.Client.Base.Comm
{
    public static class SipMessageHelper
    {
        /// <summary>
        /// Starts unsignaled. Being auto-reset, each Set releases a single WaitOne and then the
        /// event drops back to unsignaled.
        /// </summary>
        static AutoResetEvent _evtSync = new AutoResetEvent(false);
        internal static AutoResetEvent SyncEvent {
            get { return _evtSync; }
        }
        #region 捕获事件处理方法中抛出的异常，以免破坏消息管理器现场
        /// <summary>
        /// Queues raiser.WaitProc with e as its state, then blocks up to 1000 ms. The return value
        /// of WaitOne is ignored, so a handler that runs longer than a second simply keeps running
        /// after the caller continues.
        /// </summary>
        public static void RaiseEventInThreadPool<TEventArgs>(RaiseMethodWrapper<TEventArgs> raiser, TEventArgs e)
            where TEventArgs : EventArgs {
            ThreadPool.QueueUserWorkItem(new WaitCallback(raiser.WaitProc), e);
            SyncEvent.WaitOne(1000, true);
        }
        /// <summary>
        /// Raises the message's Sent event with EventArgs.Empty. A null message throws at once,
        /// before anything is queued.
        /// </summary>
        public static void RaiseSent(SipMessageBase msg) {
            if (null == msg) {
                throw new ArgumentNullException("msg");
            }
            RaiseEventInThreadPool<EventArgs>(new RaiseMethodWrapper<EventArgs>(msg.RaiseSent), EventArgs.Empty);
        }

        /// <summary>
        /// exFailed and explanation are passed through unchecked and may be null. Unlike the other
        /// Raise methods, this one returns without waiting for the handler.
        /// </summary>
        public static void RaiseSendMessageFailed(
        SipMessageBase msg, Exception exFailed, string explanation,
        RaiseEventDelegate<SendFailedEventArgs> connRaiseMethod) {
            if (null == msg) {
                throw new ArgumentNullException("msg");
            }
            SendMessageFailedWrapper smf = new SendMessageFailedWrapper(msg, exFailed, explanation, connRaiseMethod);
            ThreadPool.QueueUserWorkItem(new WaitCallback(smf.WaitProc));
        }
        /// <summary>
        /// Builds one event-args object and raises ResponseReceived first, then
        /// FinalResponseReceived. Each raise waits for its handler up to a second, which keeps that
        /// order whenever the first handler finishes in time.
        /// </summary>
        public static void RaiseFinalResponseReceived(SipRequest req, SipResponse respReceived) {
            if (null == req) {
                throw new ArgumentNullException("req");
            }
            if (null == respReceived) {
                throw new ArgumentNullException("respReceived");
            }
            SipResponseReceivedEventArgs e = new SipResponseReceivedEventArgs(respReceived);
            RaiseEventInThreadPool<SipResponseReceivedEventArgs>(
                new RaiseMethodWrapper<SipResponseReceivedEventArgs>(req.RaiseResponseReceived), e);
            RaiseEventInThreadPool<SipResponseReceivedEventArgs>(
                new RaiseMethodWrapper<SipResponseReceivedEventArgs>(req.RaiseFinalResponseReceived), e);
        }
        public static void RaiseResponseReceived(SipRequest req, SipResponse respReceived) {
            if (null == req) {
                throw new ArgumentNullException("req");
            }
            if (null == respReceived) {
                throw new ArgumentNullException("respReceived");
            }
            RaiseEventInThreadPool<SipResponseReceivedEventArgs>(
                new RaiseMethodWrapper<SipResponseReceivedEventArgs>(req.RaiseResponseReceived),
                new SipResponseReceivedEventArgs(respReceived));
        }
        /// <summary>
        /// Raises the request's WaitResponseTimeout event with empty arguments.
        /// </summary>
        public static void RaiseWaitResponseTimeout(SipRequest req) {
            if (null == req) {
                throw new ArgumentNullException("req");
            }
            RaiseEventInThreadPool<EventArgs>(
                new RaiseMethodWrapper<EventArgs>(req.RaiseWaitResponseTimeout), EventArgs.Empty);
        }
        /// <summary>
        /// Raises AckReceived on the INVITE response, wrapping the ack request in
        /// SipAckReceivedEventArgs.
        /// </summary>
        public static void RaiseAckReceived(SipInviteResponse resp, SipAckRequest ack) {
            if (null == resp) {
                throw new ArgumentNullException("resp");
            }
            if (null == ack) {
                throw new ArgumentNullException("ack");
            }
            RaiseEventInThreadPool<SipAckReceivedEventArgs>(
                new RaiseMethodWrapper<SipAckReceivedEventArgs>(resp.RaiseAckReceived),
                new SipAckReceivedEventArgs(ack));
        }
        public static void RaiseWaitAckTimeout(SipInviteResponse resp) {
            if (null == resp) {
                throw new ArgumentNullException("resp");
            }
            RaiseEventInThreadPool<EventArgs>(
                new RaiseMethodWrapper<EventArgs>(resp.RaiseWaitAckTimeout), EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// Adapts a RaiseEventDelegate to the WaitCallback signature so the thread pool can run it. The
    /// target is required at construction.
    /// </summary>
    public class RaiseMethodWrapper<TEventArgs> where TEventArgs : EventArgs
    {
        RaiseEventDelegate<TEventArgs> _target;
        public RaiseMethodWrapper(RaiseEventDelegate<TEventArgs> target) {
            if (null == target) {
                throw new ArgumentNullException("target");
            }
            _target = target;
        }

        public void WaitProc(object state) {
            try {
                RaiseEventDelegate<TEventArgs> target = _target;
                // If state is null or of another type, the target is not called, but the finally
                // block still signals the waiting caller.
                if (null != target && state is TEventArgs) {
                    try {
                        // Thread.Name can only be assigned once per thread, so the name is set
                        // only on pool threads that have none yet.
                        if (null == Thread.CurrentThread.Name) {
                            Thread.CurrentThread.Name = "Imps.Client.Pc BizOp";
                        }
                        target((TEventArgs)state);
                    }
                    catch (Exception ex) {
                        // An exception thrown by the event handler is written to Trace and
                        // dropped, so it never reaches the pool thread.
                        Trace.WriteLine(ex.ToString()); // ignore user exception
                    }
                }
            }
            finally {
                // Always signals, even when the target was skipped or threw, so
                // RaiseEventInThreadPool is released without waiting out its full second.
                SipMessageHelper.SyncEvent.Set();
            }
        }
    }

    /// <summary>
    /// Holds the arguments of one send failure so they can be handed to the thread pool as a single
    /// WaitProc call.
    /// </summary>
    class SendMessageFailedWrapper  
    {
        public SipMessageBase Msg;
        public Exception ExFailed;
        public string Explanation;
        public RaiseEventDelegate<SendFailedEventArgs>
            ConnectionRaiseMethod;

        public SendMessageFailedWrapper(SipMessageBase msg, Exception exFailed, string explanation,
           RaiseEventDelegate<SendFailedEventArgs> connRaiseMethod) {
            Msg = msg;
            ExFailed = exFailed;
            Explanation = explanation;
            ConnectionRaiseMethod = connRaiseMethod;
        }

        public void WaitProc(object state) {
            // Msg was checked for null by RaiseSendMessageFailed. The handler is read once into a
            // local, so a handler change after this point does not affect this call.
            EventHandler<FailedEventArgs> eh = Msg.InnerSendMessageFailed;
            try {
                // The message's own InnerSendMessageFailed handler takes precedence. The
                // connection-level raise method is used only when no handler is attached, and if
                // neither exists nothing is raised.
                if (null == eh) {
                    if (null != ConnectionRaiseMethod) {
                        SendFailedEventArgs e = new SendFailedEventArgs(Msg, ExFailed, Explanation);
                        ConnectionRaiseMethod(e);
                    }
                }
                else {
                    eh(Msg, new FailedEventArgs(ExFailed, Explanation));
                }
            }
            catch (Exception ex) {
                // Exceptions from either handler path are traced and swallowed.
                Trace.WriteLine(ex.ToString()); // ignore user exception
            }
        }
    }
}
