/*
 * Receives a file that a contact shares in a dialog, either through a P2P transport found by hole
 * punching or by HTTP range requests against a download URL. Each constructor fixes the transmit
 * type. DownloadFile then either downloads at once or first sends an accept INFO and downloads
 * only after a 200 reply. P2P setup runs on the thread pool and may finish before or after
 * AsyncStartP2P is called. The _p2pStartPending flag, guarded by lock(this), lets whichever side
 * runs second start the transport. The HTTP path fetches the file block by block into a
 * TransportingFile, retries with growing pauses, and raises progress, complete, failed or cancel
 * events.
 */
using System;
using Imps.Client.Base;
using System.Threading;
using Imps.Client.Core.P2P.ICE;
using Imps.Utils;
using System.IO;
using Imps.Client.Core.P2P.FileTransportor;
using System.Net;
using Imps.Client.Utils;
using Imps.Client.Core.P2P;
using Imps.Base.Sipc;

namespace Imps.Client.Core
{
    /// <summary>
    /// Download side of a shared file; the same instance holds both the P2P state (finder,
    /// transport, peers) and the HTTP relay state (URL, block positions, retry counters).
    /// </summary>
    public class DownLoadShareContent : ShareContent
    {
        /// <summary>
        /// URL-based constructor: the base gets a null id, and the type passed in decides whether
        /// DownloadFile sends an accept INFO first.
        /// </summary>
        public DownLoadShareContent(Dialog dialog, Contact from, string remoteUri, string fileName, int size,ShareContentTransmitType transmittype)
            : base(null, dialog.Owner)
        {
            CurrentDialog = dialog;
            _from = from;
            DownLoadUrl = remoteUri;
            Transmittype = transmittype;
            FileName = fileName;
            FileSize = size;
            // Path.Combine with an empty first part yields just the file-name part of FileName, so
            // any directory in the sender's name is dropped and the path stays relative.
            FilePath = Path.Combine(string.Empty, Path.GetFileName(FileName));
        }

        private Contact _from;

        /// <summary>
        /// Set by AsyncStartP2P when no P2P transport exists yet; read and cleared by
        /// AsyncFindP2PSession under the same lock, so a start request made too early is not lost.
        /// </summary>
        private bool _p2pStartPending;

        /// <summary>
        /// P2P constructor: id must parse as a Guid or the constructor throws, and the session
        /// search is queued on the thread pool at once, so P2pTransport stays null until that work
        /// item finishes.
        /// </summary>
        public DownLoadShareContent(Dialog dialog, Contact from, string id, P2PSessionFinder finder, AllEndPoints _myEndPoints, OtherSideOption option,Peer remotePeer)
            : base(new Guid(id), null, dialog.Owner)
        {
            CurrentDialog = dialog;
            From = from;
            P2pFinder = finder;
            MyEndPoints = _myEndPoints;
            OtherSideSharedContentOption = option;
            Transmittype = ShareContentTransmitType.P2P;
            RemotePeer = remotePeer;
            ThreadPool.QueueUserWorkItem(AsyncFindP2PSession);
        }

        /// <summary>
        /// Relay constructor for an offer identified by id; there is no finder, so only the HTTP
        /// download path applies.
        /// </summary>
        public DownLoadShareContent(Dialog dialog, Contact from, string id, OtherSideOption option)
            : base(new Guid(id), null, dialog.Owner)
        {
            CurrentDialog = dialog;
            From = from;
            OtherSideSharedContentOption = option;
            Transmittype = ShareContentTransmitType.Relay;
        }

        /// <summary>
        /// Runs on a pool thread; builds the receiving transport from the punching result and then
        /// starts it if a start was requested meanwhile.
        /// </summary>
        private void AsyncFindP2PSession(object context)
        {
            PunchingResult = P2pFinder.SendPunchingRequests(OtherSideSharedContentOption);

            // Bit 256 of the fixed ShareContentType setting selects the TCP socket; for example
            // 257 & 256 = 256 gives true, while 1 & 256 = 0 gives false.
            bool bIsP2PByhttps = ((int)(Configuration.FixedClientSetting.ShareContentType) & 256) == 256;

            // The TCP result replaces the punching result only when a socket exists and the bit is
            // set.
            if (TcpP2PSocket != null)
                if (bIsP2PByhttps) PunchingResult = new TcpConnectingResult(P2pFinder.LocalPeer, P2pFinder.RemotePeer, TcpP2PSocket);
            P2pTransport = AbstractFileTransportor.CreateReceiver(PunchingResult, TransportingFile);
            bool startNow;
            // Pairs with the lock in AsyncStartP2P; a pending start is dropped when the share was
            // cancelled during the search.
            lock (this)
            {
                startNow = _p2pStartPending && !IsCancel;
                _p2pStartPending = false;
            }
            if (startNow)
                AsyncStartP2P();
        }

