using System;
using System.Net.NetworkInformation;
using System.Text;

namespace Imps.Client.Core
{
    /// <summary>
    /// Describes the machine's network adapters for the login log.
    /// </summary>
    public class NetworkInfo
    {
        private static readonly NetworkInfo _instance = new NetworkInfo();

        private NetworkInfo()
        {
        }

        public static NetworkInfo Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// One line per adapter that is up: name, type, speed and its unicast addresses.
        /// </summary>
        public string Network
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.OperationalStatus != OperationalStatus.Up)
                        {
                            continue;
                        }
                        sb.AppendFormat("\t{0} ({1}, {2} bps):", adapter.Name, adapter.NetworkInterfaceType, adapter.Speed);
                        foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                        {
                            sb.Append(' ').Append(info.Address);
                        }
                        sb.Append("\r\n");
                    }
                }
                catch (Exception ex)
                {
                    sb.Append(ex.Message);
                }
                return sb.ToString();
            }
        }
    }
}
