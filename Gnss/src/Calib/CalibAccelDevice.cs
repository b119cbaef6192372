/*
 * Judges accelerometer calibration results held in the flat CalibParams array: six matrix values,
 * three offsets, and, only when there are exactly 11 values, a magnitude at index 9 and a
 * temperature at index 10. IsCalibrated and IsStrongCalibrated run the same checks and differ only
 * in the offset range. ReportParams reports the strong verdict. The static limits are shared by
 * every instance and can be changed at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Gnss.Calib
{
    public class CalibAccelDevice : CalibDevice
    {
        /// <summary>
        /// Every offset must lie within these inclusive bounds for IsCalibrated; IsStrongCalibrated
        /// uses the tighter pair below.
        /// </summary>
        public static float OffsetMin { get; set; } = -10f;
        public static float OffsetMax { get; set; } = 10f;

        public static float OffsetStrongMin { get; set; } = -7f;
        public static float OffsetStrongMax { get; set; } = 7f;

        /// <summary>
        /// Inclusive magnitude range. MagnitudeParams is 0 unless CalibParams has 11 values, so a
        /// shorter array always fails this check.
        /// </summary>
        public static float MagnitudeMin { get; set; } = 997.5f;
        public static float MagnitudeMax { get; set; } = 1000f;

        /// <summary>
        /// Selects the rule set. Left at float.Epsilon, the checks only require all six matrix
        /// values to differ from 1 and indices 0, 3 and 5 to be nonzero. Any other value switches
        /// to the zero check on indices 1, 2 and 4 plus the offset and magnitude checks. Only code
        /// in this assembly can set it.
        /// </summary>
        public float MatrixCheck { get; internal set; } = float.Epsilon;

        public override float MagnitudeParams
        {
            get { if (CalibParams.Length == 11)
                    return CalibParams[9];
                return 0; }
        }

        public float TemperParams
        {
            get { if (CalibParams.Length == 11)
                    return CalibParams.LastOrDefault();
                return 0; }
        }

        public override bool IsCalibrated
        {
            get
            {
                // Both branches index MatrixParams directly, so anything other than exactly six
                // values is rejected first.
                if (!Result || (MatrixParams == null || MatrixParams.Length != 6))
                    return false;

                return MatrixCheck != float.Epsilon
                           ? MatrixParamsEqualToZero() && CheckOffsets() && CheckMagnitude()
                           : MatrixParams.All(f => Math.Abs(f - 1f) > float.Epsilon) && MatrixParamsGrossThenZero();
            }
        }

        public bool IsStrongCalibrated
        {
            get
            {
                if (!Result || (MatrixParams == null || MatrixParams.Length != 6))
                    return false;

                // Example: with MatrixCheck set to 1, indices 1, 2 and 4 zero, offsets 3, -8 and 2
                // and magnitude 998, IsCalibrated is true but this is false, because -8 is outside
                // -7 to 7.
                return MatrixCheck != float.Epsilon
                           ? MatrixParamsEqualToZero() && CheckOffsetsStrong() && CheckMagnitude()
                           : MatrixParams.All(f => Math.Abs(f - 1f) > float.Epsilon) && MatrixParamsGrossThenZero();
            }
        }

        private bool MatrixParamsEqualToZero()
        {
            return Math.Abs(MatrixParams[1]) < float.Epsilon &&
                   Math.Abs(MatrixParams[2]) < float.Epsilon &&
                   Math.Abs(MatrixParams[4]) < float.Epsilon;
        }

        private bool MatrixParamsGrossThenZero()
        {
            return Math.Abs(MatrixParams[0]) >= float.Epsilon &&
                   Math.Abs(MatrixParams[3]) >= float.Epsilon &&
                   Math.Abs(MatrixParams[5]) >= float.Epsilon;
        }

        private bool CheckOffsets()
        {
            return OffsetsParams.All(of => of >= OffsetMin && of <= OffsetMax);
        }

        private bool CheckOffsetsStrong()
        {
            return OffsetsParams.All(of => of >= OffsetStrongMin && of <= OffsetStrongMax);
        }

        private bool CheckMagnitude()
        {
            return MagnitudeParams >= MagnitudeMin && MagnitudeParams <= MagnitudeMax;
        }

        public override Dictionary<string, string> ReportParams
        {
            // The result entry uses the strong verdict, not IsCalibrated; a missing matrix or
            // offsets slice becomes an empty string.
            get { return  new Dictionary<string, string>
                {
                    {"result", IsStrongCalibrated? "Passed" : "Failed"},
                    {"matrix", string.Join(" ", MatrixParams ?? new float[0])},
                    {"offsets", string.Join(" ", OffsetsParams ?? new float[0]) },
                    {"m", MagnitudeParams.ToString()},
                    { "t", TemperParams.ToString() }
                };
            }
        }
    }
}
