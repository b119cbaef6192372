using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Controllers;
using Controllers.Modem;
using Controllers.Processors;
using Controllers.Receiver;
using NetInterfaces;
using Tests.Communication;
using Tests.Controllers;
using Xunit;

namespace Tests.Modem
{
	/// <summary>
	/// The modem view model's jobs against the modem stand-in, the modem connected by the
	/// main view model on a UI thread as the main window does.
	/// </summary>
	public class ModemJobTests
	{
		private const string ServiceExe = "stubs/UpdateService/bin/Debug/net48/UpdateService.exe";

		private static async Task<T> Until<T>(Func<T> get, int seconds = 40) where T : class
		{
			for (var i = 0; i < seconds * 10 && get() == null; i++) await Task.Delay(100);
			return get() ?? throw new TimeoutException();
		}

		private static void Run(string modemArgs, Func<MainViewModel, ModemViewModel, Task> body)
		{
			using (var loop = new UiLoop())
			using (var standIn = new StandIn(ConnectionTests.Modem, modemArgs))
				loop.Run(async () =>
				{
					var main = new MainViewModel();
					var _ = main.ConnectModem(main.CommunicationViewModel.GetTcpPort("127.0.0.1", standIn.Port.ToString()));
					await body(main, await Until(() => main.Devices.OfType<ModemViewModel>().FirstOrDefault(m => m.Inited)));
				}, 150);
		}

		private static string Image(int length, string path = null)
		{
			var data = new byte[length];
			new Random(length).NextBytes(data);
			data[length - 1] = 0; // not the XMODEM padding byte
			File.WriteAllBytes(path = path ?? Path.GetTempFileName(), data);
			return path;
		}

		[Fact]
		public void SetsRouteAndSwitchesModemType() => Run("--mcu", async (main, modem) =>
		{
			await modem.CheckRoute();
			Assert.Equal((DataInterface.Serial, "MDMSER", "UHF"), (modem.DataInterface, modem.Modem.Route, modem.Modem.JRadioModemType));
			modem.DataInterface = DataInterface.Wireless;
			Assert.Equal(OperationResult.Successful, await modem.SetModemRoute());
			Assert.Equal(OperationResult.Successful, await modem.SwitchModemType());
			// SwitchModemType read the modem again: the stand-in keeps the new route and type.
			Assert.Equal((DataInterface.Wireless, "MDMBT", "FH"), (modem.DataInterface, modem.Modem.Route, modem.Modem.JRadioModemType));
		});

		[Fact]
		public void RouteButtonsChooseTheirRoute() => Run("", async (main, modem) =>
		{
			// As the modem control's cmdBltRoute, then cmdSerRoute: the button's route, then SetModemRoute; CheckRoute reads the modem again.
			foreach (var route in new[] { DataInterface.Wireless, DataInterface.Serial })
			{
				modem.DataInterface = route;
				Assert.Equal(OperationResult.Successful, await modem.SetModemRoute());
				await modem.CheckRoute();
				Assert.Equal(route, modem.DataInterface);
			}
		});

		[Fact]
		public void UploadsFirmwareFileByXmodem()
		{
			var path = Image(4000);
			var got = Path.GetTempFileName();
			Run($"--out \"{got}\"", async (main, modem) =>
			{
				var progress = new List<IFwUploadStatus>();
				modem.PropertyChanged += (s, e) => { if (e.PropertyName == "FwUploadStatus") progress.Add(modem.FwUploadStatus); };
				await modem.FwUpload(path);
				Assert.Equal((ModemState.FwUpdated, OperationResult.Successful, false), (modem.State, modem.Result, modem.FwUpdating));
				Assert.Contains(progress, p => p.IsRebooting);
				Assert.Contains(progress, p => p.IsUploading && p.FileLoaded == 4000 && p.FileLength == 4000);
			});
			Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(got));
		}

		[Fact]
		public void FailedUploadEndsInError() => Run("", async (main, modem) =>
		{
			// A plain radio has no MCU to take an MCU image: it never enters the MCU command mode.
			await modem.McuUpload(Image(300));
			Assert.Equal((OperationResult.Failed, false), (modem.Result, modem.FwUpdating));
		});

