namespace DorvoTor
{
    using Utilities;

    /// <summary>
    /// Values are implicit, CA = 0 through NA = 29. Inserting or reordering members renumbers
    /// everything after the change. Only some members carry a LocalizedEnum label.
    /// </summary>
    public enum Signal
    {
        [LocalizedEnum("C/A")]
        CA,
        [LocalizedEnum("CA/L1")]
        CAL1,
        [LocalizedEnum("CA/L2")]
        CAL2,
        P1,
        P2,
        L1,
        SAIF,
        LEX,
        L2C,
        L3,
        L5,
        L1C,
        E1,
        E5,
        E5B,
        E6,
        E5A,
        [LocalizedEnum("B1-1")]
        B11,
        [LocalizedEnum("B1-2")]
        B12,
        [LocalizedEnum("B2(B)")]
        B2,
        B3,
        B5A,
        B1C,
        L1S,
        ABOC,
        B2A,
        B1,
        L6,
        LB,
        NA
    };
}
