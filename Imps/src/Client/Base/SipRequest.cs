using System;
using Imps.Base.Sipc;

namespace Imps.Client.Base
{
    /// <summary>
    /// Sip 请求：等待服务器的响应，收到响应、最终响应或等待超时时引发事件
    /// </summary>
    public class SipRequest : SipMessageBase
    {
        private object _context;

        public SipRequest(SipcRequest sipcRequest)
            : base(sipcRequest, null)
        {
        }

        public SipRequest(string method, string uri)
            : this(new SipcRequest(method, uri))
        {
        }

        /// <summary>
        /// 请求的消息
        /// </summary>
        public new SipcRequest Message
        {
            get { return (SipcRequest)base.Message; }
        }

        /// <summary>
        /// 发送方附带的对象，随响应一同取回
        /// </summary>
        public object Context
        {
            get { return _context; }
            set { _context = value; }
        }

        #region ResponseReceived事件

        private EventHandler<SipResponseReceivedEventArgs> _ResponseReceived;

        /// <summary>
        /// 收到任何响应（包括临时响应）时发生
        /// </summary>
        public event EventHandler<SipResponseReceivedEventArgs> ResponseReceived
        {
            add { _ResponseReceived += value; }
            remove { _ResponseReceived -= value; }
        }

        internal void RaiseResponseReceived(SipResponseReceivedEventArgs e)
        {
            EventHandler<SipResponseReceivedEventArgs> handler = _ResponseReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region FinalResponseReceived事件

        private EventHandler<SipResponseReceivedEventArgs> _FinalResponseReceived;

        /// <summary>
        /// 收到最终响应（状态码不小于 200）时发生
        /// </summary>
        public event EventHandler<SipResponseReceivedEventArgs> FinalResponseReceived
        {
            add { _FinalResponseReceived += value; }
            remove { _FinalResponseReceived -= value; }
        }

        internal void RaiseFinalResponseReceived(SipResponseReceivedEventArgs e)
        {
            EventHandler<SipResponseReceivedEventArgs> handler = _FinalResponseReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region WaitResponseTimeout事件

        private EventHandler _WaitResponseTimeout;

        /// <summary>
        /// 等待响应超时且不再重发时发生
        /// </summary>
        public event EventHandler WaitResponseTimeout
        {
            add { _WaitResponseTimeout += value; }
            remove { _WaitResponseTimeout -= value; }
        }

        internal void RaiseWaitResponseTimeout(EventArgs e)
        {
            EventHandler handler = _WaitResponseTimeout;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
