/*
 * Converts between decimal degrees and degree-minute-second form for latitude and longitude,
 * either as a display string or as a CoordinateStruct of text fields, and back again. Both forward
 * conversions split the absolute value the same way, and they carry a seconds value that rounds up
 * to 60 into the minutes and then the degrees. The sign becomes a W/E or S/N heading.
 */
using System;
using System.Globalization;

namespace Utilities
{
    public class Coordinates
    {
        public enum CoordinateType
        {
            Longitude,
            Latitude
        }

        /// <summary>
        /// Text fields for degrees, minutes, seconds and heading, so they can be edited and parsed
        /// back by DmStoDDStruct.
        /// </summary>
        public class CoordinateStruct
        {
            public string DD;
            public string Mm;
            public string Ss;

            public string Heading;
        }

        public static CoordinateStruct DDtoDMSStruct(double coord, CoordinateType type)
        {
            var x = coord;

            var CStruct = new CoordinateStruct();

            // The flag named positive is true for negative input and selects the W or S heading.
            var positive = x < 0;

            x = Math.Abs(x);

            var degrees = Math.Floor(x);

            x -= degrees;
            x *= 60;
            var minutes = Math.Floor(x);
            x -= minutes;
            x *= 60;
            // Example: 37.5 gives 37 degrees, 30 minutes and 0 seconds; seconds keep up to 8
            // decimals.
            var seconds = Math.Round(x, 8);

            // When rounding lifts the seconds to 60, they reset to zero and carry into the
            // minutes, and 60 minutes in turn carry into the degrees.
            if (seconds >= 60)
            {
                seconds = 0;
                minutes++;
                if (minutes >= 60)
                {
                    minutes = 0;
                    degrees++;
                }
            }

            char trash;
            // Char.TryParse of "0" yields the character '0', which is used as the padding
            // character below.
            Char.TryParse("0", out trash);

            CStruct.DD = degrees.ToString(CultureInfo.InvariantCulture);
            CStruct.Mm = minutes.ToString(CultureInfo.InvariantCulture).PadLeft(2, trash);
            // PadLeft changes only single-digit values: 5 becomes "05", while 5.5 stays "5.5".
            CStruct.Ss = seconds.ToString(CultureInfo.InvariantCulture).PadLeft(2, trash);

            switch (type)
            {
                case CoordinateType.Longitude:
                   CStruct.Heading = positive ? "W" : "E";
                    break;
                case CoordinateType.Latitude:
                    CStruct.Heading = positive ? "S" : "N";
                    break;
            }

            return CStruct;
        }

        /// <summary>
        /// Returns false, with value 0, if any of the three fields fails to parse; a W longitude or
        /// S latitude is negated, and any other heading counts as positive.
        /// </summary>
        public static bool DmStoDDStruct(CoordinateStruct data, CoordinateType type, out double value)
        {
            value = 0;
            var positive = false;
            switch (type)
            {
                case CoordinateType.Longitude:
                    positive = data.Heading == "W";
                    break;
                case CoordinateType.Latitude:
                    positive = data.Heading == "S";
                    break;
            }

            double DDval, MMval, SSval;

            // AllowDecimalPoint admits no sign or whitespace, so "-5" or " 5" fails; null fields
            // also fail rather than throw.
            var succArr = new[]
            {
                double.TryParse(data.DD, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out DDval),
                double.TryParse(data.Mm, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out MMval),
                double.TryParse(data.Ss, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out SSval)
            };


            if (!succArr[0] || !succArr[1] || !succArr[2])
                return false;


            // Example: "37", "30", "0" with heading S gives 37.5, which is then negated to -37.5.
            value = DDval + MMval/60 + SSval/3600;

            if (positive)
            {
                value = value*-1;
            }

            return true;
        }




        /// <summary>
        /// Keeps up to 8 decimals in the seconds.
        /// </summary>
        public static string DDtoDMS(double coordinate, CoordinateType type)
        {
            return DDtoDMS(coordinate, type, 8);
        }

        public static string DDtoDMS(double coordinate, CoordinateType type, int round)
        {
            var positive = coordinate < 0;

            coordinate = Math.Abs(coordinate);

            var degrees = Math.Floor(coordinate);

            coordinate -= degrees;
            coordinate *= 60;
            var minutes = Math.Floor(coordinate);
            coordinate -= minutes;
            coordinate *= 60;
            var seconds = Math.Round(coordinate, round);

            if (seconds >= 60)
            {
                seconds = 0;
                minutes++;
                if(minutes >= 60)
                {
                    minutes = 0;
                    degrees++;
                }
            }

            char trash;
            Char.TryParse("0", out trash);

            var ddStr = degrees.ToString(CultureInfo.InvariantCulture);
            var mmStr = minutes.ToString(CultureInfo.InvariantCulture).PadLeft(2, trash);
            var ssStr = seconds.ToString(CultureInfo.InvariantCulture).PadLeft(2, trash);


            // Example: -122.25 as a longitude gives 122°15'00"W.
            var resultString = string.Format(CultureInfo.InvariantCulture, "{0}°{1}'{2}\"", ddStr, mmStr, ssStr);
            switch (type)
            {
                case CoordinateType.Longitude:
                    resultString += positive ? "W" : "E";
                    break;
                case CoordinateType.Latitude:
                    resultString += positive ? "S" : "N";
                    break;
            }

            return resultString;
        }
    }
}
