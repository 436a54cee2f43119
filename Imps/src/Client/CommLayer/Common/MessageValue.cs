/*
 * Wraps one message that is awaiting a reply, together with the state the connection tracks for
 * it. That state is a tick counter that the timeout timer grows and resets, and a retry budget
 * copied from the message at construction and then spent on its own. It also holds the bodies of
 * partial responses, gathered into one stream until GetFullBody joins them with the final body.
 */
using System;
using System.Text;
using Imps.Client.Base;
using System.IO;
using Imps.Base.Sipc;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.Common
{
    /// <summary>
    /// 临时保存消息的数据结构
    /// </summary>
    internal class MessageValue
    {
        public MessageValue(SipMessageBase message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            Message = message;
            _RetryTimes = message.RetryTimes;
        }

        private int _timerCounter;

        public int TimerCounter
        {
            get { return _timerCounter; }
            private set { _timerCounter = value; }
        }
        private SipMessageBase _message;
        public SipMessageBase Message
        {
            get { return _message; }
            private set { _message = value; }
        }

        public static explicit operator SipMessageBase(MessageValue messageValue)
        {
            if (messageValue == null)
            {
                return null;
            }
            return messageValue.Message;
        }

        /// <summary>
        /// Each cast makes a new wrapper with a zero counter and the message's own RetryTimes; null
        /// stays null.
        /// </summary>
        public static explicit operator MessageValue(SipMessageBase message)
        {
            if (message == null)
            {
                return null;
            }
            return new MessageValue(message);
        }

        public void ResetTimerCounter()
        {
            TimerCounter = 0;
        }

        /// <summary>
        /// 将计数器加1
        /// </summary>
        /// <returns>加1后的值</returns>
        public int GrowTimerCounter()
        {
            return ++TimerCounter;
        }
        /// <summary>
        /// Starts at message.RetryTimes. The connection subtracts the attempts it spends, so this
        /// can reach zero or below while the message's own value is untouched.
        /// </summary>
        private int _RetryTimes;

        public int RetryTimes
        {
            get { return _RetryTimes; }
            set { _RetryTimes = value; }
        }

        MemoryStream _BodyParts;
        /// <summary>
        /// A message without a body buffer adds nothing; the stream is created by the first body
        /// that arrives.
        /// </summary>
        public void AppendBodyPart(SipcMessage messge)
        {
            byte[] buffer = messge.BodyBuffer;
            if (buffer == null)
            {
                return;
            }
            if (_BodyParts == null)
            {
                _BodyParts = new MemoryStream();
            }
            _BodyParts.Write(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// With no stored parts, the final message's Body is returned as is. Otherwise its bytes
        /// are appended and the stream is decoded as UTF-8 up to Length, since GetBuffer may return
        /// a longer array. The using block then disposes the stream.
        /// </summary>
        public string GetFullBody(SipcMessage message)
        {
            if (_BodyParts == null)
            {
                return message.Body;
            }
            using (_BodyParts)
            {
                AppendBodyPart(message);
                return Encoding.UTF8.GetString(_BodyParts.GetBuffer(),0,(int)_BodyParts.Length);
            }
        }

        public override string ToString()
        {
            if (_message == null)
            {
                return string.Empty;
            }
            return _message.ToString();
        }
    }
}