		[Fact]
		public void ChecksDownloadsAndUploadsFirmwareFromUpdateService()
		{
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			var got = Path.GetTempFileName();
			string image = null;
			using (var service = new StandIn(ServiceExe, $"--dir \"{dir}\""))
				Run($"--out \"{got}\"", async (main, modem) =>
				{
					var uuid = modem.Modem.RadioInfo.Uuid.ToString();
					Image(10, Path.Combine(dir, uuid + "_3.1.9.xmd"));
					image = Image(3000, Path.Combine(dir, uuid + "_3.2.0.xmd"));
					var uri = Config.Instance.FwUri;
					Config.Instance.FwUri = $"http://127.0.0.1:{service.Port}/";
					try
					{
						var info = WebFwUpdater.CheckFwFromInternet(uuid);
						Assert.Equal((new Version(3, 2, 0, 0), uuid + "_3.2.0.xmd"), (info.Version, info.ShortComment));
						var temp = Path.Combine(Path.GetTempPath(), info.ShortComment);
						Assert.Equal(OperationResult.Successful, await modem.DownloadFirmware(info, temp));
						await modem.FwUpload(temp);
						Assert.Equal((ModemState.FwUpdated, OperationResult.Successful), (modem.State, modem.Result));
					}
					finally { Config.Instance.FwUri = uri; }
				});
			Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(got));
		}

		/// <summary>
		/// As the modem control (ModemControls) pairs: checks the receiver's pair driver, then a PairProcessor
		/// on the modem session, observed by both view models; then reads the modem's route and
		/// destination again and asks the receiver whether it is paired with the modem.
		/// </summary>
		private static async Task<bool> Pair(IGnssViewModel rc, ModemViewModel modem, bool pair)
		{
			if (pair) Assert.True(await rc.Modems.RefreshPairPortAndStateAsync());
			Assert.Equal("", pair ? await rc.Modems.CheckDevicesForPairingAsync() : await rc.Modems.CheckDevicesForUnpairingAsync(modem.PairedBlt));
			var proc = new PairProcessor(rc.Modems, modem.Session, (pair ? rc.Modems.PairDriverState.ModemPort : modem.PairedBlt).Last());
			bool res;
			using (proc.Subscribe(modem))
			using (proc.Subscribe(rc))
				res = pair ? await proc.Pair() : await proc.Unpair();
			await modem.CheckRoute();
			await modem.Session.GetBltInfo();
			modem.SetModemInfo();
			Assert.Equal(pair, await modem.CheckPairedGnss(rc));
			return res;
		}

		[Fact]
		public void PairsAndUnpairsWithReceiver()
		{
			// The receiver's pair driver (b on this model) set for a Bluetooth modem: mode off, port blt/b.
			var data = Path.GetTempFileName();
			File.WriteAllText(data, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/GnssStandIn/params.txt"))
				.Replace("b/mode=uhf", "b/mode=off").Replace("b/state=uhf", "b/state=off").Replace("b/port=/dev/ser/d", "b/port=/dev/blt/b"));
			using (var receiver = new StandIn(ConnectionTests.Receiver, $"--data \"{data}\""))
				Run("", async (main, modem) =>
				{
					var _ = main.ConnectGnss(main.CommunicationViewModel.GetTcpPort("127.0.0.1", receiver.Port.ToString()));
					var rc = await Until(() => main.Devices.OfType<ReceiverViewModel>().FirstOrDefault());
					var steps = new List<PairingState>();
					var infos = new List<string>();
					modem.PropertyChanged += (s, e) => { if (e.PropertyName == "PairingStatus") steps.Add(modem.PairingStatus.ModemState); };
					((INotifyPropertyChanged)rc.ActivityStatus).PropertyChanged += (s, e) => { if (e.PropertyName == "Info") infos.Add(rc.ActivityStatus.Info); };

					Assert.True(await Pair(rc, modem, true));
					Assert.Contains(PairingState.Completed, steps);
					Assert.Contains(infos, i => !string.IsNullOrEmpty(i));
					Assert.Equal(("0007804A21C3", DataInterface.Wireless), (modem.DestAddr, modem.DataInterface));
					Assert.Equal((rc, "blt/b"), (modem.Paired as ReceiverViewModel, modem.PairedBlt));

					// Both ends are cleared: the receiver no longer holds the modem's address (Pair asserts it).
					Assert.True(await Pair(rc, modem, false));
					Assert.Equal(("000000000000", DataInterface.Serial, null), (modem.DestAddr, modem.DataInterface, modem.Paired));
				});
		}

		[Fact]
		public void UpdateServiceOffersEachModemItsOwnFirmware()
		{
			// The MCU unit and the radio behind it get their own ids from modems.json, and the service a file for each.
			var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			using (var service = new StandIn(ServiceExe, $"--dir \"{dir}\""))
				Run("--mcu", async (main, modem) =>
				{
					var uuids = new[] { modem.Modem.McuInfo.Uuid.ToString(), modem.Modem.RadioInfo.Uuid.ToString() };
					Assert.DoesNotContain(new Utilities.UUID(string.Empty).ToString(), uuids);
					Assert.NotEqual(uuids[0], uuids[1]);
					foreach (var uuid in uuids) Image(10, Path.Combine(dir, uuid + "_1.0.bin"));
					var uri = Config.Instance.FwUri;
					Config.Instance.FwUri = $"http://127.0.0.1:{service.Port}/";
					try
					{
						foreach (var uuid in uuids) Assert.Equal(uuid + "_1.0.bin", WebFwUpdater.CheckFwFromInternet(uuid).ShortComment);
					}
					finally { Config.Instance.FwUri = uri; }
				});
		}
	}
}
