namespace Controllers
{
    /// <summary>
    /// File periods of the real-time logger (ScheduleJob.PeriodEnum).
    /// </summary>
    public enum Periods
    {
        Endless,
        Secondly,
        _15min,
        _30min,
        _1h,
        _3h,
        _24h
    }

    /// <summary>
    /// Messages the real-time logger writes; the name in lower case is its -m argument.
    /// </summary>
    public enum OutputMessages
    {
        none,
        Proprietary,
        Rtcm3
    }
}
