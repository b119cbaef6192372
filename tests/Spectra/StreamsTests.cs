using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Controllers;
using Controllers.Receiver;
using Gnss;
using Gnss.Calib;
using Tests.Communication;
using Tests.Controllers;
using Xunit;
using static Tests.Controllers.ConnectionTests;

namespace Tests.Spectra
{
	/// <summary>
	/// Gyroscope calibration and the compass (non-epoch) stream through the receiver view model.
	/// </summary>
	public class StreamsTests : IClassFixture<ReceiverFixture>
	{
		private readonly ReceiverFixture _f;

		public StreamsTests(ReceiverFixture fixture) { _f = fixture; }

		[Fact]
		public void GyroCalibratedToCompleted() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.True(await rc.RcModel.CheckHasGyro());
			var gyro = new CalibGyroProcess { Receiver = rc.RcModel, IsActivated = true };
			gyro.Init();
			Assert.Equal("", await gyro.StartCalibrate());
			for (var i = 0; i < 40 && !gyro.IsCompleted; i++)
			{
				await Task.Delay(100);
				await gyro.UpdateProgressAsync();
			}
			Assert.True(gyro.IsCompleted);
			Assert.Equal("", await gyro.SaveCalibrate());
			await rc.GyroUpdate();
			Assert.True(rc.Gyro.Result && rc.Gyro.IsMatrixCalculated && rc.Gyro.IsOffsetsCalculated);
			Assert.Equal(("1.012 0.994 1.007", "0.35"), (rc.Gyro.ReportParams["coeffs"], rc.Gyro.ReportParams["w"]));
		});

		[Fact]
		public void CompassStreamReachesNonEpochStreamer() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var s = rc.NonEpochStream;
			await rc.StartNonEpochStream(new[] { GreisParamUtilities.CompassEpoch });
			Assert.True(await Until(() => s.MrComp != null && s.AccMag != null && s.Av != null));
			Assert.True(await rc.CheckCompassStream());
			var (mr, o) = (s.MrComp, s.Orientation); // 10 Hz: the orientation may be of a message or two later
			Assert.InRange(o.Heading - (45 + mr.Time / 1000.0) % 360, -0.5, 0.5);
			Assert.Equal((2.0, -1.5, 0.3), (Math.Round(o.Pitch, 3), Math.Round(o.Roll, 3), Math.Round(o.RmsRoll, 3)));
			Assert.Equal(50.92, s.AccMag.Magnitude, 2);
			await rc.StopNonEpochStream(new[] { GreisParamUtilities.DmCompassEpoch });
			Assert.False(await rc.CheckCompassStream());
		});
	}

	/// <summary>
	/// A four-antenna receiver (the stand-in reporting model Qua3) connected through the main view model.
	/// </summary>
	public sealed class MultiAntFixture : ReceiverFixture
	{
		public MultiAntFixture() : base("--model Qua3")
		{
		}
	}

	/// <summary>
	/// Multi-antenna orientation (AR, and the baselines of the epoch's mr) at 1 Hz and 10 Hz.
	/// </summary>
	public class MultiAntStreamsTests : IClassFixture<MultiAntFixture>
	{
		private readonly MultiAntFixture _f;

		public MultiAntStreamsTests(MultiAntFixture fixture) { _f = fixture; }

		[Fact]
		public void OrientationAndBaselinesReachConsumers() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			Assert.Equal((true, 4), (rc.IsMultiAnt, rc.AntCount));
			await rc.MultiAntOrientationStart();
			Assert.True(await Until(() => rc.NonEpochStream.Orientation != null));
			var o = rc.NonEpochStream.Orientation;
			Assert.Equal((2.0, -1.5, 0.2, 0.3, 0.1), (Math.Round(o.Pitch, 3), Math.Round(o.Roll, 3), Math.Round(o.RmsPitch, 3), Math.Round(o.RmsRoll, 3), Math.Round(o.RmsHeading, 3)));
			await rc.StartEpoch();
			Assert.True(await Until(() => rc.EpochStream.Epoch != null));
			var lines = rc.EpochStream.Epoch.Orientation.BLines;
			await rc.EpochStreamComplete();
			Assert.Equal(3, lines.Length);
			Assert.All(lines, b => Assert.Equal(1, Math.Sqrt(b.X * b.X + b.Y * b.Y + b.Z * b.Z), 3));
			await rc.MultiAntOrientationStop();
		});

		[Fact]
		public void TenHzOrientationAndReset() => _f.Run(async () =>
		{
			var rc = _f.Rc;
			var times = new List<uint>();
			rc.NonEpochStream.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Ar" && rc.NonEpochStream.Ar is var ar && ar != null) lock (times) times.Add(ar.Time);
			};
			async Task<double> Period() // the median time step of the next messages (one may be of the former rate)
			{
				lock (times) times.Clear();
				Assert.True(await Until(() => times.Count >= 5));
				lock (times) return times.Zip(times.Skip(1), (a, b) => (double)b - a).OrderBy(d => d).ElementAt(2);
			}
			await rc.MultiAntOrientationStart();
			await rc.Em10HzOrient();
			Assert.InRange(await Period(), 70, 130);
			await rc.Reset10HzOrient();
			Assert.InRange(await Period(), 900, 1100);
			await rc.MultiAntOrientationStop();
		});
	}
}
