/*
 * Shared base for the blocking sender and receiver. It holds the socket built from the
 * PunchingResult, the stoped flag and the transport thread. Start runs the subclass's
 * InternalTransport on a background thread. Stop sets stoped, waits up to 1 s for that thread,
 * then closes the file and the socket.
 */
using System.Net;
using System.Threading;
using System.Net.Sockets;
using Imps.Client.Utils;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Core.P2P.FileTransportor;

namespace Imps.Client.Core.P2P.BlockingTransportor
{
    public abstract class TranBase : AbstractFileTransportor
    {
        protected ILogicSocket socket;
        protected Thread tranThread;
        protected bool stoped;
        protected const int SelectTimeout=100000;//% 100毫秒
        /// <summary>
        /// 600,000,000 µs is 600 s, the same span as 6000 polls of SelectTimeout.
        /// </summary>
        protected const int FailTimeMicroSec = 600000000;
        protected PunchingResult result;
       
        protected readonly int BufferSize = 1024;
        /// <summary>
        /// TCP results get 16 × 1024 = 16384-byte blocks, and every other result keeps 1024.
        /// </summary>
        public TranBase(TransportingFile file, PunchingResult pr)
        {
            if (pr is TcpConnectingResult)
            {
                BufferSize = 16 * 1024;
            }
            result = pr;
            targetFile = file;
        }
        public virtual long TranFileSize
        {
            get
            {
                return targetFile.FileSize;
            }
        }
        #region IFileTransportor Members

        public override void Stop()
        {
            // Set before the join so the transfer loops, which check it on each pass, can end
            // within the wait.
            stoped = true;
            try
            {
                if (tranThread != null)
                {
                    tranThread.Join(1000);
                }
                if (targetFile != null)
                {
                    targetFile.Close();
                }
            }
            catch { }
            finally
            {
                // Closed in finally even when the join or the file close throws.
                if (socket != null)
                {
                    try
                    {
                        socket.Close();
                    }
                    catch { }
                }
            }

            base.Stop();
        }

        protected abstract void InternalTransport();


        public virtual void Init(IPEndPoint ep)
        {
            state = TransportState.Init;
            socket = result.CreateSocket(ep);
            if (result is TcpConnectingResult)
            {
                ClientLogger.WriteGeneral("使用Tcp方式进行文件传输");
            }
            else
            {
                ClientLogger.WriteGeneral("使用Udp方式进行文件传输");
            }
        }

        public override void Start()
        {
            tranThread = new Thread(new ThreadStart(InternalTransport));
            // A background thread does not keep the process alive on its own.
            tranThread.IsBackground = true;
            tranThread.Start();
            base.Start();
        }

        #endregion
    }
}
