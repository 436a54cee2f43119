using System;
using System.Diagnostics;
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
	}
}
