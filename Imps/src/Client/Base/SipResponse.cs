using System;
using Imps.Base.Sipc;

namespace Imps.Client.Base
{
    /// <summary>
    /// Sip 响应
    /// </summary>
    public class SipResponse : SipMessageBase
    {
        #region 构造方法

        /// <summary>
        /// 使用 Sipc 响应构造一个 <see cref="SipResponse"/> 对象
        /// </summary>
        /// <param name="sipcResponse">Sipc 响应</param>
        /// <param name="parentRequest">对应的请求</param>
        public SipResponse(SipcResponse sipcResponse, SipRequest parentRequest)
            : base(sipcResponse, parentRequest)
        {
        }

        /// <summary>
        /// 构造一个 <see cref="SipResponse"/> 对象
        /// </summary>
        /// <param name="statusCode">状态代码</param>
        /// <param name="reasonPhrase">原因短语</param>
        /// <param name="parentRequest">对应的请求</param>
        public SipResponse(int statusCode, string reasonPhrase, SipRequest parentRequest)
            : base(new SipcResponse(statusCode, reasonPhrase, parentRequest.Message), parentRequest)
        {
        }

        /// <summary>
        /// 构造一个状态码为200的 <see cref="SipResponse"/> 对象
        /// </summary>
        /// <param name="parentRequest">对应的请求</param>
        public SipResponse(SipRequest parentRequest)
            : this(200, "OK", parentRequest)
        {
        }

        #endregion
        #region 属性

        /// <summary>
        /// 该响应所对应的请求
        /// </summary>
        public SipRequest Request
        {
            // The cast throws InvalidCastException if Parent is not a SipRequest.
            get { return (SipRequest)this.Parent; }
        }

        /// <summary>
        /// 响应的消息
        /// </summary>
        public new SipcResponse Message
        {
            // The cast throws if the base message is not a SipcResponse; a null message comes back
            // as null.
            get { return (SipcResponse)base.Message; }
        }

        /// <summary>
        /// 获取一个值，该值指示该响应是否被服务器接受
        /// </summary>
        public bool IsOK
        {
            get
            {
                // Only exactly 200 counts as accepted, so any other code, including another 2xx
                // such as 202, gives false. A null message gives false instead of throwing.
                return Message != null && Message.StatusCode == 200;
            }
        }

        #endregion
    }


    /// <summary>
    /// Invite 响应
    /// </summary>
    public class SipInviteResponse : SipResponse
    {
        /// <summary>
        /// 使用 Sipc 响应构造一个 <see cref="SipInviteResponse"/> 对象
        /// </summary>
        /// <param name="sipcResponse">Sipc 响应</param>
        /// <param name="parentRequest">对应的请求</param>
        public SipInviteResponse(SipcResponse sipcResponse, SipRequest parentRequest)
            : base(sipcResponse, parentRequest)
        {
        }

        /// <summary>
        /// 构造一个 <see cref="SipInviteResponse"/> 对象
        /// </summary>
        /// <param name="parentRequest">对应的请求</param>
        public SipInviteResponse(SipRequest parentRequest)
            : base(parentRequest)
        {
        }

        #region AckReceived事件

        private EventHandler<SipAckReceivedEventArgs> _AckReceived;

        /// <summary>
        /// 当接收到对应的INVITE请求的服务器应答后 Ack 请求时发生
        /// </summary>
        public event EventHandler<SipAckReceivedEventArgs> AckReceived
        {
            add { _AckReceived += value; }
            remove { _AckReceived -= value; }
        }

        internal void RaiseAckReceived(SipAckReceivedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread after the null
            // check cannot make the call fail on null.
            EventHandler<SipAckReceivedEventArgs> handler = _AckReceived;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region WaitAckTimeout事件

        private EventHandler _WaitAckTimeout;

        /// <summary>
        /// 当等待 Ack 请求超时时发生
        /// </summary>
        public event EventHandler WaitAckTimeout
        {
            add { _WaitAckTimeout += value; }
            remove { _WaitAckTimeout -= value; }
        }

        internal void RaiseWaitAckTimeout(EventArgs e)
        {
            // Same local copy as in RaiseAckReceived, for the same reason.
            EventHandler handler = _WaitAckTimeout;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Ack 请求
    /// </summary>
    public class SipAckRequest : SipMessageBase
    {
        /// <summary>
        /// 构造一个 <see cref="SipAckRequest"/> 对象
        /// </summary>
        /// <param name="parentResponse">对应的 Invite 响应</param>
        /// <param name="uri">URI</param>
        public SipAckRequest(SipInviteResponse parentResponse, string uri)
            : base(new SipcRequest("A", uri), parentResponse)
        {
            // The Ack reuses the Invite response's Call-ID and CSeq number so it is matched to the
            // same call, so the response must carry both headers.
            Message.AddHeader(new SipcCallIdHeader(parentResponse.Message.CallId.CallId));
            // The CSeq method is "A", the same as the request method given above, while the
            // sequence number stays the Invite's.
            Message.AddHeader(new SipcCSeqHeader(parentResponse.Message.CSeq.Number, "A"));
        }

        /// <summary>
        /// 使用 Sipc 请求构造一个 <see cref="SipAckRequest"/> 对象
        /// </summary>
        /// <param name="sipcRequest">Sipc 请求</param>
        /// <param name="parentResponse">对应的 Invite 响应</param>
        public SipAckRequest(SipcRequest sipcRequest, SipInviteResponse parentResponse)
            : base(sipcRequest, parentResponse)
        {

        }

        /// <summary>
        /// 对应的 Invite 响应
        /// </summary>
        public SipInviteResponse InviteResponse
        {
            // The cast throws InvalidCastException if Parent is not a SipInviteResponse.
            get { return (SipInviteResponse)Parent; }
        }

    }
}
