// Example host of LornelixPlus: runs each of its jobs once.
// Before running: the web stand-in on port 8990 (the proxy in App.config) and the cmd.exe stand-in
// on the PATH; see README.md.
using System;
using LornelixPlus;

namespace LornelixPlusExample
{
	class Program
	{
		static void Main(string[] args)
		{
			// Recipient list and flags
			string[] rs = new myFunc().Recipients("Tom[13800000001];Ann[13800000002];Bob[13800000003];");
			Console.WriteLine("Recipients: " + string.Join(", ", rs));
			Console.WriteLine("ConvertStoB(\"1\") = " + myFunc.ConvertStoB("1") + ", ConvertStoB(\"0\") = " + myFunc.ConvertStoB("0"));
			Console.WriteLine("ConvertBtoS(true) = " + myFunc.ConvertBtoS(true) + ", ConvertBtoS(false) = " + myFunc.ConvertBtoS(false));

			// Public IP address
			Console.WriteLine("MonitorIP.GetIPAddr() = " + MonitorIP.GetIPAddr());
			Console.WriteLine("ControlPC.GetIPAddr() = " + ControlPC.GetIPAddr());

			// Processes
			string list = ControlPC.GetProcessList();
			Console.WriteLine("GetProcessList: " + (list.Length > 120 ? list.Substring(0, 120) + "..." : list));
			string details = new MonitorProcess().GetProcessDetails();
			string[] entries = details.Split(';');
			Console.WriteLine("GetProcessDetails: " + (entries.Length - 1) + " entries, first: " + entries[0].Trim());

			// Ping
			foreach (string host in new[] { "127.0.0.1", "no-such-host.invalid", "127.0.0.1 & echo (0% loss)" })
				Console.WriteLine("PingResult(\"" + host + "\") = " + MonitorRemotePC.PingResult(host));

			// Lock, log off, reboot, power off: the calls reach the Windows stand-in, which records them
			Console.WriteLine("LockWorkStation, LogOff, Reboot, PowerOff:");
			ControlPC.LockWorkStation();
			ControlPC.LogOff();
			ControlPC.Reboot();
			ControlPC.PowerOff();
		}
	}
}
