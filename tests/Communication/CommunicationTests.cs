using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Communication.Gnss;
using Communication.Radio;
using Communication.Transport;
using DorvoTor;
using NetInterfaces;
using Utilities;
using Xunit;
using CommConstants = Communication.Constants;

namespace Tests.Communication
{
	public class CommunicationTests
	{
		/// <summary>
		/// Taken relative to the folder holding GnssTool.sln; StandIn resolves it and runs it with
		/// mono.
		/// </summary>
		private const string Modem = "stubs/ModemStandIn/bin/Debug/net48/ModemStandIn.exe";

		/// <summary>
		/// A TCP transport made from a connection set, as the program makes it, then opened.
		/// </summary>
		internal static async Task<TransportBase> OpenTcp(int port)
		{
			var set = new TcpConnectionSet();
			set.Properties[CommConstants.AddressProperty] = "127.0.0.1";
			set.Properties[CommConstants.PortProperty] = port.ToString();
			// Built through the connection set and settings creator, so address and port pass as
			// strings the way saved connections hold them.
			var transport = TransportFactory.CreateTransport(new TcpSettingsCreator().FactoryMethod(set.Properties));
			Assert.True(await transport.OpenAsync());
			return transport;
		}

		private static TcpListener Listen()
		{
			// Port 0 lets the system choose a free port; PortOf reads back the one it chose.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			return listener;
		}

		private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

		private static async Task<ModemSession> Detect(StandIn standIn)
		{
			var modem = new ModemSession(await OpenTcp(standIn.Port));
			// Not awaited, so the session keeps reading while the detection and info calls below
			// wait for their replies.
			modem.StartAsync();
			Assert.True(await modem.DetectDevice());
			Assert.True(await modem.GetInfo());
			return modem;
		}

		private static byte[] File(int length)
		{
			var data = new byte[length];
			// Seeding with the length makes the data repeatable: File(3000) gives the same 3000
			// bytes on every run. The length must be at least 1, or the last-byte write below
			// throws.
			new Random(length).NextBytes(data);
			data[length - 1] = 0; // not the padding byte, which the receiver drops at the end
			return data;
		}

