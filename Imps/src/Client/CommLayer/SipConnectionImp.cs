/*
 * Wraps one active SIP connection and, on Connect, tries candidate transport types in turn until
 * one reaches Connected and is registered with a SipCRegAction. Candidates come first from
 * RegisterConnectionType and then, one at a time, from the ReadNextConnectionInfo event until it
 * supplies null. Each attempt builds its transport through TryConnectionProc, and Connect blocks
 * on a ManualResetEvent until that attempt reports success or failure. The connected transport is
 * kept in conBase. From then on State, Context, the endpoints, Send, Close and NextCallId forward
 * to it, and its events are re-raised on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Imps.Client.Base;
using Imps.Client.Utils;
using System.Net.Sockets;
using Imps.Client.CommLayer.TcpSipConnection;
using Imps.Client.Base.Comm;
using Imps.Client.Core;
using Imps.Utils;
using Imps.Client.CommLayer.HttpSipConnection;
using Imps.Client.Resource;
using Imps.Client.CommLayer.Common;

namespace Imps.Client.CommLayer
{
    class SipConnectionImp : ISipConnection
    {
        #region Event
        public event EventHandler<FailedEventArgs> ConnectFailed;
        public event EventHandler<SipRequestReceivedEventArgs> RequestReceived;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<SendFailedEventArgs> SendFailed;
        public event EventHandler<ConnectionInfoArgs> ReadNextConnectionInfo;
        #endregion

        public SipConnectionImp()
        {
        }

        public SipConnectionImp(Object context)
            : this()
        {
            _Context = context;
        }

        /// <summary>
        /// Holds the transports registered, in order, by RegisterConnectionType. Connect tries
        /// these before any supplied through ReadNextConnectionInfo.
        /// </summary>
        List<ConnectionInfo> _ConnectionTypes = new List<ConnectionInfo>();
        List<ConnectionInfo> ConnectionTypes
        {
            get { return _ConnectionTypes; }
        }

        public void Dispose()
        {
            if (this.conBase != null)
            {
                conBase.Dispose();
            }
        }

        /// <summary>
        /// NetworkInterface.Speed is in bits per second, so dividing by 1024 gives kilobits:
        /// 100,000,000 becomes 97656. Returns 0 when no adapter matches the local endpoint.
        /// </summary>
        public virtual long CurrentAdapterSpeed
        {
            get
            {
                System.Net.NetworkInformation.NetworkInterface adapter = IMPSNetworkChange.Instance.GetAdapterByIP(LocalEndPoint);
                if (adapter != null)
                {
                    return adapter.Speed / 1024;
                }
                return 0;
            }
        }

        public void RegisterConnectionType(Type type, SipConnectionOption option)
        {
            ConnectionTypes.Add(new ConnectionInfo(type, option));
        }

        /// <summary>
        /// Stays null until TryConnection sees a candidate reach Connected. After that every
        /// forwarding member uses it.
        /// </summary>
        private ISipConnection conBase;

        public ISipConnection InnerSipConnection
        {
            get { return conBase; }
        }

        Object _Context;
        /// <summary>
        /// Falls back to the constructor's context until a connection exists. TryConnection casts
        /// this value to User, so Connect needs a User here.
        /// </summary>
        public Object Context
        {
            get
            {
                if (conBase != null)
                    return conBase.Context;
                return _Context;
            }
        }

        public override string ToString()
        {
            if (InnerSipConnection == null)
                return StringTable.ClientCommLayerString.NoConnection;
            return InnerSipConnection.ToString();
        }

        public System.Net.IPEndPoint LocalEndPoint
        {
            get
            {
                if (conBase != null)
                    return conBase.LocalEndPoint;
                return null;
            }
        }
        public System.Net.IPEndPoint RemoteEndPoint
        {
            get
            {
                if (conBase != null)
                    return conBase.RemoteEndPoint;
                return null;
            }
        }

        /// <summary>
        /// Read only while conBase is null. Once a connection exists, the getter reports the inner
        /// connection's state instead.
        /// </summary>
        volatile ConnectionState _State;
        public ConnectionState State
        {
            get
            {
                if (conBase != null)
                    return conBase.State;
                return _State;
            }
            // Every new value is recorded, but StateChanged is raised only for the move to
            // Connected. Connecting and the other states change silently.
            set
            {
                if (value != _State)
                {
                    StateChangedEventArgs args = new StateChangedEventArgs(this._State, value);

                    this._State = value;

                    if (_State == ConnectionState.Connected)
                        RaiseStateChanged(args);
                }
            }
        }

        /// <summary>
        /// Blocks the caller for up to 180 seconds per attempt. Host and port are stored so that
        /// ReConnect can repeat the same call.
        /// </summary>
        public void Connect(string host, int port)
        {
            State = ConnectionState.Connecting;

            this._Host = host;
            this._Port = port;

            // Updated by each attempt's failure callback. NotTry ends the loop, and TryOnlyHttp
            // makes later candidates that are not HttpSipConnection be skipped.
            TryNextType tryType = TryNextType.TryAll;

            foreach (ConnectionInfo connectionInfo in GetConnectionTypes())
            {

                if (tryType == TryNextType.TryOnlyHttp && connectionInfo.Type != typeof(HttpSipConnection.HttpSipConnection))
                {
                    continue;
                }

                // A fresh event is made for each attempt. The callback sets it on either outcome,
                // so WaitOne can return before the timeout.
                ManualResetEvent waitConnectionResult = new ManualResetEvent(false);

                TryConnection(host, port, connectionInfo,
                    delegate(FailedEventArgs args)
                    {
                        // A null argument means the success path in TryConnection has finished,
                        // whatever the registration outcome.
                        if (args != null)
                        {
                            tryType = GetTryNextType(connectionInfo, args.FailedException);

                            ClientLogger.WriteConnectionFailed(connectionInfo.Type.Name, args.FailedException.Message);
                        }

                        waitConnectionResult.Set();
                    });

                // If no callback arrives within 180 seconds, the state check below decides, and an
                // attempt that is not Connected is treated as failed.
                waitConnectionResult.WaitOne(180 * 1000, true);

                if (State == ConnectionState.Connected)
                {
                    // Events are hooked only here, so subscribers of this object start hearing
                    // from the inner connection once it is the connected one.
                    if (conBase != null && this.State == ConnectionState.Connected)
                    {
                        SetSipConnectionEventSink();
                    }
                    return;
                }

                // A 410 code from the last registration, or NotTry from a NetworkDown socket error
                // on TCP, stops trying the remaining candidates.
                if ((regAction != null && regAction.SipResponseCode == 410) || tryType == TryNextType.NotTry)
                {
                    break;
                }
            }

            {
                // Reached when the candidates run out or a break ends the loop. Callers get a
                // generic error text, not the last transport's exception.
                string txt = StringTable.ClientCommLayerString.DefaultErrorText;
                RaiseConnectFailed(new FailedEventArgs(new SipConnectionException(txt), txt));
            }
        }

        private void SetSipConnectionEventSink()
        {
            // This check keeps handlers off a connection that dropped between the success callback
            // and this call.
            if (conBase.State == ConnectionState.Connected)
            {
                conBase.ConnectFailed += delegate(object sender1, FailedEventArgs e)
                {
                    RaiseConnectFailed(e);
                };
                conBase.RequestReceived += delegate(object sender1, SipRequestReceivedEventArgs e)
                {
                    RaiseRequestReceived(e);
                };
                conBase.SendFailed += delegate(object sender1, SendFailedEventArgs e)
                {
                    RaiseSendFailed(e);
                };
                conBase.StateChanged += delegate(object sender1, StateChangedEventArgs e)
                {
                    RaiseStateChanged(e);
                };
            }
        }

        /// <summary>
        /// Yields the registered types first, then asks ReadNextConnectionInfo for one more each
        /// time the caller advances, stopping at the first null. Because Connect returns on
        /// success, no further infos are requested after a connection succeeds.
        /// </summary>
        IEnumerable<ConnectionInfo> GetConnectionTypes()
        {
            foreach (ConnectionInfo info in ConnectionTypes)
            {
                yield return info;
            }

            ConnectionInfo info1 = null;

            while ((info1 = RaiseReadNextConnectionInfo()) != null)
            {
                yield return info1;
            }
        }

        enum TryNextType
        {
            TryAll,
            TryOnlyHttp,
            NotTry
        };

        /// <summary>
        /// Only a TCP attempt that fails with a SocketException whose code is NetworkDown stops the
        /// loop. Every other failure, including other socket errors, lets Connect try the next
        /// candidate.
        /// </summary>
        private TryNextType GetTryNextType(ConnectionInfo info, Exception error)
        {
            if (info.Type == typeof(TcpSipConnection.TcpSipConnection) && error is SocketException)
            {
                ClientLogger.WriteConnectionFailed("TCP连接失败", error.ToString());

                if (((SocketException)error).SocketErrorCode == SocketError.NetworkDown)
                {
                    return TryNextType.NotTry;
                }
                
                return TryNextType.TryAll;
            }
            else
                return TryNextType.TryAll;
        }

        /// <summary>
        /// Sends while the inner connection is Connected or still Connecting. Otherwise the message
        /// is reported through SendFailed with a network-down text instead of being sent.
        /// </summary>
        public void Send(SipMessageBase msg)
        {
            if (conBase != null && (conBase.State == ConnectionState.Connected || conBase.State == ConnectionState.Connecting))
            {
                conBase.Send(msg);
            }
            else
            {
                RaiseSendFailed(new SendFailedEventArgs(msg, new ApplicationException(StringTable.ClientCommLayerString.NetworkDownSendFaildText)));
            }
        }

        public void Close()
        {
            if (conBase != null)
                conBase.Close();
        }

        /// <summary>
        /// Returns -1 when no connection exists yet to allocate call IDs.
        /// </summary>
        public long NextCallId()
        {
            if (conBase == null)
            {
                return -1;
            }
            return conBase.NextCallId();
        }
        #region Private Method

        /// <summary>
        /// Runs one attempt. When the candidate reports Connected it becomes conBase and a
        /// SipCRegAction registers on it. StateChanged is raised only if Execute succeeds, and the
        /// candidate is closed if it fails. Either way the callback then gets null, while a Failed
        /// event passes its arguments instead.
        /// </summary>
        private void TryConnection(string host, int port, ConnectionInfo connectionInfo, ConnectResultDelegate connectResultProc)
        {
            TryConnectionProc proc = new TryConnectionProc(connectionInfo, Context);

            proc.StateChanged += delegate(object sender, StateChangedEventArgs args)
            {
                if (_candidateConn != null && this._candidateConn.State == ConnectionState.Connected)
                {
                    try
                    {
                        this.conBase = _candidateConn;
                        User user = (User)this.Context;
                        regAction = new SipCRegAction(user, user.LoginListner);
                        if (this.conBase == null)
                        {
                            if (regAction.Execute(_candidateConn))
                                RaiseStateChanged(args);
                            else
                            {
                                _candidateConn.Close();
                                _candidateConn = null;
                            }
                        }
                        else if (_candidateConn == conBase)
                        {
                            if (regAction.Execute(_candidateConn))
                                RaiseStateChanged(args);
                            else
                            {
                                _candidateConn.Close();
                                _candidateConn = null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Registration exceptions are logged and swallowed so that the callback
                        // below still releases Connect's wait.
                        ClientLogger.WriteGeneral("SipC Reg action failed.", e.ToString(), 10);
                    }

                    if (connectResultProc != null)
                        connectResultProc(null);
                }
            };

            proc.Failed += delegate(object sender, FailedEventArgs args)
            {
                if (connectResultProc != null)
                    connectResultProc(args);
            };

            // The out argument is the field itself, so _candidateConn is set as soon as the
            // transport is created and before its Connect runs. The handler above can therefore
            // read it even if StateChanged fires synchronously. It ends up null after an
            // exception.
            proc.Connect(host, port, out _candidateConn);
        }

        /// <summary>
        /// Each Raise method hands the event to SipMessageHelper.RaiseEventInThreadPool and reads
        /// the handler inside the delegate. Subscribers present at dispatch time are called with
        /// this wrapper as sender.
        /// </summary>
        private void RaiseRequestReceived(SipRequestReceivedEventArgs argument)
        {
            SipMessageHelper.RaiseEventInThreadPool(new RaiseMethodWrapper<SipRequestReceivedEventArgs>(
                delegate(SipRequestReceivedEventArgs e)
                {
                    EventHandler<SipRequestReceivedEventArgs> handler = RequestReceived;
                    if (handler != null)
                        handler(this, e);
                }
            ), argument);
        }

        private void RaiseSendFailed(SendFailedEventArgs argument)
        {
            SipMessageHelper.RaiseEventInThreadPool(new RaiseMethodWrapper<SendFailedEventArgs>(
                delegate(SendFailedEventArgs e)
                {
                    EventHandler<SendFailedEventArgs> handler = SendFailed;
                    if (handler != null)
                        handler(this, e);
                }
            ), argument);
        }

        private void RaiseConnectFailed(FailedEventArgs argument)
        {
            SipMessageHelper.RaiseEventInThreadPool(new RaiseMethodWrapper<FailedEventArgs>(
                delegate(FailedEventArgs e)
                {
                    EventHandler<FailedEventArgs> handler = ConnectFailed;
                    if (handler != null)
                        if (conBase != null && conBase.State != ConnectionState.Disconnected)
                        {
                            handler(this, e);
                        }
                        else
                        {
                            handler(this, e);
                        }
                }
            ), argument);
        }

        private void RaiseStateChanged(StateChangedEventArgs argument)
        {
            SipMessageHelper.RaiseEventInThreadPool(new RaiseMethodWrapper<StateChangedEventArgs>(
                delegate(StateChangedEventArgs e)
                {
                    EventHandler<StateChangedEventArgs> handler = StateChanged;
                    if (handler != null)
                        handler(this, e);
                }
            ), argument);
        }
        #endregion

        string _Host;
        int _Port;

        /// <summary>
        /// Reuses the host and port of the last Connect. Does nothing while a connection is under
        /// way or already established.
        /// </summary>
        public void ReConnect()
        {
            if (this.State == ConnectionState.Connecting || this.State == ConnectionState.Connected)
                return;
            this.Connect(this._Host, this._Port);
        }

        ISipConnection _candidateConn;
    
        private SipCRegAction regAction;

        /// <summary>
        /// Returns whatever the subscriber put in Info, or null when there is no subscriber, which
        /// ends the candidate sequence in GetConnectionTypes.
        /// </summary>
        private ConnectionInfo RaiseReadNextConnectionInfo()
        {
            EventHandler<ConnectionInfoArgs> handler = ReadNextConnectionInfo;

            if (handler != null)
            {
                ConnectionInfoArgs args = new ConnectionInfoArgs();
                handler(this, args);
                return args.Info;
            }

            return null;
        }

        delegate void ConnectResultDelegate(FailedEventArgs args);

        /// <summary>
        /// Builds one transport of the given type and relays its StateChanged and ConnectFailed
        /// events until it connects.
        /// </summary>
        class TryConnectionProc
        {
            ConnectionInfo Info;

            object Context;

            public event EventHandler<StateChangedEventArgs> StateChanged;
            public event EventHandler<FailedEventArgs> Failed;

            public TryConnectionProc(ConnectionInfo info, Object context)
            {
                Info = info;
                Context = context;
            }

            private ISipConnection _connection;
            public ISipConnection Connection
            {
                get { return this._connection; }
            }

            public void Connect(string host, int port, out ISipConnection sipConn)
            {
                try
                {
                    // The transport type needs a constructor taking the context and its
                    // SipConnectionOption. If the type does not implement ISipConnection, the cast
                    // yields null, the next line throws, and the catch below reports Failed.
                    sipConn = Activator.CreateInstance(Info.Type, new object[] { this.Context, this.Info.Option }) as ISipConnection;

                    sipConn.ConnectFailed += new EventHandler<FailedEventArgs>(conBase_ConnectFailed);
                    sipConn.StateChanged += new EventHandler<StateChangedEventArgs>(conBase_StateChanged);
                    sipConn.Connect(host, port);
                }
                catch (Exception e)
                {
                    sipConn = null;
                    this.RaiseFailed(new FailedEventArgs(e, "未能与服务器建立连接"));
                }
            }

            /// <summary>
            /// On reaching Connected the proc detaches itself, so later state changes and failures
            /// no longer reach TryConnection's handlers. The Connected change itself is still
            /// relayed.
            /// </summary>
            void conBase_StateChanged(object sender, StateChangedEventArgs e)
            {
                ISipConnection conBase = sender as ISipConnection;
                if (conBase.State == ConnectionState.Connected)
                {
                    conBase.ConnectFailed -= new EventHandler<FailedEventArgs>(conBase_ConnectFailed);
                    conBase.StateChanged -= new EventHandler<StateChangedEventArgs>(conBase_StateChanged);
                }
                RaiseStateChanged(e);
            }

            void conBase_ConnectFailed(object sender, FailedEventArgs e)
            {
                RaiseFailed(e);
            }

            void RaiseStateChanged(StateChangedEventArgs e)
            {
                EventHandler<StateChangedEventArgs> handler = this.StateChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }

            void RaiseFailed(FailedEventArgs args)
            {
                EventHandler<FailedEventArgs> handler = this.Failed;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

        }
    }
}
