/*
 * Converts coordinate strings in a braced, comma-separated text form to and from numbers.
 * GeodeticCoordinates builds geodetic strings, ParseGeodeticCoordinats splits them with one
 * regular expression, and GetGeodeticCoordinats turns the split parts back into signed decimal
 * degrees. Cartesian strings hold four fields: an ellipsoid name and X, Y and Z.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Utilities
{
    public static class ParseUtils
    {
        /// <summary>
        /// Matches two digit runs in braces, either of which may be empty, such as {12,34} or {,}.
        /// </summary>
        public static Regex FsRegEx = new Regex(@"{(\d*),(\d*)}");

        public static string[] ParseCartesian(string data)
        {
            // Lazy groups stop at the first comma or closing brace, so {WGS84,1.5,+2,-3} yields
            // WGS84, 1.5, +2 and -3.
            var regex = new Regex(@"{(.+?),(.+?),(.+?),(.+?)}");
            var match = regex.Match(data);
            if (!match.Success)
                return new string[0];
            return new List<string>()
            {
                match.Groups[1].Value,
                match.Groups[2].Value,
                match.Groups[3].Value,
                match.Groups[4].Value,
            }.ToArray();
        }

        /// <summary>
        /// Splits each absolute value into whole degrees, whole minutes and fractional seconds, and
        /// takes the hemisphere letter from the sign. For example, WGS84 with lat -33.5, lon 151.25
        /// and alt 10 gives {WGS84,S33d30m0.000000s,E151d15m0.000000s,10.0000}.
        /// </summary>
        public static string GeodeticCoordinates(string coordSys, double lat, double lon, double alt)
        {
            int gradusesLat = (int)Math.Abs(lat);
            var minutesLat = (Math.Abs(lat) - gradusesLat) * 60;
            int minutes = (int)minutesLat;
            var secondsLat = (minutesLat - minutes) * 60;
            int gradusesLon = (int)Math.Abs(lon);
            var minutesLon = (Math.Abs(lon) - gradusesLon) * 60;
            int minutesL = (int)minutesLon;
            var secondsLon = (minutesLon - minutesL) * 60;
            string geodetic = string.Format(CultureInfo.InvariantCulture, "{{{0},{1}{2}d{3}m{4:0.000000}s,{5}{6}d{7}m{8:0.000000}s,{9:0.0000}}}",
                coordSys, lat >= 0 ? "N" : "S", gradusesLat, minutes, secondsLat,
                lon >= 0 ? "E" : "W", gradusesLon, minutesL, secondsLon, alt);
            return geodetic;
        }

        public static string ParseGeodeticCoordinateSys(string value)
        {
            var regex = new Regex(@"{(.+?),([N|S])(.+?)d(.+?)m(.+?)s,([E|W])(.+?)d(.+?)m(.+?)s,(.+?)}");
            var match = regex.Match(value);

            if (match.Success)
                return match.Groups[1].Value;
            return string.Empty;
        }

        /// <summary>
        /// Returns nine parts in order: the latitude hemisphere, degrees, minutes and seconds, the
        /// same four for longitude, then altitude. Returns an empty array when the text does not
        /// match.
        /// </summary>
        public static string[] ParseGeodeticCoordinats(string geodeticValue)
        {
            var regex = new Regex(@"{(.+?),([N|S])(.+?)d(.+?)m(.+?)s,([E|W])(.+?)d(.+?)m(.+?)s,(.+?)}");
            var match = regex.Match(geodeticValue);
            if (!match.Success)
                return new string[0];

            return new[] { match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value,
                match.Groups[5].Value, match.Groups[6].Value, match.Groups[7].Value,
                match.Groups[8].Value, match.Groups[9].Value, match.Groups[10].Value };
        }


        /// <summary>
        /// Needs input that matches the pattern; for other input the parts array is empty and the
        /// first index throws. Seconds fold into minutes and minutes into degrees, so S, 33, 30, 0
        /// gives 33 + 30/60 = 33.5, stored as -33.5. Returns latitude, longitude and altitude.
        /// </summary>
        public static double[] GetGeodeticCoordinats(string geodeticValue)
        {
            var coords = ParseGeodeticCoordinats(geodeticValue);

            var tmpCoords = new List<double>();
            var min = int.Parse(coords[2]) + double.Parse(coords[3], CultureInfo.InvariantCulture)/60;
            var lat = int.Parse(coords[1]) + min/60;
            if (coords[0] == "S")
                tmpCoords.Add(-lat);
            else
                tmpCoords.Add(lat);

            min = int.Parse(coords[6]) + double.Parse(coords[7], CultureInfo.InvariantCulture)/60;
            var lon = int.Parse(coords[5]) + min/60;
            if (coords[4] == "W")
                tmpCoords.Add(-lon);
            else
                tmpCoords.Add(lon);

            tmpCoords.Add(double.Parse(coords[8], CultureInfo.InvariantCulture));
            return tmpCoords.ToArray();
        }


        public static Cartesian GetCartesianCoordinats(string cartesianValue)
        {
            var cartesian = new Cartesian();
            // A '+' is stripped before parsing. A field that still fails to parse leaves that
            // coordinate as a fresh Cartesian has it, and input without four fields returns the
            // fresh instance untouched.
            string[] coords = ParseCartesian(cartesianValue.Trim());
            if (coords.Length == 4)
            {
                cartesian.EllipsoidString = coords[0];
                double result;
                if (double.TryParse(coords[1].Replace(@"+", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                    cartesian.X = result;

                if (double.TryParse(coords[2].Replace(@"+", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                    cartesian.Y = result;

                if (double.TryParse(coords[3].Replace(@"+", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                    cartesian.Z = result;
            }

            return cartesian;
        }
    }
}
