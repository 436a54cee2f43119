/*
 * Keeps a TCP listening socket and a PeerDetector running for the local user. It uses the
 * detector's events to track contacts found nearby and to hand accepted sockets to pending share
 * content. Start creates the socket and the detector, and Stop tears them down. In between,
 * OnPeerFound fills nearPeers, which IsInSameLan reads with a 90-second freshness limit.
 * AddShareContent parks a ShareContent under a Guid token, and OnPeerAccepted gives it the
 * accepted socket whose token matches. Both maps are guarded by locking on the map itself.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Collections.Generic;
using NCindy.Util.Logging;
using Imps.Client.Core.P2P.ICE;
namespace Imps.Client.Core.P2P.BlockingTransportor
{
    public class Listener
    {
        private const int DefaultBacklog = 10;

        private Socket tcpListener;

        private PeerDetector detector;

        private readonly long localSid;

        private readonly User localUser;

        private static readonly ILogger log = LogFactory.CreateLogger(MethodBase.GetCurrentMethod().ReflectedType);

        /// <summary>
        /// Holds the latest detection per remote Sid. The stored PeerFoundTime is what IsInSameLan
        /// uses to expire entries.
        /// </summary>
        private readonly Dictionary<long, PeerFoundEventArgs> nearPeers = new Dictionary<long, PeerFoundEventArgs>();
        /// <summary>
        /// Holds ShareContent waiting for an incoming connection, keyed by the token that
        /// PeerAcceptedEventArgs carries.
        /// </summary>
        private readonly Dictionary<Guid, ShareContent> openingShareContent=new Dictionary<Guid,ShareContent>();
        public Listener(User user)
        {
            localUser = user;
            localSid = localUser.Sid;

        } 
        /// <summary>
        /// Returns the Peer recorded by detection, not the argument, when remote.Sid was found
        /// within the last 90000 ms (90 s); otherwise it returns null. A stale entry is deleted on
        /// lookup. For example, a peer found 100 s ago is removed and null is returned, so later
        /// calls also miss until detection reports it again.
        /// </summary>
        public Peer IsInSameLan(Peer remote)
        {
            lock (nearPeers)
            {
                if (nearPeers.ContainsKey(remote.Sid))
                {
                    PeerFoundEventArgs e = nearPeers[remote.Sid];

                    TimeSpan ts=DateTime.Now - e.PeerFoundTime;
                    if (ts.TotalMilliseconds > 90000)
                    {
                        nearPeers.Remove(remote.Sid);
                        return null;
                    }
                    else
                    {
                        return e.RemotePeer;
                    }
                }
                
            }
            return null;
        }      
        public void Start()
        {
            try
            {
                // If already started, a second call does nothing until Stop sets tcpListener back
                // to null.
                if (tcpListener != null)
                {
                    return;
                }

                //%% Fix bug of windows 2000 SP4 can't supported socket.reuseAddress Option. %%
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 &&
                    Environment.OSVersion.Version.Minor == 0)
                {
                    return;
                }
                tcpListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Port 0 lets the OS pick a free port on every interface. The detector is handed
                // this socket itself.
                tcpListener.Bind(new IPEndPoint(IPAddress.Any, 0));
                tcpListener.Listen(DefaultBacklog);

                detector = new PeerDetector(tcpListener, localSid);
                detector.PeerFound += OnPeerFound;
                detector.PeerAccepted += OnPeerAccepted;

                detector.Register();
            }
            catch
            {

            }
        }
        /// <summary>
        /// The unlocked check skips the lock for ids already present, and the check inside the lock
        /// decides. A duplicate id keeps the first ShareContent.
        /// </summary>
        public void AddShareContent(Guid id, ShareContent sc)
        {
            if (!openingShareContent.ContainsKey(id))
            {
                lock (openingShareContent)
                {
                    if (!openingShareContent.ContainsKey(id))
                    {
                        openingShareContent.Add(id, sc);
                    }
                }
            }
        }
        public void RemoveShareContent(Guid id)
        {
            if (openingShareContent.ContainsKey(id))
            {
                lock (openingShareContent)
                {
                    if (openingShareContent.ContainsKey(id))
                    {
                        openingShareContent.Remove(id);
                    }
                }
            }
        }
        private void OnPeerAccepted(object sender, PeerAcceptedEventArgs e)
        {
            try
            {
                Guid id = e.Token;
                // Tokens with no pending ShareContent are ignored. A matched entry is consumed
                // once, so a later accept with the same token finds nothing.
                if (openingShareContent.ContainsKey(id))
                {
                    ShareContent sc = openingShareContent[id];
                    sc.TcpP2PSocket = e.TranSocket;
                    RemoveShareContent(id);
                }
            }
            catch
            {
            }
        }
        private void OnPeerFound(object sender, PeerFoundEventArgs e)
        {
            lock (nearPeers)
            {
                // Only contacts with EnableSendFile are recorded. Reassigning the entry stores the
                // new PeerFoundTime, which restarts the 90-second window in IsInSameLan.
                Contact c = localUser.ContactList.FindContactBySid((int)e.RemotePeer.Sid);
                if (c != null)
                {
                    if (c.EnableSendFile)
                    {
                        if (log.IsInfoEnabled)
                        {
                            log.Info("Peer found, Peer info [" + e.RemotePeer + "]");
                        }
                        nearPeers[e.RemotePeer.Sid] = e;
                    }
                }  
            }
        }


        public void Stop()
        {
            try
            {
                {
                    try
                    {
                        if (detector != null)
                        {
                            detector.Unregister();
                        }
                        if (tcpListener != null)
                        {
                            tcpListener.Close();
                            // Nulling tcpListener lets a later Start build a new socket and
                            // detector.
                            tcpListener = null;
                        }
                    } //try
                    catch
                    {
                    }
                }
            }
            finally
            {
                // This runs even if unregistering or closing throws, so no near peer outlives a
                // Stop.
                if (nearPeers != null)
                {
                    nearPeers.Clear();
                }
            }//try
        }//Stop
    }//class
}//namespace
