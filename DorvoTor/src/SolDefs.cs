/*
 * Bit-flag alert enums; SBASIntegrity and RmIntegrity assign the HPL and VPL bits in opposite
 * order.
 */
namespace DorvoTor
{
    using System;

    [Flags]
    public enum SBASIntegrity
    {
        GBAS_NO_ALERT = 0x0,
        GBAS_VPL_ALERT = 0x1,
        GBAS_HPL_ALERT = 0x2,
        GBAS_BAM_ALERT = 0x4
    }

    [Flags]
    public enum RmIntegrity
    {
        NO_ALERT = 0x0,
        HPL_ALERT = 0x1,
        VPL_ALERT = 0x2,
    }


}