        public Contact From
        {
            get { return _from; }
            internal set { _from = value; }
        }

        /// <summary>
        /// When Transmittype still holds the enum's zero value, the download starts without any
        /// accept message; every other type goes through AsyncSendAcceptInfo and downloads only
        /// after the sender answers 200.
        /// </summary>
        public void DownloadFile()
        {
            if (Transmittype == default(ShareContentTransmitType))
                DownLoad();
            else
                AsyncSendAcceptInfo();
        }

        /// <summary>
        /// Builds an INFO in the current dialog with the next CSeq, whose share-content body
        /// carries action="accept" and a file element with the download URL.
        /// </summary>
        internal void AsyncSendAcceptInfo()
        {
            SipRequest acceptInfo = CurrentDialog.InnerCreateSipRequest(SipMethod.INFO, CurrentDialog.CallId, CurrentDialog.NextCSeq);
            acceptInfo.Message.AddHeader(new SipcToHeader(CurrentDialog.To));
            StringWriter sw = new StringWriter();
            Imps.Utils.XmlHelper.CreateXmlWriterForSipMessage(sw, null, delegate(System.Xml.XmlWriter writer, object context)
                {
                    writer.WriteAttributeString("action", "accept");
                    writer.WriteStartElement("file");
                    writer.WriteAttributeString("url", DownLoadUrl);
                    // The id and the resume offset go in only when the other side supports the v2
                    // P2P or relay scheme and this share is P2P or Relay; completesize is left out
                    // when nothing was received before.
                    if (OtherSideSharedContentOption != null)
                        if ((OtherSideSharedContentOption.SupportP2PV2 || OtherSideSharedContentOption.SupportRelayV2)
                                   && (Transmittype == ShareContentTransmitType.P2P || Transmittype == ShareContentTransmitType.Relay))
                        {
                            writer.WriteAttributeString("id", Id);
                            if (LastTimeCompleteSize != 0)
                            {
                                writer.WriteAttributeString("completesize", LastTimeCompleteSize.ToString());
                            }
                        }
                    writer.WriteEndElement();
                }, "share-content");
            // A 200 reply starts the download; any other final status, a send failure or a timeout
            // cancels the share.
            acceptInfo.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                if (e.Response.Message.StatusCode == 200)
                {
                    DownLoad();
                }
                else
                {
                    CancelShareContent();
                }
            };
            acceptInfo.SendMessageFailed += delegate(object sender, FailedEventArgs e)
            {
                ClientLogger.WriteGeneral("Download File " + FilePath + " Error:", "AsyncSendAcceptInfo Message Failed" );
                CancelShareContent();
            };
            acceptInfo.WaitResponseTimeout += delegate
            {
                ClientLogger.WriteGeneral("Download File " + FilePath + " Error:", "AsyncSendAcceptInfo Message WaitResponseTimeout");
                CancelShareContent();
            };

            acceptInfo.Message.Body = sw.ToString();

            SendSipMessage(acceptInfo);
        }

        /// <summary>
        /// P2P may only set the pending flag if the transport is not ready yet; the other types
        /// delete any file already at FilePath and run the HTTP loop on a pool thread.
        /// </summary>
        private void DownLoad()
        {
            if (Transmittype == ShareContentTransmitType.P2P)
                AsyncStartP2P();
            else
            {
                DeleteExistFile();
                ThreadPool.QueueUserWorkItem(DownloadFileInThread);
                if (Transmittype == ShareContentTransmitType.Relay)
                    ClientLogger.WriteGeneral(string.Format("--Relay传送开始,下载{0} 从 {1}--", FileName, RemotePeer.Sid));
            }
        }

        /// <summary>
        /// Failures to delete are ignored, so a locked or read-only file does not stop the download
        /// from being attempted.
        /// </summary>
        private void DeleteExistFile()
        {
               if (File.Exists(FilePath))
               {
                   try
                   {
                       File.Delete(FilePath);
                   }
                   catch { }
               }
        }

