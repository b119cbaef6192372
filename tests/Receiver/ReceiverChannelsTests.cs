using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Controllers;
using Controllers.Connections;
using Controllers.Receiver;
using Gnss;
using Gnss.Greis;
using NetInterfaces;
using Tests.Communication;
using Tests.Controllers;
using Xunit;
using static Tests.Controllers.ConnectionTests;

namespace Tests.ReceiverJobs
{
	/// <summary>
	/// The receiver's channels (a reset, the daisy chain on a raw connection, the disconnect) through the
	/// receiver view model, each against a stand-in of its own.
	/// </summary>
	public class ReceiverChannelsTests
	{
		private static async Task<TcpPort> SecondChannel(ReceiverFixture f)
		{
			var port = new TcpPort { Address = "127.0.0.1", Port = f.StandIn.Port.ToString() };
			_ = f.Main.ConnectGnss(port);
			Assert.True(await Until(() => f.Rc.Sessions.Length == 2));
			return port;
		}

		/// <summary>
		/// The reset ends in its result though the second channel comes back seconds after the first.
		/// </summary>
		[Fact]
		public void ResetEndsWhenTheLaterChannelIsBack()
		{
			using (var f = new ReceiverFixture())
				f.Run(async () =>
				{
					var rc = f.Rc;
					f.Main.CommunicationViewModel.GetChannel(await SecondChannel(f)).RestoreParams.FirstDelay = 3000;
					Assert.Equal("", await rc.ResetReceiver());
					Assert.True(await Until(() => ReceiverAction.Reconnecting.Equals(rc.ActivityStatus.Activity)));
					Assert.True(await Until(() => rc.Sessions.Length == 2 && rc.IsActive, 20));
					Assert.Equal((ReceiverAction.Reconnecting, OperationResult.Success), ((ReceiverAction)rc.ActivityStatus.Activity, rc.ActivityStatus.Result));
				}, 60);
		}

		[Fact]
		public void DaisyChainOnRawConnection()
		{
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(Receiver, "--raw"))
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					var session = main.ConnectGnss(main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString(), null, true));
					Assert.True(await Until(() => main.CurrentDevice is ReceiverViewModel));
					var rc = (ReceiverViewModel)main.CurrentDevice;
					var chained = rc.Sessions.Single();
					Assert.StartsWith("/dev/tcp/", chained.CurTerm);
					Assert.True(await rc.DaisyChainOnAsync(chained));
					Assert.True(await rc.DaisyChainOffAsync(chained.CurTerm));
					Assert.Equal("cmd", (await rc.GetSingleReply(new GreisCommand(GreisCommandType.print, "i", "/par" + chained.CurTerm + "/imode"))).Reply.Trim());
					await main.DisconnectAll();
					await Task.WhenAny(session, Task.Delay(10000));
				});
		}

		/// <summary>
		/// A set stored for a port is output on it when the user disconnects the receiver; a cleared one is not.
		/// </summary>
		[Fact]
		public void StoredSetIsOutputOnDisconnect()
		{
			using (var f = new ReceiverFixture())
				f.Run(async () =>
				{
					var rc = f.Rc;
					rc.StoreDefferMsgSet("dev/ser/c", rc.PortsOut.PredifSets[3]);
					rc.StoreDefferMsgSet("dev/ser/d", rc.PortsOut.PredifSets[0]);
					rc.ClearDefferMsgSet("dev/ser/c");
					await rc.DisconnectAsync();
					_ = f.Main.ConnectGnss(new TcpPort { Address = "127.0.0.1", Port = f.StandIn.Port.ToString() });
					Assert.True(await Until(() => f.Rc.IsActive));
					Assert.Equal("", await f.Rc.RefreshPorts());
					Assert.Equal(12, f.Rc.Ports.Single(p => p.Name == "dev/ser/d").Messages.Count);
					Assert.Empty(f.Rc.Ports.Where(p => p.Name == "dev/ser/c").SelectMany(p => p.Messages));
				});
		}

		private sealed class OnProgress : IObserver<IFileLoadStatus>
		{
			public Action Then;
			public void OnNext(IFileLoadStatus value) { var then = Then; Then = null; then?.Invoke(); }
			public void OnError(Exception error) { }
			public void OnCompleted() { }
		}

		/// <summary>
		/// Disconnected while one channel is locked for the terminal and the other carries an upload: both close, the
		/// upload ends and no channel goes back to the pool.
		/// </summary>
		[Fact]
		public void DisconnectClosesLockedChannels()
		{
			using (var f = new ReceiverFixture())
				f.Run(async () =>
				{
					var rc = f.Rc;
					var port = await SecondChannel(f);
					Assert.NotNull(await rc.LockChannelAsync(rc.Sessions[1].Uuid, GnssSessionMode.Manual));
					var file = Path.GetTempFileName();
					File.WriteAllBytes(file, new byte[256 * 1024]);
					Task disconnect = null;
					var upload = rc.StartUploadFile(file, "big16.jps", new OnProgress { Then = () => disconnect = f.Main.DisconnectAll() });
					Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(10000)));
					await disconnect;
					Assert.True(await Until(() => f.Main.CommunicationViewModel.GetChannel(port).State.State == ConnectionState.Disconnected && !rc.Connected));
					Assert.Equal((null, 0), (rc.ManualCaptured, rc.Sessions.Length));
				});
		}
	}
}
