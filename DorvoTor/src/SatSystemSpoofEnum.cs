namespace DorvoTor
{
    using System.ComponentModel;

    /// <summary>
    /// Values are explicit and byte-sized, so new systems must take unused numbers up to 255. The
    /// Description text is the display label, and WAAS shows as "SBAS (WAAS, EGNOS)".
    /// </summary>
    public enum SatSystemSpoofEnum : byte
    {
        [Description("None")]
        None = 0,
        [Description("GPS")]
        GPS = 1,
        [Description("GLONASS")]
        GLO = 2,
        [Description("SBAS (WAAS, EGNOS)")]
        WAAS = 3,
        [Description("GALILEO")]
        GAL = 4,
        [Description("QZSS")]
        QZSS = 5,
        [Description("BeiDou")]
        BDS = 6,
        [Description("IRNSS")]
        IRNSS = 7,
        [Description("OMNI")]
        OMNI = 8,
        [Description("GLCDMA")]
        GLCDMA = 9
    }
}
