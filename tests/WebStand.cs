using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
	// Tests that set process-wide things (WebRequest.DefaultWebProxy, the files under the home
	// folder that the parts name) run one at a time in this collection.
	[CollectionDefinition("Shared statics")]
	public class SharedStatics { }

	// Starts the web stand-in (stubs/Web) on a free port and makes it the proxy of WebRequest
	// until disposed; the code's fixed URLs then reach it.
	public class WebStand : IDisposable
	{
		public readonly int Port;
		readonly Process proc;
		readonly IWebProxy oldProxy;

		public WebStand()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			ProcessStartInfo psi = new ProcessStartInfo("mono", "WebStub.exe " + Port);
			psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			proc = Process.Start(psi);
			string line = proc.StandardOutput.ReadLine();
			if (line != "listening " + Port)
				throw new InvalidOperationException("web stand-in did not start: " + line);
			oldProxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = oldProxy;
			try { proc.StandardInput.Close(); } catch (IOException) { }
			if (!proc.WaitForExit(5000)) proc.Kill();
			proc.Dispose();
		}
	}
}
