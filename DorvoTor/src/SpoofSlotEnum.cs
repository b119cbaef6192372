namespace DorvoTor
{
    /// <summary>
    /// Byte values run from CA = 0 to L1C = 5 in declaration order. Reordering changes every stored
    /// slot number.
    /// </summary>
    public enum SpoofSlotEnum : byte
    {
        CA,
        P1,
        P2,
        CL2,
        L5,
        L1C
    }
}
