namespace Utilities
{
    public class CoordinateSystem
    {
        /// <summary>
        /// Захардкожен эллипсоид ELL_WGS_84 
        /// </summary>
        public Ellipsoid Ellipsoid { get; set; } = Ellipsoid.ELL_WGS_84;

        /// <summary>
        /// Passed as is to the geodetic formatting; it is not kept in sync with Ellipsoid.
        /// </summary>
        public string EllipsoidString { get; set; }
    }

    public class Cartesian : CoordinateSystem
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class Geodetic : CoordinateSystem
    {
        /// <summary>
        /// Широта в градусах
        /// </summary>
        public double BDeg { get; set; }

        /// <summary>
        /// Долгота в градусах
        /// </summary>
        public double LDeg { get; set; }

        /// <summary>
        /// Высота от уровня моря
        /// </summary>
        public double H { get; set; }

        /// <summary>
        /// Перегрузка для установки только высоты. Широта и долгота устанавливаются нулевыми
        /// </summary>
        /// <param name="h"></param>
        public Geodetic(double h)
        {
            H = h;
        }

        /// <summary>
        /// Перегрузка для установки координат в радианах.
        /// </summary>
        /// <param name="bRad">Широта в радианах</param>
        /// <param name="lRad">Долгота в радианах</param>
        /// <param name="h">Высота над уровнем моря</param>
        public Geodetic(double bRad, double lRad, double h)
        {
            // Stored in degrees; the Rad properties convert back on each read.
            BDeg = Transformation.RadiansToDegrees(bRad);
            LDeg = Transformation.RadiansToDegrees(lRad);
            H = h;
        }

        public double BRad => Transformation.DegreesToRadians(BDeg);
        public double LRad => Transformation.DegreesToRadians(LDeg);
    }

    public class ENU
    {
        public double N { get; set; }
        public double E { get; set; }
        public double U { get; set; }
    }
}
