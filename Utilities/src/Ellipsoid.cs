namespace Utilities
{
    /// <summary>
    /// Ellipsoidal parameters
    /// </summary>
    public class Ellipsoid
    {
        /// <summary>
        /// The semi major axis.
        /// </summary>
        internal double semiMajorAxis;

        /// <summary>
        /// The inverse flattening.
        /// </summary>
        internal double inverseFlattening;

        /// <summary>
        /// The name string.
        /// </summary>
        public string nameStr;

        /// <summary>
        /// Common Airy 1830 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_AIRY_1830 = new Ellipsoid(6377563.396, 299.3249646);

        /// <summary>
        /// Common Airy 1830 (1849 Modified) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_AIRY_MODIFIED_1849 = new Ellipsoid(6377340.189, 299.3249646);

        /// <summary>
        /// Common Australian National Spheroid Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_AUSTRALIAN_NATIONAL_SPHEROID = new Ellipsoid(6378160, 298.25);

        /// <summary>
        /// Common Bessel 1841 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_BESSEL_1841 = new Ellipsoid(6377397.155, 299.1528128);

        /// <summary>
        /// Common Bessel (Modified) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_BESSEL_MODIFIED = new Ellipsoid(6377492.018, 299.1528128);

        /// <summary>
        /// Common Bessel (Namibia) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_BESSEL_NAMIBIA_GLM = new Ellipsoid(6377483.865280419, 299.1528128);

        /// <summary>
        /// Common Clarke 1858 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1858 = new Ellipsoid(6378293.64520876, 294.260676369261);

        /// <summary>
        /// Common Clarke 1866 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1866 = new Ellipsoid(6378206.4, 294.978698213898);

        /// <summary>
        /// Common Clarke 1866 (Michigan) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1866_MICHIGAN = new Ellipsoid(6378450.047548896, 294.978697164674);

        /// <summary>
        /// Common Clarke 1880 (Benoit) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_BENOIT = new Ellipsoid(6378300.789, 293.466315538981);

        /// <summary>
        /// Common Clarke 1880 (IGN) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_IGN = new Ellipsoid(6378249.2, 293.466021293627);

        /// <summary>
        /// Common Clarke 1880 (RGS) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_RGS = new Ellipsoid(6378249.145, 293.465);

        /// <summary>
        /// Common Clarke 1880 (Arc) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_ARC = new Ellipsoid(6378249.145, 293.4663077);

        /// <summary>
        /// Common Clarke 1880 (SGA 1922) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_SGA_1922 = new Ellipsoid(6378249.2, 293.46598);

        /// <summary>
        /// Common Everest 1830 (1937 Adjustment) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_1937_ADJUSTMENT = new Ellipsoid(6377276.345, 300.8017);

        /// <summary>
        /// Common Everest 1830 (1967 Definition) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_1967_DEFINITION = new Ellipsoid(6377298.556, 300.8017);

        /// <summary>
        /// Common Everest 1830 (Modified) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_MODIFIED = new Ellipsoid(6377304.063, 300.8017);

        /// <summary>
        /// Common GRS 1980 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_GRS_1980 = new Ellipsoid(6378137, 298.257222101);

        /// <summary>
        /// Common Helmert 1906 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_HELMERT_1906 = new Ellipsoid(6378200.0, 298.3);

        /// <summary>
        /// Common Indonesian National Spheroid
        /// </summary>
        public static readonly Ellipsoid ELL_INDONESIAN_NATIONAL_SPHEROID = new Ellipsoid(6378160.0, 298.247);

        /// <summary>
        /// Common International 1924 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_INTERNATIONAL_1924 = new Ellipsoid(6378388.0, 297.0);

        /// <summary>
        /// Common Krassowsky 1940 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_KRASSOWSKY_1940 = new Ellipsoid(6378245.0, 298.3);

        /// <summary>
        /// Common NWL 9D/WGS 72 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_NWL_9D = new Ellipsoid(6378145.0, 298.25);

        /// <summary>
        /// Common Plessis 1817 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_PLESSIS_1817 = new Ellipsoid(6376523.0, 308.64);

        /// <summary>
        /// Common Struve 1860 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_STRUVE_1860 = new Ellipsoid(6378298.3, 294.73);

        /// <summary>
        /// Common War Office Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_WAR_OFFICE = new Ellipsoid(6378300.0, 296.0);

        /// <summary>
        /// Common WGS 1984 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_WGS_84 = new Ellipsoid(6378137, 298.257223563);

        /// <summary>
        /// Common GEM 10C Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_GEM_10C = new Ellipsoid(6378137, 298.257223563);

        /// <summary>
        /// Common OSU86F Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_OSU86F = new Ellipsoid(6378136.2, 298.257223563);

        /// <summary>
        /// Common OSU91A Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_OSU91A = new Ellipsoid(6378136.3, 298.257223563);

        /// <summary>
        /// Common Clarke 1880 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880 = new Ellipsoid(6378249.144808011, 293.465);

        /// <summary>
        /// Common Clarke 1880 (International Foot) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1880_INTERNATIONAL_FOOT = new Ellipsoid(6378306.3696, 293.46630765563);

        /// <summary>
        /// Common GRS 1967 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_GRS_1967 = new Ellipsoid(6378160.0, 298.247167427);

        /// <summary>
        /// Common Average Terrestrial System 1977 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_AVERAGE_TERRESTRIAL_SYSTEM_1977 = new Ellipsoid(6378135.0, 298.257);

        /// <summary>
        /// Common Everest 1830 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_DEFINITION = new Ellipsoid(6377299.36559538, 300.8017);

        /// <summary>
        /// Common WGS 72 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_WGS_72 = new Ellipsoid(6378135, 298.26);

        /// <summary>
        /// Common Everest 1830 (1962 Definition) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_1962_DEFINITION = new Ellipsoid(6377301.243, 300.8017255);

        /// <summary>
        /// Common Everest 1830 (1975 Definition) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_1975_DEFINITION = new Ellipsoid(6377299.151, 300.8017255);

        /// <summary>
        /// Common GRS 1980 Authalic Sphere Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_GRS_1980_AUTHALIC_SPHERE = new Ellipsoid(6371007, double.PositiveInfinity);

        /// <summary>
        /// Common Clarke 1866 Authalic Sphere Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_CLARKE_1866_AUTHALIC_SPHERE = new Ellipsoid(6370997, double.PositiveInfinity);

        /// <summary>
        /// Common International 1924 Authalic Sphere Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_INTERNATIONAL_1924_AUTHALIC_SPHERE = new Ellipsoid(6371228, double.PositiveInfinity);

        /// <summary>
        /// Common Hughes 1980 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_HUGHES_1980 = new Ellipsoid(6378273, 298.279411123064);

        /// <summary>
        /// Common Xian 1980 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_XIAN_1980 = new Ellipsoid(6378140, 298.257);

        /// <summary>
        /// Common GRS 1967 Modified (SAD69) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_GRS_1967_SAD69 = new Ellipsoid(6378160, 298.25);

        /// <summary>
        /// Common Danish 1876/Gemini 1850 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_DANISH_1876 = new Ellipsoid(6377019.27, 300.0);

        /// <summary>
        /// Common Hough 1960 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_HOUGH_1960 = new Ellipsoid(6378270, 297.0);

        /// <summary>
        /// Common Everest (RSO 1969) Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_EVEREST_1830_RSO_1969 = new Ellipsoid(6377295.664, 300.8017);

        /// <summary>
        /// Common PZ-90 Ellipsoid parameters.
        /// </summary>
        public static readonly Ellipsoid ELL_PZ_90 = new Ellipsoid(6378136, 298.257839303);

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipsoid"/> class.
        /// </summary>
        /// <param name="a">The semi-major axis.</param>
        /// <param name="invF">The inverse flattening.</param>
        public Ellipsoid(double a, double invF)
        {
            // No range check is made here. An inverse flattening of zero makes Flattening infinite
            // and SemiMinorAxis negative infinity. A negative value gives a semi-minor axis longer
            // than the semi-major one. The authalic sphere entries pass double.PositiveInfinity,
            // which makes the flattening exactly 0.
            this.semiMajorAxis = a;
            // Only the inverse flattening is stored, and every derived value is computed again on
            // each property read. A change to this field through internal code shows up at once in
            // Flattening and SemiMinorAxis.
            this.inverseFlattening = invF;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipsoid"/> class.
        /// </summary>
        /// <param name="a">The semi-major axis.</param>
        /// <param name="invF">The inverse flattening.</param>
        /// <param name="name">The ellipsoid name.</param>
        public Ellipsoid(double a, double invF, string name)
            : this(a, invF)
        {
            // Only this overload sets the name. Every shared static ellipsoid above uses the
            // two-argument constructor, so NameStr is null for all of them unless nameStr is
            // assigned later.
            this.nameStr = name;
        }

        /// <summary>
        /// Gets the name of the ellipsoid
        /// </summary>
        public string NameStr
        {
            // Returns the public field as it is. It can be null, and callers that display or
            // compare names must handle that.
            get { return this.nameStr; }
        }

        /// <summary>
        /// Gets the semi-major axis
        /// </summary>
        public double SemiMajorAxis
        {
            // Units follow whatever was passed in. All shared instances are given in metres, so
            // derived values such as the semi-minor axis and the Cartesian coordinates from
            // Transformation are in metres as well.
            get { return this.semiMajorAxis; }
        }

        /// <summary>
        /// Gets the semi-minor axis
        /// </summary>
        public double SemiMinorAxis
        {
            // b = a(1 - 1/invF). For WGS 84, a = 6378137 and invF = 298.257223563, which gives b ≈
            // 6356752.314. For the authalic spheres 1/∞ is 0, so b equals a. An inverse flattening
            // of 0 yields negative infinity.
            get { return this.semiMajorAxis * (1.0 - (1.0 / this.inverseFlattening)); }
        }

        /// <summary>
        /// Gets the Flattening
        /// </summary>
        public double Flattening
        {
            // This is the value that Transformation methods expect as their flattening argument,
            // not InverseFlattening. For WGS 84 it is ≈ 0.0033528107. For the authalic spheres it
            // is exactly 0.
            get { return 1.0 / this.inverseFlattening; }
        }

        /// <summary>
        /// Gets the Inverse flattening
        /// </summary>
        public double InverseFlattening
        {
            // Returns the stored value unchanged, including double.PositiveInfinity for the
            // authalic spheres. Code that divides by it or formats it must accept infinity.
            get { return this.inverseFlattening; }
        }
    }
}
