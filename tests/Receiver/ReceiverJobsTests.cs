using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Controllers;
using Controllers.Rtpk;
using Gnss;
using Gnss.Greis;
using NetInterfaces;
using Tests.Communication;
using Tests.Controllers;
using Utilities;
using Xunit;
using static Tests.Controllers.ConnectionTests;

namespace Tests.ReceiverJobs
{
	/// <summary>
	/// Files, firmware, options, RTPK and real-time logging through the receiver view model, against the
	/// receiver, options-service, logger and converter stand-ins.
	/// </summary>
	public class ReceiverJobsTests : IClassFixture<ReceiverFixture>
	{
		/// <summary>
		/// Four levels above the test binary's folder. The stub paths under "stubs/" are combined
		/// with it.
		/// </summary>
		private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		private readonly ReceiverFixture _f;

		public ReceiverJobsTests(ReceiverFixture fixture) { _f = fixture; }

		/// <summary>
		/// A new folder on each call, with 32 hex digits and no hyphens. It is not removed
		/// afterwards.
		/// </summary>
		private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rcv8_" + Guid.NewGuid().ToString("N"))).FullName;

		private sealed class Seen<T> : IObserver<T>
		{
			/// <summary>
			/// The queue takes reports from any thread without a lock.
			/// </summary>
			public readonly ConcurrentQueue<T> Items = new ConcurrentQueue<T>();
			public Action<T> Then;
			public void OnNext(T value)
			{
				Items.Enqueue(value);
				// Unlike OnProgress in the channel tests, Then stays set and runs after every
				// report.
				Then?.Invoke(value);
			}
			public void OnError(Exception error) { }
			public void OnCompleted() { }
		}