        /// <summary>
        /// HTTP block download: each outer pass asks for one byte range, writes it into the
        /// TransportingFile, and updates progress and rate; cancellation is noticed only at the
        /// checkpoints that test IsCancel.
        /// </summary>
        private void DownloadFileInThread(object context)
        {
            try
            {
                Start = true;
                long startPosition = 0;
                long lastEndPosition = 0;
                int tryTimes = 0;
                int totalTime = 0;
                int tryInterval;

                DateTime StartTransPortTime = DateTime.Now;

                int preHttpStatusCode = 200;
                DateTime preBlockDateTime = DateTime.Now;
                string LightLog = string.Empty;

                var myownSip = new Peer(CurrentDialog.Participants[0].Contact.Uri.Sid);
                string shareContentUrl = (string.IsNullOrEmpty(DownLoadUrl) || DownLoadUrl.LastIndexOf('?') <= 0) ? DownLoadUrl + "?" : DownLoadUrl + "&";

                using (TransportingFile transportingFile = new TransportingFile(FilePath, FileSize, FileName, LastTimeCompleteSize, First100MMd5, myownSip))
                {
                    // With FileSize 0 or 1 the condition is false at once, so no request is made
                    // and the share is reported complete.
                    while (lastEndPosition < (FileSize - 1))
                    {
                        // WaitOne blocks while WaitEvent is unsignalled; the Set right after puts
                        // it back into the signalled state, so later blocks pass unless something
                        // resets it again.
                        WaitEvent.WaitOne();
                        WaitEvent.Set();
                        if (IsCancel)
                            return;
                        CalculatePosition(ref startPosition, ref lastEndPosition);
                        tryTimes = 0;
                        // Retry count and pause restart at 500 for every block, while totalTime
                        // only resets after a block succeeds.
                        _tryInterval = 500;
                        bool resumed = false;
                        HttpWebResponse response;
                        #region 发送请求
                        while (true)
                        {
                            HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(shareContentUrl + Environment.TickCount, Owner, false, true);
                            request.ReadWriteTimeout = 100000;
                            // Positions must fit in an int; Convert.ToInt32 throws
                            // OverflowException otherwise, and the outer catch reports that as a
                            // failure.
                            request.AddRange(Convert.ToInt32(startPosition), Convert.ToInt32(lastEndPosition));
                            request.Headers.Add("Pragma", SessionId);

                            response = null;
                            try
                                {
                                    response = request.GetResponse() as HttpWebResponse;
                                    preHttpStatusCode = (int)response.StatusCode;
                                    preBlockDateTime = DateTime.Now;
                                }
                                catch (WebException we)
                                {
                                    #region 捕获下载请求的相应异常
                                    HttpWebResponse webErrorResponse = we.Response as HttpWebResponse;
                                    // With no HTTP response attached, 520 is used so the error
                                    // takes the retry branch.
                                    int wsr = webErrorResponse == null ? 520 : (int)webErrorResponse.StatusCode;
                                    if (webErrorResponse != null)
                                        webErrorResponse.Close();
                                    if (wsr > 299)
                                    {
                                        switch (wsr)
                                        {
                                            // 401 and 404 end the download at once with a cancel,
                                            // and log extra context only for these two codes.
                                            case (int)HttpStatusCode.Unauthorized:
                                            case (int)HttpStatusCode.NotFound:
                                                CancelShareContent();
                                                if (wsr == (int)HttpStatusCode.Unauthorized)
                                                    LightLog = string.Format("filesize:{0}", FileSize);
                                                else if (wsr == (int)HttpStatusCode.NotFound)
                                                    LightLog = string.Format("filesize:{0},start:{1},preHttpStatusCode{2},preBlockDateTime:{3}", FileSize, startPosition, preHttpStatusCode,preBlockDateTime.ToString("hh:mm ss"));

                                                ClientLogger.WriteGeneral("DownLoad Failed failed.." + LightLog, "Downlad " + DownLoadUrl + " TO:" + FilePath + " Failed " + we.ToString());
                                                LightLog = string.Empty;
                                                return;
                                            case (int)HttpStatusCode.RequestedRangeNotSatisfiable:
                                            case (int)HttpStatusCode.InternalServerError:
                                            default:
                                                {
                                                    tryTimes++;
                                                    if (totalTime <= (Owner.Configuration.SystemSetting.FileShareSetting.RelayMaxTryTime*1000))
                                                    {
                                                        // The pause is multiplied and stored back, so pauses
                                                        // grow as 500, 1000, 3000, 12000. With
                                                        // RelayMaxTryTime 10, totalTime goes 500, 1500,
                                                        // 4500, 16500, and the fifth failure exceeds 10000
                                                        // and gives up.
                                                        tryInterval = (_tryInterval*tryTimes);
                                                        _tryInterval =  tryInterval;

                                                        totalTime += tryInterval;
                                                        System.Threading.Thread.Sleep(tryInterval);

                                                        preHttpStatusCode = wsr;
                                                        preBlockDateTime = DateTime.Now;
                                                        continue;
                                                    }
                                                    ClientLogger.WriteGeneral("Downlad " + FilePath + " Failed" + we.ToString() + ",重试次数:" + tryTimes.ToString());
                                                    // Giving up tells the sender, removes the partial
                                                    // file and raises failure instead of cancel.
                                                    AsyncSendCancelInfo();
                                                    DeleteExistFile();
                                                    RaiseShareContentFailed("");
                                                    return;
                                                }
                                        }
                                    }
                                    #endregion
                                }
                                #region 断点下载逻辑
                                    // On the first block of a resumed transfer the response is not
                                    // read. Both positions jump to LastTimeCompleteSize and the
                                    // outer loop requests again from there.
                                    if ((LastTimeCompleteSize !=0)&&(startPosition == 0))
                                    {
                                        startPosition = lastEndPosition = LastTimeCompleteSize;
                                        resumed = true;
                                        break;
                                    }
                                using (Stream myStream = response.GetResponseStream())
                                {
                                    if (IsCancel)
                                        return;
                                    // The buffer holds one whole block, and reads always fill it
                                    // from offset 0. Each chunk is written at the current file
                                    // position before that position advances.
                                    byte[] dateCache = new byte[lastEndPosition - startPosition + 1];
                                    int readBytes;
                                    long tmpPos = startPosition;

                                    try
                                    {
                                        while (startPosition <= lastEndPosition)
                                        {
                                            readBytes = myStream.Read(dateCache, 0, dateCache.Length);
                                            // An early end of stream is turned into a WebException
                                            // so it uses the same retry path as a failed read.
                                            if (readBytes <= 0)
                                                throw new WebException("Response stream ended before the requested range was complete.");

                                            transportingFile.WriteToFile(startPosition, dateCache, readBytes);
                                            startPosition += readBytes;
                                        }
                                    }
                                    catch (WebException webex)
                                    {
                                        // A failed read rewinds to the block start and re-requests
                                        // the same range. The fourth failure rethrows to the outer
                                        // catch, and HTTP error retries of the same block count
                                        // toward this limit.
                                        tryTimes++;
                                        startPosition = tmpPos;
                                        //添加对3次的容忍
                                        if (tryTimes > 3)
                                        {
                                            ClientLogger.WriteGeneral("重试了3次,StreamRead都出现了WebExption");
                                            throw webex;
                                        }
                                        
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        ClientLogger.WriteGeneral("StreamRead 出现未知异常");
                                        throw ex;
                                    }
                                }


                                // Progress is the block end over the size; for example end 999 of
                                // a 2000-byte file reports 0.4995.
                                RaiseShareContentProgress(new ShareContentProcessEventArgs((float)lastEndPosition / FileSize));
                                #endregion
                                break;
                            }
                        #endregion
                        // The resume jump skips rate and percent updates because no data was read
                        // in that pass.
                        if (resumed)
                            continue;
                        tryTimes = 0;
                        totalTime = 0;
                        DateTime endTime = DateTime.Now;
                        TimeSpan span = endTime.Subtract(StartTransPortTime);
                        float time = (float)span.TotalMilliseconds / 1000;
                        if (time != 0)
                        {
                            // Rate counts only bytes received since the resume point over the
                            // seconds since the thread began; for example end 1999, resume 1000
                            // and 2 s give 499.5 bytes per second.
                            if (lastEndPosition >= LastTimeCompleteSize)
                                Rate = ((float)lastEndPosition - (float)LastTimeCompleteSize) / time;
                            else
                                Rate = ((float)lastEndPosition) / time;
                        }
                        FinishPercent = ((float)lastEndPosition) / FileSize;

                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
                // Complete is set before the event, so a cancel raised from a handler no longer
                // acts.
                Complete = true;
                RaiseShareContentComplete();
            }
            catch (Exception ex)
            {
                // Exceptions caused by closing a cancelled share end the thread silently instead
                // of reporting failure.
                if (IsCancel)
                    return;
                ClientLogger.WriteException("Downlad " + FilePath + " Failed ", ex);
                RaiseShareContentFailed("");
            }
        }

        /// <summary>
        /// 计算下一次应该读取的开始和结束位置
        /// </summary>
        private void CalculatePosition(ref long start, ref long end)
        {
            // Start follows the previous end and moves past it unless it is 0 or the resume point.
            // With EveryBlockSize 500 and resume 1000 the ranges are 0-499, then 1000-1499, then
            // 1500-1999.
            start = end;
            if (start != 0 && start != LastTimeCompleteSize) start++;
            // IsOnce asks for everything left in one range instead of fixed-size blocks.
            if (IsOnce)
            {
                end = Convert.ToInt32(FileSize - 1);
                return;
            }
            if (start + EveryBlockSize >= FileSize)
                end = Convert.ToInt32(FileSize) - 1;
            else
                end = start + EveryBlockSize - 1;
        }

        /// <summary>
        /// The base cancel always runs, but the rest acts at most once and never after completion
        /// or failure. The download thread then stops at its next IsCancel check.
        /// </summary>
        public override void CancelShareContent()
        {
            base.CancelShareContent();

            lock (this)
            {
                if (!IsCancel && !Complete && !IsFailed)
                {
                    IsCancel = true;
                    RaiseShareContentCancel();
                    if ((Transmittype == ShareContentTransmitType.Relay) || (Transmittype == ShareContentTransmitType.P2P))
                    {
                        // No cancel INFO is sent when the dialog was closed by BYE.
                        if (!CurrentDialog.CloseByBye)
                        {
                            AsyncSendCancelInfo();
                        }
                    }
                    Close();
                }
            }
        }
        /// <summary>
        /// Errors while recording the completed size for TransportingFile.Id are swallowed. The
        /// finally block makes sure the base handler still raises its notification.
        /// </summary>
        protected override void OnBlockTransported(BlockTranEventArgs e)
        {
            try
            {
                try
                {
                    Owner.TransportManager.UpdateCompletedSize(TransportingFile.Id, e.Current);
                }
                catch { }
            }
            finally
            {
                base.OnBlockTransported(e);
            }
        }

        /// <summary>
        /// If the background search has not built P2pTransport yet, only the pending flag is set.
        /// AsyncFindP2PSession then calls this method again once the transport exists.
        /// </summary>
        internal override void AsyncStartP2P()
        {
            lock (this)
            {
                if (P2pTransport == null)
                {
                    _p2pStartPending = true;
                    return;
                }
            }
            // The target file is created here, not in the constructor, so it uses the positions
            // and hash known when the transfer actually starts.
            TransportingFile = new TransportingFile(FilePath, FileSize, FileName, LastTimeCompleteSize, First100MMd5,
                RemotePeer);
            P2pTransport.TargetFile = TransportingFile;
            P2pTransport.Start();
            Start = true;
            ClientLogger.WriteGeneral(string.Format("--P2P传送开始,下载{0} 从 {1}--", FileName, RemotePeer.Sid));
        }

        /// <summary>
        /// After a P2P failure the transport is dropped and a timer gives the sender time to switch
        /// this share to Relay.
        /// </summary>
        protected override void OnTransportFailed()
        {
            CloseP2PTransport();
            Imps.Client.Utils.ClientLogger.WriteGeneral("P2P下载文件失败,等待发送方转Relay " + this.FileName);
            GlobalTimer.Register(WaitP2pToRelayEventHandler,1200);
        }

        /// <summary>
        /// The handler unregisters itself, so it runs once. The share is cancelled if its type is
        /// still not Relay when the timer fires.
        /// </summary>
        private void WaitP2pToRelayEventHandler(object sender, EventArgs e)
        {
            try
            {
                GlobalTimer.Unregister(WaitP2pToRelayEventHandler);
                if (this.Transmittype != ShareContentTransmitType.Relay)
                {
                    CancelShareContent();
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("", ex.ToString());
            }
        }



        /// <summary>
        /// Stops the transport if one exists and clears the field in every case, so a repeated call
        /// only reassigns null.
        /// </summary>
        internal void CloseP2PTransport()
        {
            if (P2pTransport != null)
            {
                P2pTransport.Stop();
            }
            P2pTransport = null;
        }
    }
}
