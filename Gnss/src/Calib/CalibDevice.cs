/*
 * Base for sensor calibration results read from a flat CalibParams array: the first six values are
 * the matrix, the next three the offsets and the last value the magnitude. Each slice is null when
 * the array is too short, and ReportParams writes such a slice as empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gnss.Calib
{
    /// <summary>
    /// Результаты калибровки устройства ( датчика )
    /// </summary>
    public abstract class CalibDevice
    {
        public virtual bool Result { get; set; }
        /// <summary>
        /// Starts empty, so both slices are null and MagnitudeParams is 0 until parameters are
        /// assigned.
        /// </summary>
        public float[] CalibParams { get; set; } = new float[0];
        public string CalibParamsRaw { get; set; }

        public virtual float[] MatrixParams
        {
            get { return CalibParams.Length < 6 ? null : CalibParams.Take(6).ToArray(); }
        }

        public virtual float[] OffsetsParams
        {
            get { return CalibParams.Length < 9 ? null : CalibParams.Skip(6).Take(3).ToArray(); }
        }

        public virtual float MagnitudeParams
        {
            get { return CalibParams.LastOrDefault(); }
        }

        public virtual bool IsCalibrated
        {
            get
            {
                // Needs every matrix value nonzero and at most one equal to 1; for example, a
                // matrix with two values of exactly 1 fails.
                return (Result && MatrixParams != null &&
                        MatrixParams.All(f => Math.Abs(f - 0) > float.Epsilon) &&
                        MatrixParams.Count(f => Math.Abs(f - 1) <= float.Epsilon) <= 1);
            }
        }

        public virtual bool IsMatrixCalculated
        {
            // True when at least one matrix value is positive and not 1; a matrix of all ones
            // gives false.
            get { return MatrixParams != null && MatrixParams.Any(f => f > float.Epsilon && Math.Abs(f - 1) > float.Epsilon); }
        }

        public virtual Dictionary<string, string> ReportParams
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"result", Result ? "Passed" : "Failed"},
                    {"matrix", string.Join(" ", MatrixParams ?? new float[0])},
                    {"offsets", string.Join(" ", OffsetsParams ?? new float[0]) },
                    {"m", MagnitudeParams.ToString()}
                };
            }
        }
    }
}
