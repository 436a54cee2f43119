/*
 * Declares a public class whose only member is an empty constructor; it holds no state and does
 * nothing.
 */
using System.Net.Sockets;
using Imps.Client.CommLayer.SocksSipConnection;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.CommLayer.NetworkDetect
{
    public class TcpDetect
    {
        public TcpDetect()
        {
            
        }
    }
}