		[Fact]
		public async Task TcpSessionExchangesBytes()
		{
			var listener = Listen();
			var protocol = new ChunkProtocol<string>(new CharChunkHandler());
			var replies = new BufferBlock<IChunk<string>>();
			// Every chunk the protocol decodes lands in this buffer, where the test can await it.
			protocol.LinkConsumer(replies);
			using (var session = new CommunicationSession<string>(await OpenTcp(PortOf(listener)), protocol))
			using (var peer = await listener.AcceptTcpClientAsync())
			{
				session.StartAsync();
				session.Send("ping\n");
				var reader = new StreamReader(peer.GetStream());
				// ReadLineAsync drops the line end, so "ping\n" comes back as "ping".
				Assert.Equal("ping", await reader.ReadLineAsync());
				await peer.GetStream().WriteAsync(new byte[] { (byte)'o', (byte)'k', (byte)'\n' }, 0, 3);
				// The reply arrives as one chunk that keeps its newline. With the 5 s limit,
				// ReceiveAsync throws instead of hanging when nothing arrives.
				Assert.Equal(new[] { "ok\n" }, (await replies.ReceiveAsync(TimeSpan.FromSeconds(5))).Data);
				await session.CloseSessionAsync();
				// After CloseSessionAsync the peer sees end of stream, which ReadLineAsync reports
				// as null.
				Assert.Null(await reader.ReadLineAsync());
			}
			listener.Stop();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task DetectsModemAndReadsInfo(bool mcu)
		{
			using (var standIn = new StandIn(Modem, mcu ? "--mcu" : ""))
			using (var modem = await Detect(standIn))
			{
				Assert.Equal(mcu ? ModemType.Mcu : ModemType.Aw, modem.Model);
				Assert.Equal(mcu, modem.IsMcu);
				// An MCU modem reports its product ID in McuInfo and an AW modem reports it in
				// Info.
				Assert.Equal(mcu ? "133" : "36", (mcu ? modem.McuInfo : modem.Info).ProductID);
				Assert.Equal(DataInterface.Serial, modem.DataInterface);
				Assert.Equal("0016A4000001", modem.OwnAddress);
				if (mcu) Assert.Equal(new[] { "MDMSER", "SER", "RS232" }, new[] { modem.Route, modem.CurPort, modem.Rs });
			}
		}

		[Fact]
		public async Task SilentPortEndsDetectionWithoutModem()
		{
			var listener = Listen();
			using (var modem = new ModemSession(await OpenTcp(PortOf(listener))))
			using (await listener.AcceptTcpClientAsync())
			{
				modem.StartAsync();
				var detect = modem.DetectDevice();
				// Detection must end by itself. WhenAny returning detect proves it finished within
				// 30 s instead of hanging the test.
				Assert.Same(detect, await Task.WhenAny(detect, Task.Delay(30000)));
				Assert.False(await detect);
				Assert.Equal(ModemType.None, modem.Model);
			}
			listener.Stop();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task SetsRouteAndBluetoothDestination(bool mcu)
		{
			using (var standIn = new StandIn(Modem, mcu ? "--mcu" : ""))
			using (var modem = await Detect(standIn))
			{
				// SetRoute returns the route now in effect. CheckRoute reads it back into
				// DataInterface.
				Assert.Equal(DataInterface.Wireless, await modem.SetRoute(DataInterface.Wireless));
				await modem.CheckRoute();
				Assert.Equal(DataInterface.Wireless, modem.DataInterface);
				// Command mode comes before SetParam. GetBltInfo then reads the destination back
				// into DestAddr.
				Assert.True(await modem.CmdModeOn());
				Assert.True(await modem.SetParam(ModemCommands.Dstaddr, new List<string> { "0016A4ABCDEF" }));
				Assert.True(await modem.GetBltInfo());
				Assert.Equal("0016A4ABCDEF", modem.DestAddr);
			}
		}

		[Fact]
		public async Task SendsFileByXmodemToModem()
		{
			var data = File(3000);
			var image = Path.GetTempFileName();
			try
			{
				using (var standIn = new StandIn(Modem, $"--out \"{image}\""))
				using (var modem = await Detect(standIn))
				{
					// Order matters: Xmod starts the modem receiving, the transfer runs, and
					// WaitUploadAnswer takes the modem's answer after it.
					Assert.True((await modem.SendCommand(ModemCommands.Xmod)).Ok);
					// Send returns the byte count, so the transfer only counts as done when all
					// 3000 bytes went out.
					Assert.True(await new Transfer(modem.CommunicateSession, x => x.Send(data) == data.Length).StartLoading());
					Assert.True((await modem.SendCommand(ModemCommands.WaitUploadAnswer)).Valid);
				}
				Assert.Equal(data, System.IO.File.ReadAllBytes(image));
			}
			finally { System.IO.File.Delete(image); }
		}

		[Fact]
		public async Task ReceivesFileByXmodem()
		{
			// XMODEM sends 128-byte blocks: 5000 = 39 × 128 + 8, so the last block is padded and
			// the receiver has to strip that padding.
			var data = File(5000);
			var listener = Listen();
			var received = new MemoryStream();
			using (var session = new GnssCommunicationSession(await OpenTcp(PortOf(listener)), new ChunkProtocol<RawGnss>(new GnssChunkHandler())))
			using (var peer = await listener.AcceptTcpClientAsync())
			{
				session.StartAsync();
				// Send blocks until the transfer ends, so the peer side runs on its own task while
				// the session receives.
				var sent = Task.Run(() => new XmodemFullDotNet(peer.GetStream(), XmodemFullDotNet.Variants.XMODEM_CRC, 0x1a, 10).Send(data));
				Assert.True(await new Transfer(session, x => x.Receive(received) == XmodemFullDotNet.TerminationReasonEnum.Complete).StartLoading());
				Assert.Equal(data.Length, await sent);
			}
			Assert.Equal(data, received.ToArray());
			listener.Stop();
		}

		/// <summary>
		/// A transfer as the program's uploader and downloader subclass FileTransferProcessor.
		/// </summary>
		private class Transfer : FileTransferProcessor
		{
			private readonly Func<XmodemFullDotNet, bool> _run;
			public Transfer(ICommunicationSession session, Func<XmodemFullDotNet, bool> run) : base(session, 128, false) { _run = run; }
			/// <summary>
			/// The cast expects the base class to hand over an XmodemFullDotNet.
			/// </summary>
			protected override bool TransferFile(DTP dtp) => _run((XmodemFullDotNet)dtp);
		}
	}
}
