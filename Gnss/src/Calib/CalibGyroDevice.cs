/*
 * Gyro results keep the coefficients K and Offsets in their own arrays and route the base matrix
 * and offset slices to them, so those getters ignore CalibParams; magnitude is always 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gnss.Calib
{
    public class CalibGyroDevice : CalibDevice
    {
        public float W { get; set; }

        public float[] K { get; set; }
        public float[] Offsets { get; set; }

        public override float MagnitudeParams
        {
            get { return 0; }
        }

        public override float[] MatrixParams
        {
            get { return K; }
        }

        public override float[] OffsetsParams
        {
            get { return Offsets; }
        }

        public override bool IsMatrixCalculated
        {
            // Counts as calculated only if some coefficient exceeds 1 by more than float.Epsilon.
            get { return MatrixParams != null && MatrixParams.Any(f => f - 1 > float.Epsilon); }
        }

        public bool IsOffsetsCalculated
        {
            get { return MatrixParams != null && OffsetsParams.Any(f => f > float.Epsilon); }
        }

        public override Dictionary<string, string> ReportParams
        {
            get
            {
                // Reports K under coeffs and W under w in place of the matrix and magnitude
                // entries.
                return new Dictionary<string, string>
                {
                    {"result", Result ? "Passed" : "Failed"},
                    {"coeffs", string.Join(" ", K ?? new float[0])},
                    {"offsets", string.Join(" ", OffsetsParams ?? new float[0]) },
                    {"w", W.ToString()}
                };
            }
        }
    }
}
