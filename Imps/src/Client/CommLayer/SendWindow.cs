/*
 * Limits the send rate with a sliding window: at most maxMessageCount sends may fall within any
 * span of period milliseconds. Each check records the current time in a linked list. Once the list
 * exceeds the limit, the check compares the current time with the oldest recorded time and then
 * drops that oldest entry. CanSendNow answers without blocking, while SendRateControl sleeps out
 * the rest of the window instead.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.CommLayer
{
    /// <summary>
    /// 发送频率控制窗口,超过该窗口设置的频率不可发送
    /// </summary>
    sealed class SendWindow
    {
        int _period;
        int _maxMessageCount;
        LinkedList<DateTime> _sendTimeList;

        /// <summary>
        /// 创建一个发送频率控制窗口
        /// </summary>
        /// <param name="period">时间间隔(毫秒)</param>
        /// <param name="maxMessageCount">最大消息数量</param>
        public SendWindow(int period, int maxMessageCount)
        {
            this._period = period;
            this._maxMessageCount = maxMessageCount;
            this._sendTimeList = new LinkedList<DateTime>();
        }

        /// <summary>
        /// 当前是否可以发送
        /// </summary>
        /// <returns>如果超过发送频率则不可发送,其他情况返回true,可以发送</returns>
        public bool CanSendNow()
        {
            return this.CanSendNow(false);
        }

        /// <summary>
        /// 当前是否可以发送
        /// </summary>
        /// <param name="needWait">如果超过发送频率,是否需要挂起调用者</param>
        /// <returns>如果超过发送频率则不可发送,其他情况返回true,可以发送</returns>
        bool CanSendNow(bool needWait)
        {
            DateTime now = DateTime.Now;
            lock (_sendTimeList)
            {
                _sendTimeList.AddLast(now);
            }

            // Example with period 1000 and limit 3: sends at 0, 100 and 200 ms pass. At 300 ms the
            // list holds four times and the oldest is only 300 ms old, so the call is refused and
            // the 0 entry is dropped. At 1150 ms the oldest entry is 100, which is 1050 ms back,
            // so the call passes.
            if (_sendTimeList.Count > _maxMessageCount)
            {
                try
                {
                    TimeSpan span;
                    lock (_sendTimeList)
                    {
                        span = now - _sendTimeList.First.Value;
                    }
                    if (span.TotalMilliseconds < _period)
                    {
                        if (needWait)
                        {
                            // Sleeps until the oldest entry leaves the window, for example 700 ms
                            // when that entry is 300 ms old. False is still returned afterwards.
                            System.Threading.Thread.Sleep(_period - (int)span.TotalMilliseconds);
                        }
                        return false;
                    }
                }
                catch { }
                finally
                {
                    lock (_sendTimeList)
                    {
                        _sendTimeList.RemoveFirst();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 发送频率控制
        /// </summary>
        public void SendRateControl()
        {
            this.CanSendNow(true);
        }
    }
}
