using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Controllers;
using Controllers.Connections;
using Controllers.Receiver;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;
using GnssSpectraData;
using NetInterfaces;
using SpectraInterfaces;
using Tests.Communication;
using Xunit;
using static Tests.Controllers.ConnectionTests;

namespace Tests.Controllers
{
	/// <summary>
	/// One receiver stand-in connected through the main view model, shared by the receiver tests.
	/// </summary>
	public class ReceiverFixture : IDisposable
	{
		private readonly UiLoop _loop = new UiLoop();
		private Task _session;
		public readonly StandIn StandIn;
		public MainViewModel Main { get; private set; }
		public ReceiverViewModel Rc => (ReceiverViewModel)Main.Devices.Single();

		public ReceiverFixture() : this("")
		{
		}

		protected ReceiverFixture(string standInArgs)
		{
			StandIn = new StandIn(Receiver, standInArgs);
			// Connected inside the UI loop, where the view model expects to run.
			Run(async () =>
			{
				Main = new MainViewModel();
				_session = Main.ConnectGnss(Main.CommunicationViewModel.GetTcpPort("127.0.0.1", StandIn.Port.ToString()));
				Assert.True(await Until(() => Main.CurrentDevice is ReceiverViewModel));
			});
		}

		public void Run(Func<Task> body, int seconds = 30) => _loop.Run(body, seconds);

		public void Dispose()
		{
			Run(async () =>
			{
				await Main.DisconnectAll();
				await Task.WhenAny(_session, Task.Delay(10000));
			});
			StandIn.Dispose();
			_loop.Dispose();
		}
	}

	/// <summary>
	/// The receiver view model over the main view model's connection, against the stand-in.
	/// </summary>
	public class ReceiverTests : IClassFixture<ReceiverFixture>
	{
		private readonly ReceiverFixture _f;

		public ReceiverTests(ReceiverFixture fixture) { _f = fixture; }

		private static GreisCommand Print(string path) => new GreisCommand(GreisCommandType.print, path, path);

		private static GreisCommand Set(string path, string value) => new GreisCommand(GreisCommandType.set, path, path, value);

		[Fact]
		public void IdentityAndState() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.Equal(("SI7K2M4Q9X", "TRIUMPH2", "TR2_G3T", "G3T", "4.2.07", "00A731942"),
				(rc.Id, rc.Model, rc.BoardVer, rc.Revision, rc.FWVersion, rc.Serial));
			Assert.Equal(3, rc.StaticInfo.Hw);
			Assert.Equal($"TCP 127.0.0.1:{_f.StandIn.Port}", rc.Sessions.Single().ChannelInfo);
			var info = await rc.GetTotalInfo();
			Assert.Contains("Serial: 00A731942" + Environment.NewLine + "Firmware: 4.2.07", info);
			Assert.Contains("Memory: ", info);

