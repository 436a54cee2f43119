/*
 * Abstract base for a connection that sends and receives SIPC messages and tracks connection
 * state. Subclasses supply Connect, Send, the endpoints and the raw SendMessage(byte[]), and feed
 * received bytes to ParseMessage, whose parser events reach ReceiveMessage. Sent requests and
 * INVITE responses are recorded in PairUpMessageList under a MessageKey until a matching reply
 * arrives. A once-per-second timer, started each time State turns Connected, ages those entries
 * and either resends them or raises a timeout. Sending and receiving share one lock, and Close
 * fails every pending entry, clears the list and drops the send, connect and request handlers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Imps.Client.Base;
using Imps.Client.Base.Comm;
using System.Threading;
using static Imps.Client.Resource.StringTable;
using Imps.Base;
using Imps.Base.Sipc;
using Imps.Client.Utils;
using System.IO;

namespace Imps.Client.CommLayer.Common
{
    /// <summary>
    /// 可接收发送<see cref="SipMessageBase"/>类型并可管理状态的连接
    /// </summary>
    /// <remarks>
    /// 该类主要处理连接的状态
    /// </remarks>
    internal abstract class SipConnectionBase : ISipConnection
    {
        /// <summary>
        /// 一分钟，即客户端一分钟发送100条消息
        /// </summary>
        protected const int SendCtrlPeriod = 1000 * 60;
        /// <summary>
        /// 该届连接状态在发送速度控制（<see cref="SipConnectionBase.SendCtrlPeriod"/>)所定义的时间段内最多能发送多少条消息
        /// </summary>
        protected const int SendCtrlMaxMessage = 100;

        #region 字段

        /// <summary>
        /// Shared by NextCallId; it starts at 0, so the first value handed out is 1.
        /// </summary>
        private long _NextCallId;
        private readonly object stateSyncRoot = new object();
        /// <summary>
        /// Created anew by the State setter on each change to Connected, calling
        /// CheckMessageTimeOut at once and then every 1000 ms; Close disposes the current one.
        /// </summary>
        private System.Threading.Timer CheckMessageTimeOutTimer;
        /// <summary>
        /// Maps MessageKey to MessageValue for every message still waiting for its reply. All
        /// access locks the table itself. Nested locks from the same thread, as when
        /// AppendPairUpMessage calls FindPairUpMessage, are allowed because Monitor is reentrant.
        /// </summary>
        private System.Collections.Hashtable PairUpMessageList = new System.Collections.Hashtable();

        //这个锁用于保护发送和接收，两个操作有可能会引用到相同的变量，比如续发计数器
        private object _syncObjSendReceive = new object();
        //用于消息序列化反序列化的对象
        private SipcParser Parser = new SipcParser();

        #endregion 字段

        /// <summary>
        /// Wires the parser before any data can arrive: a parsed request or response goes to
        /// ReceiveMessage, and a parse failure leads to Close.
        /// </summary>
        public SipConnectionBase(object context)
        {
            this.Context = context;
            #region 初始化Sipc解析器
            Parser.MessageParsingFailed += this.Parser_MessageParsingFailed;
            Parser.RequestReceived += Parser_RequestReceived;
            Parser.ResponseReceived += Parser_ResponseReceived;
            #endregion 初始化Sipc解析器
        }
        /// <summary>
        /// Runs only for instances that were not disposed, since Dispose suppresses finalization;
        /// it closes the connection if it is still Connected.
        /// </summary>
        ~SipConnectionBase()
        {
            if (_state == ConnectionState.Connected)
            {
                Close();
            }
        }

        /// <summary>
        /// 88Mod：发送下一个请求的等待时间，用于尝试连接时做尝试控制
        /// </summary>
        public virtual int NextInterval
        {
            // The base keeps no value: it reads 0 and ignores writes, and TryCounter below behaves
            // the same way, leaving real behavior to overriding classes.
            get
            {
                return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// 88Mod：尝试连接的次数
        /// </summary>
        public virtual int TryCounter
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Interlocked.Add returns the incremented value, so concurrent callers get distinct
        /// numbers 1, 2, 3 and so on without taking a lock.
        /// </summary>
        public long NextCallId()
        {
            return Interlocked.Add(ref _NextCallId, 1);
        }

        #region 定义子类应该了解的属性

        public override string ToString()
        {
            return Tools.GetConnectionStateString(this.State);
        }

        #endregion  定义子类应该了解的属性

        #region ISipConnection 成员

        #region 属性

        public object Context { get; private set; }

        /// <summary>
        /// Runs inside the stateSyncRoot lock, after the field changes and before StateChanged is
        /// raised. Overrides see the new state, but must not wait on another thread that sets
        /// State.
        /// </summary>
        protected virtual void AfterStateFieldUpdated(ConnectionState oldState, ConnectionState newState)
        {
        }

        /// <summary>
        /// volatile lets the getter read the newest state without taking stateSyncRoot.
        /// </summary>
        private volatile ConnectionState _state;
        public ConnectionState State
        {
            get { return _state; }
            protected set
            {
                // The event argument is built under the lock but raised after it, so StateChanged
                // handlers run without holding stateSyncRoot. Assigning the current value does
                // nothing.
                StateChangedEventArgs ea = null;
                lock (stateSyncRoot)
                {
                    if (_state != value)
                    {
                        ConnectionState oldState = _state;
                        _state = value;
                        AfterStateFieldUpdated(oldState, value);
                        if (_state == ConnectionState.Connected)
                        {
                            // Once the list holds entries, the callback reads Option.Timeout, so
                            // Option must be set before the state turns Connected. Each tick
                            // counts as one unit of Timeout, that is one second.
                            CheckMessageTimeOutTimer = new Timer(CheckMessageTimeOut, null, 0, 1000);
                        }
                        ea = new StateChangedEventArgs(oldState, value);
                    }
                }
                if (ea != null)
                {
                    RaiseStateChanged(ea);
                }
            }
        }
        public void ReConnect()
        { }

        public abstract IPEndPoint LocalEndPoint { get; }

        public abstract IPEndPoint RemoteEndPoint { get; }

        #endregion 属性

        #region 方法
        /// <summary>
        /// 连接到指定的Host和Port
        /// </summary>
        /// <param name="host">Host</param>
        /// <param name="port">Port</param>
        public abstract void Connect(string host, int port);
        public abstract void Send(SipMessageBase msg);
        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <remarks>
        /// 如果子类需要覆盖Close该方法时，必须在前后均写上：
        /// <a>
        /// <code>
        /// if(没有处于关闭状态)
        /// {
        ///     SipConnectionBase.Close();
        ///     关闭内部连接的代码;
        /// }
        /// </code></a>
        /// </remarks>
        public virtual void Close()
        {
            if (CheckMessageTimeOutTimer != null)
            {
                CheckMessageTimeOutTimer.Dispose();
            }

            // Failures are raised before the list is cleared and before the handler fields are
            // dropped below, so every pending message still reaches SendFailed subscribers.
            RaiseAllPairUpMessageSendFailed();
            ClearPairUpMessage();

            this._requestReceived = null;
            this._sendFailed = null;
            this._connectFailed = null;
        }

        /// <summary>
        /// 发送数据（发送的数据会通过规定的接口进行处理）
        /// </summary>
        /// <param name="buffer">数据</param>
        protected abstract void SendMessage(byte[] buffer);
        #endregion 方法

        #region 事件
        /// <summary>
        /// Copying the field to a local keeps a concurrent remove from nulling it between the check
        /// and the call. RaiseSendFailed, RaiseConnectFailed and RaiseStateChanged follow the same
        /// pattern.
        /// </summary>
        private void RaiseRequestReceived(SipRequestReceivedEventArgs argument)
        {
            EventHandler<SipRequestReceivedEventArgs> handler = _requestReceived;
            if (handler != null)
            {
                handler(this, argument);
            }
        }
        /// <summary>
        /// Backing field for RequestReceived; the explicit accessors let Close drop all subscribers
        /// by setting it to null.
        /// </summary>
        private EventHandler<SipRequestReceivedEventArgs> _requestReceived;
        /// <summary>
        /// 接收到收到<see cref="SipMessageBase"/>类型请求
        /// </summary>
        public event EventHandler<SipRequestReceivedEventArgs> RequestReceived
        {
            add
            {
                _requestReceived = (EventHandler<SipRequestReceivedEventArgs>)Delegate.Combine(_requestReceived, value); ;
            }
            remove
            {
                _requestReceived = (EventHandler<SipRequestReceivedEventArgs>)Delegate.Remove(_requestReceived, value); ;
            }
        }
        private EventHandler<SendFailedEventArgs> _sendFailed;

        /// <summary>
        /// 发送失败
        /// </summary>
        public virtual event EventHandler<SendFailedEventArgs> SendFailed
        {
            add
            {
                _sendFailed = (EventHandler<SendFailedEventArgs>)Delegate.Combine(_sendFailed, value);
            }
            remove
            {
                _sendFailed = (EventHandler<SendFailedEventArgs>)Delegate.Remove(_sendFailed, value);
            }
        }
        protected void RaiseSendFailed(SendFailedEventArgs argument)
        {
            EventHandler<SendFailedEventArgs> handler = _sendFailed;
            if (handler != null)
            {
                handler(this, argument);
            }
        }

        private EventHandler<FailedEventArgs> _connectFailed;
        /// <summary>
        /// 试图连接失败
        /// </summary>
        public virtual event EventHandler<FailedEventArgs> ConnectFailed
        {
            add
            {
                _connectFailed = (EventHandler<FailedEventArgs>)Delegate.Combine(_connectFailed, value);
            }
            remove
            {
                _connectFailed = (EventHandler<FailedEventArgs>)Delegate.Remove(_connectFailed, value);
            }
        }

        protected void RaiseConnectFailed(FailedEventArgs argument)
        {
            EventHandler<FailedEventArgs> handler = _connectFailed;
            if (handler != null)
            {
                handler(this, argument);
            }
        }
        /// <summary>
        /// Close does not clear this field, unlike the other three handler fields, so state
        /// subscribers stay attached after Close.
        /// </summary>
        private EventHandler<StateChangedEventArgs> _stateChanged;
        public event EventHandler<StateChangedEventArgs> StateChanged
        {
            add
            {
                _stateChanged = (EventHandler<StateChangedEventArgs>)Delegate.Combine(_stateChanged, value);
            }
            remove
            {
                _stateChanged = (EventHandler<StateChangedEventArgs>)Delegate.Remove(_stateChanged, value);
            }
        }
        protected void RaiseStateChanged(StateChangedEventArgs argument)
        {
            EventHandler<StateChangedEventArgs> handler = _stateChanged;
            if (handler != null)
            {
                handler(this, argument);
            }
        }
        #endregion 事件

        #region IDisposable 成员
        /// <summary>
        /// 释放连接所占的资源
        /// </summary>
        public virtual void Dispose()
        {
            // Close runs here only from Connected; finalization is suppressed in every state.
            if (this.State == ConnectionState.Connected)
            {
                Close();
            }

            GC.SuppressFinalize(this);
        }
        #endregion IDisposable 成员

        #endregion ISipConnection 成员

        #region 处理基本的异常
        /// <summary>
        /// Writes the full exception text, stack trace included, to the connection-failure log.
        /// </summary>
        protected void LogError(Exception ex)
        {
            ClientLogger.WriteConnectionFailed("通信层异常", ex.ToString());
        }
        #endregion 处理基本的异常

        #region 连接速度控制
        /// <summary>
        /// The base reports 0; derived connections may override it.
        /// </summary>
        public virtual long CurrentAdapterSpeed
        {
            get { return 0; }
        }
        #endregion 连接速度控制

        #region PairUp消息控制

        #region 定义

        /// <summary>
        /// 在一段时间（<see cref="SipConnectionBase.Option"/>.<see cref="SipConnectionOption.Timeout"/>）
        /// 期间还未接收到响应，会抛出一个事件，并将该响应对象从<see cref="SipConnectionBase.PairUpMessageList"/>删除
        /// </summary>
        /// <param name="msg"></param>
        private void AppendPairUpMessage(SipMessageBase msg)
        {
            // Only messages that expect a reply are recorded. A message whose key already matches
            // an entry is skipped, which also keeps Hashtable.Add from throwing on a duplicate
            // key. Any other exception is logged and swallowed, so a failed record never fails the
            // send.
            if (!IsPairUpMessage(msg))
            {
                return;
            }
            try
            {
                lock (PairUpMessageList)
                {
                    MessageValue message = FindPairUpMessage(msg.Message);
                    if (message != null)
                    {
                        //如果消息已经存在，则表示这是一条重复添加进来的消息，所以跳过
                        return;
                    }

                    message = new MessageValue(msg);
                    PairUpMessageList.Add(new MessageKey(msg), message);
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteConnection(
                 "PairUp Exception", 20, 
                 msg.ToString() + "\r\n\r\n" + ex.ToString(), 1);
            }
            
        }
        /// <summary>
        /// Removes the entry whose key compares equal to a fresh key built from msg, so any message
        /// with matching Call-ID, CSeq and header values removes it, not just the stored instance.
        /// </summary>
        private void RemovePairUpMessage(SipMessageBase msg)
        {
            if (msg == null)
            {
                return;
            }
            lock (PairUpMessageList)
            {
                MessageKey key = new MessageKey(msg);
                if (PairUpMessageList.ContainsKey(key))
                {
                    PairUpMessageList.Remove(key);
                }
            }
        }

        private void ClearPairUpMessage()
        {
            lock (PairUpMessageList)
            {
                PairUpMessageList.Clear();
            }
        }
        private MessageValue FindPairUpMessage(Imps.Base.Sipc.SipcMessage msg)
        {
            return FindPairUpMessageValue(msg);
        }
        /// <param name="msg"></param>
        /// <returns>
        /// 1、找到，则返回<see cref="MessageValue"/>
        /// 2、找不到，则返回null
        /// </returns>
        private MessageValue FindPairUpMessageValue(Imps.Base.Sipc.SipcMessage msg)
        {
            if (msg == null)
            {
                return null;
            }
            // ContainsKey and the indexer both run under the same lock, so the entry cannot vanish
            // between them.
            lock (PairUpMessageList)
            {
                MessageKey key = new MessageKey(msg);
                if (PairUpMessageList.ContainsKey(key))
                {
                    return (MessageValue)PairUpMessageList[key];
                }
                return null;
            }
        }
        private MessageValue FindPairUpMessageValue(SipMessageBase msg)
        {
            return FindPairUpMessageValue(msg.Message);
        }
        /// <summary>
        /// Outgoing side: a SipRequest waits for a response and a SipInviteResponse waits for an
        /// acknowledgement (see RaiseWaitTimeoutEvent), so only these two kinds are recorded.
        /// </summary>
        private bool IsPairUpMessage(SipMessageBase msg)
        {
            if (msg == null)
            {
                return false;
            }
            return msg is SipRequest || msg is SipInviteResponse;
        }
        /// <summary>
        /// Incoming side: every response, and every request with method "A", is matched against the
        /// list. Other requests are handed on as new requests by ReceiveMessage.
        /// </summary>
        private bool IsPairUpMessage(SipcMessage msg)
        {
            if (msg == null)
            {
                return false;
            }
            if (msg is SipcResponse)
            {
                return true;
            }
            if (msg is SipcRequest)
            {
                return (msg as SipcRequest).Method == "A";
            }
            return false;
        }
        /// <summary>
        /// Every SendFailed handler runs while the list lock is held; the entries themselves are
        /// removed afterwards by ClearPairUpMessage.
        /// </summary>
        private void RaiseAllPairUpMessageSendFailed()
        {
            lock (PairUpMessageList)
            {
                foreach (MessageValue mv in PairUpMessageList.Values)
                {
                    SipMessageHelper.RaiseSendMessageFailed(
                        mv.Message, null, ClientCommLayerString.DefaultSendFaildText, RaiseSendFailed);
                }
            }
        }
        #endregion 定义

        #region 临时消息
        /// <summary>
        /// A response with status below 200, such as 100 or 188, is provisional: the request stays
        /// pending and more responses follow. A request never counts.
        /// </summary>
        private bool IsTempResponse(SipcMessage msg)
        {
            if (msg == null)
            {
                return false;
            }
            if (!(msg is SipcResponse))
            {
                return false;
            }
            return (msg as SipcResponse).StatusCode < 200;
        }
        #endregion 临时消息

        #region 消息超时

        /// <summary>
        /// Timer callback, run once per second, which grows each entry's counter by one. With the
        /// default Timeout of 90, an entry becomes overdue 90 ticks after it was sent or last
        /// reset, that is about 90 seconds without progress. Overdue entries are resent while their
        /// retry budget lasts; otherwise they are removed and reported as timed out.
        /// </summary>
        private void CheckMessageTimeOut(object state)
        {
            lock (PairUpMessageList)
            {
                if (PairUpMessageList.Count == 0)
                {
                    //当配对消息列表中不存在有消息存在，直接返回
                    return;
                }
                List<MessageValue> overTimeMessageList = null;//一般来说这个值是不会跟更新，这种定义方式可以进一步减小资源的消耗
                foreach (MessageValue mv in PairUpMessageList.Values)
                {
                    if (mv.GrowTimerCounter() >= Option.Timeout)
                    {
                        if (overTimeMessageList == null)
                        {
                            overTimeMessageList = new List<MessageValue>(3);
                        }
                        overTimeMessageList.Add(mv);
                    }
                }
                // Overdue entries are collected first and handled in a second pass, because
                // removing from the Hashtable while enumerating its Values would throw.
                if (overTimeMessageList != null)
                {
                    foreach (MessageValue mv in overTimeMessageList)
                    {
                        if (mv.RetryTimes > 0)
                        {
                            // A successful resend resets the entry's counter inside _SendMessage,
                            // so the next check comes a full Timeout later. Resends run while the
                            // list lock is held, including any SendFaildDelay sleeps.
                            RetrySendMessage(mv);
                        }
                        else
                        {
                            // The explicit conversion yields the wrapped message; removal comes
                            // first, so timeout handlers no longer find it pending.
                            RemovePairUpMessage((SipMessageBase)mv);
                            RaiseWaitTimeoutEvent((SipMessageBase)mv);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spends the retry budget by the number of attempts _SendMessage used. Example: RetryTimes
        /// 2 and a first attempt that succeeds leaves 1; the next timeout resends and leaves 0; the
        /// timeout after that removes the entry and raises the wait timeout. If every attempt
        /// fails, the entry is removed and SendFailed is raised instead.
        /// </summary>
        private void RetrySendMessage(MessageValue mv)
        {
            SipMessageBase message = mv.Message;
            if (mv.RetryTimes <= 0)
            {
                return;
            }
            try
            {
                int retryTimes = _SendMessage(message);
                mv.RetryTimes -= retryTimes;
            }
            catch (Exception ex)
            {
                RemovePairUpMessage(message);
                SipMessageHelper.RaiseSendMessageFailed(
                    message, ex, ClientCommLayerString.DefaultSendFaildText, RaiseSendFailed);
                LogError(ex);
            }
        }

        /// <summary>
        /// An entry holding a SipInviteResponse timed out waiting for its acknowledgement; one
        /// holding a SipRequest timed out waiting for its response. The SipInviteResponse test
        /// comes first.
        /// </summary>
        private void RaiseWaitTimeoutEvent(SipMessageBase message)
        {
            if (message is SipInviteResponse)
            {
                SipMessageHelper.RaiseWaitAckTimeout(message as SipInviteResponse);
            }
            else if (message is SipRequest)
            {
                SipMessageHelper.RaiseWaitResponseTimeout(message as SipRequest);
            }
        }

        #endregion 消息超时
        #endregion PairUp消息控制

        #region Send属性

        #region 函数
        /// <summary>
        /// Holding _syncObjSendReceive across the send and AppendPairUpMessage keeps
        /// ReceiveMessage, which takes the same lock, from handling a fast reply before its request
        /// is recorded. Messages that fail CheckMessage are dropped with only a log entry and no
        /// SendFailed.
        /// </summary>
        protected void SendMessage(SipMessageBase msg)
        {
            if (!CheckMessage(msg))
            {
                return;
            }
            lock (_syncObjSendReceive)
            {
                #region 发送消息
                try
                {
                    // Throws only after every attempt has failed, so reaching the next line means
                    // the bytes went out.
                    _SendMessage(msg);
                    //如果执行到这儿，表示消息发送成功

                    AppendPairUpMessage(msg);
                    SipMessageHelper.RaiseSent(msg);
                }
                catch (SipConnectionException ex)
                {
                    // A SipConnectionException supplies its own text to SendFailed; any other
                    // exception uses the default text.
                    SipMessageHelper.RaiseSendMessageFailed(msg, ex, ex.Message, RaiseSendFailed);
                    LogError(ex);
                }
                catch (Exception ex)
                {
                    SipMessageHelper.RaiseSendMessageFailed(msg, ex, ClientCommLayerString.DefaultSendFaildText, RaiseSendFailed);
                    LogError(ex);
                }
                #endregion 发送消息
            }
        }

        /// <summary>
        /// A message already pending, as on a timer resend, uses the entry's remaining budget; a
        /// new message uses its own RetryTimes.
        /// </summary>
        private int GetMaxRetryTimes(SipMessageBase msg)
        {
            MessageValue mv = FindPairUpMessageValue(msg);
            if (mv != null)
            {
                return mv.RetryTimes;
            }
            return msg.RetryTimes;
        }

        /// <summary>
        /// 发送消息，如果发送失败，只会尝试规定次数的重发，不会从PairUp列表中删除消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>尝试发送消息的次数</returns>
        private int _SendMessage(SipMessageBase msg)
        {
            int maxTryTimes = GetMaxRetryTimes(msg);
            // Serialized once, outside the loop, so every attempt sends identical bytes.
            byte[] buffer = msg.Message.ToBinary();
            int i = 0;
            while (true)
            {
                try
                {
                    SendMessage(buffer);
                    // Resetting the counter of a pending entry restarts its timeout from this
                    // send.
                    MessageValue mv = FindPairUpMessageValue(msg);
                    if (mv != null)
                    {
                        //如果没有找到则表示这条消息并没有被记录为PairUp消息，那么不需要修改重发计数器
                        mv.ResetTimerCounter();
                    }
                    OnSendSuccessed(msg);
                }
                catch (Exception)
                {
                    if (i >= maxTryTimes)
                    {
                        throw;
                    }
                    else
                    {
                        // The delay, 3000 ms by default, runs on the caller's thread with the
                        // caller's locks still held, so receiving waits as well when this is
                        // called from SendMessage.
                        Thread.Sleep(Option.SendFaildDelay * 1000);
                        i++;
                        continue;
                    }
                }
                break;
            }
            ClientLogger.WriteSipc("Send", msg.Message);
            return i + 1;
        }

        /// <summary>
        /// Packs every valid message into one buffer and sends it in rounds, giving each message
        /// RetryTimes + 1 attempts. If a failed round is a message's last, it is dropped and
        /// reported, and the others retry after SendFaildDelay. Example: A with RetryTimes 0 and B
        /// with 2: round 0 fails, so A is dropped and reported. Round 1 retries B alone, and B is
        /// dropped after its third failure in round 2.
        /// </summary>
        protected void SendMessage(SipMessageBase[] msgs)
        {
            if (msgs.Length == 0)
            {
                return;
            }
            // A single message takes the single-send path, with its own per-message retries
            // instead of rounds.
            if (msgs.Length == 1)
            {
                //如果此处只传进来一条消息，则直接调用单条消息发送
                SendMessage(msgs[0]);
                return;
            }
            lock (_syncObjSendReceive)
            {
                //这里会多循环几次，循环的次数是<see cref="SipMessageBase.RetryTimes"/>的上限值，需要尝试几次循环要看里面的代码
                List<MessageTimesPair> messages = new List<MessageTimesPair>();
                foreach (SipMessageBase msg in msgs)
                {
                    if (CheckMessage(msg))
                    {
                        messages.Add(new MessageTimesPair(msg, msg.RetryTimes + 1));
                    }
                }
                for (int i = 0; ; i++)
                {
                    #region 打包发送数据集合
                    using (MemoryStream buffers = new MemoryStream())
                    {
                        // Also reached when CheckMessage rejected every message.
                        if (messages.Count == 0)
                        {
                            //如果没有要发送的消息，直接返回
                            return;
                        }
                        //为本次循环发送的消息留空间
                        List<MessageTimesPair> successedMessages = new List<MessageTimesPair>();
                        foreach (MessageTimesPair pair in messages)
                        {
                            SipMessageBase msg = pair.Message;
                            if (--pair.TryTimes <= 0)
                            {
                                successedMessages.Add(pair);
                            }
                            byte[] bytes = msg.Message.ToBinary();
                            buffers.Write(bytes, 0, bytes.Length);
                        }
                        #endregion 打包发送数据集合
                        try
                        {
                            SendMessage(buffers.ToArray());
                            // After a successful round, each message is logged and recorded. A
                            // failure here is logged per message, so the remaining messages still
                            // complete.
                            foreach (MessageTimesPair pair in messages)
                            {
                                try
                                {
                                    SipMessageBase msg = pair.Message;
                                    ClientLogger.WriteSipc("Send", msg.Message);
                                    MessageValue mv = FindPairUpMessageValue(msg);
                                    if (mv != null)
                                    {
                                        // i counts the failed rounds before this one, so a
                                        // first-round success subtracts nothing.
                                        // AppendPairUpMessage below then skips such an entry as a
                                        // duplicate.
                                        mv.RetryTimes -= i;
                                        //如果没有找到则表示这条消息并没有被记录为PairUp消息，那么不需要修改重发计数器
                                        mv.ResetTimerCounter();
                                    }
                                    AppendPairUpMessage(msg);
                                    OnSendSuccessed(msg);
                                    SipMessageHelper.RaiseSent(msg);
                                }
                                catch (Exception ex2)
                                {
                                    LogError(ex2);
                                }
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Iterates successedMessages while removing from messages, a different
                            // list, so the enumeration is unaffected.
                            foreach (MessageTimesPair pair in successedMessages)
                            {
                                SipMessageBase msg = pair.Message;
                                messages.Remove(pair);
                                SipMessageHelper.RaiseSendMessageFailed(msg, ex, ClientCommLayerString.DefaultSendFaildText, RaiseSendFailed);
                            }
                            LogError(ex);
                            if (messages.Count == 0)
                            {
                                return;
                            }
                            Thread.Sleep(Option.SendFaildDelay * 1000);
                        }
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Per-message count of remaining attempts for the batch send; TryTimes drops by one each
        /// round.
        /// </summary>
        private class MessageTimesPair
        {
            public MessageTimesPair(SipMessageBase message, int tryTimes)
            {
                this.Message = message;
                this.TryTimes = tryTimes;
            }

            private SipMessageBase _Message;

            public SipMessageBase Message
            {
                get { return _Message; }
                set { _Message = value; }
            }
            private int _TryTimes;

            public int TryTimes
            {
                get { return _TryTimes; }
                set { _TryTimes = value; }
            }

        }

        #endregion 函数

        #region 事件
        /// <summary>
        /// Called after every successful transmission in both send paths, timer resends included,
        /// inside whatever locks the caller holds.
        /// </summary>
        protected virtual void OnSendSuccessed(SipMessageBase message)
        { }
        #endregion 事件

        #region 内部工具函数

        /// <summary>
        /// Rejects messages that could never be paired, since MessageKey needs both Call-ID and
        /// CSeq to compare equal. A request whose method differs from its CSeq method is rejected
        /// as well.
        /// </summary>
        private bool CheckMessage(SipMessageBase msg)
        {
            if (msg.Message.CallId == null)
            {
                ClientLogger.WriteGeneral("消息符合规范，缺少CallId消息头", msg.Message.ToString(), 20);
                return false;
            }
            if (msg.Message.CSeq == null)
            {
                ClientLogger.WriteGeneral("消息不符合规范，缺少CSeq消息头", msg.Message.ToString(), 20);
                return false;
            }

            if (msg.Message is SipcRequest)
            {
                SipcRequest request = msg.Message as SipcRequest;
                if (request.Method != request.CSeq.Method)
                {
                    ClientLogger.WriteGeneral("消息不符合规范，请求消息的Method与CSeq的Method不一致", msg.Message.ToString(), 20);
                    return false;
                }
            }
            return true;
        }

        #endregion 内部工具函数

        #endregion Send属性

        #region Receive属性

        #region 函数

        /// <summary>
        /// Subclasses pass received bytes here; the parser raises RequestReceived or
        /// ResponseReceived for what it parses, which leads to ReceiveMessage.
        /// </summary>
        protected void ParseMessage(byte[] buffer, int begin, int count)
        {
            Parser.Parse(buffer, begin, count);
        }
        protected void ParseMessage(byte[] buffer)
        {
            Parser.Parse(buffer, 0, buffer.Length);
        }

        #endregion 函数

        #region 事件
        private void Parser_ResponseReceived(object sender, SipcResponseReceivedEventArgs e)
        {
            ReceiveMessage(e.Response);
        }

        private void Parser_RequestReceived(object sender, SipcRequestReceivedEventArgs e)
        {
            ReceiveMessage(e.Request);
        }

        /// <summary>
        /// Queued to the thread pool, so the OnMessageParsingFailed hook and Close run outside the
        /// parser's own call; the failing content is logged first.
        /// </summary>
        private void Parser_MessageParsingFailed(object sender, EventArgs e)
        {
            //这里是Sipc消息解析后出现的错误，表明是客户端之间遇到的问题，不应该对连接造成什么影响
            System.Threading.ThreadPool.QueueUserWorkItem(
                  delegate
                  {
                      ClientLogger.WriteGeneral("解析接收数据时发生错误", Parser.GetUnderlyContent(), 30);
                      OnMessageParsingFailed();
                      Close();
                  });
        }
        protected virtual void OnMessageParsingFailed() { }
        #endregion 事件

        #region 内部工具函数

        /// <summary>
        /// Runs under _syncObjSendReceive, so it never interleaves with a send. A reply is matched
        /// to its pending entry by MessageKey equality, and requests other than "A" become
        /// RequestReceived events. Exceptions are logged and never reach the parser.
        /// </summary>
        private void ReceiveMessage(SipcMessage msg)
        {
            try
            {
                lock (_syncObjSendReceive)
                {
                    ClientLogger.WriteSipc("Receive", msg);

                    if (IsPairUpMessage(msg))
                    {
                        #region 配对消息

                        // Equality needs the same Call-ID and, for most methods, the same CSeq
                        // number; an "A" request can also match an entry whose CSeq method is "I".
                        MessageValue mv = FindPairUpMessage(msg);
                        // The conversion yields null when no entry matched.
                        SipMessageBase message = (SipMessageBase)mv;
                        if (message != null)
                        {
                            // Always false for a request. The type branches below are tried in
                            // order, so a stored message matching several types takes the first
                            // branch it fits.
                            bool isTempResponse = IsTempResponse(msg);
                            //message不能跳到下面去当判断的临时变量，因为message有可能被串改了，所以要用mv转一下，未了保证是原来那个
                            if (message is SipAckRequest)
                            {
                                //Ack从接收列表中移去
                                if (!isTempResponse)
                                {
                                    RemovePairUpMessage(message);
                                }
                                //如果找到的消息为Ack消息，表示，一Ack消息并没有相对应的响应，旨在确认连接还处于正常状态下（为连接心跳检测）
                            }
                            else if (message is SipInviteResponse)
                            {
                                //接收到的消息一定是Ack请求，因为客户端没有监听类似的消息请求
                                if (msg is SipcRequest)
                                {
                                    // A request is never provisional, so the entry is always
                                    // removed before AckReceived is raised.
                                    if (!isTempResponse)
                                    {
                                        RemovePairUpMessage(message);
                                    }
                                    SipMessageHelper.RaiseAckReceived(
                                        message as SipInviteResponse,
                                        new SipAckRequest(msg as SipcRequest, message as SipInviteResponse));
                                }
                            }
                            else if (message is SipResponse)
                            {
                                //响应为客户端主动请求的时候
                                if (!isTempResponse)
                                {
                                    RemovePairUpMessage(message);
                                }
                                //连接完成工作
                            }
                            else if (message is SipRequest)
                            {
                                SipRequest request = (SipRequest)message;
                                if (msg is SipcResponse)
                                {
                                    SipcResponse response = (SipcResponse)msg;
                                    // An "I" request gets a SipInviteResponse; any other request
                                    // gets a plain SipResponse.
                                    SipResponse sipResponse = request.Message.Method == "I" ?
                                        new SipInviteResponse(response, request) : new SipResponse(response, request);
                                    if (isTempResponse)
                                    {
                                        // Only 188 responses contribute body parts, and every
                                        // provisional response is still passed to handlers on its
                                        // own. Example: two 188 responses carrying "ab" and "cd",
                                        // then a final response carrying "ef", give a final body
                                        // of "abcdef".
                                        if (response.StatusCode == 188)
                                        {
                                            mv.AppendBodyPart(response);
                                        }
                                        SipMessageHelper.RaiseResponseReceived(request, sipResponse);
                                    }
                                    else
                                    {
                                        // GetFullBody returns the final body alone when no 188
                                        // parts were stored. The entry is removed before the
                                        // final-response handlers run.
                                        sipResponse.Message.Body = mv.GetFullBody(response);
                                        RemovePairUpMessage(request);
                                        SipMessageHelper.RaiseFinalResponseReceived(request, sipResponse);
                                    }
                                    
                                }
                            }

                            if (isTempResponse)
                            {
                                //只要收的是临时响应，就要更新超时计数器
                                mv.ResetTimerCounter();
                            }
                        }
                        else
                        {
                            // A reply with no pending entry, for example one that arrives after a
                            // timeout removed its request, is dropped after logging.
                            ClientLogger.WriteConnection("接收消息匹配失败", 20, msg.ToString(), 1);
                        }

                        #endregion 配对消息
                    }
                    else if (msg is SipcRequest)
                    {
                        #region 接收到单向请求消息

                        RaiseRequestReceived(new SipRequestReceivedEventArgs(new SipRequest(msg as SipcRequest)));

                        #endregion 接收到单向请求消息
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        #endregion 内部工具函数
        #endregion Receive属性

        #region Option属性
        /// <summary>
        /// Set by subclasses. The timer reads its Timeout and the retry paths read its
        /// SendFaildDelay, so it must be assigned before connecting or sending.
        /// </summary>
        private SipConnectionOption _option;
        public SipConnectionOption Option
        {
            get { return _option; }
            protected set
            { _option = value; }
        }
        #endregion Option属性


    }
}
