/*
 * Tracks one file transfer attached to a conversation dialog and turns its progress and outcome
 * into events, chat messages and network notices. A pluggable P2P transport engine reports blocks,
 * completion and failure, which become progress, complete and failed events dispatched on the UI
 * thread, each posting a status message into the dialog first when one is set. The IsFailed,
 * IsCancel, Complete and IsClosed flags are shared by these paths and decide what Close does: send
 * a cancel, detach from the dialog, raise Closed, release the wait event and save a failure line
 * to history. The completion and failure paths always end in Close. ShareContentCollection holds a
 * dialog's transfers and closes each one it removes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Net;
using Imps.Client.Utils;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Imps.Client.Core.P2P;
using Imps.Utils;
using System.Net.NetworkInformation;
using System.Collections;
using Imps.Client.Resource;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Core.P2P.FileTransportor;
using Imps.Client.Base;
using System.Windows.Forms;

namespace Imps.Client.Core
{
    public abstract class ShareContent : UserItemBase
    {
        /// <summary>
        /// Holds the capabilities the other side announced for a transfer: supported modes, port,
        /// id, endpoints and an optional size limit, where null MaxSize means no limit was given.
        /// </summary>
        public class OtherSideOption
        {
            private int? maxSize = null;
            private string _modes = string.Empty;
            private string _port = string.Empty;
            private string _id = string.Empty;
            private AllEndPoints _endPorints;
            private bool _supportP2P;
            private bool _supportRelay;
            private bool _supportBlock;
            private bool _supportP2PV2;
            private bool _supportRelayV2;

            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }
            public bool SupportRelayV2
            {
                get { return _supportRelayV2; }
                set { _supportRelayV2 = value; }
            }

            public bool SupportP2PV2
            {
                get { return _supportP2PV2; }
                set { _supportP2PV2 = value; }
            }

            public string Port
            {
                get { return _port; }
                set { _port = value; }
            }
            public bool SupportP2P
            {
                get { return _supportP2P; }
                set { _supportP2P = value; }
            }

            public bool SupportRelay
            {
                get { return _supportRelay; }
                set { _supportRelay = value; }
            }

            public bool SupportBlock
            {
                get { return _supportBlock; }
                set { _supportBlock = value; }
            }

            public AllEndPoints EndPorints
            {
                get { return _endPorints; }
                set { _endPorints = value; }
            }

            public string Modes
            {
                get { return _modes; }
                set
                {
                    // The raw string is kept as given, while the flags below are derived from a
                    // lowercased copy.
                    _modes = value;

                    string modesStr = _modes.ToLower();
                    // Entries are separated by ';' and compared exactly against lowercase mode
                    // names, so "Relay;P2P" sets SupportRelay and SupportP2P, while an entry with
                    // surrounding spaces matches nothing. Flags are only ever set to true here, so
                    // a later assignment never clears a mode that an earlier one enabled.
                    string[] modesArray = modesStr.Split(';');
                    if (Array.IndexOf<string>(modesArray, GetTransmitType(ShareContentTransmitType.Relay)) > -1)
                        _supportRelay = true;
                    if (Array.IndexOf<string>(modesArray, GetTransmitType(ShareContentTransmitType.Block)) > -1)
                        _supportBlock = true;
                    if (Array.IndexOf<string>(modesArray, GetTransmitType(ShareContentTransmitType.P2P)) > -1)
                        _supportP2P = true;
                    if (Array.IndexOf<string>(modesArray, "p2pv2") > -1)
                        _supportP2PV2 = true;
                    if (Array.IndexOf<string>(modesArray, "relayv2") > -1)
                        _supportRelayV2 = true;
                }
            }

            public int? MaxSize
            {
                get { return maxSize; }
                set { maxSize = value; }
            }

        }

        public event EventHandler<ShareContentProcessEventArgs> ShareContentProgress;
        public event EventHandler ShareContentComplete;
        public event EventHandler ShareContentCancel;
        public event EventHandler<ShareContentFailedEventArgs> ShareContentFailed;
        public event EventHandler Closed;

        protected Socket _tcpListener;
        /// <summary>
        /// Default values handed to subclasses; TryCount exposes the count, and the interval is
        /// reachable only inside the assembly.
        /// </summary>
        internal int _tryInterval = 500;
        private DateTime _startTime;
        private int _tryCount = 5;
        private String _fileName;

        private Dialog _dialog;
        private string _filePath;
        private string _id;
        private string _previewImageBase64String;

        private ShareContentTransmitType _transmittype;
        private string _downLoadUrl;

        private long _fileSize;
        private bool _isCancel;
        private float _rate;
        private bool _isClosed;
        private bool _complete;
        private bool _start;
        private AsyncBizOperation _bizOperation;
        /// <summary>
        /// Gate used by Wait and Resume; it starts signaled so that a waiter can pass until Wait
        /// resets it.
        /// </summary>
        private AutoResetEvent _waitEvent;
        private string _sessionId;
        private float _finishPercent;
        private bool _isFailed;
        protected Socket _tcpP2PSocket;
        private OtherSideOption _otherSideOption;
        private AllEndPoints _myEndPoints;
        private P2PSessionFinder _p2pFinder;

        private long _lastCompleteSize;
        private TransportingFile _transportingFile;
        private PunchingResult _punchingResult;
        private Peer _peer;
        private IFileTransportor _p2pTransport;
        private bool _p2pFailedToRelay;
        private string _first100MMd5;

        public ShareContent(Guid id, String filePath, User owner)
            : base(owner)
        {


            // The "D" format gives the hyphenated GUID form, which Close parses back with new
            // Guid(Id) to unregister from the LAN listener.
            _id = id.ToString("D");
            P2PManager.Instace.LanPeerListener.AddShareContent(id, this);
            _filePath = filePath;
            _rate = 0;
            _startTime = DateTime.Now;
            // The event is created unsignaled and then set at once, so that a transfer begins in
            // the running state.
            _waitEvent = new AutoResetEvent(false);
            _waitEvent.Set();
        }

        public ShareContent(String filePath, User owner)
            : this(Guid.NewGuid(), filePath, owner)
        {
        }



        internal Socket TcpListener
        {
            get { return _tcpListener; }
        }
        internal Socket TcpP2PSocket
        {
            get
            {
                return _tcpP2PSocket;
            }
            set
            {
                _tcpP2PSocket = value;
                // A connected socket means the peer link already exists, so the session finder is
                // told it may stop; at that point P2pFinder must already be assigned, or this line
                // throws.
                if (_tcpP2PSocket != null && _tcpP2PSocket.Connected)
                {
                    // 得到异侧连接, 停止找P2P
                    _p2pFinder.CanStop = true;
                }
            }
        }

        /// <summary>
        /// P2P打洞的结果，隐含本端返回的NAT分类结果, getPunchingResult
        /// </summary>
        public PunchingResult PunchingResult
        {
            get { return _punchingResult; }
            internal set { _punchingResult = value; }
        }
        /// <summary>
        /// 封装传输的文件
        /// </summary>
        public TransportingFile TransportingFile
        {
            get { return _transportingFile; }
            internal set
            {
                _transportingFile = value;
                // The file is only pushed to an engine that already exists; an engine assigned
                // later does not receive it from this setter.
                if (P2pTransport != null)
                {
                    P2pTransport.TargetFile = _transportingFile;
                }
            }
        }
        public bool P2pFailedToRelay
        {
            get { return _p2pFailedToRelay; }
            set { _p2pFailedToRelay = value; }
        }
        /// <summary>
        /// 发送文件，MD5
        /// </summary>
        public string First100MMd5
        {
            get { return _first100MMd5; }
            set { _first100MMd5 = value; }
        }
        /// <summary>
        /// P2P传输引擎
        /// </summary>
        public IFileTransportor P2pTransport
        {
            get { return _p2pTransport; }
            set
            {
                // Null clears the reference and returns before any event wiring.
                if (value == null)
                {
                    _p2pTransport = null;
                    return;
                }
                // Handlers are detached from the previous engine so that its events stop reaching
                // this transfer once it is replaced.
                if (_p2pTransport != null)
                {
                    _p2pTransport.BlockTransported -= new EventHandler<BlockTranEventArgs>(_p2pTransport_BlockTransported);
                    _p2pTransport.TransportCompleted -= new EventHandler(_p2pTransport_TransportCompleted);
                    _p2pTransport.TransportFailed -= new EventHandler<TranFailedEventArgs>(_p2pTransport_TransportFailed);
                }
                _p2pTransport = value;
                _p2pTransport.BlockTransported += new EventHandler<BlockTranEventArgs>(_p2pTransport_BlockTransported);
                _p2pTransport.TransportCompleted += new EventHandler(_p2pTransport_TransportCompleted);
                _p2pTransport.TransportFailed += new EventHandler<TranFailedEventArgs>(_p2pTransport_TransportFailed);
            }
        }

        private void _p2pTransport_TransportFailed(object sender, TranFailedEventArgs e)
        {
            OnTransportFailed();
        }

        /// <summary>
        /// 引擎传送失败
        /// </summary>
        protected virtual void OnTransportFailed()
        {
            try
            {
                // Failure from the engine carries no text, so the failed message and event get an
                // empty error string; RaiseShareContentFailed also closes the transfer.
                RaiseShareContentFailed(string.Empty);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        void _p2pTransport_TransportCompleted(object sender, EventArgs e)
        {
            try
            {
                // Complete is set before raising, so the Close that follows neither sends a cancel
                // nor saves a failure history line.
                Complete = true;
                RaiseShareContentComplete();
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }

        }
        /// <summary>
        /// 传输中
        /// </summary>
        protected virtual void OnBlockTransported(BlockTranEventArgs e)
        {
            try
            {
                // The fraction runs from 0 to 1, for example 512 of 2048 blocks gives 0.25, and it
                // is stored before the progress event carries it.
                FinishPercent = (float)e.Current / (float)e.Total;
                RaiseShareContentProgress(new ShareContentProcessEventArgs(FinishPercent));
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        void _p2pTransport_BlockTransported(object sender, BlockTranEventArgs e)
        {
            OnBlockTransported(e);
        }
        public Peer RemotePeer
        {
            get { return _peer; }
            set { _peer = value; }
        }

        public long LastTimeCompleteSize
        {
            get { return _lastCompleteSize; }
            set { _lastCompleteSize = value; }
        }

        public OtherSideOption OtherSideSharedContentOption
        {
            get { return _otherSideOption; }
            set { _otherSideOption = value; }
        }

        public P2PSessionFinder P2pFinder
        {
            get { return _p2pFinder; }
            set { _p2pFinder = value; }
        }

        public AllEndPoints MyEndPoints
        {
            get { return _myEndPoints; }
            set { _myEndPoints = value; }
        }

        public bool IsFailed
        {
            get { return _isFailed; }
            internal set { _isFailed = value; }
        }

        public float FinishPercent
        {
            get { return _finishPercent; }
            set { _finishPercent = value; }
        }

        public string SessionId
        {
            get { return _sessionId; }
            internal set { _sessionId = value; }
        }

        public AsyncBizOperation BizOperation
        {
            get { return _bizOperation; }
            set { _bizOperation = value; }
        }

        public int TryCount
        {
            get { return _tryCount; }
            internal set { _tryCount = value; }
        }

        public bool Start
        {
            get { return _start; }
            internal set { _start = value; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
        }

        public bool Complete
        {
            get { return _complete; }
            internal set { _complete = value; }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            internal set { _isClosed = value; }
        }

        public float Rate
        {
            get
            {
                float rate;
                // Only a P2P transfer with an engine reports the engine's live rate; any other
                // transfer reports the value stored through the setter. Negative values are
                // reported as 0.
                if (Transmittype == ShareContentTransmitType.P2P && P2pTransport != null)
                    rate = P2pTransport.Rate;
                else
                    rate = _rate;
                return (rate < 0) ? 0 : rate;
            }
            internal set { _rate = value; }
        }

        public bool IsCancel
        {
            get { return _isCancel; }
            set { _isCancel = value; }
        }

        public ShareContentTransmitType Transmittype
        {
            get { return _transmittype; }
            internal set { _transmittype = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public Dialog CurrentDialog
        {
            get { return _dialog; }
            internal set { _dialog = value; }
        }

        public String FileName
        {
            get { return _fileName; }
            internal set { _fileName = value; }
        }

        public long FileSize
        {
            get { return _fileSize; }
            internal set { _fileSize = value; }
        }

        public string PreviewImageBase64String
        {
            get { return _previewImageBase64String; }
            internal set { _previewImageBase64String = value; }
        }

        public string DownLoadUrl
        {
            get { return _downLoadUrl; }
            internal set { _downLoadUrl = value; }
        }

        internal AutoResetEvent WaitEvent
        {
            get { return _waitEvent; }
        }

        public bool IsOnce
        {
            get
            {
                // The comparison is strict, so a file exactly OnceUploadSize bytes long is not
                // treated as a single upload.
                if (FileSize < Owner.Configuration.SystemSetting.FileShareSetting.OnceUploadSize)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public int EveryBlockSize
        {
            get
            {
                // Only Relay uses the relay block size; Block, P2P and any other type use the
                // block setting.
                if (this.Transmittype == ShareContentTransmitType.Relay)
                {
                    return Owner.Configuration.SystemSetting.FileShareSetting.EveryBlockSizeWhenRelay;
                }
                else
                {
                    return Owner.Configuration.SystemSetting.FileShareSetting.EveryBlockSizeWhenBlock;
                }
            }
        }

        #region internal methods
        internal virtual void AsyncStartP2P()
        { }

        #endregion

        virtual public void DoReceiveCancelInfo()
        {
            CancelShareContent();
        }
      
        //关闭文件传输,文件发送的双方都会执行此方法。
        virtual public void Close()
        {
            try
            {
                // Unregistering and stopping the engine run before the IsClosed check, so they
                // repeat on every call to Close; errors in either step are logged and do not stop
                // the rest of the close.
                P2PManager.Instace.LanPeerListener.RemoveShareContent(new Guid(this.Id));
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
             
            try
            {
            if (Transmittype == ShareContentTransmitType.P2P && P2pTransport != null)
            {
                P2pTransport.Stop();
            }
            }
             catch (Exception ex)
            {
                 ClientLogger.WriteException(ex);
            }
            if (IsClosed)
            {
                return;
            }

            // The flag is set before the dialog removal below, and ShareContentCollection.Remove
            // only calls Close on items that are not yet closed, so this ordering keeps Close from
            // being entered again through that removal.
            IsClosed = true;

            //如果没取消或者失败,则发送取消信息. 即因为其他原因(网络错误,连接错误)导到文件传输未完成
            if (!IsCancel && !Complete && !IsFailed)
            {
                // Only a transfer that ended for another reason, such as a network or connection
                // error, tells the other side it was cancelled; failed, completed and already
                // cancelled transfers skip this.
                CancelShareContent();
            }

            if (CurrentDialog != null)
            {
                CurrentDialog.ShareContents.Remove(this);
            }

            RaiseClosed();

            if (_waitEvent != null)
            {
                // After the handle is closed, Wait and Resume swallow the exceptions that calls on
                // it raise.
                _waitEvent.Close();
            }

            // A failure history line is saved only for a transfer that is attached to a dialog and
            // never completed, which includes cancelled ones.
            if (!Complete && _dialog != null)
            {
                SaveFailedHistory();
            }
        }

        private void SaveFailedHistory()
        {
            // No file name means there is nothing to name in the message, so nothing is saved.
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            string displayName = "";
            string uri = "";
            // A download credits the sender it came from; any other transfer credits the local
            // owner.
            if (this is DownLoadShareContent)
            {
                displayName = (this as DownLoadShareContent).From.DisplayName;
                uri = (this as DownLoadShareContent).From.Uri.Raw;
            }
            else
            {
                displayName = Owner.Nickname;
                uri = Owner.Uri.Raw;
            }


            // The message is built and stored directly with the server time and the file message
            // type, without going through the dialog's message event.
            ShareContentMessage msg = new ShareContentMessage(CurrentDialog, string.Format("《{0}》发送失败!", FileName), displayName, uri, false);
            msg.IsFailed = true;
            msg.Time = User.ServerTime;
            msg.MessageType = MessageType.ImFile;
            msg.SaveMessage();
        }
        public void Wait()
        {
            // Reset blocks whoever waits on WaitEvent until Resume; exceptions are ignored, so
            // calls after Close have no effect.
            try { _waitEvent.Reset(); }
            catch { }
        }

        public void Resume()
        {
            try { _waitEvent.Set(); }
            catch { }
        }

        //取消文件传输
        virtual public void CancelShareContent()
        {

        }

        /// <summary>
        /// 通知服务器文件传输成功
        /// </summary>
        public virtual void RecordFinishEventForServer(string from, string to, string type)
        {
            // Posts one XML event describing the finished transfer to the configured URI. Start
            // time is the construction time, end time is now, both local time as yyyy-MM-dd
            // HH:mm:ss, and the transmit type is the lowercase enum name. Errors from the request
            // are not caught here and reach the caller.
            string uri = Owner.Configuration.SystemSetting.FileShareSetting.RecordFinishUri;
            HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uri, Owner, false, true);
            request.ContentType = "text/xml";
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?><events>");
            sb.Append(string.Format("<event type=\"{0}\">", type));
            sb.Append(string.Format("<args sender=\"{0}\" receiver=\"{1}\" start-time=\"{2}\" end-time=\"{3}\" file-name=\"{4}\" file-size=\"{5}\" transmit-type=\"{6}\" client-type=\"{7}\"/>", from, to, _startTime.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), FileName, FileSize, GetTransmitType(Transmittype), "PC"));
            sb.Append("</event></events>");
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            Stream s = request.GetRequestStream();
            s.Write(data, 0, data.Length);
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            response.Close();
        }

        internal void RaiseShareContentFailed(string error)
        {
            // Only the first failure sets the flag, posts the message and raises the event; later
            // calls skip straight to Close.
            if (!IsFailed)
            {
                IsFailed = true;

                // The dialog message is only posted when someone has subscribed to
                // ShareContentFailed.
                if (ShareContentFailed != null)
                {
                    if (_dialog != null)
                    {
                        ShareContentMessage msg = GetShareContentMessage(string.Format(StringTable.Conversation.MsgShareContentFailed, FileName, error));
                        msg.IsFailed = true;
                        RaiseShareContentMessage(msg);
                    }

                    FuncDispatcher.InvokeEventHandlerInUiThread(this, ShareContentFailed, new ShareContentFailedEventArgs(error));
                }
            }

            // Close runs whether or not this call was the first failure.
            Close();
        }

        internal void RaiseShareContentComplete()
        {
            // The dialog message and the event are both skipped when nobody subscribes to
            // ShareContentComplete, but Close below always runs.
            if (ShareContentComplete != null)
            {
                if (_dialog != null)
                {
                    ShareContentMessage msg = GetShareContentMessage(string.Format(StringTable.Conversation.MsgShareContentComplete, FileName));
                    // Downloads mark the message as a finished download.
                    if (this is DownLoadShareContent)
                    {
                        msg.IsDownloadComplete = true;
                    }
                    RaiseShareContentMessage(msg);

                    Thread.Sleep(50);
                }
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ShareContentComplete, EventArgs.Empty);
            }
            {
                Close();
            }
        }

        internal void RaiseShareContentCancel()
        {
            // Unlike failure and completion, this neither sets a flag nor closes the transfer, and
            // repeated calls raise repeatedly.
            if (ShareContentCancel != null)
            {
                if (_dialog != null)
                {
                    ShareContentMessage msg = GetShareContentMessage(string.Format(StringTable.Conversation.MsgShareContentCancel, FileName));
                    msg.IsFailed = true;
                    RaiseShareContentMessage(msg);
                }

                FuncDispatcher.InvokeEventHandlerInUiThread(this, ShareContentCancel, EventArgs.Empty);
            }
        }

        internal void RaiseClosed()
        {
            if (Closed != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, Closed, EventArgs.Empty);
            }
        }

        internal void RaiseShareContentProgress(ShareContentProcessEventArgs e)
        {
            if (ShareContentProgress != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ShareContentProgress, e);
            }
        }

        public static string GetTransmitType(ShareContentTransmitType type)
        {
            // Produces lowercase names such as "relay" or "p2p", the same form matched by
            // OtherSideOption.Modes and sent in the finish record.
            return Enum.GetName(typeof(ShareContentTransmitType), type).ToLower();
        }

        internal void RaiseShareContentMessage(String message)
        {
            RaiseShareContentMessage(GetShareContentMessage(message));
        }

        internal void RaiseShareContentMessage(ShareContentMessage msg)
        {
            // Requires a dialog; with none set this throws, so callers above check _dialog first.
            _dialog.RaiseMessageReceived(new MessageEventArgs(msg));
        }

        internal ShareContentMessage GetShareContentMessage(String message)
        {
            // The message has empty sender fields and carries this transfer as its Context, so
            // that handlers can reach the transfer from the message.
            return new ShareContentMessage(_dialog, message, "", "", true) { Context = this };
        }

        internal void AsyncSendCancelInfo()
        {

            try
            {
                // Builds an "IN" request inside the current dialog with its call id and next
                // sequence number, addressed to the dialog's To party.
                SipRequest request = CurrentDialog.InnerCreateSipRequest("IN", CurrentDialog.CallId, CurrentDialog.NextCSeq);
                request.Message.AddHeader(new Imps.Base.Sipc.SipcToHeader(CurrentDialog.To));

                StringWriter sw = new StringWriter();
                // The body is a share-content element with action="cancel" and a file child
                // holding this transfer's download URL and id.
                XmlHelper.CreateXmlWriterForSipMessage(sw, null,
                    delegate(XmlWriter writer, object context)
                    {
                        writer.WriteAttributeString("action", "cancel");
                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("url", DownLoadUrl);
                        writer.WriteAttributeString("id", Id);
                        writer.WriteEndElement();
                    }, "share-content");

                request.Message.Body = sw.ToString();

                this.SendSipMessage(request);
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        internal void InitTcpListener()
        {
            // IPv4 TCP only; port 0 lets the operating system choose a free port, and the backlog
            // is 10 pending connections.
            _tcpListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _tcpListener.Bind(new IPEndPoint(IPAddress.Any, 0));
            _tcpListener.Listen(10);
        }

        internal void CloseTcpListener()
        {
            if (_tcpListener != null)
            {
                // Errors while closing are ignored, and the field keeps its reference after
                // closing.
                try
                {
                    _tcpListener.Close();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Ordered list of one dialog's transfers that raises the dialog's add and remove events and
    /// closes transfers as they leave.
    /// </summary>
    public class ShareContentCollection : IEnumerable<ShareContent>
    {
        private List<ShareContent> _col;
        private Dialog _dialog;

        internal ShareContentCollection(Dialog dialog)
        {
            _dialog = dialog;
            _col = new List<ShareContent>();
        }

        public void Add(ShareContent item)
        {
            // No duplicate check is made; the same transfer can be added twice.
            _col.Add(item);
        }

        public void Add(ShareContent item, bool raiseevent)
        {
            Add(item);

            // Only this overload can tell the dialog about the new transfer, and only when
            // raiseevent is true.
            if (raiseevent)
                _dialog.RaiseAddShareContent(new ShareContentEventArgs(item));
        }

        public void Remove(ShareContent item)
        {
            // Items not in the list are ignored, so removing an unknown transfer neither closes it
            // nor raises an event.
            if (_col.Contains(item))
            {
                if (!item.IsClosed)
                {
                    // Closing first ensures a removed transfer never stays open.
                    item.Close();
                }
                _col.Remove(item);
                _dialog.RaiseRemoveShareContent(new ShareContentEventArgs(item));
            }
        }

        public void Clear()
        {
            // Walking from the end keeps the indices still to be visited valid while Remove
            // shrinks the list.
            for (int i = _col.Count - 1; i >= 0; i--)
            {
                Remove(_col[i]);
            }
        }

        public ShareContent this[int index]
        {
            get
            {
                return _col[index];
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        #region IEnumerable<ShareContent> Members

        public IEnumerator<ShareContent> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing during a foreach throws
            // InvalidOperationException.
            return _col.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        #endregion
    }
}
