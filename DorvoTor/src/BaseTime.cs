namespace DorvoTor
{
    /// <summary>
    /// Time scale of a receiver date, as its base byte gives it.
    /// </summary>
    public enum BaseTime : byte
    {
        Gps,
        Utc,
        Glonass,
        Galileo,
        Beidou
    }
}
