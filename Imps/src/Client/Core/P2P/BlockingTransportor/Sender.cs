/*
 * Sends a file over the punched connection through the data socket tranSock. Init uses the created
 * socket directly when it is already connected; otherwise it accepts one connection on it within
 * 30 s. InternalTransport first posts an asynchronous receive for the peer's shutdown command,
 * then DoSend streams the file in BufferSize chunks until CompletedSize reaches TranFileSize or
 * Stop is called. When the command arrives, the callback answers ShutdownOK and signals
 * shutdownEvent, which InternalTransport waits on before raising completion. Any exception raises
 * failure, and tranSock is closed afterwards in every case.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using NCindy.Session.AIO;
using Imps.Client.Utils;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Core.P2P.FileTransportor;

namespace Imps.Client.Core.P2P.BlockingTransportor
{
    public class Sender : TranBase
    {
        #region Fields

        /// <summary>
        /// This is the number of consecutive unwritable polls allowed before SendTimeoutException,
        /// about 600 s at 100 ms per poll.
        /// </summary>
        private const int MaxSendTimeoutCount = 6000;

        #endregion

        #region Constructors and Destructors

        private ILogicSocket tranSock;

        #endregion

        /// <summary>
        /// The receive callback sets this once the shutdown command is read. InternalTransport
        /// waits on it with no timeout.
        /// </summary>
        private readonly AutoResetEvent shutdownEvent = new AutoResetEvent(false);
        /// <summary>
        /// Sized to one shutdown command, so a single receive reads at most that many bytes.
        /// </summary>
        private readonly byte[] recvBuffer = new byte[FileTransportorBase.ShutdownCmdLenght];
        public Sender(PunchingResult result, TransportingFile file)
            : base(file, result)
        {
            Init(result.Local.FirstEndPoint);
        }
        /// <summary>
        /// Runs on a pool thread and accepts a single connection into tranSock. The event is set in
        /// finally, so an Accept failure still releases Init. Init then returns with tranSock null,
        /// and the later BeginReceive fails into TranFailed.
        /// </summary>
        private void DoAccept(object o)
        {
            ManualResetEvent mre = (ManualResetEvent)o;
            try
            {
                socket.Listen(10);
                tranSock = socket.Accept();
            }
            catch (Exception e)
            {
                ClientLogger.WriteGeneral("Accept failed.", e.ToString());
            }
            finally
            {
                ClientLogger.WriteGeneral("DoAccept Exit.");
                mre.Set();
            }
        }
        
        public override void Init(IPEndPoint ep)
        {
            base.Init(ep);
            // A socket that is already connected needs no accept and becomes the data socket
            // itself.
            if (socket.Connected)
            {
                tranSock = socket;
                return;
            }
            ManualResetEvent mre = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(DoAccept, mre);
            // On the 30-second timeout the socket is closed and Init throws, so constructing the
            // Sender fails.
            if (!mre.WaitOne(30000, true))
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
                throw new Exception("Accept UDT connection timeout.");
            }
        }

        protected override void InternalTransport()
        {

                try
                {
                    byte[] shutdownCmdRecvBuffer = recvBuffer;
                    ILogicSocket udtSock = tranSock;
                    // Posted before DoSend so the command is caught whenever the peer sends it,
                    // during or after the send loop.
                    udtSock.BeginReceive(shutdownCmdRecvBuffer, 0, shutdownCmdRecvBuffer.Length, SocketFlags.None,
                                    recvResult =>
                                    {
                                        try
                                        {
                                            int nbytes = udtSock.EndReceive(recvResult);
                                            // Only a receive of exactly ShutdownCmdLenght bytes
                                            // counts. A shorter read neither answers nor sets
                                            // shutdownEvent.
                                            if (nbytes == FileTransportorBase.ShutdownCmdLenght)
                                            {
                                                try
                                                {
                                                    byte[] okBuffer = Encoding.UTF8.GetBytes("ShutdownOK");
                                                    udtSock.BeginSend(okBuffer, 0, okBuffer.Length,
                                                        SocketFlags.None, sendResult => { try { udtSock.EndSend(sendResult); } catch { } }, null);
                                                }
                                                catch (Exception ee)
                                                {
                                                    LogHelper.LogError(ee.ToString());
                                                }
                                                finally
                                                {
                                                    // Set in finally so that a failing ShutdownOK send
                                                    // still releases InternalTransport.
                                                    shutdownEvent.Set();
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            LogHelper.LogError(e.ToString());
                                        }
                                    }, null);

                    DoSend();

                    // After Stop, the wait is skipped and nothing is raised. Completion also
                    // requires targetFile.IsCompleted.
                    if (!stoped)
                    {
                        shutdownEvent.WaitOne();

                        if (targetFile.IsCompleted)
                        {
                            FireTransportCompleted();
                        }
                    }
                }
                catch (Exception e)
                {
                    FireTransportFailed(new TranFailedEventArgs(e));
                }
                finally
                {
                    if (tranSock != null)
                    {
                        try
                        {
                            tranSock.Close();
                        }
                        catch
                        {

                        }
                    }
                }

        }

        private void DoSend()
        {
            using (Stream inputStream = targetFile.InnerFileStream)
            {
                byte[] blockBuffer = new byte[BufferSize];
                long lastTimestamp = 0;
                int sendTimeoutTimes = 0;
                Stopwatch sw = Stopwatch.StartNew();
                while (!stoped && targetFile.CompletedSize < TranFileSize)
                {
                    pauseEvent.WaitOne();
                    if (sendTimeoutTimes > MaxSendTimeoutCount)
                    {
                        throw new SendTimeoutException();
                    }
                    // Writability is polled on tranSock, the socket the data goes to.
                    if (!tranSock.Poll(SelectTimeout, SelectMode.SelectWrite))
                    {
                        sendTimeoutTimes++;
                        continue;
                    }

                    sendTimeoutTimes = 0;
                    //読みこみ
                    int chunkSize = inputStream.Read(blockBuffer,0,blockBuffer.Length);

                    //送信
                    int nBytes = tranSock.Send(blockBuffer, chunkSize, SocketFlags.None);
                    if (nBytes <= 0)
                    {
                        throw new RemoteSocketClosedException();
                    }
                    transportedBytes += nBytes;
                    targetFile.CompletedSize += nBytes;
                    // Send may take fewer bytes than were read, so the counters advance by nBytes
                    // and the position is reset to CompletedSize, which makes the unsent tail be
                    // read again. For example, if 16384 bytes are read and 10000 are sent, the
                    // position moves back to the old offset plus 10000, and the remaining 6384
                    // bytes go out on the next pass.
                    targetFile.InnerFileStream.Position = targetFile.CompletedSize;
                    //每隔一秒通知传输进度
                    long now = sw.ElapsedMilliseconds;
                    if (now - lastTimestamp >= 1000)
                    {
                        FireBlockTransported(new BlockTranEventArgs(targetFile.CompletedSize, TranFileSize, sw.ElapsedMilliseconds));
                        lastTimestamp = now;
                    }
                }
                FireBlockTransported(new BlockTranEventArgs(targetFile.CompletedSize, TranFileSize, sw.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// DoSend throws this after too many unwritable polls, and InternalTransport turns it into
        /// TranFailed.
        /// </summary>
        public class SendTimeoutException : Exception
        {
            public SendTimeoutException()
            {
            }
        }
    }
}
