using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Imps.Client.CommLayer
{
    /// <summary>
    /// Looks up the machine's network adapters.
    /// </summary>
    public class IMPSNetworkChange
    {
        private static readonly IMPSNetworkChange _instance = new IMPSNetworkChange();

        private IMPSNetworkChange()
        {
        }

        public static IMPSNetworkChange Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The adapter that holds the endpoint's address, or null (also for a null endpoint).
        /// </summary>
        public NetworkInterface GetAdapterByIP(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                return null;
            }
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.Equals(endPoint.Address))
                    {
                        return adapter;
                    }
                }
            }
            return null;
        }
    }
}
