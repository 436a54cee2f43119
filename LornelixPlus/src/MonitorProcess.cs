using System.Diagnostics;

namespace LornelixPlus
{
	/// <summary>
	/// 监控进程情况
	/// </summary>
	public class MonitorProcess
	{
		/// <summary>
		/// 获取程序进程属性
		/// </summary>
		public string GetProcessDetails()
		{
			string s="";
			Process[] processlist = Process.GetProcesses();
			foreach(Process process in processlist)
			{
				// Each entry begins with "\n\r" and ends with ';'; processes without a window give
				// an empty title.
				s=s+"\n\r"+process.ProcessName+"|"+process.MainWindowTitle+";";
			}
			return s;
		}
	}
}
