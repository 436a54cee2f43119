using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.IO;

namespace LornelixPlus
{
	/// <summary>
	/// 远程控制本地计算机
	/// </summary>
	public class ControlPC
	{
		/// <summary>
		/// Pack = 1 keeps this layout a one-entry TOKEN_PRIVILEGES as the native call expects:
		/// Count, then the 8-byte LUID, then attributes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct TokPriv1Luid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}

		internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
		internal const int TOKEN_QUERY = 0x00000008;
		internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		internal const int EWX_LOGOFF = 0x00000000;
		internal const int EWX_SHUTDOWN = 0x00000001;
		internal const int EWX_REBOOT = 0x00000002;
		internal const int EWX_FORCE = 0x00000004;
		internal const int EWX_POWEROFF = 0x00000008;
		internal const int EWX_FORCEIFHUNG = 0x00000010;

		/// <summary>
		/// 立即锁定计算机
		/// </summary>
		[DllImport("User32.dll")]
		public static extern void LockWorkStation();		

		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", SetLastError = true, ExactSpelling = true)]
		internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

		[DllImport("advapi32.dll", SetLastError = true)]
		internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

		[DllImport("advapi32.dll", SetLastError = true, ExactSpelling = true)]
		internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

		[DllImport("user32.dll", SetLastError = true, ExactSpelling = true)]
		internal static extern bool ExitWindowsEx(int DoFlag, int rea);

		public static string GetIPAddr()
		{
			WebRequest connection = WebRequest.Create("http://www.ip138.com/ip2city.asp");
			WebResponse r=connection.GetResponse();
			Stream s=r.GetResponseStream();
			byte[] data=new byte[1024];
			// A single Read of at most 1024 bytes, so the brackets must fall in the first chunk
			// returned.
			int i;
			try
			{
				i=s.Read(data,0,1024);
			}
			finally
			{
				s.Close();
				r.Close();
			}
			string re=System.Text.Encoding.Default.GetString(data,0,i);
			// Assumes the page holds the address between the first '[' and ']'; without them
			// Substring throws.
			int j=re.IndexOf("[");
			int k=re.IndexOf("]");
			string ip=re.Substring(j+1,k-j-1);
			return ip;
		}

		 private static void DoExitWin(int DoFlag)
		{
			TokPriv1Luid tp ;
			IntPtr hproc = GetCurrentProcess();									// 获取进程本身句柄
			IntPtr htok= IntPtr.Zero;
			bool ok;

			// The shutdown privilege has to be enabled on this process token before ExitWindowsEx
			// will shut down or restart.
			ok=OpenProcessToken(hproc,TOKEN_ADJUST_PRIVILEGES|TOKEN_QUERY,ref htok);

			tp.Count=1;
			tp.Luid=0;
			tp.Attr=SE_PRIVILEGE_ENABLED;

			// The privilege LUID is looked up on the local machine (null host) and written
			// straight into tp.
			ok=LookupPrivilegeValue(null,SE_SHUTDOWN_NAME,ref tp.Luid);
			// Length 0 with null pointers means the previous privilege state is not returned.
			ok=AdjustTokenPrivileges(htok,false,ref tp,0,IntPtr.Zero,IntPtr.Zero);
    
			// Every return value is overwritten unchecked, so failures pass silently.
			ok=ExitWindowsEx(DoFlag,0);
		}


		/// <summary>
		/// 重启计算机
		/// </summary>
		public static void Reboot()
		{
			// EWX_FORCE ends applications without asking them to save.
			DoExitWin(EWX_REBOOT|EWX_FORCE);
		}

		/// <summary>
		/// 关闭计算机
		/// </summary>
		public static void PowerOff()
		{
			DoExitWin(EWX_POWEROFF|EWX_FORCE);
		}

		/// <summary>
		/// 注销计算机
		/// </summary>
		public static void LogOff()
		{
			DoExitWin(EWX_LOGOFF|EWX_FORCE);
		}

		/// <summary>
		/// 获取进程列表
		/// </summary>
		/// <returns>进程列表</returns>
		public static string GetProcessList()
		{
			System.Diagnostics.Process[] ProcessList;
			ProcessList=System.Diagnostics.Process.GetProcesses();
			string ProcessLists="";
			foreach (System.Diagnostics.Process ps in ProcessList)
			{
				ProcessLists=ProcessLists+"|"+ps.ProcessName;
			}
			int t;
			t=ProcessList.Length;
			// Names follow the count, each with a leading '|', e.g. count 2 gives "...:|a|b".
			ProcessLists="当前共"+t.ToString()+"个进程正在运行,具体如下:"+ProcessLists;
			return ProcessLists;
		}
		
	}
}
