/*
 * Represents a remote peer identified by a numeric sid, with a transport mode, TCP candidates and
 * a list of endpoints it can be reached at, guarded by a lock. Equality and hashing use the sid,
 * the mode and only the first usable endpoint. Two peers that differ only in later endpoints or in
 * their TCP candidates therefore compare equal.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;

namespace Imps.Client.Core.P2P.ICE
{
    public class Peer
    {
        private readonly long sid;
        public long Sid
        {
            get { return sid; }
        }
        public string PeerToken
        {
            get
            {
                // Computed on each read from the sid's eight BitConverter bytes, so every Peer
                // with the same sid yields the same token.
                return CryptoHelper.GetMD5(BitConverter.GetBytes(sid));
            }
        }

        public override bool Equals(object obj)
        {
            //尝试进行引用相等的比较。
            if (Object.ReferenceEquals(this, obj))
                return true;
            //直接使用运算符 is 进行类型检查
            if (obj is Peer)
            {
                Peer peer = (Peer)obj;
                if (sid != peer.sid
                    || Mode != peer.Mode
                    || !Object.Equals(FirstEndPoint, peer.FirstEndPoint)
                    )
                    return false;
            }
            else
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            IPEndPoint first = FirstEndPoint;
            // XORs the same three parts that Equals compares, so equal peers get equal hashes; a
            // null first endpoint contributes 0. Mode and the endpoint list can change after
            // construction, so a Peer stored as a dictionary key or in a hash set should not be
            // changed while it is stored.
            return sid.GetHashCode() ^ (first == null ? 0 : first.GetHashCode()) ^ Mode.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("Sid:{0}, Mode:{1}, First endpoint:{2}", sid, Mode,
                FirstEndPoint == null ? "Null" : FirstEndPoint.ToString());
        }

        /// <summary>
        /// Defaults to P2PV2; PeerDetector marks peers built from multicast announcements as P2PV3.
        /// </summary>
        private TransportMode mode = TransportMode.P2PV2;
        public TransportMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }


        private readonly List<IPEndPoint> candidateTcpEndPoints = new List<IPEndPoint>();

        public List<IPEndPoint> CandidateTcpEndPoints
        {
            get { return candidateTcpEndPoints; }
        }


        /// <summary>
        /// 维护一个可用EndPoint的列表。
        /// </summary>
        private readonly List<IPEndPoint> usableEndPoints = new List<IPEndPoint>();

        public IPEndPoint FirstEndPoint
        {
            get
            {
                if (usableEndPoints.Count == 0)
                    return null;
                lock (usableEndPoints)
                {
                    return usableEndPoints[0];
                }
            }
        }

        /// <summary>
        /// Duplicates, judged by IPEndPoint equality of address and port, are ignored. The first
        /// endpoint ever added therefore stays at index 0 and keeps defining FirstEndPoint.
        /// </summary>
        public void AddUsableEndPoint(IPEndPoint iep)
        {
            lock (usableEndPoints)
            {
                if (!usableEndPoints.Contains(iep))
                    usableEndPoints.Add(iep);
            }
        }


        public Peer(long sid)
        {
            this.sid = sid;
        }
    }
}
