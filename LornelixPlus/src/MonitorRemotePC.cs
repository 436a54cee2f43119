using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace LornelixPlus
{
	/// <summary>
	/// 监视远程PC是否开机
	/// </summary>
	public class MonitorRemotePC
	{
        /// <summary>
        /// 通过ping指定的IP或计算机名检测远程PC是否开机
        /// </summary>
        /// <param name="RemoteIP">IP或计算机名</param>
        /// <returns>Ping的结果</returns>
        [STAThread]
        public static bool PingResult(string RemoteIP)
        {
            bool pr=false;
            // Host text is appended to a cmd.exe command line, so any shell metacharacter rejects
            // it outright and reports the machine as off.
            if (RemoteIP != null && RemoteIP.IndexOfAny("&|<>^\"%()\r\n".ToCharArray()) != -1)
            {
                return pr;
            }
            System.Diagnostics.Process pingP = new Process(); // 创建一个Process实例用来运行特定的应用程序或命令，这里运行CMD命令行
            pingP.StartInfo.FileName = "cmd.exe"; // 指定启动进程是调用的应用程序和命令行
            pingP.StartInfo.UseShellExecute = false; //指定不使用系统外壳程序启动进程　UseShellExecute　指示是否启用操作系统外壳程序来启动进程。
            pingP.StartInfo.RedirectStandardInput = true; // 重定向标准输入流
            pingP.StartInfo.RedirectStandardOutput = true; // 重定向标准输出流
            pingP.StartInfo.RedirectStandardError = true; // 重定向标准错误输出
            pingP.StartInfo.CreateNoWindow = true; // 指定不显示程序窗口
            pingP.Start();//　Ping是windows自带的命令行命令程序，通常大家只是在DOS窗口中运行，现在你可以试着在C#应用程序中运行一下。
     
            // "-n 1" sends one echo request, so one lost reply counts as off.
            pingP.StandardInput.WriteLine("ping -n 1 " + RemoteIP); // 运行ping命令 后面的ip可以是动态的，也可以是固定的，也可以是电脑名。
			// Without "exit" the shell never ends and ReadToEnd below would block forever.
			pingP.StandardInput.WriteLine("exit");

            string strRst = pingP.StandardOutput.ReadToEnd();
            
            // Only the text "(100% loss)" counts as off, so any other output, including an error
            // message, reports the machine as on.
            if (strRst.IndexOf("(100% loss)") != -1)
            {
                pr = false;
            }
            else
            {
                pr = true;
            }
            pingP.Close();

            return pr;
        }
	}
}
