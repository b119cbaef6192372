/*
 * Shifts points by local east-north-up offsets on the point's ellipsoid. For Cartesian inputs,
 * ENUtoXYZOffsets turns the offsets into X, Y, Z deltas, which are then added or subtracted.
 * Geodetic inputs are converted to Cartesian with BLHtoXYZ, shifted through the Cartesian methods
 * and converted back with XYZtoBLH. SetGeodeticCoordinates instead formats a point through
 * ParseUtils.
 */
using System;

namespace Utilities
{
    /// <summary>
    /// Так как использование в нашем случае только расчетов, то будем стараться не держать низкоуровневые структуры
    /// CoordinateSystem, чем сосредоточимся на переводе из 1й структуры в другую
    /// </summary>
    public static class GeodeticUtilities
    {
        /// <summary>
        /// Passes the ellipsoid string, the latitude and longitude in degrees, and the height, and
        /// returns ParseUtils' string; a null argument throws NullReferenceException.
        /// </summary>
        public static string SetGeodeticCoordinates(Geodetic coordinates)
        {
            return ParseUtils.GeodeticCoordinates(coordinates.EllipsoidString,
                coordinates.BDeg, coordinates.LDeg, coordinates.H);
        }

        /// <summary>
        /// A null point or null offsets throw ArgumentNullException; the input point is left
        /// unchanged and a new point is returned.
        /// </summary>
        public static Cartesian AddOffsetsToCartesian(Cartesian coordinates, ENU offsets)
        {
            if (coordinates == null)
                throw new ArgumentNullException(nameof(coordinates));

            if(offsets == null)
                throw new ArgumentNullException(nameof(offsets));

            double dX, dY, dZ;

            ENUtoXYZOffsets(
                coordinates.X, coordinates.Y, coordinates.Z,
                offsets.N, offsets.E, offsets.U,
                out dX, out dY, out dZ,
                coordinates.Ellipsoid
                );

            // The returned point keeps the ellipsoid and EllipsoidString of the input.
            return new Cartesian
            {
                X = coordinates.X + dX, Y = coordinates.Y + dY, Z = coordinates.Z + dZ,
                Ellipsoid = coordinates.Ellipsoid,
                EllipsoidString = coordinates.EllipsoidString
            };
        }

        /// <summary>
        /// The deltas are computed at the input point itself, so deducting from a point that
        /// AddOffsetsToCartesian has moved uses a slightly different matrix than the add did.
        /// </summary>
        public static Cartesian DeductOffsetsFromCartesian(Cartesian coordinates, ENU offsets)
        {
            if (coordinates == null)
                throw new ArgumentNullException(nameof(coordinates));

            if (offsets == null)
                throw new ArgumentNullException(nameof(offsets));

            double dX, dY, dZ;

            ENUtoXYZOffsets(
                coordinates.X, coordinates.Y, coordinates.Z,
                offsets.N, offsets.E, offsets.U,
                out dX, out dY, out dZ,
                coordinates.Ellipsoid
            );


            return new Cartesian
            {
                X = coordinates.X - dX, Y = coordinates.Y - dY, Z = coordinates.Z - dZ,
                Ellipsoid = coordinates.Ellipsoid,
                EllipsoidString = coordinates.EllipsoidString
            };
        }

        public static Geodetic AddOffsetsToGeodetic(Geodetic coordinates, ENU offsets)
        {
            if (coordinates == null)
                throw new ArgumentNullException(nameof(coordinates));

            if (offsets == null)
                throw new ArgumentNullException(nameof(offsets));

            double X1, Y1, Z1;

            // BRad and LRad convert the stored degrees to radians, which BLHtoXYZ takes along with
            // the ellipsoid's semi-major axis and flattening.
            Transformation.BLHtoXYZ(coordinates.BRad, coordinates.LRad, coordinates.H,
                out X1, out Y1, out Z1,
                coordinates.Ellipsoid.SemiMajorAxis, coordinates.Ellipsoid.Flattening);

            // The temporary Cartesian carries only the ellipsoid, which is all the offset
            // computation reads besides X, Y and Z.
            var FinalCoords = AddOffsetsToCartesian(
                new Cartesian {X = X1, Y = Y1, Z = Z1, Ellipsoid = coordinates.Ellipsoid}, offsets);

            double bRads, lRads, h;

            // XYZtoBLH returns radians, and the three-argument Geodetic constructor converts them
            // back to degrees.
            Transformation.XYZtoBLH(FinalCoords.X, FinalCoords.Y, FinalCoords.Z, 
                out bRads, out lRads, out h, coordinates.Ellipsoid.SemiMajorAxis, coordinates.Ellipsoid.Flattening);

            // The result keeps the ellipsoid and EllipsoidString of the input.
            return new Geodetic(bRads, lRads, h)
            {
                Ellipsoid = coordinates.Ellipsoid,
                EllipsoidString = coordinates.EllipsoidString
            };
        }

        public static Geodetic DeductOffsetsFromGeodetic(Geodetic coordinates, ENU offsets)
        {
            if (coordinates == null)
                throw new ArgumentNullException(nameof(coordinates));

            if (offsets == null)
                throw new ArgumentNullException(nameof(offsets));

            double X1, Y1, Z1;

            Transformation.BLHtoXYZ(coordinates.BRad, coordinates.LRad, coordinates.H,
                out X1, out Y1, out Z1,
                coordinates.Ellipsoid.SemiMajorAxis, coordinates.Ellipsoid.Flattening);

            // Same round trip as AddOffsetsToGeodetic, but the deltas are subtracted in Cartesian
            // space.
            var FinalCoords = DeductOffsetsFromCartesian(
                new Cartesian { X = X1, Y = Y1, Z = Z1, Ellipsoid = coordinates.Ellipsoid }, offsets);

            double bRads, lRads, h;

            Transformation.XYZtoBLH(FinalCoords.X, FinalCoords.Y, FinalCoords.Z,
                out bRads, out lRads, out h, coordinates.Ellipsoid.SemiMajorAxis, coordinates.Ellipsoid.Flattening);

            return new Geodetic(bRads, lRads, h)
            {
                Ellipsoid = coordinates.Ellipsoid,
                EllipsoidString = coordinates.EllipsoidString
            };
        }



        /// <summary>
        /// The deltas come from the matrix that dENUdXYZ returns at (x, y, z): its first index is
        /// weighted by de, dn and du in that order, and columns 0, 1 and 2 yield dX, dY and dZ.
        /// </summary>
        public static void ENUtoXYZOffsets(double x, double y, double z,
            double dn, double de, double du, out double dX, out double dY, out double dZ, Ellipsoid el)
        {
            var a = Transformation.dENUdXYZ(x, y, z, el.SemiMajorAxis, el.Flattening);

            // Example: with de = 1 and dn = du = 0, the deltas are the first row, a[0,0], a[0,1]
            // and a[0,2].
            dX = (a[0, 0]*de + a[1, 0]*dn + a[2, 0]*du);
            dY = (a[0, 1]*de + a[1, 1]*dn + a[2, 1]*du);
            dZ = (a[0, 2]*de + a[1, 2]*dn + a[2, 2]*du);
        }
    }


}
