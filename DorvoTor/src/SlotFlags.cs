namespace DorvoTor
{
    using System;

    [Flags]
    public enum SlotFlags : ushort
    {
        /// <summary>
        /// 2 &lt;&lt; 11 is 4096 (0x1000, bit 12), not bit 11. Jammed, 2 &lt;&lt; 12, is 8192
        /// (0x2000, bit 13). Both fit in ushort and can be set together.
        /// </summary>
        Spoofed = 2 << 11,
        Jammed = 2 << 12,
    }
}
