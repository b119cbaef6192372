using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Communication
{
	/// <summary>
	/// Runs a stand-in exe (path relative to the repo root) with mono on a free 127.0.0.1 port and kills it on Dispose.
	/// </summary>
	public sealed class StandIn : IDisposable
	{
		private readonly Process _process;
		public int Port { get; }

		public StandIn(string exe, string args = "")
		{
			// Walks up from the test binary folder to the folder that holds GnssTool.sln.
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "GnssTool.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
			Port = FreePort();
			_process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(root, exe)}\" --port {Port} {args}")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			// Standard output is redirected and drained so the child never blocks on a full pipe.
			_process.OutputDataReceived += (s, e) => { };
			_process.BeginOutputReadLine();
			for (var i = 0; ; i++)
			{
				try { using (new TcpClient("127.0.0.1", Port)) return; }
				catch (SocketException) when (i < 100) { Thread.Sleep(100); }
			}
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			// Kill throws InvalidOperationException when the process has already exited.
			try { _process.Kill(); } catch (InvalidOperationException) { }
			_process.WaitForExit(5000);
			_process.Dispose();
		}
	}
}
