// Stand-in for the IP-lookup page www.ip138.com/ip2city.asp that MonitorIP.GetIPAddr and
// ControlPC.GetIPAddr read: it answers with the caller's own address in brackets.
using System.Text;

namespace Stubs.Web
{
	public class IpLookup : IHandler
	{
		public bool Serves(string host)
		{
			return host == "www.ip138.com" || host == "ip138.com";
		}

		public Response Handle(Request req)
		{
			if (req.Path != "/ip2city.asp") return null;
			return Response.Text("<html><head><title>IP</title></head><body style=\"margin:0px\"><center>您的IP地址是：[" + req.RemoteAddress + "] 来自：本机</center></body></html>", Encoding.UTF8);
		}
	}
}
