/*
 * Sends a local file to the other side of a conversation, or to the user's own account, using one
 * of three transmit modes: P2P, relay or block upload over HTTP. SendFile queues AsyncSendFile,
 * which waits for an inviting dialog to settle and then either goes straight to block mode or
 * sends an "O" SIP request carrying local capabilities and endpoints. The peer's 200 reply is
 * parsed into options that SendFileAfterGetOptions uses to pick P2P, relay or block. Relay and
 * block both run SendFileInThread, which posts the file in byte ranges and takes the follow-up
 * upload URL and the download URL from the first reply. The peer is told about the file through
 * AsyncSendFileInfo, and a failed P2P attempt falls back to relay when the peer supports it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Net;
using Imps.Client.Base;
using System.Xml;
using Imps.Utils;
using System.Drawing;
using Imps.Client.Core.P2P;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Core.P2P.FileTransportor;
using Imps.Client.Core.History;
using Imps.Client.Utils;
using Imps.Base.Sipc;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class UploadShareContent : ShareContent
    {
        #region Field
        /// <summary>
        /// Starts unsignaled. SendFileInThread blocks on it after announcing the first relay block;
        /// ResumeRelayUpload lets the upload continue, and Close sets it so a blocked upload thread
        /// wakes up. Being auto-reset, each Set releases one wait.
        /// </summary>
        AutoResetEvent relayAcceptEvent = new AutoResetEvent(false);
        /// <summary>
        /// Target URL for every block after the first, read from the "upload" attribute of the
        /// first block's response. It stays null until then, and CancelShareContentInThread skips
        /// the server-side cancel while it is null.
        /// </summary>
        string _uploadUri;
        bool _directToMobile;
        /// <summary>
        /// Exists only while AsyncSendFile waits on an inviting dialog; dialog_StatusChange signals
        /// it, closes it and clears it.
        /// </summary>
        AutoResetEvent waitInviteEvent;
        /// <summary>
        /// When true, the receiver query string is the owner's own Sid, the announcement goes as a
        /// push message to the owner's own URI, and history is saved as a message to oneself when
        /// there is no dialog.
        /// </summary>
        bool _sendToSelf;
        #endregion Field

        /// <summary>
        /// Subscribes to the dialog's status changes so that a send waiting on an inviting dialog
        /// can be released. The Closed handler removes the subscription; removing with a new
        /// delegate works because delegate equality compares target and method.
        /// </summary>
        public UploadShareContent(string filePath,Dialog dialog,bool directToMobile)
            : base(filePath,dialog.Owner)
        {
            InitShareContent(filePath, directToMobile);
            this.CurrentDialog = dialog;

            dialog.StatusChange += new EventHandler<DialogStatusChangeEventArgs>(dialog_StatusChange);
            this.Closed += delegate(object sender, EventArgs e)
            {
                dialog.StatusChange -= new EventHandler<DialogStatusChangeEventArgs>(dialog_StatusChange);
            };

        }
        /// <summary>
        /// No dialog events are subscribed here. To and AsyncSendFile read CurrentDialog without a
        /// null check, while GetReceiverQueryString and SaveShareContentHistory allow it to be
        /// null.
        /// </summary>
        public UploadShareContent(string filePath, User owner, bool directToMobile)
            : base(filePath, owner)
        {
            InitShareContent(filePath, directToMobile);
        }

        #region Property
        /// <summary>
        /// Takes the name and size from disk at construction, so FileSize is fixed for the whole
        /// transfer. Every HTTP request and the transmit element carry SessionId.
        /// </summary>
        void InitShareContent(string filePath,bool directToMobile)
        {
            this.FileName = Path.GetFileName(filePath);
            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
            this.FileSize = fi.Length;
            this.DirectToMobile = directToMobile;
            // Guid.ToString() contains four hyphens; removing them leaves 32 hex digits after the
            // fixed prefix.
            this.SessionId = "xz4BBcV" + Guid.NewGuid().ToString().Replace("-", "");
            Image image = ImageHelper.IsImageFile(FilePath);
            // A preview is attached only when ImageHelper recognises the file as an image; the
            // Base64 string later goes into the preview-image element of the announcement.
            if (image != null)
            {
                this.PreviewImageBase64String = ImageHelper.Image2Base64(image, 40);
            }
        }
        public bool DirectToMobile
        {
            get { return _directToMobile; }
            set { _directToMobile = value; }
        }
        public string UploadUri
        {
            get { return _uploadUri; }
            internal set { _uploadUri = value; }
        }
        public string To
        {
            // Reads from CurrentDialog, so it needs a dialog.
            get { return CurrentDialog.To; }
        }

        public bool SendToSelf
        {
            get
            {
                return _sendToSelf;
            }
            set
            {
                _sendToSelf = value;
            }
        }
        #endregion Property

        /// <summary>
        /// Any status other than Inviting releases the waiter. AsyncSendFile then checks Status
        /// again to decide what to do. The event is set before it is closed so the waiting thread
        /// wakes, and the field is cleared so a later status change does not touch a closed handle.
        /// </summary>
        void dialog_StatusChange(object sender, DialogStatusChangeEventArgs e)
        {
            if (e.NewStatus != DialogStatus.Inviting && waitInviteEvent != null)
            {
                this.waitInviteEvent.Set();
                this.waitInviteEvent.Close();
                this.waitInviteEvent = null;
            }
        }
        public void SendFile()
        {
            // Returns at once; negotiation and upload run on thread-pool threads.
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncSendFile));
        }
        void AsyncSendFile(object context)
        {
            // While the dialog is still inviting, waits up to 180 * 1000 ms, which is three
            // minutes. On timeout the method returns without raising any failed or cancel event.
            if (CurrentDialog.Status == DialogStatus.Inviting)
            {
                waitInviteEvent = new AutoResetEvent(false);
                if (!waitInviteEvent.WaitOne(180 * 1000, true))
                {
                    return;
                }
            }
            // Multi-party conversations and direct-to-mobile sends skip option negotiation and
            // always use block upload.
            if (DirectToMobile || CurrentDialog.IsMulitiConversation)
            {
                SendFileBlockMode();
                return;
            }
            // The one-to-one case uses the first participant. Options are negotiated only with an
            // Invited dialog; any other status falls back to block mode.
            Contact contact = CurrentDialog.Participants[0].Contact;
            if (CurrentDialog.Status == DialogStatus.Invited)
            {
                AsyncSendOptions(contact);
            }
            else
            {
                SendFileBlockMode();
            }
        }
        void AsyncSendOptions(Contact contact)
        {
            // Uses the dialog's call id with its next CSeq, so the request belongs to the existing
            // dialog.
            int newCSeq = CurrentDialog.NextCSeq;
            SipRequest req = CurrentDialog.InnerCreateSipRequest("O", CurrentDialog.CallId, newCSeq);
            req.Message.Headers.Add(new SipcSupportedHeader("ShareContent"));
            req.Message.AddHeader(new SipcToHeader(contact.Uri.Raw));
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(asyncSendOptions_req_FinalResponseReceived);
            // Both a response timeout and a send failure fall back to block mode, so a peer that
            // never answers still gets the file through block upload.
            req.WaitResponseTimeout += delegate(object sender, EventArgs e)
            {
                SendFileBlockMode();
            };
            req.SendMessageFailed += delegate(object sender, FailedEventArgs e)
            {
                SendFileBlockMode();
            };
            StringWriter sw = new StringWriter();
            // The body is a share-content element holding the transfer id, a caps element and a
            // client element. P2pFinder is created lazily inside this writer callback, so endpoint
            // discovery runs while the body is built. RemotePeer and MyEndPoints are stored for
            // the later P2P attempt.
            XmlHelper.CreateXmlWriterForSipMessage(sw, null,
                delegate(XmlWriter writer, object context)
                {
                    writer.WriteAttributeString("id", this.Id);
                    if (P2pFinder == null)
                    {
                        P2pFinder = new Imps.Client.Core.P2P.ICE.P2PSessionFinder(contact.Uri.Sid, true);
                    }
                    RemotePeer = P2pFinder.RemotePeer;
                    MyEndPoints = P2pFinder.GetLocalEndpoints();

                    writer.WriteStartElement("caps");
                    writer.WriteAttributeString("modes", ConversationManager.GetShareContentOptionString());
                    // The relay limit is sent divided by 1024; for example, a MaxRelaySize of
                    // 10485760 is written as 10240.
                    writer.WriteAttributeString("max-size", (Owner.Configuration.SystemSetting.FileShareSetting.MaxRelaySize / 1024).ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("client");
                    // Each inner endpoint is followed by ";", so two endpoints A and B become
                    // "A;B;". With no endpoints, both outer-ip and inner-ip are empty, and
                    // SendFileAfterGetOptions later skips P2P because MyEndPoints is null.
                    StringBuilder sbInnerEndPoints = new StringBuilder();
                    if (MyEndPoints != null)
                    {
                        foreach (System.Net.IPEndPoint ep in MyEndPoints.InnerEndPoints)
                        {
                            sbInnerEndPoints.Append(CurrentDialog.EndPointToString(ep) + ";");
                        }
                    }
                    writer.WriteAttributeString("outer-ip", MyEndPoints == null ? "" : CurrentDialog.EndPointToString(MyEndPoints.OuterEndPoint));
                    writer.WriteAttributeString("inner-ip", sbInnerEndPoints.ToString());
                    // The port attribute is always written empty.
                    writer.WriteAttributeString("port", "");
                    writer.WriteEndElement();
                }, "share-content");

            req.Message.Body = sw.ToString();
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            CurrentDialog.Owner.SendSipMessage(req);
        }

        /// <summary>
        /// A 420 reply means the peer does not support share content, and the transfer is cancelled.
        /// Any status other than 200 and 420 reaches the final else and starts block mode.
        /// </summary>
        void asyncSendOptions_req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            if (e.Response.Message.StatusCode == 420)
            {
                this.CancelShareContent();
                BizOperation.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Conversation.MsgNotSupportShareContent));
            }
            else if (e.Response.Message.StatusCode == 200)
            {

                // A body that cannot be parsed ends the transfer as failed with an empty reason.
                ShareContent.OtherSideOption option = CurrentDialog.ParserEndPoints(e.Response.Message.Body);
                if (option == null)
                {
                    RaiseShareContentFailed("");
                    return;
                }
                // Stamps the parsed options with this transfer's id.
                option.Id = this.Id;
                if (option.MaxSize != null)
                {
                    // The peer's MaxSize is compared directly with FileSize. A larger file cancels
                    // the transfer and shows the limit formatted by StringHelper.GetFileSize.
                    if (FileSize > option.MaxSize.Value)
                    {
                        CancelShareContent();
                        ((User)Owner).FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Format(StringTable.Conversation.MsgSendFileLimit, StringHelper.GetFileSize(option.MaxSize.Value))), BizOperation);
                        return;
                    }
                }
                // Must be stored before SendFileAfterGetOptions, because every decision there and
                // in the P2P path reads these options.
                OtherSideSharedContentOption = option;
                SendFileAfterGetOptions();
            }
            else
            {
                SendFileBlockMode();
            }
        }

        /// <summary>
        /// Picks the transmit mode in a fixed order. Nothing happens if the transfer is closed or
        /// cancelled. A peer without block support cancels the transfer. P2P is tried first when it
        /// is allowed. Otherwise one of the RelayAndBlock bits is required, and relay is preferred
        /// over block. P2P failure paths clear SupportP2PV2 and call this again, so the second pass
        /// cannot pick P2P and the recursion ends.
        /// </summary>
        void SendFileAfterGetOptions()
        {
            if (IsClosed || IsCancel)
            {
                return;
            }
            if (!OtherSideSharedContentOption.SupportBlock)
            {
                CancelShareContent();
                CurrentDialog.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Conversation.MsgNotSupportShareContent), BizOperation);
                return;
            }

            ShareContentType shareContentType = Configuration.FixedClientSetting.ShareContentType;
            // P2P needs three things: discovered local endpoints, SupportP2PV2 from the peer, and
            // the P2P bit in the local ShareContentType.
            if (MyEndPoints != null && OtherSideSharedContentOption.SupportP2PV2 && (shareContentType & ShareContentType.P2P) != 0)
            {
                SendP2PAfterGetOptions();
                return;
            }
            if ((shareContentType & ShareContentType.RelayAndBlock) == 0)
            {
                RaiseShareContentFailed("");
                return;
            }

            if (OtherSideSharedContentOption.SupportRelay)
            {
                SendFileRelayMode();
            }
            else if (OtherSideSharedContentOption.SupportBlock)
            {
                SendFileBlockMode();
            }
            else
            {
                RaiseShareContentFailed("");
            }

        }
        void SendP2PAfterGetOptions()
        {
            try
            {
                // True only when the P2PSupportIPV6 bit is set in the fixed client setting.
                bool supportIpV6 = ShareContentType.P2PSupportIPV6 == (Configuration.FixedClientSetting.ShareContentType & ShareContentType.P2PSupportIPV6);
                // Without an existing TCP socket, UDP-style punching is run against the peer's
                // options. With a socket and IPv6 enabled, the socket is wrapped as the result.
                // With a socket and IPv6 disabled, PunchingResult keeps whatever value it already
                // had.
                if (this.TcpP2PSocket == null)
                {
                    PunchingResult = P2pFinder.SendPunchingRequests(OtherSideSharedContentOption);
                }
                else
                {
                    if (supportIpV6)
                    {
                        PunchingResult = new TcpConnectingResult(P2pFinder.LocalPeer, P2pFinder.RemotePeer, TcpP2PSocket);
                    }
                }
                // Punching can take a while, so cancellation is checked again before any state
                // changes.
                if (IsClosed || IsCancel)
                {
                    return;
                }
                if (PunchingResult.Succeed)
                {
                    // On success, switches to P2P mode, computes the MD5 that the announcement
                    // carries, creates the sender and announces the transfer. The peer's response
                    // to the announcement later leads to AsyncStartP2P.
                    this.Transmittype = ShareContentTransmitType.P2P;
                    GernerateFileInfo();
                    P2pTransport = AbstractFileTransportor.CreateSender(PunchingResult, TransportingFile);
                    if (P2pTransport != null)
                    {
                        AsyncSendFileInfo();
                    }
                    else
                    {
                        // No sender could be built, so P2P is disabled and mode selection is
                        // rerun, which ends in relay or block.
                        OtherSideSharedContentOption.SupportP2PV2 = false;
                        SendFileAfterGetOptions();
                    }
                }
                else
                {
                    OtherSideSharedContentOption.SupportP2PV2 = false;
                    SendFileAfterGetOptions();
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
                OtherSideSharedContentOption.SupportP2PV2 = false;
                SendFileAfterGetOptions();
            }
        }

        void SendFileBlockMode()
        {
            // Block mode has its own size cap. A file over MaxShareContentSize is cancelled, and
            // the limit is shown formatted by StringHelper.GetFileSize.
            if (this.FileSize > Owner.Configuration.SystemSetting.FileShareSetting.MaxShareContentSize)
            {
                CancelShareContent();
                Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Format(StringTable.Conversation.MsgSendFileLimit, StringHelper.GetFileSize(Owner.Configuration.SystemSetting.FileShareSetting.MaxShareContentSize))), BizOperation);
                return;
            }

            this.Transmittype = ShareContentTransmitType.Block;
            // Block mode does not call GernerateFileInfo, and AsyncSendFileInfo writes md5 only
            // for P2P and relay.
            ThreadPool.QueueUserWorkItem(new WaitCallback(SendFileInThread));
        }

        void SendFileRelayMode()
        {
            // Registers a keep-alive with the conversation manager for the length of the relay
            // upload.
            Owner.ConversationManager.RegisterKeepAlive();

            this.Transmittype = ShareContentTransmitType.Relay;
            // The MD5 computed here is sent in the relay announcement after the first block has
            // been uploaded.
            GernerateFileInfo();
            ThreadPool.QueueUserWorkItem(new WaitCallback(SendFileInThread));
            ClientLogger.WriteGeneral("--Relay传送开始,上传 " + this.FileName + " 给 " + this.To + "--");

        }

        void GernerateFileInfo()
        {
            try
            {
                // Builds the TransportingFile only once, keyed on First100MMd5 being empty, so a
                // relay fallback after P2P reuses the existing file object. Errors are logged and
                // swallowed, which leaves TransportingFile unchanged.
                if (String.IsNullOrEmpty(First100MMd5))
                {
                    TransportingFile = new TransportingFile(this.FilePath);
                    this.First100MMd5 = TransportingFile.First100MMd5;
                }
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
            }
        }

        /// <summary>
        /// Uploads the file as byte ranges whose end positions are inclusive. Each block runs from
        /// lastPosition to currentPosition = lastPosition + length - 1, and the next block starts
        /// one byte later. For example, with EveryBlockSize 1000 and a 2500-byte file, the ranges
        /// are 0-999, 1000-1999 and 2000-2499, and the loop then stops because 2499 is not below
        /// 2499. An empty or one-byte file never enters the loop and is marked complete without any
        /// request.
        /// </summary>
        public void SendFileInThread(object context)
        {
            FileStream fileStream = null;
            try
            {
                FileInfo uploadFileInfo = new FileInfo(this.FilePath);
                int tryCount = 0;   //重试的次数,默认为0
                int tryTimeInterval = 0;  //重试的时间间隔，单位毫秒
                DateTime fileStartTime = DateTime.Now;   //记录文件开始传送时间，用于计算文件传送速度

                int preHttpStatusCode = 200;   //记录前次的http返回宰的状态码
                DateTime preBlockDateTime = DateTime.Now;  //记录前次Block发送的时间
                string remark = string.Empty;   //当文件传送失败后,作为日志的备注项
                using (fileStream = uploadFileInfo.OpenRead())  //打开源文件的输入流
                {
                    int lastPosition = 0;           //记录本地文件流的最后读取位置
                    int currentPosition = 0;        //记录本次需要读取的文件流的截至位置
                    while (currentPosition < fileStream.Length - 1)   //循环上传源文件的内容，知道所有内容都上传过去
                    {
                        // Waits until WaitEvent is signaled and then signals it again, so the gate
                        // stays open for the next block. If the event is reset elsewhere, the loop
                        // holds here before reading the next block.
                        WaitEvent.WaitOne();
                        WaitEvent.Set();

                        lastPosition = currentPosition;

                        bool firstSendBlock = (lastPosition == 0);
                        string url;
                        if (firstSendBlock)       //当lastPosition为0时，表明是第一次上传，需要上传头信息
                        {

                            // Only the first request goes to a URL from settings, the relay or
                            // block upload URI depending on mode. FileSize is the full length and
                            // To holds the URL-encoded receiver Sids; it is omitted when the
                            // receiver string is empty.
                            url = this.Transmittype == ShareContentTransmitType.Relay ? Owner.Configuration.SystemSetting.FileShareSetting.RelayUploadUri : Owner.Configuration.SystemSetting.FileShareSetting.BlockUploadUri;
                            url += "?FileSize=" + fileStream.Length;
                            string receiverQueryString = GetReceiverQueryString();
                            if (!string.IsNullOrEmpty(receiverQueryString))
                            {
                                url += string.Format("&To={0}", HttpWebRequestHelper.UrlEncode(receiverQueryString));
                            }
                        }
                        else                       //第一次上传以后的请求的URL都放置在第一次http请求的返回结果里
                        {
                            url = UploadUri;
                        }

                        // With no usable URL the transfer is cancelled rather than failed, so
                        // listeners get a cancel event.
                        if (string.IsNullOrEmpty(url))
                        {
                            CancelShareContent();
                            ClientLogger.WriteGeneral("Upload Faile:", "url地址为空");
                            return;
                        }

                        // Moves the start past the previous block's inclusive end. The start is
                        // not moved when it equals LastTimeCompleteSize after a relay resume,
                        // because that offset is itself the next byte to send.
                        if (lastPosition != 0 && lastPosition != LastTimeCompleteSize)
                        {
                            lastPosition++;
                        }
                        byte[] buffer;
                        // IsOnce sends the whole file in one block. Otherwise the last block is
                        // shortened to the bytes that remain, for example 2500 - 2000 = 500.
                        if (IsOnce)
                        {
                            buffer = new byte[fileStream.Length];
                        }
                        else if (lastPosition + EveryBlockSize >= FileSize)
                        {
                            buffer = new byte[FileSize - lastPosition];
                        }
                        else
                        {
                            buffer = new byte[EveryBlockSize];
                        }
                        
                        currentPosition = lastPosition + buffer.Length - 1;
                        // After a resume, seeks directly to LastTimeCompleteSize. Otherwise the
                        // stream is already positioned right after the previous block.
                        if (LastTimeCompleteSize != 0 && lastPosition != 0 && lastPosition == LastTimeCompleteSize)
                        {
                            fileStream.Position = LastTimeCompleteSize;
                            fileStream.Read(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            fileStream.Read(buffer, 0, buffer.Length);
                        }

                        // The retry interval restarts at 500 ms for each block. tryCount and
                        // tryTimeInterval are reset only after a block succeeds.
                        _tryInterval = 500;
                        HttpWebResponse webResponse;
                        while (true)
                        {
                            // Every attempt, including retries, builds a fresh request around the
                            // same buffer.
                            HttpWebRequest webRequest = ConnectionFactory.CreateHttpWebRequest(url, Owner, true, true);
                            using (MemoryStream stream = new MemoryStream())
                            {
                                BinaryWriter writer = new BinaryWriter(stream);
                                string boundary = "-----xz4BBcV-5C1C9B2B-95AC-4752-AF91-10B280A68D3B---";
                                // The body is one multipart part named UploadFile that carries the
                                // original file name, followed by the raw block bytes and a
                                // boundary line.
                                writer.Write(Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=UploadFile;filename=\"" + uploadFileInfo.Name + "\"\r\n\r\n"));
                                writer.Write(buffer);
                                writer.Write(Encoding.UTF8.GetBytes("\r\n"));
                                writer.Write(Encoding.UTF8.GetBytes("--" + boundary + "\r\n"));
                                webRequest.ContentLength = stream.Length;
                                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

                                webRequest.AddRange(lastPosition, currentPosition);
                                webRequest.Headers.Add("Pragma", SessionId);
                                try
                                {
                                    using (Stream postStream = webRequest.GetRequestStream())
                                    {
                                        stream.WriteTo(postStream);

                                    }
                                }
                                catch (WebException ex)  //捕获发生在传数据的时候发生的异常
                                {
                                    // Write failures are retried. Each wait is the previous wait
                                    // times tryCount: 500, 1000, 3000, 12000 ms, adding up to 500,
                                    // 1500, 4500, 16500. The budget is checked before sleeping, so
                                    // with a RelayMaxTryTime of 10 the fifth failure, seen after
                                    // 16500 ms of total wait, ends the upload.
                                    tryCount++;
                                    if (tryTimeInterval > Owner.Configuration.SystemSetting.FileShareSetting.RelayMaxTryTime * 1000)
                                    {
                                        ClientLogger.WriteGeneral("Upload " + FilePath + " Failed,Try Count:" + tryCount.ToString() + "\r\n", ex.ToString(), 10);
                                        RaiseShareContentFailed("");
                                        return;
                                    }
                                    else
                                    {
                                        int thisInterval = _tryInterval * tryCount;
                                        _tryInterval = thisInterval;
                                        tryTimeInterval += thisInterval;
                                        System.Threading.Thread.Sleep(thisInterval);
                                        continue;
                                    }
                                }
                                stream.Close();
                            }
                            webResponse = null;
                            try
                            {
                                webResponse = (HttpWebResponse)webRequest.GetResponse();
                                // Records a successful attempt for the 404 diagnostic remark.
                                preHttpStatusCode = (int)HttpStatusCode.OK;
                                preBlockDateTime = DateTime.Now;
                                break;
                            }
                            catch (WebException ex)
                            {
                                int httpStatusCode = 200;
                                HttpWebResponse httpRes = ex.Response as HttpWebResponse;
                                // A WebException without an HTTP response, such as a connection
                                // failure, is treated as status 520.
                                httpStatusCode = httpRes == null ? 520 : (int)httpRes.StatusCode;
                                if (httpStatusCode > 299)
                                {
                                    // Status 520 and every error status except 400, 401, 404 and
                                    // 415 are retried, using the same growing delay and shared
                                    // time budget as write failures.
                                    if (httpStatusCode == 520 || (httpStatusCode != 400 && httpStatusCode != 401 && httpStatusCode != 404 && httpStatusCode != 415))
                                    {
                                        tryCount++;
                                        if (tryTimeInterval > Owner.Configuration.SystemSetting.FileShareSetting.RelayMaxTryTime * 1000)
                                        {
                                            ClientLogger.WriteGeneral("Upload " + FilePath + " Failed,Try Count:" + tryCount.ToString() + "\r\n", ex.ToString());
                                            RaiseShareContentFailed("");
                                            return;
                                        }

                                        int thisInterval = _tryInterval * tryCount;
                                        _tryInterval = thisInterval;
                                        tryTimeInterval += thisInterval;
                                        System.Threading.Thread.Sleep(thisInterval);
                                        preHttpStatusCode = httpStatusCode;
                                        preBlockDateTime = DateTime.Now;
                                        continue;
                                    }
                                    else
                                    {
                                        // The four non-retryable statuses fail at once. For 401
                                        // the log remark adds the file size; for 404 it adds the
                                        // size, the block start, and the status and time of the
                                        // previous attempt.
                                        if (httpStatusCode == 401)
                                        {
                                            remark = string.Format("filesize:{0}", this.FileSize);
                                        }
                                        else if (httpStatusCode == 404)
                                        {
                                            remark = string.Format("filesize:{0},start:{1},preHttpStatusCode{2},preBlockDateTime:{3}", this.FileSize, lastPosition, preHttpStatusCode, preBlockDateTime.ToString("hh:mm ss"));
                                        }
                                        ClientLogger.WriteGeneral("Upload " + FilePath + " Failed.." + remark, ex.ToString());
                                        remark = string.Empty;
                                        RaiseShareContentFailed("");
                                        return;
                                    }
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }

                        using (StreamReader receiveStreamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                        {
                            // The transfer may have been cancelled while this thread was blocked
                            // in the request, so it stops before using the reply.
                            if (IsCancel) //可能在上次的阻塞传送过程中已经关闭了此次文件传送，所以要经过此判断
                            {
                                return;
                            }
                            if (firstSendBlock)
                            {
                                // The first reply is XML. The root's first child carries an
                                // optional "upload" URL for later blocks and the "download" URL
                                // that announcements send to the receiver. The history entry is
                                // saved once, right here.
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(receiveStreamReader.ReadToEnd());
                                XmlAttribute uploadUriAttribute = doc.DocumentElement.ChildNodes[0].Attributes["upload"];
                                if (uploadUriAttribute != null)
                                {
                                    UploadUri = uploadUriAttribute.Value;
                                }
                                DownLoadUrl = doc.DocumentElement.ChildNodes[0].Attributes["download"].Value;
                                SaveShareContentHistory();
                            }
                        }
                        #region 根据中继服务器情况发送
                        tryCount = 0;
                        tryTimeInterval = 0;
                        // In relay mode, the peer is told about the file as soon as the first
                        // block is stored, and the thread then blocks until ResumeRelayUpload or
                        // Close. A nonzero LastTimeCompleteSize moves both positions to that
                        // offset, so the next block starts there.
                        if (firstSendBlock && this.Transmittype == ShareContentTransmitType.Relay)
                        {
                            AsyncSendFileInfo();
                            relayAcceptEvent.WaitOne();
                            if (LastTimeCompleteSize != 0)
                            {
                                lastPosition = currentPosition = Convert.ToInt32(LastTimeCompleteSize);
                            }
                        }
                        #endregion

                        // Catches a cancel that arrived while waiting for the relay accept.
                        if (IsCancel)
                        {
                            return;
                        }

                        // Block mode announces the file only after its last block. Relay mode has
                        // already announced it after the first block.
                        if ((currentPosition >= fileStream.Length - 1) && this.Transmittype == ShareContentTransmitType.Block)  //仅当文件以阻塞上传方式上传完成
                        {
                            AsyncSendFileInfo(); //发送请求向对方发送阻塞传送的通知
                        }

                        Start = true;
                        DateTime now = DateTime.Now;
                        // The rate is in bytes per second since the upload started, net of any
                        // resumed offset. For example, reaching position 1000000 after 2 s with no
                        // resume gives 500000.
                        TimeSpan ts = now.Subtract(fileStartTime);
                        float seconds = (float)ts.TotalMilliseconds / 1000;
                        if (seconds != 0f)
                        {
                            if (currentPosition >= LastTimeCompleteSize)
                            {
                                this.Rate = ((float)currentPosition - (float)LastTimeCompleteSize) / seconds;
                            }
                            else
                            {
                                this.Rate = (float)currentPosition / seconds;
                            }
                        }

                        // The fraction uses the inclusive end index, so the last block of a
                        // 2500-byte file reports 2499 / 2500.
                        FinishPercent = (float)currentPosition / (float)FileSize;
                        RaiseShareContentProgress(new ShareContentProcessEventArgs((float)currentPosition / (float)FileSize));
                        if (webResponse != null)
                        {
                            webResponse.Close();
                        }
                  
                    }
                }
                // Reached only after the loop finishes. Every early exit above returns without
                // setting Complete.
                this.Complete = true;
                RaiseShareContentComplete();
            }
            catch (Exception ex)
            {
                // Failures are reported only when the transfer was not cancelled. For an
                // IOException the message asks the user to check whether the file is in use.
                if (!IsCancel)
                {
                    ClientLogger.WriteGeneral("Upload " + FilePath + " Failed", ex.ToString());
                    RaiseShareContentFailed(ex is IOException ? "请检测此文件是否正在被使用！" : "");
                }
            }
            finally
            {

                if (fileStream != null)
                {
                    fileStream.Close();
                }


            }

        }
        /// <summary>
        /// Returns the Sids the upload is addressed to. Sending to oneself gives the owner's Sid. A
        /// single participant gives that Sid. A multi-party conversation gives all Sids joined by
        /// ";", such as "A;B;C". With no dialog or participants, or with several participants
        /// outside a multi-party conversation, it returns an empty string and no To parameter is
        /// added.
        /// </summary>
        string GetReceiverQueryString()
        {
            string r = string.Empty;
            if (SendToSelf)
            {
                r = Owner.Sid.ToString();
            }
            else
            {
                if (CurrentDialog == null || CurrentDialog.Participants == null)
                {
                    return r;
                }
                if (CurrentDialog.Participants.Count == 1)
                {
                    r = CurrentDialog.Participants[0].Contact.Uri.Sid.ToString();
                }
                else if (CurrentDialog.IsMulitiConversation)
                {
                    for (int i = 0; i < CurrentDialog.Participants.Count; i++)
                    {
                        r += CurrentDialog.Participants[i].Contact.Uri.Sid.ToString();
                        if (i < CurrentDialog.Participants.Count - 1)
                        {
                            r += ";";
                        }
                    }
                }
            }
            return r;
        }
        void SaveShareContentHistory()
        {
            // Nothing is saved unless message saving is on in the user's conversation settings.
            if (!Owner.Configuration.UserSetting.ConversationSetting.SaveMessages)
            {
                return;
            }
            if (CurrentDialog != null)
            {
                // A dialog transfer is stored as an ImFile message from the owner, stamped with
                // server time.
                new ShareContentMessage(CurrentDialog, string.Format(StringTable.Conversation.MsgSendShareContent, FileName),
                    Owner.Nickname, Owner.Uri.ToString(), false)
                {
                    MessageType = MessageType.ImFile,
                    Time = User.ServerTime,
                }.SaveMessage();
            }
            else if(SendToSelf)
            {
                DateTime now = User.ServerTime;
                string messageId = null;
                IHistoryManager historyManager = Owner.HistoryManager;
                Player from = new Player(Owner.Uri.Raw, Owner.Nickname, PlayerType.User);
                List<Player> receivers = new List<Player>();
                receivers.Add(new Player(Owner.Uri.Raw, Owner.Nickname, PlayerType.Contact));
                IMessage message = new InstantMessage(messageId, from, string.Format("您给自己发送了文件:《{0}》", FileName), receivers.ToArray());
                message.Type = MessageType.ImFile;
                message.Time = now;
                historyManager.SaveMessage(message);
            }
        }

        public override void Close()
        {
            try
            {
                // Wakes any upload thread blocked after the first relay block before the handle is
                // closed. Exceptions, such as ObjectDisposedException on a second Close, are
                // swallowed so base.Close always runs.
                if (this.relayAcceptEvent != null)
                {
                    this.relayAcceptEvent.Set();
                    this.relayAcceptEvent.Close();
                }
            }
            catch (Exception)
            {
            }

            base.Close();
        }

        /// <summary>
        /// 定义方法，公用发送分享文件的信息，包含正在发起P2P/Relay以及发送文件完成后发送的通知
        /// </summary>
        internal void AsyncSendFileInfo()
        {
            if (IsClosed || IsCancel)
            {
                return;
            }

            // && binds tighter than ||. Sends to oneself, and one-to-one dialogs that are
            // direct-to-mobile or not Invited, get a standalone push message. Multi-party
            // conversations and Invited one-to-one dialogs get an "IN" request inside the dialog.
            if (SendToSelf || !CurrentDialog.IsMulitiConversation && (DirectToMobile || CurrentDialog.Status != DialogStatus.Invited))
            {
                AsyncSendWapPushMessage();
            }
            else
            {
                // Uses the dialog's call id and next CSeq so the peer matches it to the current
                // conversation.
                SipRequest req = CurrentDialog.InnerCreateSipRequest("IN", CurrentDialog.CallId, CurrentDialog.NextCSeq);
                req.Message.AddHeader(new SipcToHeader(To));
                StringWriter sw = new StringWriter();
                XmlHelper.CreateXmlWriterForSipMessage(sw,
                                                                        null,
                                                                        delegate(XmlWriter writer, object context)
                                                                        {
                                                                            writer.WriteAttributeString("type", "share-content");
                                                                            writer.WriteAttributeString("method", "request");

                                                                            // The transmit type is the lower-cased enum name and
                                                                            // goes with SessionId, which the receiver needs to
                                                                            // match the uploaded blocks.
                                                                            writer.WriteStartElement("transmit");
                                                                            writer.WriteAttributeString("type", Transmittype.ToString().ToLower());
                                                                            writer.WriteAttributeString("session-id", SessionId);
                                                                            writer.WriteEndElement();

                                                                            writer.WriteStartElement("file");
                                                                            writer.WriteAttributeString("name", FileName);
                                                                            writer.WriteAttributeString("size", FileSize.ToString());
                                                                            writer.WriteAttributeString("url", DownLoadUrl);
                                                                            // md5 and id are written only for P2P and relay, the
                                                                            // modes that computed First100MMd5. p2ptorelay marks
                                                                            // a relay that replaced a failed P2P attempt.
                                                                            if (this.Transmittype == ShareContentTransmitType.P2P || this.Transmittype == ShareContentTransmitType.Relay)
                                                                            {
                                                                                writer.WriteAttributeString("md5", First100MMd5);
                                                                                writer.WriteAttributeString("id", Id);
                                                                            }
                                                                            if (Transmittype == ShareContentTransmitType.Relay && P2pFailedToRelay)
                                                                            {
                                                                                writer.WriteAttributeString("p2ptorelay", "1");
                                                                            }
                                                                            writer.WriteEndElement();

                                                                            if (PreviewImageBase64String != null)
                                                                            {
                                                                                writer.WriteElementString("preview-image", PreviewImageBase64String);
                                                                            }
                                                                        },
                                                                "action");

                // The final response is ignored; errors and timeouts are left to ErrorHelper.
                req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
                {
                };
                req.Message.Body = sw.ToString();
                ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                Owner.SendSipMessage(req);
            }
        }

        public override void CancelShareContent()
        {
            // The guard runs under lock(this), so concurrent callers do the cancel work only once.
            // A transfer that is already cancelled, complete or failed ignores the call.
            base.CancelShareContent();
            lock (this)
            {
                if (!IsCancel && !Complete && !IsFailed)
                {
                    IsCancel = true;

                    // The server-side cancel runs on a thread-pool thread so this call does not
                    // block on HTTP.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CancelShareContentInThread));
                    RaiseShareContentCancel();
                    // The peer is told of the cancel only while the dialog is Invited and was not
                    // closed by a BYE.
                    if (CurrentDialog != null && CurrentDialog.Status == DialogStatus.Invited && !CurrentDialog.CloseByBye)
                    {
                        AsyncSendCancelInfo();
                    }
                    Close();
                }
            }

        }
        void CancelShareContentInThread(object context)
        {
            try
            {
                // Before the first block returns an upload URL there is nothing to cancel on the
                // server.
                if (this.UploadUri == null)
                {
                    return;
                }
                // Appends cancel=1 with the right separator: "path?id=1" becomes
                // "path?id=1&cancel=1", and "path" becomes "path?cancel=1".
                string url = this.UploadUri + (this.UploadUri.IndexOf("?") > -1 ? "&cancel=1" : "?cancel=1");
                HttpWebRequest webRequest = ConnectionFactory.CreateHttpWebRequest(url, Owner, false, true);
                webRequest.Headers.Add("Pragma", SessionId);
                HttpWebResponse webResponse = null;
                // HttpWebRequest.GetResponse throws WebException for error statuses, so those
                // reach the catch rather than the status check.
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    LogHelper.LogFatalError(string.Format("{0} StatusCode:{1}", url, webResponse.StatusCode));
                }
                webResponse.Close();

            }
            catch (Exception ex)
            {
                ClientLogger.WriteException("Cancel File Upload Exception", ex);
            }
        }

        public void ResumeRelayUpload()
        {
            // Releases the upload thread that waits after the first relay block.
            this.relayAcceptEvent.Set();
        }

        internal override void AsyncStartP2P()
        {
            if (this.P2pTransport != null)
            {
                try
                {
                    // Sets both the completed size and the stream position to
                    // LastTimeCompleteSize, so the P2P sender resumes from that offset.
                    P2pTransport.TargetFile.CompletedSize = LastTimeCompleteSize;
                    P2pTransport.TargetFile.InnerFileStream.Position = LastTimeCompleteSize;
                    P2pTransport.Start();
                    // P2P never goes through the HTTP upload path, so history is saved here when
                    // the sender starts.
                    SaveShareContentHistory();
                    ClientLogger.WriteGeneral("--P2P传送开始,上传 " + this.FileName + " 给 " + this.To + "--");
                }
                catch (IOException)
                {
                    this.RaiseShareContentFailed("请检测此文件是否正在被使用！");
                }
                catch (Exception)
                {
                    RaiseShareContentFailed("");
                }
            }
            else
            {
                // Without a sender, the transfer goes straight to the relay fallback.
                ConvertP2pToRelay();
            }
        }
        protected override void OnTransportFailed()
        {
            if (P2pTransport != null)
            {
                // Stops and drops the failed sender before falling back, so later code cannot
                // reuse it.
                P2pTransport.Stop();
            }
            P2pTransport = null;
            ConvertP2pToRelay();
        }

        void ConvertP2pToRelay()
        {
            // Relay fallback needs SupportRelayV2 in the peer's options, which must already be
            // set. Otherwise the base class handles the failure.
            if (OtherSideSharedContentOption.SupportRelayV2)
            {
                this.Transmittype = ShareContentTransmitType.Relay;
                // Makes the relay announcement carry p2ptorelay="1".
                P2pFailedToRelay = true;

                SendFileRelayMode();
                ClientLogger.WriteGeneral("P2P失败  尝试用Relay方式重新发送文件！" + FileName);
            }
            else
            {
                base.OnTransportFailed();
            }
        }

        public void AsyncSendWapPushMessage()
        {
            // A standalone "M" request with a new call id and CSeq 1, outside any dialog. It goes
            // to the owner's own URI for sends to oneself, and otherwise to the dialog's To.
            SipRequest req = Owner.CreateSipRequest("M", Owner.SipConnection.NextCallId(), 1);
            req.Message.AddHeader(new SipcToHeader(SendToSelf ? Owner.Uri.Raw : To));
            req.Message.AddHeader(new SipcEventHeader("ShareContent"));
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipMessage(sw,
                                                                    null,
                                                                    delegate(XmlWriter writer, object context)
                                                                    {
                                                                        writer.WriteAttributeString("type", "share-content");

                                                                        // Carries only the file name, size and download URL,
                                                                        // so it is sent after an upload has produced
                                                                        // DownLoadUrl.
                                                                        writer.WriteStartElement("file");
                                                                        writer.WriteAttributeString("name", FileName);
                                                                        writer.WriteAttributeString("size", FileSize.ToString());
                                                                        writer.WriteAttributeString("url", DownLoadUrl);
                                                                        writer.WriteEndElement();
                                                                    },
                                                            "action");
            req.Message.Body = sw.ToString();
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(req_FinalResponseReceived);
            req.SendMessageFailed += new EventHandler<FailedEventArgs>(req_SendMessageFailed);
            req.WaitResponseTimeout += new EventHandler(req_WaitResponseTimeout);
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            // Only logs; a timeout does not affect the transfer state.
            ClientLogger.WriteGeneral("发送WapPush超时！");
        }

        void req_SendMessageFailed(object sender, FailedEventArgs e)
        {
            ClientLogger.WriteGeneral("发送WapPush失败！",e.Explain);
        }

        void req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            // Only logs. Statuses above 300 count as failures, so 300 itself is not logged.
            if (e.Response.Message.StatusCode > 300)
            {
                ClientLogger.WriteGeneral(string.Format("发送WapPush失败！Error Code:{0}", e.Response.Message.StatusCode));
            }
        }
    }
}
