/*
 * xUnit tests that start the GnssStandIn receiver as a separate process and drive it through the
 * same path the program uses. That path is a TCP connection, a GnssSession started and detected,
 * and then a GnssReceiver wrapped around that session. Each test gets its own StandIn in a using
 * block, so the process ends when the block exits. The receiver tests cover static info, refused
 * login, parameter packs, ping, epoch and position streams, and spectrum. Open and Print build the
 * shared setup, while Until and Within bound every wait so a stalled receiver fails the test
 * instead of hanging it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DorvoTor;
using Gnss;
using Gnss.Greis;
using Gnss.Utils;
using GnssSpectraData;
using SpectraInterfaces;
using Tests.Communication;
using Xunit;

namespace Tests.Gnss
{
	public class GnssTests
	{
		/// <summary>
		/// Relative to the test's working directory; tests that need other receiver behaviour pass
		/// extra arguments, such as a model or a password.
		/// </summary>
		private const string Receiver = "stubs/GnssStandIn/bin/Debug/net48/GnssStandIn.exe";

		/// <summary>
		/// As the program opens a receiver: TCP transport, GnssSession (TCP detection: login, then the
		/// "# ... receiver ready" lines), then a GnssReceiver on the detected session.
		/// </summary>
		private static async Task<(GnssSession, GnssReceiver)> Open(StandIn standIn)
		{
			var session = new GnssSession(await CommunicationTests.OpenTcp(standIn.Port));
			// Called without await and before DetectDevice, so detection runs while the session is
			// already under way.
			session.StartAsync();
			Assert.True(await session.DetectDevice());
			return (session, new GnssReceiver(session));
		}

		/// <summary>
		/// The comment travels with the command and comes back on its reply, which is how replies
		/// are matched to commands.
		/// </summary>
		private static GreisCommand Print(string comment, string path) => new GreisCommand(GreisCommandType.print, comment, path);

		[Fact]
		public async Task OpensReceiverAndReadsStaticInfo()
		{
			using (var standIn = new StandIn(Receiver))
			{
				var (session, rc) = await Open(standIn);
				using (rc)
				{
					Assert.Equal(("SI7K2M4Q9X", "TRIUMPH2", "TR2_G3T"), (rc.Id, rc.Model, session.Board));
					Assert.StartsWith("/dev/tcp/", session.CurTerm);
					await rc.GetStaticInfoAsync();
					var info = rc.StaticInfo;
					Assert.Equal(("SI7K2M4Q9X", "TRIUMPH2", "TR2_G3T", "4.2.07", "00A731942", 3),
						(info.ID, info.Model, info.BoardVer, info.FWVersion, info.Serial, info.Hw));
					// A Triumph 1M, opened twice, asks for its current memory once; other models never do.
					using (var oneM = new StandIn(Receiver, "--model TRIUMPH_1M"))
						for (var i = 0; i < 2; i++)
						{
							var (_, m) = await Open(oneM);
							using (m) Assert.Single(m.SpecificModel.ParamInfoDataPacket, c => c.Comment == "curMem");
						}
					// The default TRIUMPH2 receiver opened at the start must have no such entry.
					Assert.DoesNotContain(rc.SpecificModel.ParamInfoDataPacket, c => c.Comment == "curMem");
				}
			}
		}

		[Fact]
		public async Task RefusedLoginEndsDetectionWithReceiversText()
		{
			using (var standIn = new StandIn(Receiver, "--password secret"))
			using (var session = new GnssSession(await CommunicationTests.OpenTcp(standIn.Port)))
			{
				session.StartAsync();
				// Within caps the wait at 10 s, so a detection that never finishes fails here
				// instead of blocking the run.
				Assert.False(await Within(session.DetectDevice()));
				Assert.Contains("Login incorrect", session.Error);
			}
		}

		[Fact]
		public async Task SetsAndPrintsParamsUnknownOneIsAnError()
		{
			using (var standIn = new StandIn(Receiver))
			{
				var (_, rc) = await Open(standIn);
				using (rc)
				{
					// One pack of five commands; the replies come back one per command and in
					// order, and a failing path does not stop the commands after it.
					var replies = await rc.SendParamPackAsync(new IGreisCommand[]
					{
						new GreisCommand(GreisCommandType.set, "elm", "/par/lock/elm", "12"),
						Print("bad", "/par/no/such"),
						Print("elm2", "/par/lock/elm"),
						Print("frq", "/par/spectr/frq0"),
						new GreisCommand(GreisCommandType.list, "opts", "/par/opts")
					});
					Assert.Equal(new[] { "elm", "bad", "elm2", "frq", "opts" }, replies.Select(r => r.Comment));
					Assert.Equal(new[] { true, false, true, true, true }, replies.Select(r => r.Ok));
					Assert.StartsWith("ER", replies[1].Raw);
					Assert.Equal("12", replies[2].Reply.Trim());
					// The frequency list parsed by RcUtils.ListParse is expected to hold 13
					// entries.
					Assert.Equal(13, RcUtils.ListParse(replies[3].Reply).Count);
					Assert.Equal(new[] { "GPS", "GLO", "GAL", "RTK" }, RcUtils.ListParse(replies[4].Reply));
				}
			}
		}

		[Fact]
		public async Task PingKeepsLinkAndClosesSessionWhenReceiverGoes()
		{
			// Declared outside the using block so both can still be checked after the StandIn is
			// disposed and the receiver is gone.
			GnssSession session;
			Task ping;
			using (var standIn = new StandIn(Receiver))
			{
				(session, _) = await Open(standIn);
				ping = session.StartPing();
				await Task.Delay(4000); // one ping (after 3 s of silence) answered with the same id
				Assert.False(ping.IsCompleted);
				Assert.True(session.ComnSession.IsOpened);
			}
			// Once the receiver is gone the ping loop must end within 15 s; WhenAny returns the
			// delay instead if it does not.
			Assert.Same(ping, await Task.WhenAny(ping, Task.Delay(15000)));
			Assert.True(await Until(() => !session.ComnSession.IsOpened)); // Ping stops, then closes
		}

		[Fact]
		public async Task StreamsEpochsWithSatellitesAndPosition()
		{
			using (var standIn = new StandIn(Receiver))
			{
				var (_, rc) = await Open(standIn);
				using (rc)
				{
					// TrySetResult keeps only the first epoch, so later PropertyChanged events are
					// ignored instead of throwing.
					var epoch = new TaskCompletionSource<EpochInfo>();
					rc.EpochStream.PropertyChanged += (s, e) => epoch.TrySetResult(rc.EpochStream.Epoch);
					Assert.True(await rc.OrderEpochMessages());
					var ep = await Within(epoch.Task);
					Assert.NotEmpty(ep.Satellites.gps);
					Assert.All(ep.Satellites.Satellites, s => Assert.InRange(s.Elev, 5, 90));
					Assert.Equal(55.7522, ep.GeodeticPosition.DecLatDouble, 4);
					Assert.Equal(37.6156, ep.GeodeticPosition.DecLonDouble, 4);
					Assert.InRange(ep.CartesianPosition.X, 2840000, 2850000);

					// The epoch stream is completed before position messages are ordered.
					await rc.EpochStream.Complete();
					Assert.True(await rc.OrderPosMessages());
					Assert.True(await Until(() => rc.PositionStream.GeodeticPosition != null));
					Assert.Equal(180.0, rc.PositionStream.GeodeticPosition.Alt, 1);
				}
			}
		}

		/// <summary>
		/// Gnss's own collector RcSpectrum takes "sP"; the "Sp" collector (NewRcSpectrum) is Controllers' and is
		/// tested with it. Here: the spectrum parameters and the "Sp" stream through Gnss's session.
		/// </summary>
		[Fact]
		public async Task ReadsSpectrumParamsAndStreamsOneBand()
		{
			using (var standIn = new StandIn(Receiver))
			{
				var (session, rc) = await Open(standIn);
				using (rc)
				{
					rc.SetNewSpec();
					var init = await rc.GetSpecInitParamsAsync();
					Assert.Equal((8, SpectrumMode.mean), (init.NAver, init.MAver));
					// The mode read back afterwards changes from mean to max.
					Assert.True(await rc.SendInitSettings(10, "max", 100));
					Assert.Equal(SpectrumMode.max, (await rc.GetSpecInitParamsAsync()).MAver);
					var bands = ((SpectrumParams)await rc.GetSpecParams()).BandsFreqs.Single();
					Assert.Equal(("Gln2", 1236.0, 0.1), (bands.Bands[4], bands.MinFreq[4], bands.FreqSteps[4]));

					var sp = new BufferBlock<IGnssMessage>();
					// Only messages whose MessType is "Sp" reach the buffer; a null message gives
					// null, which is not equal to "Sp", so it is filtered out.
					session.LinkFilteredMessageBlock(sp, new DataflowLinkOptions(), x => x?.MessType == "Sp");
					Assert.True((await rc.SendParamPackAsync(GreisParamUtilities.GnssSpecNew)).Single().Ok);
					Assert.Equal("", await rc.StartGnssSpec(4));
					// Band 4 arrives as two messages: the head starts at point 0 and the tail at
					// point 100, each with 100 points.
					var head = (NewSpecMessage)GnssMsgDecoder.DecodeTelnerenMessage(await sp.ReceiveAsync(TimeSpan.FromSeconds(10)));
					var tail = (NewSpecMessage)GnssMsgDecoder.DecodeTelnerenMessage(await sp.ReceiveAsync(TimeSpan.FromSeconds(10)));
					Assert.Equal((4, 0, 100, 200, "Gln2"), (head.NameId, head.Frq0, head.NOut, head.CurSize, head.Band));
					Assert.Equal(0.1f, head.CurStep, 3);
					Assert.Equal((4, 100, 100, 0), (tail.NameId, tail.Frq0, tail.NOut, tail.CurSize));
					Assert.InRange(tail.Points[0] - head.Points[0], 150, 350); // the carrier in mid-band
					Assert.Equal("on", await rc.CheckSpectrum());
					Assert.True(await rc.StopSpectrum());
					Assert.Equal("off", await rc.CheckSpectrum());
				}
			}
		}

		private static async Task<bool> Until(Func<bool> done)
		{
			// Checks up to 50 times with 100 ms between checks, about 5 s in all, then checks once
			// more so the result reflects the state after the last wait.
			for (var i = 0; i < 50 && !done(); i++) await Task.Delay(100);
			return done();
		}

		private static async Task<T> Within<T>(Task<T> task, int seconds = 10)
		{
			// If the delay wins, Assert.Same fails; the task itself is not cancelled.
			Assert.Same(task, await Task.WhenAny(task, Task.Delay(seconds * 1000)));
			return await task;
		}
	}
}
