using System;

namespace Imps.Client.Base
{
    /// <summary>
    /// 收到对方发来的请求
    /// </summary>
    public class SipRequestReceivedEventArgs : EventArgs
    {
        private SipRequest _request;

        public SipRequestReceivedEventArgs(SipRequest request)
        {
            _request = request;
        }

        public SipRequest Request
        {
            get { return _request; }
        }
    }

    /// <summary>
    /// 收到请求的响应
    /// </summary>
    public class SipResponseReceivedEventArgs : EventArgs
    {
        private SipResponse _response;

        public SipResponseReceivedEventArgs(SipResponse response)
        {
            _response = response;
        }

        public SipResponse Response
        {
            get { return _response; }
        }
    }

    /// <summary>
    /// 收到 Invite 响应的 Ack
    /// </summary>
    public class SipAckReceivedEventArgs : EventArgs
    {
        private SipAckRequest _ack;

        public SipAckReceivedEventArgs(SipAckRequest ack)
        {
            _ack = ack;
        }

        public SipAckRequest Ack
        {
            get { return _ack; }
        }
    }

    /// <summary>
    /// 操作失败：原因（异常）及说明
    /// </summary>
    public class FailedEventArgs : EventArgs
    {
        private Exception _failedException;
        private string _explain;

        public FailedEventArgs(Exception failedException)
            : this(failedException, failedException == null ? string.Empty : failedException.Message)
        {
        }

        public FailedEventArgs(Exception failedException, string explain)
        {
            _failedException = failedException;
            _explain = explain ?? string.Empty;
        }

        public Exception FailedException
        {
            get { return _failedException; }
        }

        public string Explain
        {
            get { return _explain; }
        }
    }

    /// <summary>
    /// 消息发送失败
    /// </summary>
    public class SendFailedEventArgs : FailedEventArgs
    {
        private SipMessageBase _sipMessage;

        public SendFailedEventArgs(SipMessageBase sipMessage, Exception failedException)
            : base(failedException)
        {
            _sipMessage = sipMessage;
        }

        public SendFailedEventArgs(SipMessageBase sipMessage, Exception failedException, string explain)
            : base(failedException, explain)
        {
            _sipMessage = sipMessage;
        }

        public SipMessageBase SipMessage
        {
            get { return _sipMessage; }
        }
    }

    /// <summary>
    /// 连接状态改变
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        private ConnectionState _oldState;
        private ConnectionState _newState;

        public StateChangedEventArgs(ConnectionState oldState, ConnectionState newState)
        {
            _oldState = oldState;
            _newState = newState;
        }

        public ConnectionState OldState
        {
            get { return _oldState; }
        }

        public ConnectionState NewState
        {
            get { return _newState; }
        }
    }
}
