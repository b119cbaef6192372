/*
 * Turns one NMEA GGA sentence into a flat object of its comma-separated fields, with latitude and
 * longitude as signed decimal degrees. GetNmeaParser is the entry point: it rejects empty input,
 * calls Parse, and turns any parse failure into a logged DravirixNetException. Parse fills a
 * property only when its field exists and is non-empty, so absent fields keep their defaults, and
 * Invalid then reports whether either hemisphere field was missing. Coordinates are read by
 * regular expressions over the whole sentence rather than from the split fields. Parse does not
 * use NmeaSolution or NmeaPoint.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utilities
{
    class Nmea
    {
        /// <summary>
        /// Bare pair of X and Y values; nothing in this file fills it.
        /// </summary>
        public class NmeaPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        /// <summary>
        /// Members are numbered 0 to 8 in declaration order, so each member's value equals the
        /// leading digit of its label.
        /// </summary>
        public enum NmeaSolution
        {
            [LocalizedEnum("0 Fix not available or invalid", NameResourceType = typeof(LocalResources.Properties.Resources))]
            Invalid = 0,

            [LocalizedEnum("1 GPS SPS Mode (single point mode), fix valid", NameResourceType = typeof(LocalResources.Properties.Resources))]
            StandAlone,

            [LocalizedEnum("2 Differential GPS SPS Mode, fix valid", NameResourceType = typeof(LocalResources.Properties.Resources))]
            DGPS,

            [LocalizedEnum("3 GPS PPS Mode (single point mode), fix valid", NameResourceType = typeof(LocalResources.Properties.Resources))]
            PpsMode,

            [LocalizedEnum("4 RTK fixed", NameResourceType = typeof(LocalResources.Properties.Resources))]
            RtkFixed,

            [LocalizedEnum("5 RTK float", NameResourceType = typeof(LocalResources.Properties.Resources))]
            RtkFloat,

            [LocalizedEnum("6 Estimated (dead reckoning) mode", NameResourceType = typeof(LocalResources.Properties.Resources))]
            Estimated,

            [LocalizedEnum("7 Manual input mode", NameResourceType = typeof(LocalResources.Properties.Resources))]
            Manual,

            [LocalizedEnum("8 Simulator mode", NameResourceType = typeof(LocalResources.Properties.Resources))]
            Simulator
        }

        /// <summary>
        /// Holds the fields of one GGA sentence by split index: 0 header, 1 time, 2 and 3 latitude
        /// and hemisphere, 4 and 5 longitude and hemisphere, 6 fix indicator, 7 satellites, 8 HDOP,
        /// 9 and 10 altitude and unit, 11 and 12 geoid height and unit, 13 age, and 14 station id
        /// with the checksum attached.
        /// </summary>
        public class NmeaGgaParser
        {
            /// <summary>
            /// Two-digit degrees followed by decimal minutes, then a comma and the hemisphere
            /// letter; for example 4807.038,N gives groups 48, 07.038 and N.
            /// </summary>
            private static readonly Regex LatRegEx = new Regex(@"(\d{2})(\d+\.\d+),([N,S])");

            /// <summary>
            /// Same shape as the latitude pattern but with three degree digits, so 01131.000,E
            /// gives groups 011, 31.000 and E.
            /// </summary>
            private static readonly Regex LonRegEx = new Regex(@"(\d{3})(\d+\.\d+),([W,E])");

            public string Header { get; set; }
            /// <summary>
            /// Kept as the raw hhmmss.ss number, so 123519.00 becomes 123519 and is not converted
            /// to a time of day.
            /// </summary>
            public double Time { get; set; }
            /// <summary>
            /// Signed decimal degrees: positive north, negative south.
            /// </summary>
            public double Lattitude { get; set; }
            public char LattitudeHemisphere { get; set; }
            public double Longitude { get; set; }
            public char LongitudeHemisphere { get; set; }
            public int PositionFixIndicator { get; set; }
            public int Satelites { get; set; }
            public double Hdop { get; set; }
            public double Altitude { get; set; }
            public char AltitudeMeters { get; set; }
            public double GeoidHeight { get; set; }
            public char GeoidHeightMeters { get; set; }
            public double Age { get; set; }
            public int Diff { get; set; }
            public string ChecSum { get; set; }

            /// <summary>
            /// True when field 3 or 5 was missing or empty, because the hemisphere chars then keep
            /// their default '\0'.
            /// </summary>
            public bool Invalid { get { return LattitudeHemisphere == 0 || LongitudeHemisphere == 0; } }

            public static NmeaGgaParser Parse(string gga)
            {
                // Numbers are parsed with the invariant culture because the sentence always uses
                // '.' as the decimal point. A malformed number throws here, and GetNmeaParser
                // reports that as DravirixNetException.
                var data = gga.Split(',');
                
                // Header is the first field, such as $GPGGA. ChecSum is the whole text after the
                // last comma, so it still includes the final field before the '*'.
                var gpsData = new NmeaGgaParser()
                {
                    Header = data.ToList().FirstOrDefault(),
                    ChecSum = data.ToList().LastOrDefault()
                };
                if (data.Length > 1 && !string.IsNullOrEmpty(data[1]))
                    gpsData.Time = double.Parse(data[1], CultureInfo.InvariantCulture);
                // Field 2 only decides whether to parse; the value comes from the first LatRegEx
                // match anywhere in the sentence.
                if (data.Length > 2 && !string.IsNullOrEmpty(data[2]))
                    gpsData.Lattitude = ParseCoordinates(LatRegEx, gga);
                // char.Parse throws unless the field is exactly one character, and that exception
                // ends the parse through GetNmeaParser.
                if (data.Length > 3 && !string.IsNullOrEmpty(data[3]))
                    gpsData.LattitudeHemisphere = char.Parse(data[3]);
                if (data.Length > 4 && !string.IsNullOrEmpty(data[4]))
                    gpsData.Longitude = ParseCoordinates(LonRegEx, gga);
                if (data.Length > 5 && !string.IsNullOrEmpty(data[5]))
                    gpsData.LongitudeHemisphere = char.Parse(data[5]);
                if (data.Length > 6 && !string.IsNullOrEmpty(data[6]))
                    gpsData.PositionFixIndicator = int.Parse(data[6], CultureInfo.InvariantCulture);
                if (data.Length > 7 && !string.IsNullOrEmpty(data[7]))
                    gpsData.Satelites = int.Parse(data[7], CultureInfo.InvariantCulture);
                if (data.Length > 8 && !string.IsNullOrEmpty(data[8]))
                    gpsData.Hdop = double.Parse(data[8], CultureInfo.InvariantCulture);
                if (data.Length > 9 && !string.IsNullOrEmpty(data[9]))
                    gpsData.Altitude = double.Parse(data[9], CultureInfo.InvariantCulture);
                if (data.Length > 10 && !string.IsNullOrEmpty(data[10]))
                    gpsData.AltitudeMeters = char.Parse(data[10]);
                if (data.Length > 11 && !string.IsNullOrEmpty(data[11]))
                    gpsData.GeoidHeight = double.Parse(data[11], CultureInfo.InvariantCulture);
                if (data.Length > 12 && !string.IsNullOrEmpty(data[12]))
                    gpsData.GeoidHeightMeters = char.Parse(data[12]);
                if (data.Length > 13 && !string.IsNullOrEmpty(data[13]))
                    gpsData.Age = double.Parse(data[13], CultureInfo.InvariantCulture);
                // The last field carries the checksum after '*', for example 0000*47, so only the
                // part before '*' is parsed, which gives 0.
                if (data.Length > 14 && !string.IsNullOrEmpty(data[14].Split('*')[0]))
                    gpsData.Diff = int.Parse(data[14].Split('*')[0], CultureInfo.InvariantCulture);
                
                return gpsData;
            } 

            /// <summary>
            /// Converts degrees and minutes to decimal degrees: 4807.038,N gives 48 + 7.038 / 60 =
            /// 48.1173. South and west return the negated value.
            /// </summary>
            private static double ParseCoordinates(Regex regEx, string gga)
            {
                var coordMatch = regEx.Match(gga);

                if (coordMatch.Groups.Count != 4)
                    return 0;

                var geoCord = double.Parse(coordMatch.Groups[1].ToString(), CultureInfo.InvariantCulture) + (double.Parse(coordMatch.Groups[2].ToString(), CultureInfo.InvariantCulture) / 60);

                var hemisphere = coordMatch.Groups[3].ToString();
                if (hemisphere == "N" || hemisphere == "E")
                    return geoCord;
                return -geoCord;
            }

            /// <summary>
            /// Rejects null or empty input. Any parse failure is logged and rethrown as
            /// DravirixNetException carrying the trimmed sentence.
            /// </summary>
            public static NmeaGgaParser GetNmeaParser(string gga)
            {
                if (string.IsNullOrEmpty(gga))
                    throw new ArgumentException("gga");
                try
                {
                    return Parse(gga);
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                    // Only the trimmed sentence reaches the caller; the original exception is kept
                    // only in the trace log.
                    throw new DravirixNetException(gga.Trim());
                }
            }
        }
    }
}
