using System.Collections.Generic;
using System.Net;

namespace Imps.Client.Core.P2P.ICE
{
    /// <summary>
    /// 一端的全部候选端点: 内网端点 (本机各地址) 和 STUN 得到的外网端点 (可能为空)。
    /// </summary>
    public class AllEndPoints
    {
        private List<IPEndPoint> innerEndPoints = new List<IPEndPoint>();
        private IPEndPoint outerEndPoint;

        public List<IPEndPoint> InnerEndPoints
        {
            get { return innerEndPoints; }
            set { innerEndPoints = value; }
        }

        public IPEndPoint OuterEndPoint
        {
            get { return outerEndPoint; }
            set { outerEndPoint = value; }
        }
    }
}
