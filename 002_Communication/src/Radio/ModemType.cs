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
        JLinkLte
    };
}
