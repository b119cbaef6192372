/*
 * Converts between Earth-centred Cartesian coordinates and geodetic latitude, longitude and height
 * on an ellipsoid given by semi-major axis a and flattening f, and builds the rotation between
 * Cartesian and local east-north-up axes. All angles are radians. XYZtoBLH iterates to a latitude,
 * while XYZtoBLHAccurate tries the closed-form Geod first and falls back to XYZtoBLH on the polar
 * axis.
 */
using System;

namespace Utilities
{
    public class Transformation
    {
        /// <summary>
        /// Absolute tolerance for treating a value as zero in XYZtoBLH and Geod; being public and
        /// writable, a change affects every caller.
        /// </summary>
        public static double EPSILON = 1e-15;

        public static void XYZtoBLH(double x, double y, double z, out double b, out double l, out double h, double a, double flattening)
        {
            const double DeltaZero = 1e-12;
            b = l = 0.0;

            if (Math.Abs(x - 0.0) < EPSILON && Math.Abs(y - 0.0) < EPSILON && Math.Abs(z - 0.0) < EPSILON)
            {
                // At the origin latitude and longitude stay 0 and the height is minus the
                // semi-major axis.
                h = -a;
                return;
            }

            double flat1 = flattening*(2.0 - flattening);

            double flat = 1.0 - flat1;
            double r = x*x + y*y;
            if (Math.Abs(r - 0.0) < EPSILON)
            {
                // On the polar axis latitude is ±π/2 by the sign of z, and height is |z| minus the
                // semi-minor axis a·√(1 − e²), where flat1 is e² = f(2 − f).
                b = Dsign(Math.Acos(0.0), z);

                double asq = a*Math.Sqrt(flat);
                h = Math.Abs(z) - asq;

                return;
            }
            r = Math.Sqrt(r);
            double z1 = z/r;
            double z_delta = a*flat1/r;
            double z_d1 = 0.0;

            double z_zcs = z1;
            // Fixed-point iteration on t = tan(latitude): t = z/r + (a·e²/r)·t/√(1 + (1 − e²)t²),
            // starting from z/r and stopping once successive values differ by at most 1e-12.
            while (Math.Abs(z_zcs - z_d1) > DeltaZero)
            {
                z_d1 = z_zcs;
                z_zcs = z1 + z_delta*z_d1/Math.Sqrt(1 + flat*z_d1*z_d1);
            }
            b = Math.Atan(z_zcs);
            l = Math.Atan2(y, x);

            double sin_B = Math.Sin(b);
            // aa is the prime-vertical radius N = a/√(1 − e² sin²B); height is the distance to the
            // axis point at z = −N·e²·sinB, less N.
            double aa = a/Math.Sqrt(1 - flat1*sin_B*sin_B);
            double zs = z + aa*flat1*sin_B;
            h = Math.Sqrt(r*r + zs*zs) - aa;
        }

        public static void BLHtoXYZ(double b, double l, double h, out double x, out double y, out double z, double a, double f)
        {
            double e = f*(2.0 - f);
            double sin_b = Math.Sin(b);
            double aa = a/Math.Sqrt(1.0 - e*sin_b*sin_b);
            double aah = aa + h;

            // Example: b = 0, l = 0, h = 0 gives x = a, y = 0, z = 0.
            z = (aah - aa*e)*sin_b;
            aah = aah*(Math.Cos(b));
            x = aah*Math.Cos(l);
            y = aah*Math.Sin(l);
        }

        /// <summary>
        /// Rows of the Cartesian-to-local rotation: (ex,ey,ez) is the east unit vector, (nx,ny,nz)
        /// north and (ux,uy,uz) up; the array overload stores them as rows 0, 1, 2.
        /// </summary>
        public static void dENUdXYZ(double x, double y, double z, out double ex, out double ey, out double ez, out double nx, out double ny, out double nz, out double ux, out double uy, out double uz, double a, double f)
        {
            double b;
            double l;
            double h;
            XYZtoBLH(x, y, z, out b, out l, out h, a, f);

            double sinb = Math.Sin(b);
            double cosb = Math.Cos(b);
            double sinl = Math.Sin(l);
            double cosl = Math.Cos(l);

            ex = -sinl;
            nx = -sinb*cosl;
            ux = cosb*cosl;

            ey = cosl;
            ny = -sinb*sinl;
            uy = cosb*sinl;

            ez = 0.0;
            nz = cosb;
            uz = sinb;
        }

