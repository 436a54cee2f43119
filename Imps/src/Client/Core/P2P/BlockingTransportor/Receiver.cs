/*
 * Receives a file over the punched connection. The constructor connects to the remote endpoint,
 * and the thread started by TranBase.Start runs InternalTransport. DoReceive writes incoming bytes
 * into the target file until CompletedSize reaches FileSize or Stop sets stoped, reporting
 * progress about once a second. After a full receive it sends a SHUTDOWN message and waits up to 5
 * s for any reply, then raises completion. Any exception raises failure instead.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using NCindy.Util.Logging;
using NCindy.Session.AIO;
using Imps.Client.Utils;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Core.P2P.FileTransportor;

namespace Imps.Client.Core.P2P.BlockingTransportor
{
    public class Receiver : TranBase
    {
        private static readonly ILogger log = LogFactory.CreateLogger(MethodBase.GetCurrentMethod().ReflectedType);
        public int LocalPort
        {
            get
            {
                return socket.LocalEndPoint.Port;
            }
        }
        public class RecvTimeoutException : Exception
        {
            public RecvTimeoutException() { }
        }
        #region Private Fields

        /// <summary>
        /// This is the number of consecutive empty polls allowed before RecvTimeoutException. The
        /// check throws once the count exceeds 6000, so 6001 idle polls at SelectTimeout's 100 ms
        /// each is about 600 s.
        /// </summary>
        private const int MaxRecvTimeoutCount = 6000;

        private readonly IPEndPoint remoteEndPoint;

        #endregion

        #region Constructors and Destructors

        public Receiver(PunchingResult result, TransportingFile file)
            : base(file, result)
        {
            // remoteEndPoint must be assigned before Init, because Init connects to it.
            remoteEndPoint = result.Remote.FirstEndPoint;
            Init(result.Local.FirstEndPoint);
        }

        #endregion

        #region Public Methods
        public override void Init(IPEndPoint localEndPoint)
        {
            base.Init(localEndPoint);
            // A socket that CreateSocket returns already connected is used as it is.
            if (socket.Connected)
            {
                return;
            }
            socket.Connect(remoteEndPoint);
        }

        public override long TranFileSize
        {
            get
            {
                return targetFile.FileSize;
            }
        }

        #endregion

        #region Methods

        protected override void InternalTransport()
        {
            try
            {
                DoReceive();
                if (stoped)
                {
                    return;
                }
                // The message is 9 characters plus a 36-character Guid, 45 UTF-8 bytes in total,
                // sent as one buffer.
                string shutdownMsg="SHUTDOWN:"+Guid.NewGuid();
                byte[] buffer = Encoding.UTF8.GetBytes(shutdownMsg);
                socket.Send(buffer);

                try
                {
                    ManualResetEvent mre = new ManualResetEvent(false);
                    byte[] recvShutdownResult = new byte[BufferSize];
                    // The reply's content and length are not checked. The wait only gives the
                    // sender up to 5000 ms to answer, and completion is raised either way.
                    socket.BeginReceive(recvShutdownResult, 0, recvShutdownResult.Length, SocketFlags.None, ar =>
                    {
                        try
                        {
                            socket.EndReceive(ar);
                        }
                        catch
                        {
                        }
                        mre.Set();
                    }, null);
                    mre.WaitOne(5000, true);

                }
                catch 
                {

                }
                FireTransportCompleted();
            }catch(Exception ex)
            {
                FireTransportFailed(new TranFailedEventArgs(ex));
            }
            finally
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("InternalTransport thread exit.");
                }
            }
        }

        private void DoReceive()
        {
            Stopwatch sw = Stopwatch.StartNew();
            long lastTimestamp = 0;

            int recvTimeoutTimes = 0;
            byte[] buffer = new byte[BufferSize];
            // The using disposes the file's inner stream when receiving ends, whether normally or
            // by exception.
            using (FileStream fs = targetFile.InnerFileStream)
            {
                while (!stoped && targetFile.CompletedSize < targetFile.FileSize)
                {
                    if (recvTimeoutTimes > MaxRecvTimeoutCount)
                    {
                        throw new RecvTimeoutException();
                    }
                    pauseEvent.WaitOne();
                    // Each Poll waits up to SelectTimeout. A miss counts toward
                    // MaxRecvTimeoutCount, and any readable data resets the count to zero.
                    if (!socket.Poll(SelectTimeout, SelectMode.SelectRead))
                    {
                        recvTimeoutTimes++;
                        continue;
                    }
                    recvTimeoutTimes = 0;

                    int nBytes = socket.Receive(buffer,buffer.Length,SocketFlags.None);

                    // Zero bytes from a socket reported readable means the remote side closed.
                    if (nBytes <= 0)
                    {
                        throw new RemoteSocketClosedException();
                    }
                    fs.Write(buffer, 0, nBytes);
                    transportedBytes += nBytes;
                    targetFile.CompletedSize += nBytes;
                    // This keeps the stream position equal to CompletedSize, the offset of the
                    // next write.
                    targetFile.InnerFileStream.Position = targetFile.CompletedSize;
                    //每隔一秒通知传输进度
                    long now = sw.ElapsedMilliseconds;
                    if (now - lastTimestamp >= 1000)
                    {
                        FireBlockTransported(new BlockTranEventArgs(targetFile.CompletedSize, TranFileSize, sw.ElapsedMilliseconds));
                        lastTimestamp = now;
                    }

                }
                // Reports the final total even when less than a second has passed since the last
                // report.
                FireBlockTransported(new BlockTranEventArgs(targetFile.CompletedSize, TranFileSize, sw.ElapsedMilliseconds));
            }
        }

        #endregion
    }
}
