/*
 * Carries SIP messages over HTTP requests to a tunnel URL, polling on a timer. Connect posts an
 * initial request on an asynchronous delegate, and on success the Connected state starts a
 * one-shot timer. Each tick, RunningProc first reschedules the timer, then takes as many queued
 * messages as the send window allows and hands them to the base SendMessage, or posts an empty
 * poll when there are none; every response body goes to ParseMessage. Send enqueues and, if the
 * last tick already took the queue, fires the timer at once. The poll delay grows with time since
 * the last reset, clamped between bounds that OnSendSuccessed tightens per message type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Utils;
using Imps.Client.Base.Comm;
using Imps.Client.CommLayer.Common;


namespace Imps.Client.CommLayer.HttpSipConnection
{
    internal sealed class HttpSipConnection : SipConnectionBase
    {
        private object _IpEndPointLocker = new object();
        private object _syncLockClose = new object();
        /// <summary>
        /// Attempts _SendMessage makes for a request, with a 2-second sleep between failed
        /// attempts; five attempts mean at least 8 seconds of waiting.
        /// </summary>
        private const int MaxTryTimes = 5;

        /// <summary>
        /// 　最小重传间隔。非指数增长。
        /// 　主要摘用于客户在线/离线状态下的等待重发
        /// </summary>
        private const int _MinRequestPeriod = 500;

        /// <summary>
        /// 　普通重传时间。
        /// 　主要用于一般信令的请求重发
        /// </summary>
        private const int _NormalRequestPeriod = 2000;

        /// <summary>
        /// 　最大重传时间间隔
        /// 　主要用于超长时间无信令请求重发。浪费回话能力
        /// </summary>
        private const int _MaxRequestPeriod = 15000;

        /// <summary>
        /// 默认定时器缓冲间隔大小，此间隔大小必需保证定时器调整时不会忽略需要重发的信号
        /// </summary>
        private const int _TimerBufferSize = 10;
        /// <summary>
        /// Terminator appended to every request body; its length is subtracted from the response
        /// ContentLength to get the payload size.
        /// </summary>
        private static readonly byte[] _EndOfMessage = Encoding.UTF8.GetBytes("SIPP");
        /// <summary>
        /// Static, so query sequence numbers are shared by all instances and keep rising across
        /// connections.
        /// </summary>
        private static long _CSeqNumber = 0;
        /// <summary>
        /// Same layout as the thread-based connection: index 0 for responses and ACKs, read first,
        /// index 1 for other messages.
        /// </summary>
        private Queue<SipMessageBase>[] _SendingMessageList = new Queue<SipMessageBase>[]
            {
                new Queue<SipMessageBase>(), new Queue<SipMessageBase>()
            };

        /// <summary>
        /// Computed once under double-checked locking in RemoteEndPoint and then cached.
        /// </summary>
        private IPEndPoint _IpEndPoint;
        private object _syncLockPeekedMessageFlag = new object();

        #region ///用于轮循的参数

        /// <summary>
        /// 1024-byte read buffer reused for every response body.
        /// </summary>
        private byte[] _Buffer = new byte[1024];
        /// <summary>
        /// Regenerated on each Connect and added to every request by CreateHttpWebRequest.
        /// </summary>
        private string _Pragma;
        /// <summary>
        /// True means the last tick already took the queue, so the next Send must fire an immediate
        /// tick; false means a tick is already pending. Starts true.
        /// </summary>
        private volatile bool _peekedMessageFlag = true;
        private object _syncLockRunningProc = new object();
        private Timer _Timer;
        /// <summary>
        /// Caps how many queued messages one tick takes; leftovers stay queued for a later tick.
        /// </summary>
        private readonly SendWindow _sendWindow = new SendWindow(60000, 100);
        /// <summary>
        /// Lower clamp for the poll delay, set by KeepTimer.
        /// </summary>
        private int _MinPeriod = _NormalRequestPeriod;
        /// <summary>
        /// Upper clamp for the poll delay, set by KeepTimer.
        /// </summary>
        private int _MaxPeriod = _MaxRequestPeriod;
        /// <summary>
        /// Point from which UpdateTimer measures elapsed time; KeepTimer backdates it.
        /// </summary>
        private DateTime _RefTime = DateTime.MinValue;
        /// <summary>
        /// Last delay given to the timer; KeepTimer compares new minimums against it.
        /// </summary>
        private volatile int _CurTimeSpan = _NormalRequestPeriod;

        #endregion

        #region ///委托

        /// <summary>
        /// Used only for BeginInvoke, so the initial request runs off the caller's thread.
        /// </summary>
        private delegate void AsyncBeginHttpRequest(string uri);

        #endregion

        public HttpSipConnection(object context, HttpSipConnectionOption option)
            : base(context)
        {
            base.Option = option;
            StateChanged += HttpSipConnection_StateChanged;
        }

        /// <summary>
        /// 连接状态发生变化时，开启轮循连接
        /// </summary>
        /// <param name="sender">激发连接状态时间的对象</param>
        /// <param name="e">事件对象</param>
        private void HttpSipConnection_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Polling begins only once the initial request has succeeded and set Connected.
            if (e.NewState == ConnectionState.Connected)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// 取本机端点
        /// </summary>
        public override IPEndPoint LocalEndPoint
        {
            // Always a fixed loopback endpoint, port 8001, whatever the connection state.
            get { return new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8001); }
        }

        /// <summary>
        /// 服务器端点
        /// </summary>
        public override IPEndPoint RemoteEndPoint
        {
            get
            {
                if (_IpEndPoint == null)
                {
                    lock (_IpEndPointLocker)
                    {
                        if (_IpEndPoint == null)
                        {
                            try
                            {
                                // With no tunnel URL, or on any failure below such as a bad URI,
                                // failed DNS lookup or empty address list, the endpoint falls back
                                // to loopback port 8002, and the fallback is cached like a real
                                // result.
                                if (string.IsNullOrEmpty(Option.HttpTurnal))
                                {
                                    _IpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8002);
                                }
                                else
                                {
                                    // Only the first DNS address of the tunnel host is used,
                                    // paired with the URI's port.
                                    var uriBuilder = new UriBuilder(Option.HttpTurnal);
                                    _IpEndPoint = new IPEndPoint(
                                        Dns.GetHostEntry(uriBuilder.Host).AddressList[0], uriBuilder.Port);
                                }
                            }
                            catch
                            {
                                _IpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8002);
                            }
                        }
                    }
                }

                return _IpEndPoint;
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="host">主机</param>
        /// <param name="port">端口</param>
        public override void Connect(string host, int port)
        {
            WriteConnectionLog();
            State = ConnectionState.Connecting;
            _Pragma = "xz4BBcV" + Guid.NewGuid();
            try
            {
                // A missing tunnel throws into the catch below, so the failure is reported through
                // ConnectFailed and State returns to Disconnected instead of reaching the caller.
                if (string.IsNullOrEmpty(Option.HttpTurnal))
                {
                    throw new ArgumentNullException("HttpTurnal");
                }
                string uri = Option.HttpTurnal + "?t=i&i=" + GetNextCSeqNumber();
                // The initial request runs on a pool thread, so Connect returns at once with State
                // Connecting.
                var caller = new AsyncBeginHttpRequest(BeginSendMessage);
                caller.BeginInvoke(uri, EndSendMessage, this);
            }
            catch (Exception ex)
            {
                State = ConnectionState.Disconnected;
                LogError(ex);
                RaiseConnectFailed(new FailedEventArgs(ex));
            }
        }

        private void BeginSendMessage(string uri)
        {
            try
            {
                _SendMessage(uri, null, MaxTryTimes);
                // Connected is set only after the initial request succeeds, which fires
                // StateChanged and starts the polling timer.
                State = ConnectionState.Connected;
            }
            catch (Exception ex)
            {
                State = ConnectionState.Disconnected;
                LogError(ex);
                RaiseConnectFailed(new FailedEventArgs(ex));
            }
        }

        private void EndSendMessage(IAsyncResult result)
        {

        }

        /// <summary>
        ///     写入连接信息
        /// </summary>
        private void WriteConnectionLog()
        {
            // Proxy host and port are taken from the factory's shared proxy, only for the log
            // entries below.
            string proxyHost = CommHelper.GetProxyHost(ConnectionFactory.WebProxy);
            int proxyPort = CommHelper.GetProxyPort(ConnectionFactory.WebProxy);
            string strProxyPort = proxyPort.ToString();

            // 日志文件内容
            string loginfo = "HttpTunnel: " + Option.HttpTurnal +
                                   " ProxyHost:" + proxyHost + " ProxyPort:" + strProxyPort;
            // 日志统计内容
            string logCensus = "<HttpTunnel>" + Option.HttpTurnal + "</HttpTunnel>\r\n" +
                                      "<ProxyHost>" + proxyHost + "</ProxyHost>" +
                                      "<ProxyPort>" + strProxyPort + "</ProxyPort>";
            ClientLogger.WriteConnection("HttpSipConnection", 0, loginfo, logCensus);
        }

        public override void Close()
        {
            // Close acts only while State is Connected; the check is repeated under the lock
            // because State may change while a caller waits for it.
            if (State != ConnectionState.Connected)
            {
                return;
            }

            lock (_syncLockClose)
            {
                if (State != ConnectionState.Connected)
                {
                    return;
                }

                base.Close();

                // Queued messages are reported as failed before the clearing, which then only
                // drops messages added during the drain.
                RaiseAllMessageSendFaild();
                ClearMessageItem();

                // 支持IE代理认证的情况下,Close方法在消息窗口自动弹出时会报错,因此使用线程进行此步骤
                WaitCallback func = delegate
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // The timer is stopped on the pool thread before the
                                                    // closing request, so no poll is sent after it.
                                                    State = ConnectionState.Disconnecting;
                                                    // 关闭轮循
                                                    CloseTimer();

                                                    // 发送关闭信令
                                                    var http = CreateHttpWebRequest(Option.HttpTurnal + "?t=d&i=" + GetNextCSeqNumber());
                                                    // The closing request has an empty body, unlike
                                                    // _SendMessage, which always writes the terminator;
                                                    // any error is ignored and State ends Disconnected
                                                    // in the finally block.
                                                    http.ContentLength = 0;
                                                    var response = (HttpWebResponse)http.GetResponse();
                                                    response.Close();
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                            finally
                                            {
                                                State = ConnectionState.Disconnected;
                                            }
                                        };
                ThreadPool.QueueUserWorkItem(func);
            }
        }

        /// <summary>
        /// 增加一个消息项
        /// </summary>
        /// <param name="msg">基本消息</param>
        private void AppendMessageItem(SipMessageBase msg)
        {
            lock (_SendingMessageList)
            {
                // Responses and ACKs go to the priority queue so they leave ahead of requests
                // already waiting.
                if (msg is SipResponse || msg is SipAckRequest)
                {
                    _SendingMessageList[0].Enqueue(msg);
                }
                else
                {
                    _SendingMessageList[1].Enqueue(msg);
                }
            }
        }

        private void ClearMessageItem()
        {
            lock (_SendingMessageList)
            {
                foreach (Queue<SipMessageBase> list in _SendingMessageList)
                {
                    list.Clear();
                }
            }
        }

        /// <summary>
        /// 取一个消息项，如果消息队列为空则返回空
        /// </summary>
        /// <returns>基本消息</returns>
        private SipMessageBase ReadMessageItem()
        {
            lock (_SendingMessageList)
            {
                foreach (Queue<SipMessageBase> list in _SendingMessageList)
                {
                    if (list.Count > 0)
                    {
                        return list.Dequeue();
                    }
                }
                return null;
            }
        }

        private void RaiseAllMessageSendFaild()
        {
            string failedText;
            SipMessageBase msg;
            while ((msg = ReadMessageItem()) != null)
            {
                failedText = StringTable.ClientCommLayerString.DefaultSendFaildText;
                // The failure is raised with only the default text and no exception object.
                SipMessageHelper.RaiseSendMessageFailed(msg,
                                                        null,
                                                        failedText, RaiseSendFailed);
            }
        }

        public sealed override void Send(SipMessageBase msg)
        {
            // Under the flag lock, so RunningProc cannot set the flag to true between this enqueue
            // and the check; a message added after a tick has drained the queue is followed by
            // another tick.
            lock (_syncLockPeekedMessageFlag)
            {
                AppendMessageItem(msg);
                if (_peekedMessageFlag)
                {
                    _peekedMessageFlag = false;
                    // Change(0, -1) fires the timer once, immediately; that tick's UpdateTimer
                    // then reschedules it. Later Sends rely on the pending tick.
                    _Timer.Change(0, -1);
                }
            }
        }

        /// <summary>
        /// Posts buffer plus terminator to url, feeds the response payload to ParseMessage and,
        /// with connection logging on, logs both directions. HTTP statuses 401, 404 and 405 end it
        /// at once with a SipConnectionException; other web failures are retried up to maxTryTimes;
        /// any non-web exception is logged and rethrown.
        /// </summary>
        private void _SendMessage(string url, byte[] buffer, int maxTryTimes)
        {
            // The counter starts at 1, so with maxTryTimes 5 the fifth failure throws instead of
            // sleeping.
            for (int i = 1; true; i++)
            {
                MemoryStream logRef = null;
                SipcLogHelper sipcLogHelper = null;
                byte[] writeLineBuf = null;

                try
                {
                    var http = CreateHttpWebRequest(url);
                    // 40000 ms timeout on each attempt's request.
                    http.Timeout = 40000;

                    #region Construct log content

                    // Logging objects exist only when connection logging is on; logRef stays null
                    // otherwise and every logging block below is skipped.
                    if (ClientLogger.Logger.IsLogConnection)
                    {
                        logRef = new MemoryStream(2048);
                        writeLineBuf = Encoding.UTF8.GetBytes("\r\n");
                        sipcLogHelper = new SipcLogHelper();
                    }

                    #endregion

                    using (var req = http.GetRequestStream())
                    {
                        if (buffer != null)
                        {
                            req.Write(buffer, 0, buffer.Length);
                        }

                        // Written even when buffer is null, so a bare poll has a body of just the
                        // terminator.
                        req.Write(_EndOfMessage, 0, _EndOfMessage.Length);

                        #region Write log content

                        if (logRef != null)
                        {
                            byte[] strRef = Encoding.UTF8.GetBytes(url);
                            logRef.Write(strRef, 0, strRef.Length);
                            logRef.Write(writeLineBuf, 0, writeLineBuf.Length);
                            byte[] headerBuffer = http.Headers.ToByteArray();
                            logRef.Write(headerBuffer, 0, headerBuffer.Length);
                            logRef.Write(writeLineBuf, 0, writeLineBuf.Length);

                            // With a body, the SIP text is rendered by SipcLogHelper instead of
                            // raw bytes; the stream and helper are then emptied so they can
                            // collect the response.
                            string tempstr = string.Empty;
                            if (buffer != null)
                            {
                                sipcLogHelper.Parse(buffer, 0, buffer.Length);
                                tempstr = Encoding.UTF8.GetString(logRef.ToArray());
                                tempstr += sipcLogHelper.ToString();
                                tempstr += Encoding.UTF8.GetString(_EndOfMessage);
                            }
                            else
                            {
                                logRef.Write(_EndOfMessage, 0, _EndOfMessage.Length);
                                tempstr = Encoding.UTF8.GetString(logRef.ToArray());
                            }
                            ClientLogger.WriteConnection("Send", 0, tempstr, 0);
                            logRef.Seek(0, SeekOrigin.Begin);
                            logRef.SetLength(0);
                            sipcLogHelper.Clear();
                        }

                        #endregion
                    }



                    using (var response = (HttpWebResponse)http.GetResponse())
                    {
                        // Payload size excludes the trailing terminator: ContentLength 104 gives
                        // 100 bytes to parse, while a body of only the 4-byte terminator gives 0
                        // and nothing is read. An unknown length of -1 gives a negative value and
                        // also skips reading.
                        int contentLength = (int)response.ContentLength - _EndOfMessage.Length;

                        #region Write log content

                        if (logRef != null)
                        {
                            byte[] headerBuffer = response.Headers.ToByteArray();
                            logRef.Write(headerBuffer, 0, headerBuffer.Length);
                            logRef.Write(writeLineBuf, 0, writeLineBuf.Length);
                        }

                        #endregion

                        if (contentLength > 0)
                        {
                            using (Stream res = response.GetResponseStream())
                            {
                                int count;
                                // Reads at most the remaining payload each call, so the terminator
                                // never reaches ParseMessage. Example: 2500 bytes arrive as reads
                                // of 1024, 1024 and 452, after which a zero-length read ends the
                                // loop.
                                while ((count = res.Read(_Buffer, 0, Math.Min(contentLength, _Buffer.Length))) > 0)
                                {
                                    ParseMessage(_Buffer, 0, count);
                                    contentLength -= count;
                                    if (logRef != null)
                                    {
                                        sipcLogHelper.Parse(_Buffer, 0, count);
                                    }
                                }
                            }
                        }

                        #region Write log content

                        if (logRef != null)
                        {
                            string tempstr = Encoding.UTF8.GetString(logRef.ToArray());
                            tempstr += sipcLogHelper.ToString();
                            tempstr += Encoding.UTF8.GetString(_EndOfMessage);
                            ClientLogger.WriteConnection("Receive", 0, tempstr, 0);
                        }

                        #endregion
                    }
                }
                catch (WebException wex)
                {
                    LogError(wex);
                    
                    // With an HTTP response, 401, 404 and 405 throw at once; any other status
                    // falls through to the ordinary retry count.
                    var response = wex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        var statusCode = response.StatusCode;
                        response.Close();
                        switch (statusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                throw new SipConnectionException(StringTable.User.SsiCredentialExpired, wex);
                            case HttpStatusCode.NotFound:
                                throw new SipConnectionException(StringTable.MsgLoginServiceClosed, wex);
                            case HttpStatusCode.MethodNotAllowed:
                                throw new SipConnectionException("连接已被重置", wex);
                        }
                    }
                    else
                    {
                        // Without a response, the last attempt marks only connection and
                        // name-resolution failures with SkipRetry; other statuses get the plain
                        // exception below.
                        if (i >= maxTryTimes)
                        {
                            var status = wex.Status;
                            if (status == WebExceptionStatus.ConnectFailure ||
                                status == WebExceptionStatus.NameResolutionFailure ||
                                status == WebExceptionStatus.ProxyNameResolutionFailure)
                            {
                                throw new SipConnectionException(string.Empty, wex) { Status = SipStatus.SkipRetry };
                            }
                        }
                    }

                    if (i >= maxTryTimes)
                    {
                        throw new SipConnectionException(string.Empty, wex);
                    }

                    // 2-second pause before the next attempt.
                    Thread.Sleep(_NormalRequestPeriod);
                    continue;
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    throw;
                }

                // Reached only after a successful request and response, ending the retry loop.
                break;
            }
        }

        protected override void SendMessage(byte[] buffer)
        {
            string uri = Option.HttpTurnal + "?t=s&i=" + GetNextCSeqNumber();
            // AcceptedMaxLength 0 adds nothing; otherwise it is sent as the l parameter, so 1024
            // appends "&l=1024".
            if (Option.AcceptedMaxLength != 0)
            {
                uri += "&l=" + Option.AcceptedMaxLength;
            }
            _SendMessage(uri, buffer, MaxTryTimes);
        }

        private static long GetNextCSeqNumber()
        {
            // Interlocked keeps numbers unique across the timer, Connect and Close threads; the
            // first call returns 1.
            return Interlocked.Increment(ref _CSeqNumber);
        }

        private HttpWebRequest CreateHttpWebRequest(string url)
        {
            HttpWebRequest http = ConnectionFactory.CreateHttpWebRequest(url, Context, true, true);
            http.Headers.Add("Pragma", _Pragma);
            http.ContentType = "application/oct-stream";
            // Remembers the proxy of the latest request.
            _WebProxy = http.Proxy;
            return http;
        }

        private void RunningProc(object state)
        {
            // Serializes ticks, so an immediate tick from Send and a scheduled one never overlap;
            // the 500 ms sleep below runs while holding the lock.
            lock (_syncLockRunningProc)
            {
                try
                {
                    // The timer is rescheduled before sending, so polling goes on even if this
                    // tick's send throws.
                    UpdateTimer();

                    if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                    {
                        Thread.CurrentThread.Name = "Imps.Client.Pc.HttpSipConnection";
                    }

                    List<SipMessageBase> list = null;
                    SipMessageBase msg;
                    lock (_syncLockPeekedMessageFlag)
                    {
                        while (true)
                        {
                            // Stops taking messages once the window refuses; the rest stay queued
                            // for a later tick.
                            if (!_sendWindow.CanSendNow())
                            {
                                break;
                            }

                            msg = ReadMessageItem();
                            if (msg == null)
                            {
                                break;
                            }

                            if (list == null)
                            {
                                list = new List<SipMessageBase>();
                            }
                            list.Add(msg);
                        }

                        // Set inside the lock that Send also uses, so the next Send fires an
                        // immediate tick.
                        _peekedMessageFlag = true;
                    }

                    if (list != null)
                    {
                        SendMessage(list.ToArray());
                    }
                    else
                    {
                        // With nothing queued an empty poll still goes out, and any messages in
                        // its response are parsed.
                        SendMessage((byte[])null);
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    // Any failure, including retries exhausted in _SendMessage, closes the
                    // connection; Close does nothing if State is no longer Connected.
                    Close();
                }
                // Sleeping inside the lock spaces consecutive ticks at least 500 ms apart.
                Thread.Sleep(_MinRequestPeriod);
            }
        }

        private void StartTimer()
        {
            CloseTimer();
            // Created with no due time; KeepTimer below schedules the first tick.
            _Timer = new Timer(RunningProc);
            // Reset so KeepTimer's check that the new minimum is not above the current delay
            // passes.
            _CurTimeSpan = _NormalRequestPeriod;
            KeepTimer(_NormalRequestPeriod, _MaxRequestPeriod);
        }

        private void CloseTimer()
        {
            if (_Timer != null)
            {
                // Cancels pending ticks before disposal; a tick already running finishes on its
                // own.
                _Timer.Change(-1, -1);
                _Timer.Dispose();
                _Timer = null;
            }
        }

        private void UpdateTimer()
        {
            if (_Timer == null)
            {
                return;
            }

            TimeSpan t = DateTime.Now - _RefTime;
            // Delay is one tenth of the time since _RefTime, clamped to the bounds. After
            // KeepTimer(2000, 15000) _RefTime lies 20 s back, giving 2000 ms; 60 s later it gives
            // 80000 / 10 = 8000 ms; 130 s after KeepTimer it reaches the 15000 cap.
            int timeSpan = ((int)t.TotalMilliseconds) / _TimerBufferSize;
            if (timeSpan < _MinPeriod)
            {
                timeSpan = _MinPeriod;
            }
            if (timeSpan > _MaxPeriod)
            {
                timeSpan = _MaxPeriod;
            }
            // One-shot (period -1); the delay used is kept in _CurTimeSpan.
            _Timer.Change(_CurTimeSpan = timeSpan, -1);
        }

        /// <summary>
        /// 　强制保持一定频率的定时
        /// </summary>
        /// <param name="minPeriod">最小间隔</param>
        /// <param name="maxPeriod">最大间隔</param>
        private void KeepTimer(int minPeriod, int maxPeriod)
        {
            // Ignored when the requested minimum exceeds the current delay, so a slower request
            // cannot lengthen a faster schedule: with _CurTimeSpan 500, minPeriod 2000 returns at
            // once.
            if (minPeriod > _CurTimeSpan)
            {
                return;
            }
            // Negative values leave the matching bound unchanged.
            if (minPeriod >= 0)
            {
                _MinPeriod = minPeriod;
            }
            if (maxPeriod >= 0)
            {
                _MaxPeriod = maxPeriod;
            }
            // Backdated by minimum times the buffer factor, so the next UpdateTimer gives exactly
            // _MinPeriod: 500 * 10 = 5000 ms back gives 500 ms.
            _RefTime = DateTime.Now - new TimeSpan(0, 0, 0, 0, _MinPeriod * _TimerBufferSize);
            UpdateTimer();
        }

        protected override void OnSendSuccessed(SipMessageBase message)
        {
            base.OnSendSuccessed(message);

            // A negative result leaves the poll schedule unchanged.
            int p = GetTimespanForMessage(message.Message);
            if (p >= 0)
            {
                KeepTimer(p, _MaxRequestPeriod);
            }
        }

        /// <summary>
        /// Maps a sent message to a minimum poll delay, or -1 for no change. Requests: R gets 500
        /// unless its CSeq number is 5 or more with no Expires, which gives -1; S and SUB get 500;
        /// A gets -1; other methods get 2000. Non-requests get 2000 only for method I, else -1.
        /// </summary>
        private int GetTimespanForMessage(SipcMessage msg)
        {
            if (msg is SipcRequest)
            {
                switch (msg.CSeq.Method)
                {
                    case "R":
                        if (msg.CSeq.Number >= 5 && msg.Expires == null)
                        {
                            return -1;
                        }
                        return _MinRequestPeriod;
                    case "S":
                    case "SUB":
                        return _MinRequestPeriod;
                    case "A":
                        return -1;
                }
                return _NormalRequestPeriod;
            }
            if (msg.CSeq.Method == "I")
                return _NormalRequestPeriod;
            return -1;
        }

        #region ///事件

        /// <summary>
        /// 发送数据错误事件
        /// </summary>
        public override event EventHandler<SendFailedEventArgs> SendFailed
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

        private EventHandler<SendFailedEventArgs> _SendFailed = null;
        private EventHandler<FailedEventArgs> _ConnectFailed = null;
        private IWebProxy _WebProxy = null;
        /// <summary>
        /// 连接失败事件
        /// </summary>
        public override event EventHandler<FailedEventArgs> ConnectFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _ConnectFailed = (EventHandler<FailedEventArgs>)Delegate.Combine(_ConnectFailed, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _ConnectFailed = (EventHandler<FailedEventArgs>)Delegate.Remove(_ConnectFailed, value);
            }
        }

        #endregion

        /// <summary>
        /// 取出对应的连接设置
        /// </summary>
        public HttpSipConnectionOption Option
        {
            // Cast with as, so this is null if the base Option holds a different option type.
            get { return base.Option as HttpSipConnectionOption; }
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Stops polling after base disposal; CloseTimer does nothing if no timer exists.
            CloseTimer();
        }

        /// <summary>
        /// <para>将当前对象转换为字符串</para>
        /// <para>返回的字符串为连接方式</para>
        /// </summary>
        /// <returns>当前对象的字符串表示</returns>
        public override string ToString()
        {
            // Returns a connection-mode label followed by the current state text.
            return GetWebProxyType();
        }

        private string GetWebProxyType()
        {
            return "HTTP方式 － " + Tools.GetConnectionStateString(State);
        }
    }

    [Serializable]
    internal sealed class HttpSipConnectionOption : SipConnectionOption
    {
        /// <summary>
        /// 0 means SendMessage adds no l parameter.
        /// </summary>
        private int _acceptedMaxLength = 0;
        /// <summary>
        /// Empty by default, which makes Connect fail and RemoteEndPoint fall back to loopback.
        /// </summary>
        private string _httpTurnal = string.Empty;

        public HttpSipConnectionOption()
        { }

        /// <summary>
        /// HTTP隧道地址
        /// </summary>
        public string HttpTurnal
        {
            get { return _httpTurnal; }
            set { _httpTurnal = value; }
        }

        /// <summary>
        /// 可接受的单消息最大长度
        /// </summary>
        public int AcceptedMaxLength
        {
            get { return _acceptedMaxLength; }
            set { _acceptedMaxLength = value; }
        }
    }
}
