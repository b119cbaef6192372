using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Communication.Radio;
using Controllers;
using Controllers.Connections;
using Controllers.Modem;
using Controllers.Receiver;
using Controllers.Terminal;
using NetInterfaces;
using Tests.Communication;
using Xunit;

namespace Tests.Controllers
{
	/// <summary>
	/// The main view model connects ports as the main window does, on a UI thread.
	/// </summary>
	public class ConnectionTests
	{
		internal const string Receiver = "stubs/GnssStandIn/bin/Debug/net48/GnssStandIn.exe";
		internal const string Modem = "stubs/ModemStandIn/bin/Debug/net48/ModemStandIn.exe";

		/// <summary>
		/// Polls every 100 ms, up to seconds × 10 times. The final check lets a change in the last
		/// wait still count. It returns false instead of throwing, so callers assert on it.
		/// </summary>
		internal static async Task<bool> Until(Func<bool> done, int seconds = 10)
		{
			for (var i = 0; i < seconds * 10 && !done(); i++) await Task.Delay(100);
			return done();
		}

		[Fact]
		public void ConnectsReceiverOverTcpAndSavesHost()
		{
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(Receiver))
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString());
					var channel = main.CommunicationViewModel.GetChannel(port);
					var states = new List<ConnectionState>();
					// Records every state change, so the first one (Connecting) can be checked
					// once the connect is done.
					channel.PropertyChanged += (s, e) => { if (e.PropertyName == "State") states.Add(channel.State.State); };
					// The returned task ends when the session ends. It is kept and awaited with a
					// limit after the disconnect.
					var session = main.ConnectGnss(port);
					Assert.True(await Until(() => main.CurrentDevice is ReceiverViewModel));
					var rc = (ReceiverViewModel)main.CurrentDevice;
					Assert.Equal((ConnectionState.Connected, "TRIUMPH2"), (channel.State.State, channel.State.Info));
					Assert.Equal(ConnectionState.Connecting, states[0]);
					Assert.Equal(("SI7K2M4Q9X", true, 1), (rc.Id, rc.Connected, rc.Sessions.Length));

