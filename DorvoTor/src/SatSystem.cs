/*
 * Lists the satellite systems with fixed numeric values 1 to 9, each tagged with a Description
 * display name; UNKN is the fallback that MapIndToSys returns.
 */
namespace DorvoTor
{
    using System.ComponentModel;

    public enum SatSystem
    {
        [Description("GPS")]
        GPS = 1,
        [Description("GLONASS")]
        GLO = 2,
        [Description("SBAS (WAAS, EGNOS)")]
        SBAS = 3,
        [Description("GALILEO")]
        GAL = 4,
        [Description("QZSS")]
        QZSS = 5,
        [Description("BeiDou")]
        BDS = 6, 
        [Description("IRNSS")]
        IRNSS = 7,
        [Description("INMARSAT")]
        LBAND = 8,
        [Description("unknown")]
        UNKN = 9
    }
}
