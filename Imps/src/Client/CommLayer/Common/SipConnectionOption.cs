/*
 * Serializable settings shared by SIPC connections. Timeout is how many one-second timer ticks a
 * pending message may go without progress, 90 by default. SendFaildDelay is the pause in seconds
 * after a failed send, 3 by default.
 */
using System;

namespace Imps.Client.CommLayer.Common
{
    [Serializable]
    internal abstract class SipConnectionOption
    {
        public SipConnectionOption()
        {
        }

        #region Timeout属性
        private int _timeout = 90;
        /// <summary>
        /// 接收数据的超时时间。
        /// </summary>
        /// <remarks>
        /// 单位为秒
        /// </remarks>
        public int Timeout
        {
            get
            { return _timeout; }
            set
            {
                // Zero or negative values throw, and the old value stays in place.
                if (value <= 0)
                {
                    throw new ArgumentException("不接收小于或等于零的超时时间");
                }
                _timeout = value;
            }
        }
        #endregion Timeout属性

        #region SendFaildDelay属性

        private int _SendFaildDelay = 3;
        /// <summary>
        /// 发送失败后等待的时间
        /// </summary>
        /// <remarks>
        /// 单位为秒
        /// </remarks>
        public int SendFaildDelay
        {
            get { return _SendFaildDelay; }
            // Not validated; senders multiply it by 1000 for Thread.Sleep.
            set { _SendFaildDelay = value; }
        }
        #endregion SendFaildDelay属性
    }
}