        public static double[,] dENUdXYZ(double x, double y, double z, double a, double f)
        {
            double b;
            double l;
            double h;
            XYZtoBLH(x, y, z, out b, out l, out h, a, f);

            double sinb = Math.Sin(b);
            double cosb = Math.Cos(b);
            double sinl = Math.Sin(l);
            double cosl = Math.Cos(l);
            double[,] r = new double[3,3];

            r[0, 0] = -sinl;
            r[1, 0] = -sinb*cosl;
            r[2, 0] = cosb*cosl;

            r[0, 1] = cosl;
            r[1, 1] = -sinb*sinl;
            r[2, 1] = cosb*sinl;

            r[0, 2] = 0.0;
            r[1, 2] = cosb;
            r[2, 2] = sinb;
            return r;
        }

        /// <summary>
        /// The transpose of dENUdXYZ, built from given latitude and longitude; h is not used.
        /// </summary>
        public static void dXYZdENU(double b, double l, double h, out double xe, out double xn, out double xu, out double ye, out double yn, out double yu, out double ze, out double zn, out double zu)
        {
            double sinb = Math.Sin(b);
            double cosb = Math.Cos(b);
            double sinl = Math.Sin(l);
            double cosl = Math.Cos(l);

            xe = -sinl;
            ye = cosl;
            ze = 0.0;

            xn = -sinb*cosl;
            yn = -sinb*sinl;
            zn = cosb;

            xu = cosb*cosl;
            yu = cosb*sinl;
            zu = sinb;
        }

        public static double[,] dXYZdENU(double b, double l, double h)
        {
            double sinb = Math.Sin(b);
            double cosb = Math.Cos(b);
            double sinl = Math.Sin(l);
            double cosl = Math.Cos(l);

            return new double[,]
            {
                {
                    -sinl, -sinb*cosl, cosb*cosl
                },
                {
                    cosl,  -sinb*sinl, cosb*sinl
                },
                {
                    0.0,   cosb,        sinb
                }
            };
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees*Math.PI/180.0;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians*180.0/Math.PI;
        }

        public static bool Geod(double r, double z, out double b, out double h, double a, double flattening)
        {
            double s, u;
            // The semi-minor axis a(1 − f) carrying the sign of z.
            double dsign_val = Dsign(a - a*flattening, z);

            if (Math.Abs(r - 0.0) < EPSILON)
            {
                b = 0.0;
                h = 0.0;
                // Points on the polar axis return false with b = h = 0.
                return false;
            }
            double r1 = ((z + dsign_val)*dsign_val/a - a)/r;
            double r2 = ((z - dsign_val)*dsign_val/a + a)/r;
            double p = (r1*r2 + 1.0)*4.0/3.0;
            double q = (r1*r1 - r2*r2)*2.0;
            double D = p*p*p + q*q;
            // A non-negative discriminant D = p³ + q² takes a real cube root with Dsign restoring
            // the sign; a negative one uses the trigonometric solution.
            if (D >= 0.0)
            {
                s = Math.Sqrt(D) + q;
                s = Dsign(Math.Exp(Math.Log(Math.Abs(s))/3.0), s);
                u = p/s - s;
                u = -(q + q + u*u*u)/(p*3.0);
            }
            else
            {
                u = Math.Sqrt(-p)*2.0*Math.Cos(Math.Acos(q/p/Math.Sqrt(-p))/3.0);
            }
            double v = (r1 + Math.Sqrt(r1*r1 + u))*0.5;
            double w = Math.Sqrt(v*v + (r2 - u*v)/(v + v - r1)) - v;
            b = Math.Atan((1.0 - w*w)*a/(dsign_val*2.0*w));
            h = (r - a*w)*Math.Cos(b) + (z - dsign_val)*Math.Sin(b);
            return true;
        }

        public static void XYZtoBLHAccurate(double x, double y, double z, out double b, out double l, out double h, double a, double flattening)
        {
            // When Geod returns false, XYZtoBLH sets all three outputs, including l.
            if (!Geod(Math.Sqrt(x*x + y*y), z, out b, out h, a, flattening))
            {
                XYZtoBLH(x, y, z, out b, out l, out h, a, flattening);
                return;
            }
            l = Math.Atan2(y, x);
        }

        public static double Dsign(double x, double y)
        {
            // Returns |x| with y's sign; y = 0 counts as positive, e.g. Dsign(3, −2) = −3 and
            // Dsign(−3, 0) = 3.
            return y < 0.0 ? -Math.Abs(x) : Math.Abs(x);
        }
    }
}
