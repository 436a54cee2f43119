using System;
using Imps.Base.Sipc;

namespace Imps.Client.Base
{
    /// <summary>
    /// A Sip-C message as the client handles it: the wire message, the message it answers or
    /// acknowledges (Parent), how often a connection may resend it, and the Sent and
    /// SendMessageFailed events that the connection raises through SipMessageHelper.
    /// </summary>
    public abstract class SipMessageBase
    {
        private SipcMessage _message;
        private SipMessageBase _parent;
        private int _retryTimes;

        protected SipMessageBase(SipcMessage message, SipMessageBase parent)
        {
            _message = message;
            _parent = parent;
        }

        /// <summary>
        /// 实际传输的 Sipc 消息
        /// </summary>
        public SipcMessage Message
        {
            get { return _message; }
        }

        /// <summary>
        /// 该消息所对应的消息（响应对应的请求，Ack 对应的 Invite 响应），没有则为 null
        /// </summary>
        public SipMessageBase Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// 发送失败或等待超时后还可重发的次数，默认为 0
        /// </summary>
        public int RetryTimes
        {
            get { return _retryTimes; }
            set { _retryTimes = value; }
        }

        private EventHandler _sent;

        /// <summary>
        /// 消息发送成功后发生
        /// </summary>
        public event EventHandler Sent
        {
            add { _sent += value; }
            remove { _sent -= value; }
        }

        internal void RaiseSent(EventArgs e)
        {
            EventHandler handler = _sent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private EventHandler<FailedEventArgs> _sendMessageFailed;

        /// <summary>
        /// 消息发送失败时发生；没有处理程序时，失败交由连接的 SendFailed 事件报告
        /// </summary>
        public event EventHandler<FailedEventArgs> SendMessageFailed
        {
            add { _sendMessageFailed += value; }
            remove { _sendMessageFailed -= value; }
        }

        internal EventHandler<FailedEventArgs> InnerSendMessageFailed
        {
            get { return _sendMessageFailed; }
        }

        public override string ToString()
        {
            return _message == null ? string.Empty : _message.ToString();
        }
    }
}