		[Fact]
		public void UploadsListsDownloadsAndDeletesAFile() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var dir = TempDir();
			// A pattern with period 251, so a shifted or dropped chunk shows in the byte compare.
			// For example, byte 36 is 252 % 251 = 1.
			var bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 % 251)).ToArray();
			File.WriteAllBytes(Path.Combine(dir, "up.bin"), bytes);
			Assert.Equal(OperationResult.Success, await rc.StartUploadFile(Path.Combine(dir, "up.bin"), "up8.jps", null));
			Assert.Contains(rc.TelnerenFiles, f => f.Name == "log0601a.jps" && f.Size > 0);
			Assert.Equal(bytes.Length, rc.TelnerenFiles.Single(f => f.Name == "up8.jps").Size);

			var progress = new Seen<IFileLoadStatus>();
			// An empty result is success. The file is written as dir/down/up8.jps, under the
			// receiver's name.
			Assert.Equal("", await rc.StartDownloadFile(Path.Combine(dir, "down"), "up8.jps", progress));
			Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "down", "up8.jps")));
			// The last report shows the whole length loaded.
			Assert.Equal((bytes.Length, bytes.Length), (progress.Items.Last().FileLoaded, progress.Items.Last().FileLength));
			Assert.True(await rc.DeleteFile("up8.jps"));
			Assert.DoesNotContain(rc.TelnerenFiles, f => f.Name == "up8.jps");
			Assert.True(rc.IsActive);
		}, 90);

		/// <summary>
		/// A file the receiver lacks: its own error comes back, no file is left, and the channel's next command gets its reply.
		/// </summary>
		[Fact]
		public void DownloadOfMissingFileGivesReceiversError() => _f.Run(async () =>
		{
			var dir = TempDir();
			Assert.Contains("no such file: none8.jps", await _f.Rc.StartDownloadFile(dir, "none8.jps", null));
			Assert.False(File.Exists(Path.Combine(dir, "none8.jps")));
			Assert.True(await _f.Rc.CheckFileExists("log0601a.jps"));
		});

		/// <summary>
		/// A transfer cancelled by the user ends at once: the receiver keeps no file and the channel takes commands.
		/// </summary>
		[Fact]
		public void CancelledUploadLeavesNoFile() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var path = Path.Combine(TempDir(), "big.bin");
			File.WriteAllBytes(path, new byte[256 * 1024]);
			// The cancel is requested on every report, starting from the first.
			var progress = new Seen<IFileLoadStatus> { Then = _ => rc.CancelFileTransfer() };
			// A cancelled upload still returns Success.
			Assert.Equal(OperationResult.Success, await rc.StartUploadFile(path, "big8.jps", progress));
			// Only 128 of the 262144 bytes were reported before the transfer stopped.
			Assert.Equal(128, progress.Items.Last().FileLoaded);
			Assert.DoesNotContain(rc.TelnerenFiles, f => f.Name == "big8.jps");
			Assert.False(await rc.CheckFileExists("big8.jps"));
		});

		[Fact]
		public void StartsAndStopsRecording() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.Equal("", await rc.CreateFile("rec8.jps", 'c'));
			// At an interval of 0.5, the 1.6 s wait gives about 3.2 epochs. The range 2 to 5
			// leaves room for start-up.
			Assert.Equal("", await rc.StartFile('c', 0.5));
			await Task.Delay(1600);
			await rc.RefreshFileList();
			var file = rc.TelnerenFiles.Single(f => f.Name == "rec8.jps");
			Assert.Equal((true, 'c'), (file.IsRecording, file.Port));
			Assert.InRange(await rc.GetCurEpochAsync('c'), 2, 5);
			Assert.Equal("", await rc.StoptFile('c'));
			await rc.UpdateFileList();
			Assert.False(file.IsRecording);
			var size = await rc.GetFileSizeAsync("rec8.jps");
			await Task.Delay(1100);
			// 1.1 s is more than two intervals, so an unchanged size shows recording really
			// stopped.
			Assert.Equal(size, await rc.GetFileSizeAsync("rec8.jps"));
			Assert.True(size > 0 && await rc.DeleteFile("rec8.jps"));
		});

		[Fact]
		public void UpdatesFirmwareWithProgress() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var fw = Path.Combine(TempDir(), "TR2_4.3.01.ldr");
			File.WriteAllBytes(fw, Enumerable.Range(0, 5000).Select(i => (byte)(i % 200)).ToArray());
			Assert.True(rc.CheckFwUpToDate("TR2_4.2.07.ldr"));
			Assert.False(rc.CheckFwUpToDate(fw));
			var progress = new Seen<IFileLoadStatus>();
			Assert.Equal(OperationResult.Success, await rc.UpdateFw(new[] { fw }, progress));
			var loaded = progress.Items.Select(p => p.FileLoaded).ToList();
			// Progress never goes backwards.
			Assert.Equal(loaded.OrderBy(x => x), loaded);
			Assert.Equal((5000, 5000), (loaded.Last(), progress.Items.Last().FileLength));
			Assert.True(rc.IsActive);
		}, 60);

		/// <summary>
		/// A file made for this receiver (id and SHA1 of its option commands) is uploaded; one for another receiver
		/// and one whose hash does not match are refused; the service hands the same commands back.
		/// </summary>
		[Fact]
		public void OptionsFromReceiverFileAndService() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var dir = TempDir();
			await rc.LoadOptions();
			Assert.Equal(new[] { "GPS", "GLO", "GAL", "RTK" }, rc.Options.Select(o => o.Code));
			var gal = rc.Options[2];
			// The date is formatted with the current culture's short pattern, as the option shows
			// it.
			Assert.Equal(("Galileo (GAL)", "yes", 0, 1, new DateTime(2026, 12, 31).ToString("d")),
				(gal.Option, gal.CurrentDecode(), gal.PurchasedRaw, gal.LeasedRaw, gal.Date));

			// The hash is taken over these \n-separated commands in UTF-8. bad.oaf is hashed over
			// the text plus "1", so its hash cannot match.
			const string text = "set,/par/opts/GAL/purchased,1\nset,/par/opts/GAL/leased,0\nset,/par/opts/GAL/date,0";
			string Oaf(string id, string hash) => $"<root><id>{id}</id><oaf>{text}</oaf><hash>{hash}</hash></root>";
			var sha1 = CRC8_SHA1.CalculateSHA1(text, Encoding.UTF8);
			File.WriteAllText(Path.Combine(dir, rc.Id + "_20261201.oaf"), Oaf(rc.Id, sha1));
			File.WriteAllText(Path.Combine(dir, "other.oaf"), Oaf("OTHER00001", sha1));
			File.WriteAllText(Path.Combine(dir, "bad.oaf"), Oaf(rc.Id, CRC8_SHA1.CalculateSHA1(text + "1", Encoding.UTF8)));
			Assert.Throws<DravirixNetException>(() => rc.GetOptionsFromFile(Path.Combine(dir, "other.oaf")));
			Assert.Throws<DravirixNetException>(() => rc.GetOptionsFromFile(Path.Combine(dir, "bad.oaf")));
			var lines = rc.GetOptionsFromFile(Path.Combine(dir, rc.Id + "_20261201.oaf"));
			var result = await rc.UploadOptions(lines);
			Assert.Equal((3, 3), (result.Count, result.Loaded));
			// After an upload the options list is cleared until LoadOptions reads it again.
			Assert.Null(rc.Options);
			await rc.LoadOptions();
			// A date of 0 is shown as "---".
			Assert.Equal(("yes", 1, 0, "---"), (rc.Options[2].CurrentDecode(), rc.Options[2].PurchasedRaw, rc.Options[2].LeasedRaw, rc.Options[2].Date));

			using (var service = new StandIn("stubs/OafService/bin/Debug/net48/OafService.exe", "--dir " + dir))
			{
				// Config is shared, so every later use in this process sees this service address.
				Config.Instance.OafUri = $"http://127.0.0.1:{service.Port}/";
				Assert.True(await rc.CheckOptions(rc.OafServiceClient));
				// Mono's WCF client completes a call on the caller's SynchronizationContext, so a call made
				// while the UI loop waits for it would never end: call from a pool thread here.
				var options = await Task.Run(() => rc.DownloadOptions(rc.OafServiceClient, TimeSpan.FromSeconds(10)));
				Assert.Equal(lines, options.Select(o => o.data));
			}
		});

		[Fact]
		public void RtpkJobRunsToReadyAndItsReportIsRead() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			rc.CreateRtpkModel();
			var rtpk = (RtpkViewModel)rc.RtpkViewModel;
			await rtpk.InitAsync(rc);
			rtpk.Collector.NewName = "rtpk8.jps";
			Assert.Equal(OperationResult.Success, await rtpk.StartCollectingAsync(rc, 'd'));
			Assert.Equal(("rtpk8.jps", RtpkState.Ready), (rtpk.Collector.CurrentName, rtpk.Processor.RtpkStatus.State));
			// 2.5 s is given for at least two epochs to be recorded.
			await Task.Delay(2500);
			await rtpk.UpdateCollectorAsync(rc);
			Assert.True(rtpk.Collector.Epochs >= 2);
			Assert.Equal(OperationResult.Success, await rtpk.StopCollectingAsync(rc, 'd'));

			Assert.Equal(OperationResult.Success, await rtpk.StartProcessingAsync(rc));
			await rtpk.StartUpdateAsync(rc);
			Assert.Equal((RtpkState.Ready, 0, "rtpk8.json"), (rtpk.Processor.RtpkStatus.State, rtpk.Processor.RtpkStatus.ErrorCode, rtpk.Processor.CurReport));
			Assert.Equal(OperationResult.Success, rc.ActivityStatus.Result);
			await rtpk.UpdateReportAsync(rc, rtpk.Processor.CurReport);
			var report = rtpk.Processor.RtpkReport;
			Assert.True(report.NumFixed >= rtpk.Collector.Epochs);
			// BLH[0] holds a double's bytes in Base64. BitConverter reads them in the machine's
			// byte order.
			Assert.Equal(55.7522, BitConverter.ToDouble(Convert.FromBase64String((string)report.BLH[0]), 0), 4);
		}, 60);

		/// <summary>
		/// A run whose input is gone ends in an error, which keeps the job polling until Stop processing.
		/// </summary>
		[Fact]
		public void RtpkRunEndingInErrorIsStopped() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			rc.CreateRtpkModel();
			var rtpk = (RtpkViewModel)rc.RtpkViewModel;
			var path = Path.Combine(TempDir(), "gone.bin");
			File.WriteAllBytes(path, new byte[16]);
			Assert.Equal(OperationResult.Success, await rc.StartUploadFile(path, "gone8.jps", null));
			Assert.Equal(OperationResult.Success, await rtpk.Processor.SetRtpkFileAsync(rc, "gone8.jps"));
			Assert.True(await rc.DeleteFile("gone8.jps"));
			Assert.Equal(OperationResult.Success, await rtpk.StartProcessingAsync(rc));
			var update = rtpk.StartUpdateAsync(rc);
			Assert.True(await Until(() => rtpk.Processor.RtpkStatus.State == RtpkState.Error));
			await Task.Delay(1500);
			// The update keeps polling 1.5 s after the Error state; only StopUpdate ends it.
			Assert.False(update.IsCompleted);
			rtpk.StopUpdate();
			Assert.Same(update, await Task.WhenAny(update, Task.Delay(3000)));
		});

		/// <summary>
		/// The RTPK tab's collecting: a new file recorded on a log, stopped, then continued into the same file, with RTCM3.
		/// </summary>
		[Fact]
		public void RtpkCollectingStartsStopsAndContinues() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			rc.CreateRtpkModel();
			var rtpk = (RtpkViewModel)rc.RtpkViewModel;
			await rtpk.InitAsync(rc);
			rtpk.Collector.NewName = "col8.jps";
			Assert.Equal(OperationResult.Success, await rtpk.StartCollectingAsync(rc, 'e'));
			await Task.Delay(1500);
			Assert.Equal(OperationResult.Success, await rtpk.StopCollectingAsync(rc, 'e'));
			await rtpk.UpdateCollectorAsync(rc);
			Assert.Equal(("col8.jps", false), (rtpk.Collector.CurrentName, rtpk.Collector.IsRecording));
			var size = await rc.GetFileSizeAsync("col8.jps");
			Assert.True(size > 0);

			Assert.Equal(OperationResult.Success, await rtpk.ContinueCollectingAsync(rc, 'e'));
			await Task.Delay(1500);
			await rtpk.UpdateCollectorAsync(rc);
			Assert.Equal(('e', true), (rtpk.Collector.CurrentPort, rtpk.Collector.IsRecording));
			Assert.True(rtpk.Collector.Epochs >= 1 && await rc.GetFileSizeAsync("col8.jps") > size);
			Assert.Equal(OperationResult.Success, await rtpk.StopCollectingAsync(rc, 'e'));
			// The file carries the rover's RTCM3 output: 1006 frames (0xD3, length 21, message number 0x3EE).
			var dir = TempDir();
			Assert.Equal("", await rc.StartDownloadFile(dir, "col8.jps", null));
			var bytes = File.ReadAllBytes(Path.Combine(dir, "col8.jps"));
			// RTCM3 frames start with 0xD3. Byte 2 is the low 8 bits of the length (21); byte 1
			// holds its top bits, zero here, and is not checked. The 12-bit message number spans
			// byte 3 and the high nibble of byte 4: 0x3E then 0xE gives 0x3EE = 1006. The count of
			// Length - 5 keeps i + 4 inside the array.
			Assert.Contains(Enumerable.Range(0, bytes.Length - 5), i => bytes[i] == 0xD3 && bytes[i + 2] == 21 && bytes[i + 3] == 0x3E && bytes[i + 4] >> 4 == 0xE);
		}, 60);

		[Fact]
		public void RealTimeLoggingWritesReportsAndConvertsFiles() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var dir = TempDir();
			Config.Instance.RealTimeLoggerPath = Path.Combine(Root, "stubs/RealTimeLogger/bin/Debug/net48/RealTimeLogger.exe");
			var job = new ScheduleJob
			{
				Path = dir, Period = 1, Interval = 0.5, Messages = OutputMessages.Proprietary, Prefics = "rt", Rinex = true,
				RinexSettings = new RinexSettings { Convertor = Path.Combine(Root, "stubs/TELNEREN2RNX/bin/Debug/net48/TELNEREN2RNX.exe"), RinexVersion = "3.02", CommandLine = "-o=" + dir }
			};
			var logger = await rc.LockRealTimeChannel(rc.Sessions.Single(), job);
			var seen = new Seen<string>();
			logger.Subscribe(seen);
			// While the channel is locked for real-time logging, the receiver is not active.
			Assert.False(rc.IsActive);
			Assert.True(await Until(() => logger.Counter >= 0, 20));
			Assert.True(logger.IsStarted);
			Assert.Contains(seen.Items, s => s.Contains("Log file closed : rt"));
			var first = Directory.GetFiles(dir, "rt*.telneren").OrderBy(f => f).First();
			Assert.True(new FileInfo(first).Length > 0);

			rc.ReleaseRealTimeChannel();
			// The RINEX file name is the log's name plus a two-digit UTC year and "O". RINEX 3
			// epoch lines start with "> " and the four-digit year.
			var rinex = Path.Combine(dir, Path.GetFileNameWithoutExtension(first) + "." + DateTime.UtcNow.ToString("yy") + "O");
			Assert.True(await Until(() => File.Exists(rinex) && File.ReadAllText(rinex).Contains("> " + DateTime.UtcNow.ToString("yyyy")), 20));
			Assert.True(rc.IsActive);
			Assert.Equal((false, "Finished"), (logger.IsStarted, logger.Status));
		}, 60);

		[Fact]
		public void ReadsBaseParams() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			await rc.GetBaseParams();
			Assert.Equal((false, 0, 3), (rc.BaseParams.Valid, rc.BaseParams.StationId, rc.BaseParams.Xyz.Length));
			Assert.Equal("N00d00m00.000000s", rc.BaseParams.Geo[0]);
		});

		[Fact]
		public void SendsFreeEvent() => _f.Run(async () => Assert.True(await _f.Rc.SendFreeEvent("site8", "JAVTRIUMPH_2A", "1.500", true)));

		/// <summary>
		/// The marked files go into the cache folder; a cancel at the start of a transfer ends it and unmarks the rest.
		/// </summary>
		[Fact]
		public void DownloadsMarkedFilesIntoCacheAndCancels() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			await rc.RefreshFileList();
			var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), global::Controllers.Constants.AppPath, "Files", rc.Id);
			var file = rc.TelnerenFiles.Single(f => f.Name == "log0601a.jps");
			file.State = TelnerenFileState.Selected;
			await rc.StartDownload();
			Assert.Equal(file.Size, new FileInfo(Path.Combine(cache, "log0601a.jps")).Length);

			// The file is deleted so that a second fetch of it would show.
			File.Delete(Path.Combine(cache, "log0601a.jps"));
			foreach (var f in rc.TelnerenFiles.Where(f => f.Name.EndsWith("0601a.jps") || f.Name.EndsWith("0601b.jps")))
				f.State = TelnerenFileState.Selected;
			var download = rc.StartDownload();
			// The cancel lands while base0601b.jps transfers. The final assertion relies on
			// log0601a.jps coming later in the transfer order.
			Assert.True(await Until(() => rc.CurrentTransferring == "base0601b.jps"));
			rc.CancelAllFileCashing();
			await download;
			// The cancelled file is left shorter than its size on the receiver.
			Assert.True(new FileInfo(Path.Combine(cache, "base0601b.jps")).Length < rc.TelnerenFiles.Single(f => f.Name == "base0601b.jps").Size);
			Assert.False(File.Exists(Path.Combine(cache, "log0601a.jps")));
		}, 60);

		[Fact]
		public void SetsCurrentFileParams() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.Equal("", await rc.SetCurFileParams('b', 10, 0.5, "def"));
			var replies = await rc.GetParams(new IGreisCommand[] { new GreisCommand(GreisCommandType.print, "m", "/par/out/elm/cur/file/b"),
				new GreisCommand(GreisCommandType.print, "p", "/par/log/b/sc/period") });
			// SetCurFileParams writes 10 to the file's elm and 0.5 to log b's period.
			Assert.Equal(new[] { "10", "0.5" }, replies.Select(r => r.Reply.Trim()));
		});
	}
}
