namespace Communication.Radio
{
    /// <summary>
    /// None is not the first member, so default(ModemType) is Aw, not None. Set None explicitly
    /// where "no model" is meant.
    /// </summary>
    public enum ModemType
    {
        Aw,
        JLink,
        JLink3G,
        None,
        /// <summary>
        /// JLinkLte follows None, so its implicit value is 4; moving None would renumber it.
        /// </summary>
        JLinkLte,
        /// <summary>
        /// Names the controllers use: AW and Unknown are Aw and None, Mcu is the MCU unit
        /// (McuModemCommander reports JLink), JRADIO2/JRADIO5 are the JLink 3G/LTE shells whose
        /// Dstaddr takes pin and address.
        /// </summary>
        AW = Aw,
        Unknown = None,
        Mcu = JLink,
        JRADIO2 = JLink3G,
        JRADIO5 = JLinkLte,
        BltPort,
        PCL200
    };
}
