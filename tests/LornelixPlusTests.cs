using System;
using System.Diagnostics;
using System.IO;
using LornelixPlus;
using Xunit;

namespace Tests
{
	public class LornelixPlusTests
	{
		[Fact]
		public void RecipientsKeepsTheTextInBracketsOfEachEntry()
		{
			string[] rs = new myFunc().Recipients("Tom[13800000001];Ann[13800000002];");
			Assert.Equal(new[] { "13800000001", "13800000002", "" }, rs);
		}

		[Fact]
		public void RecipientsThrowsOnAnEntryWithoutBracket()
		{
			Assert.Throws<IndexOutOfRangeException>(() => new myFunc().Recipients("Tom;Ann[1];"));
		}

		[Fact]
		public void FlagsConvertBothWays()
		{
			Assert.True(myFunc.ConvertStoB("1"));
			Assert.False(myFunc.ConvertStoB("true"));
			Assert.False(myFunc.ConvertStoB(null));
			Assert.Equal("1", myFunc.ConvertBtoS(true));
			Assert.Equal("0", myFunc.ConvertBtoS(false));
		}

		[Fact]
		public void ProcessListsHoldThisProcess()
		{
			string me = Process.GetCurrentProcess().ProcessName;
			string list = ControlPC.GetProcessList();
			Assert.StartsWith("当前共" + Process.GetProcesses().Length, list);
			Assert.Contains("|" + me, list);
			Assert.Contains("\n\r" + me + "|", new MonitorProcess().GetProcessDetails());
		}

		[Fact]
		public void PingRefusesAHostWithShellMetacharacters()
		{
			Assert.False(MonitorRemotePC.PingResult("127.0.0.1 & echo (0% loss)"));
		}

		[Fact]
		public void PingOfThisMachineIsAnswered()
		{
			// The cmd.exe stand-in (stubs/cmd, copied beside the tests) goes first on the PATH.
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmd") + Path.PathSeparator + path);
			try {
				Assert.True(MonitorRemotePC.PingResult("127.0.0.1"));
			} finally {
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void LockAndExitCallsReachWindowsWithTheirFlags()
		{
			// The Windows stand-in (stubs/WinApi, through LornelixPlus.dll.config) records each call here.
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", log);
			try {
				ControlPC.LockWorkStation();
				ControlPC.LogOff();
				ControlPC.Reboot();
				ControlPC.PowerOff();
				string[] calls = File.ReadAllLines(log);
				Assert.Equal("LockWorkStation", calls[0]);
				Assert.Equal(new[] {
					"ExitWindowsEx EWX_LOGOFF|EWX_FORCE flags=0x04 reason=0",
					"ExitWindowsEx EWX_REBOOT|EWX_FORCE flags=0x06 reason=0",
					"ExitWindowsEx EWX_POWEROFF|EWX_FORCE flags=0x0c reason=0",
				}, Array.FindAll(calls, c => c.StartsWith("ExitWindowsEx")));
			} finally {
				Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", null);
				File.Delete(log);
			}
		}
	}

	[Collection("Shared statics")]
	public class LornelixPlusWebTests
	{
		[Fact]
		public void IPLookupReadsTheCallersAddressFromThePage()
		{
			// The web stand-in answers the page's URL through the proxy setting with the caller's address.
			using (new WebStand()) {
				// Three lookups in a row: each must give back its connection.
				for (int i = 0; i < 3; i++) {
					Assert.Equal("127.0.0.1", MonitorIP.GetIPAddr());
					Assert.Equal("127.0.0.1", ControlPC.GetIPAddr());
				}
			}
		}
	}
}