			// No epoch text until StartEpoch runs.
			Assert.Equal("", rc.GetTotalEpoch());
			await rc.StartEpoch();
			Assert.True(await Until(() => rc.GetTotalEpoch() != ""));
			Assert.Contains("Position: ", rc.GetTotalEpoch());
			await rc.EpochStreamComplete();
		});

		[Fact]
		public void CommandsAndErrorReply() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			// The batch reports its error reply even though the first command succeeds.
			var error = await rc.SendCommands(new IGreisCommand[] { Set("/par/lock/elm", "12"), Print("/par/no/such") });
			Assert.StartsWith("ER", error);
			Assert.Contains("{2,unknown parameter: /par/no/such}", error);
			// An empty string means every command was accepted.
			Assert.Equal("", await rc.SendCommands(new IGreisCommand[] { Set("/par/raw/msint", "500") }));
			var replies = await rc.GetParams(new IGreisCommand[] { Print("/par/lock/elm"), Print("/par/raw/msint") });
			Assert.Equal(new[] { "12", "500" }, replies.Select(r => r.Reply.Trim()));
			Assert.False((await rc.GetSingleReply(Print("/par/no/such"))).Ok);
			var all = await rc.GetAllParameters();
			Assert.Contains("elm=12", all);
			// All tests share one receiver, so both parameters are put back to 5 and 1000.
			Assert.Equal("", await rc.SendCommands(new IGreisCommand[] { Set("/par/lock/elm", "5"), Set("/par/raw/msint", "1000") }));
		});

		/// <summary>
		/// ResetRtk and InitFs end at once; ResetReceiver's receiver drops the link and the channel is
		/// restored.
		/// </summary>
		[Fact]
		public void MaintenanceReportsThroughActivity() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.Equal("", await rc.ResetRtk());
			Assert.Equal((ReceiverAction.ResetRtk, OperationResult.Success), ((ReceiverAction)rc.ActivityStatus.Activity, rc.ActivityStatus.Result));
			Assert.Equal("on", (await rc.GetSingleReply(Print("/par/pos/pd/reset"))).Reply.Trim());
			Assert.Equal("", await rc.InitFs());
			Assert.Equal(ReceiverAction.InitFs, rc.ActivityStatus.Activity);
			Assert.Equal("0", (await rc.GetSingleReply(Print("/par/dev/blk/a/files"))).Reply.Trim());

			// The reset drops the link. The test waits for Reconnecting and then for success,
			// which is why it gets 60 s instead of 30.
			Assert.Equal("", await rc.ResetReceiver());
			Assert.Equal((ReceiverAction.Reset, OperationResult.Success), ((ReceiverAction)rc.ActivityStatus.Activity, rc.ActivityStatus.Result));
			Assert.True(await Until(() => ReceiverAction.Reconnecting.Equals(rc.ActivityStatus.Activity)));
			Assert.True(await Until(() => rc.ActivityStatus.Result == OperationResult.Success && rc.IsActive));
			Assert.Same(rc, _f.Rc);
			Assert.Equal("n", (await rc.GetSingleReply(Print("/par/reset"))).Reply.Trim());
		}, 60);

		[Fact]
		public void PositionFromReceiver() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			await rc.GetPosition();
			// Compared to 4 decimal places, about 1e-4 degrees.
			Assert.Equal(55.7522, rc.GdPosition.Geo.BDeg, 4);
			Assert.Equal(37.6156, rc.GdPosition.Geo.LDeg, 4);
			Assert.Equal(180.0, rc.GdPosition.Geo.H, 1);
			Assert.InRange(rc.CtPosition.X, 2840000, 2850000);
		});

		[Fact]
		public void InterfaceStatesAndOutputPorts() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var states = (await rc.GetDeviceStatesAsync()).ToDictionary(d => d.Symbol, d => d.State);
			Assert.Equal((ComInterfaceState.Up, ComInterfaceState.Dropped), (states[CommunInerfaceType.Bluetooth], states[CommunInerfaceType.WiFiClient]));

			await rc.StartEpoch();
			// The deferred set is stored against dev/ser/d before RefreshPorts, which has to
			// attach it to that port.
			var deferred = new MsgSet { Name = "def" };
			rc.StoreDefferMsgSet("dev/ser/d", deferred);
			Assert.Equal("", await rc.RefreshPorts());
			// CurTerm carries a leading slash and port names do not.
			var term = rc.Sessions.Single().CurTerm.TrimStart('/');
			Assert.Contains(rc.Ports.Single(p => p.Name == term).Messages, m => m.MsgID == "PG");
			Assert.Same(deferred, rc.Ports.Single(p => p.Name == "dev/ser/d").DelayMsgSet);
			rc.ClearAllDefferMsgSets();
			await rc.EpochStreamComplete();
			Assert.Equal("", await rc.RefreshPorts());
			// With the epoch stream stopped and deferred sets cleared, the session's own port
			// lists no messages.
			Assert.Empty(rc.Ports.Single(p => p.Name == term).Messages);

			Assert.Equal("", await rc.GetPredifSetsMessages());
			Assert.Equal(12, rc.PortsOut.PredifSets[0].Messages.Count);
		});

		[Fact]
		public void LocksChannelsAndDaisyChain() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var port = new TcpPort { Address = "127.0.0.1", Port = _f.StandIn.Port.ToString() };
			// A second connection to the same host joins the existing receiver view model as its
			// second session.
			var second = _f.Main.ConnectGnss(port);
			Assert.True(await Until(() => rc.Sessions.Length == 2));
			Assert.Same(rc, _f.Rc);

			var manual = await rc.LockChannelAsync(rc.Sessions[1].Uuid, GnssSessionMode.Manual);
			Assert.True(rc.IsLocked);
			Assert.Equal("", await rc.SendCommands(new IGreisCommand[] { Print("/par/rcv/id") }));
			Assert.Equal("TRIUMPH2", (await manual.GetReplyAsync(new IGreisCommand[] { Print("/par/rcv/model") })).Single().Reply.Trim());
			await rc.UnlockChannel(manual);
			Assert.False(rc.IsLocked);

			var chained = rc.Sessions[1];
			var term = chained.CurTerm.TrimStart('/');
			Assert.True(await rc.DaisyChainOnAsync(chained));
			Assert.Equal(chained.Uuid, rc.DaisyChaned.Uuid);
			// The port is in echo mode while chained and goes back to cmd once unchained.
			Assert.Equal("echo", (await rc.GetSingleReply(Print("/par/" + term + "/imode"))).Reply.Trim());
			Assert.True(await rc.DaisyChainOffAsync(term));
			Assert.Null(rc.DaisyChaned);
			Assert.Equal("cmd", (await rc.GetSingleReply(Print("/par/" + term + "/imode"))).Reply.Trim());

			// Closing the second channel ends its session, and the receiver keeps only the first
			// one.
			await _f.Main.CommunicationViewModel.GetChannel(port).CloseAsync();
			Assert.Same(second, await Task.WhenAny(second, Task.Delay(10000)));
			Assert.Single(rc.Sessions);
		});

		/// <summary>
		/// The "Sp" collector the view model creates (NewRcSpectrum) turns the stream of two
		/// bands into spectrum values handed to the target.
		/// </summary>
		[Fact]
		public void CollectsSpectrumIntoTarget() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			// SetNewSpec comes before CreateSpecProc, and the cast below expects the collector
			// they create to be a NewRcSpectrum.
			rc.RcModel.SetNewSpec();
			rc.CreateSpecProc();
			var collector = (NewRcSpectrum)rc.SpecCollector;
			var target = new BufferBlock<ISpectrumValue[]>();
			collector.SpecTarget = target;
			collector.BandsToCollect = new[] { 3, 4 };
			Assert.True(await collector.Init(await rc.GetSpectrumInitParams()));
			Assert.True(await collector.Collect());
			Assert.True(await collector.Stop());
			// TryReceiveAll returns false when no values reached the target.
			Assert.True(target.TryReceiveAll(out var values));
			var points = values.SelectMany(v => v).Cast<BandSpectrumValue>().ToList();
			var names = ((SpectrumParams)collector.SpectrumParams).BandsFreqs.Single().Bands;
			// Only bands 3 and 4 arrive, each paired with its name from the spectrum parameters.
			Assert.Equal(new[] { (3, names[3]), (4, names[4]) }, points.Select(p => (p.BandNum, p.Band)).Distinct());
			var band = points.Where(p => p.BandNum == 4).Take(200).ToList();
			// The first 200 points of band 4 are numbered 0 to 199 in order, so none were lost or
			// reordered.
			Assert.Equal(Enumerable.Range(0, 200), band.Select(p => p.Num));
			Assert.InRange(band.Max(p => p.Spect[0]) - band[0].Spect[0], 150, 350); // the carrier in mid-band
		});
	}
}