					await main.CurrentDevice.DisconnectAsync();
					Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
					Assert.Equal(ConnectionState.Disconnected, channel.State.State);
					Assert.False(rc.Connected);
					// The host is saved: the port is first among the TCP ports, and Config records
					// its number as the last TCP connection.
					Assert.Same(port, main.CommunicationViewModel.TcpPorts[0]);
					Assert.Equal(standIn.Port.ToString(), Config.Instance.LastTcpConnections[0].Port);
				});
		}

		/// <summary>
		/// A saved host takes the password typed now, and the receiver logs in with it.
		/// </summary>
		[Fact]
		public void ConnectsSavedHostWithTypedPassword()
		{
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(Receiver, "--password secret"))
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					// A saved entry for the same host with a different password. The connect below
					// must use "secret".
					main.CommunicationViewModel.TcpPorts.Insert(0, new TcpPort { Address = "127.0.0.1", Port = standIn.Port.ToString(), Password = "old" });
					var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString(), "secret", false);
					var session = main.ConnectGnss(port);
					Assert.True(await Until(() => main.CurrentDevice is ReceiverViewModel));
					await main.CurrentDevice.DisconnectAsync();
					Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
				});
		}

		/// <summary>
		/// As the terminal view sends (escape sequences on, no line end) and logs into a file that
		/// exists; closing the terminal saves its toggles and history with the sent command on top.
		/// </summary>
		[Fact]
		public void TerminalSendsLogsAndKeepsHistory()
		{
			var file = Path.GetTempFileName();
			// The log file already holds 3000 zero bytes. Comparing it with the shown text at the
			// end proves logging replaced them.
			File.WriteAllBytes(file, new byte[3000]);
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(Receiver, "--raw"))
				loop.Run(async () =>
				{
					// Set opposite to the toggles the terminal switches to below, so the saved
					// values at the end prove that closing saved the new ones.
					Config.Instance.LastTerminalCommands = new List<string> { "%%" };
					Config.Instance.TerminalIsEndline = true;
					Config.Instance.TerminalIsEscapeSeq = false;
					var main = new MainViewModel();
					var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString(), null, true);
					var session = main.ConnectTerminal(port);
					Assert.True(await Until(() => main.CurrentDevice is TerminalViewModel));
					var terminal = (TerminalViewModel)main.CurrentDevice;
					var shown = "";
					terminal.Session.PropertyChanged += (s, e) => shown += terminal.Session.Data;
					terminal.StartLogging(file);
					terminal.IsEndline = false;
					terminal.IsEscapeSeq = true;
					// A verbatim string: \n stays as two characters in history, and Regex.Unescape
					// turns it into a newline for sending.
					var command = @"print,/par/rcv/model\n";
					terminal.Send(Regex.Unescape(command));
					terminal.ClearCommand(command);
					terminal.LastCommands.Insert(0, command);
					// Waits until both the model name has shown up and the log has caught up. Byte
					// length equals char count here only because the text is ASCII.
					Assert.True(await Until(() => shown.Contains("TRIUMPH2") && new FileInfo(file).Length == shown.Length));
					terminal.StopLogging();
					Assert.Equal(shown, File.ReadAllText(file));

					main.RemoveDevice(terminal);
					Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
					Assert.True(await Until(() => main.Devices.Count == 0));
					// The sent command sits on top of the earlier history entry "%%".
					Assert.Equal(new[] { command, "%%" }, Config.Instance.LastTerminalCommands);
					Assert.Equal((false, true), (Config.Instance.TerminalIsEndline, Config.Instance.TerminalIsEscapeSeq));
				});
			File.Delete(file);
		}

		/// <summary>
		/// A refused port. (A listener that accepts and stays silent ends the same way, after the 30 s
		/// detection timeout.)
		/// </summary>
		[Fact]
		public void PortWhereNothingAnswersEndsInError()
		{
			using (var loop = new UiLoop())
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					// FreePort returns a port nothing listens on once it returns, so the connect
					// is refused.
					var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", StandIn.FreePort().ToString());
					// Awaited directly, since the session ends on its own with the error.
					await main.ConnectGnss(port);
					var state = main.CommunicationViewModel.GetChannel(port).State;
					Assert.Equal((true, ConnectionState.Disconnected, "Connection refused"), (state.Error, state.State, state.Message));
					Assert.Empty(main.Devices);
					Assert.Null(main.CurrentDevice);
				});
		}

		/// <summary>
		/// The stand-in stops and starts again on the same port: after RestoreParams' first delay the
		/// channel connects again and the same receiver view model takes the new session.
		/// </summary>
		[Fact]
		public void RestoresLostReceiver()
		{
			// Not in a using, because it is disposed in the middle of the test. The finally
			// disposes it when the test stops earlier.
			var standIn = new StandIn(Receiver);
			var number = standIn.Port.ToString();
			Process again = null;
			using (var loop = new UiLoop())
				try
				{
					loop.Run(async () =>
					{
						var main = new MainViewModel();
						var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", number);
						var channel = main.CommunicationViewModel.GetChannel(port);
						// 2000 ms is checked again below as rc.RestoreDelay.
						channel.RestoreParams.FirstDelay = 2000;
						var session = main.ConnectGnss(port);
						Assert.True(await Until(() => main.CurrentDevice is ReceiverViewModel));
						var rc = (ReceiverViewModel)main.CurrentDevice;
						var activities = new List<object>();
						((System.ComponentModel.INotifyPropertyChanged)rc.ActivityStatus).PropertyChanged += (s, e) =>
						{
							if (e.PropertyName == "Activity") activities.Add(rc.ActivityStatus.Activity);
						};
						standIn.Dispose();
						// Nulled so the finally does not dispose it a second time.
						standIn = null;
						Assert.True(await Until(() => !rc.Connected));
						// Started directly, because a new StandIn would pick a different port and
						// the channel restores to the old one.
						again = Process.Start(new ProcessStartInfo("mono", $"\"{Root(Receiver)}\" --port {number}") { UseShellExecute = false, RedirectStandardOutput = true });
						Assert.True(await Until(() => rc.ActivityStatus.Result == OperationResult.Success && channel.State.State == ConnectionState.Connected, 20));
						Assert.Equal(new object[] { ReceiverAction.WaitingForReceiver, ReceiverAction.Reconnecting }, activities);
						Assert.Equal((2000, true), (rc.RestoreDelay, rc.Connected));
						Assert.Same(rc, main.Devices.Single());
						await rc.DisconnectAsync();
						Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
					}, 60);
				}
				finally
				{
					standIn?.Dispose();
					again?.Kill();
					again?.WaitForExit(5000);
				}
		}

		private static string Root(string path)
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "GnssTool.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
			return Path.Combine(root, path);
		}
	}

	/// <summary>
	/// The modem connection, in a class of its own so that its slow detection runs beside the other connection tests.
	/// </summary>
	public class ModemConnectionTests
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ConnectsModemOverTcpAndLogsTraffic(bool mcu)
		{
			// A random 12-character own address marks this run, so its log file can be found by
			// content.
			var own = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
			var logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DRAVIRIX NET\Logs");
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(ConnectionTests.Modem, (mcu ? "--mcu" : "") + " --bt " + own))
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					var port = main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString());
					var session = main.ConnectModem(port);
					// An MCU takes ~16 s: each command mode exit waits 2 s twice.
					Assert.True(await ConnectionTests.Until(() => main.Devices.OfType<ModemViewModel>().Any(m => m.Inited), 60));
					var modem = (ModemViewModel)main.Devices.Single();
					Assert.Equal(ConnectionState.Connected, main.CommunicationViewModel.GetChannel(port).State.State);
					Assert.Equal(mcu ? ModemType.Mcu : ModemType.Aw, modem.Modem.Model);
					Assert.Equal((mcu ? "133" : "36", own), ((mcu ? modem.Modem.McuInfo : modem.Modem.RadioInfo).ProductID, modem.Modem.OwnAdrress));
					await modem.DisconnectAsync();
					Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
				}, 90);
			// Newest logs first; the first one holding this run's address is the one it wrote.
			var text = new DirectoryInfo(logs).GetFiles("*_modem_*.log").OrderByDescending(f => f.LastWriteTime)
				.Select(f => File.ReadAllText(f.FullName)).First(t => t.Contains(own));
			// Each modem type leaves its own marker in the traffic log.
			Assert.Contains("In: " + (mcu ? "####" : "+++"), text);
			Assert.Contains("@00", text);
		}
	}
}
