using Imps.Client.Core.P2P.BlockingTransportor;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 文件传输管理器 (单例): 当前用户和局域网内TCP连接的侦听者，
    /// 打开中的文件传输在侦听者处登记，以便接过对方连入的 socket。
    /// </summary>
    public class P2PManager
    {
        private static readonly P2PManager instance = new P2PManager();

        private readonly object sync = new object();
        private User localUser;
        private Listener lanPeerListener;

        private P2PManager()
        {
        }

        public static P2PManager Instace
        {
            get { return instance; }
        }

        public User LocalUser
        {
            get { return localUser; }
            set
            {
                lock (sync)
                {
                    if (localUser != value)
                    {
                        localUser = value;
                        lanPeerListener = null;
                    }
                }
            }
        }

        public Listener LanPeerListener
        {
            get
            {
                lock (sync)
                {
                    if (lanPeerListener == null && localUser != null)
                    {
                        lanPeerListener = new Listener(localUser);
                    }
                    return lanPeerListener;
                }
            }
        }
    }
}
