using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit.Sdk;

namespace Tests
{
	// Starts the IM service stand-in (stubs/ImServer) on a free port with the sample accounts and an
	// SMS gateway log of its own, and writes the Client.config that points the TalraTor clients at it
	// beside TalraTorHost.exe. Under the test host there is no entry assembly and the startup path is
	// the test host's own folder, so TalraTor can't start in the test process: each client is a
	// TalraTorHost process (tests/TalraTorHost), started from the test output folder.
	public class ImStand : IDisposable
	{
		public readonly int Port;
		public readonly string SmsLog = Path.GetTempFileName();
		readonly Process proc;
		readonly StringBuilder log = new StringBuilder();

		public ImStand()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			File.WriteAllText(Path.Combine(dir, "Client.config"), "<root><AppSettings>"
				+ "<add key=\"Navigator\" value=\"http://127.0.0.1:" + Port + "/nav/getsystemconfig.aspx\" />"
				+ "<add key=\"TestConnectionUrl\" value=\"http://127.0.0.1:" + Port + "/nav/tc.aspx\" />"
				+ "</AppSettings></root>");
			ManualResetEvent ready = new ManualResetEvent(false);
			proc = TalraTorClient.Start("ImServer.exe " + Port + " accounts.xml \"" + SmsLog + "\"", delegate(string line) {
				lock (log) log.AppendLine(line);
				if (line == "listening " + Port) ready.Set();
			});
			if (!ready.WaitOne(20000))
				throw new InvalidOperationException("IM stand-in did not start: " + log);
		}

		// The SMS that the gateway stand-in recorded: UTC time, sender sid, recipient number, text.
		public List<string[]> Sms()
		{
			List<string[]> list = new List<string[]>();
			foreach (string line in File.ReadAllLines(SmsLog))
				list.Add(line.Split('\t'));
			return list;
		}

		public TalraTorClient Client()
		{
			return new TalraTorClient(this);
		}

		internal string Log()
		{
			lock (log) return log.ToString();
		}

		public void Dispose()
		{
			try { proc.StandardInput.Close(); } catch (IOException) { }
			if (!proc.WaitForExit(5000)) proc.Kill();
			proc.Dispose();
			File.Delete(SmsLog);
		}
	}

	// One TalraTor client: a TalraTorHost process. Its output lines are kept; Expect waits for a line
	// (tab-separated fields) printed since the last command.
	public class TalraTorClient : IDisposable
	{
		readonly ImStand stand;
		readonly Process proc;
		readonly List<string> lines = new List<string>();
		int mark;

		internal TalraTorClient(ImStand stand)
		{
			this.stand = stand;
			proc = Start("TalraTorHost.exe", delegate(string line) {
				lock (lines) {
					lines.Add(line);
					Monitor.PulseAll(lines);
				}
			});
		}

		internal static Process Start(string args, Action<string> onLine)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			ProcessStartInfo psi = new ProcessStartInfo("mono", args);
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.StandardOutputEncoding = Encoding.UTF8;
			psi.EnvironmentVariables["LANG"] = "C.UTF-8";
			Process p = new Process();
			p.StartInfo = psi;
			p.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) onLine(e.Data); };
			p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) onLine("stderr\t" + e.Data); };
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		public void Send(string command)
		{
			lock (lines) mark = lines.Count;
			proc.StandardInput.WriteLine(command);
			proc.StandardInput.Flush();
		}

		// The first line since the last command whose fields begin with the given ones.
		public string[] Expect(params string[] fields)
		{
			return Expect(delegate(string[] f) {
				if (f.Length < fields.Length) return false;
				for (int i = 0; i < fields.Length; i++)
					if (f[i] != fields[i]) return false;
				return true;
			}, 30000);
		}

		public string[] Expect(Func<string[], bool> match, int ms)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
			lock (lines) {
				for (int i = mark; ; i++) {
					while (i >= lines.Count) {
						TimeSpan left = end - DateTime.UtcNow;
						if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
							throw new XunitException("no such line; client printed:\n" + string.Join("\n", lines.ToArray()) + "\nstand-in:\n" + stand.Log());
					}
					string[] f = lines[i].Split('\t');
					if (match(f)) return f;
				}
			}
		}

		// Repeats the command until its answer line (first field: answer) matches, for what arrives
		// some time after logon; returns the last answer.
		public string[] Poll(string command, string answer, Func<string[], bool> match)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			while (true) {
				Send(command);
				string[] f = Expect(answer);
				if (match(f) || DateTime.UtcNow > end) return f;
				Thread.Sleep(200);
			}
		}

		public void Login(string id, string password)
		{
			Send("login " + id + " " + password);
			Expect("status", "Loginning", "Logon");
		}

		// The process is ended without logging out: the stand-in sees the connection close.
		public void Dispose()
		{
			try { proc.Kill(); } catch (InvalidOperationException) { }
			proc.WaitForExit(5000);
			proc.Dispose();
		}
	}
}
