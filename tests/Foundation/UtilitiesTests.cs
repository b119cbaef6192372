using System;
using System.IO;
using System.Reflection;
using Utilities;
using Xunit;

namespace Tests.Foundation
{
    public class UtilitiesTests
    {
        [Fact]
        public void SettingSetIsReadBackAfterReloadFromFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var file = Path.Combine(dir, "Gnss.xml");
            // The directory does not exist yet, so CreateConfig or Set must create it for the
            // reload below to find the file.
            ConfigUtilities.CreateConfig(dir, file, "Gnss").Set("Port", 5017);
            // A second CreateConfig reads the file again, so the value comes from disk.
            Assert.Equal(5017, ConfigUtilities.CreateConfig(dir, file, "Gnss").GetInt("Port"));

            File.WriteAllText(file, "not xml");
            // A file that is not XML is reported as DravirixNetException.
            Assert.Throws<DravirixNetException>(() => ConfigUtilities.CreateConfig(dir, file, "Gnss"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoggerWritesInfoAndErrorLinesToItsFile()
        {
            var id = Guid.NewGuid().ToString("N");
            Logger.TraceInfo("info " + id);
            Logger.TraceError(new InvalidOperationException("error " + id));
            // The log name follows the entry assembly, which EntryAssembly.Init provides under the
            // test host.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"DRAVIRIX NET\Logs", Assembly.GetEntryAssembly().GetName().Name + ".log");
            // ReadWrite sharing lets the file open while Logger may still hold it for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = reader.ReadToEnd();
                Assert.Contains("info " + id, text);
                Assert.Contains("error " + id, text);
            }
        }

        // 45N 45E h=0 on WGS-84, and a point in the southern/western hemispheres.
        [Theory]
        [InlineData("{W84,+3194419.145,+3194419.145,+4487348.409}", 45.0, 45.0, 0.0)]
        [InlineData("{W84,+1799233.010,-5011279.006,-3500610.257}", -33.5, -70.25, 500.0)]
        public void CartesianTextToGeodeticTextAndBack(string text, double lat, double lon, double alt)
        {
            var xyz = ParseUtils.GetCartesianCoordinats(text);
            var ell = xyz.Ellipsoid;
            Transformation.XYZtoBLH(xyz.X, xyz.Y, xyz.Z, out var b, out var l, out var h, ell.SemiMajorAxis, ell.Flattening);
            var geoText = GeodeticUtilities.SetGeodeticCoordinates(new Geodetic(b, l, h) { EllipsoidString = xyz.EllipsoidString });

            Assert.Equal("W84", ParseUtils.ParseGeodeticCoordinateSys(geoText));
            var blh = ParseUtils.GetGeodeticCoordinats(geoText);
            // Latitude and longitude must match to 6 decimals, and altitude to 1 cm.
            Assert.Equal(lat, blh[0], 6);
            Assert.Equal(lon, blh[1], 6);
            Assert.InRange(blh[2] - alt, -0.01, 0.01);

            // Converting back with WGS-84 constants also checks that "W84" was parsed as that
            // ellipsoid. Each axis must come back within 1 cm.
            Transformation.BLHtoXYZ(Transformation.DegreesToRadians(blh[0]), Transformation.DegreesToRadians(blh[1]), blh[2],
                out var x, out var y, out var z, Ellipsoid.ELL_WGS_84.SemiMajorAxis, Ellipsoid.ELL_WGS_84.Flattening);
            Assert.InRange(x - xyz.X, -0.01, 0.01);
            Assert.InRange(y - xyz.Y, -0.01, 0.01);
            Assert.InRange(z - xyz.Z, -0.01, 0.01);
        }

        /// <summary>
        /// Missing parts become 0, and Rev and B give the third and fourth parts. Text without a
        /// version gives 0.0.0.0. "2.10" is minor 10, not 2.1.
        /// </summary>
        [Theory]
        [InlineData("1.2.3", "1.2.3.0")]
        [InlineData("1.2.3.4", "1.2.3.4")]
        [InlineData("Ver.2.10Rev3B4", "2.10.3.4")]
        [InlineData("Ver. 2.10", "2.10.0.0")]
        [InlineData("unknown", "0.0.0.0")]
        public void ModemFirmwareVersionTextIsParsed(string text, string version)
        {
            Assert.Equal(new Version(version), RadioFwVersion.ParseSoftVer(text).Version);
        }
    }
}
