/*
 * Turns decoded rotation-matrix, rotation-angle and heading-pitch messages into one
 * OrientationInfo, converting matrix elements to angles in degrees.
 */
using System;
using DorvoTor;

namespace Gnss
{
    public class OrientationInfo
    {
        public Double Pitch { get; set; }
        public Double Roll { get; set; }
        public Double Heading { get; set; }
        public double Roll1 { get; set; }
        public double Pitch1 { get; set; }
        /// <summary>
        /// Starts as an empty array, so a new instance never has a null BLines unless one is
        /// assigned.
        /// </summary>
        public BaseLine[] BLines { get; set; } = new BaseLine[0];
        public Double RmsPitch { get; set; }
        public Double RmsRoll { get; set; }
        public Double RmsHeading { get; set; }

        public Double Flag { get; set; }
    };

    public static class OrientUtils
    {
        //convert normalized quaternion to compass heading
        public static Double ComputeCompass(double q00, double q01)
        {
            Double twoPi = 2*Math.PI;

            Double a = Math.Atan2(q01, q00); // range: [-PI, PI]
            // Atan2 gives [-π, π]; adding 2π to negatives maps the result to [0, 360) degrees,
            // e.g. q00=0, q01=-1 gives -π/2, then 3π/2, which is 270.
            if (a < 0)
                a += twoPi;
            else if (a > twoPi) a -= twoPi;
            return a*180/Math.PI;
        }

        public static Double ComputeInclinationX(double q02)
        {
            return -Math.Asin(q02)*180/Math.PI;
        }

        public static Double ComputeInclinationY(double q02, double q12)
        {
            double s = 1.0 - q02*q02;
            // Near q02 = ±1 the divisor vanishes, so s at most 1e-9 yields NaN; e.g. q02=0.6,
            // q12=0.4 gives s=0.64, 0.4/0.8=0.5, roll 30.
            return (s > 1e-9 ? Math.Asin(q12/Math.Sqrt(s)) : Double.NaN)*180/Math.PI;
        }

        public static Double ComputeInclinationX1(double q00, double q01, double q02)
        {
            // The atan2 form stays finite when q02 slightly exceeds 1 in magnitude, where Asin
            // would give NaN.
            return -Math.Atan2(q02, Math.Sqrt(q00*q00 + q01*q01))*180/Math.PI;
        }

        public static Double ComputeInclinationY1(double q02, double q12)
        {
            // Abs keeps the root real when rounding pushes the squares past 1; q02=0.6, q12=0.4
            // gives sqrt(0.48)≈0.693 and atan2 yields 30, matching ComputeInclinationY.
            var s = Math.Sqrt(Math.Abs(1.0 - q12*q12 - q02*q02));
            return Math.Atan2(q12, s)*180/Math.PI;
        }

        public static OrientationInfo GetOrientation(RotationMatrixMessage mrComp)
        {
            var oi = new OrientationInfo();
            if (mrComp == null)
                return oi;
            oi.Heading = ComputeCompass(mrComp.Q00, mrComp.Q01);
            oi.Pitch = ComputeInclinationX(mrComp.Q02);
            oi.Pitch1 = ComputeInclinationX1(mrComp.Q00, mrComp.Q01, mrComp.Q02);
            oi.Roll = ComputeInclinationY(mrComp.Q02, mrComp.Q12);
            oi.Roll1 = ComputeInclinationY1(mrComp.Q02, mrComp.Q12);
            // Rms must hold at least three values, ordered heading, roll, pitch.
            oi.RmsHeading = mrComp.Rms[0];
            oi.RmsRoll = mrComp.Rms[1];
            oi.RmsPitch = mrComp.Rms[2];
            oi.Flag = mrComp.Flag;
            return oi;
        }

        public static OrientationInfo GetOrientation(HeadingPitchMessage ha)
        {
            var oi = new OrientationInfo();
            if (ha == null)
                return oi;
            // Only heading and pitch are carried over; roll, RMS values and Flag stay zero.
            oi.Heading = ha.Heading;
            oi.Pitch = ha.Pitch;
            return oi;
        }

        public static OrientationInfo GetOrientation(RotAngelMessage ar)
        {
            var oi = new OrientationInfo();
            if (ar == null)
                return oi;
            oi.Heading = ar.Heading;
            oi.Pitch = ar.Pitch;
            oi.RmsHeading = ar.HeadingRms;
            oi.RmsRoll = ar.RollhRms;
            oi.RmsPitch = ar.PitchRms;
            oi.Roll = ar.Roll;
            // Flag takes the first element of FlagsOld when present, otherwise Flags.
            oi.Flag = ar.FlagsOld != null ? ar.FlagsOld[0] : ar.Flags;
            return oi;
        }
    }
}
