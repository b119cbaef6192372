/*
 * Holds the settings of a scheduled logging job and turns them into command-line arguments. Period
 * is kept in seconds. PeriodEnum maps the five known values to Periods, and PeriodFromPeriodWrap
 * maps them back. GetRTLoggingCmdArgument renders one named option at a time and returns an empty
 * string when that option is unset.
 */
using System;
using NetInterfaces;
using System.Globalization;
using Utilities;

namespace Controllers
{
  public class ScheduleJob
  {
    public string Path { get; set; }
    public int Period { get; set; }
    public double Interval { get; set; }
    public int FileCount { get; set; }
    public string Prefics { get; set; }
    public OutputMessages Messages { get; set; }
    public int MessagesTimeout { get; set; }
    public bool Rinex { get; set; }
    public RinexSettings RinexSettings { get; set; }
    public int Timeout { get; set; }

    string GetRinexString()
    {
      return "-v=3.02";
    }

    /// <summary>
    /// Any Period other than 900, 1800, 3600, 10800 or 86400 seconds, including 0, reads as
    /// Endless.
    /// </summary>
    public Periods PeriodEnum
    {
      get
      {
        if (Period == 900)
          return Periods._15min;
        if (Period == 1800)
          return Periods._30min;
        if (Period == 3600)
          return Periods._1h;
        if (Period == 10800)
          return Periods._3h;
        if (Period == 86400)
          return Periods._24h;

        return Periods.Endless;
      }
    }

    /// <summary>
    /// Returns seconds. Endless or any unlisted value leaves minutes at 0 and returns 0. Example:
    /// _3h gives 180 minutes, times 60 is 10800, which PeriodEnum maps back to _3h.
    /// </summary>
    public static int PeriodFromPeriodWrap(Periods periodWrap)
    {
      int periodMinutes = 0;
      switch (periodWrap)
      {
        case Periods._15min:
           periodMinutes = 15;
          break;
        case Periods._30min:
          periodMinutes = 30;
          break;
        case Periods._1h:
          periodMinutes = 60;
          break;
        case Periods._3h:
          periodMinutes = 180;
          break;
        case Periods._24h:
          periodMinutes = 1440;
          break;
      }

      return periodMinutes*60;
    }

    /// <summary>
    /// Callers pass one of the Constants option names. The result is that name, a space and the
    /// value. It is empty when the name matches no case or the matching value is unset: zero,
    /// empty, false or none. Interval uses invariant formatting, so 0.5 is written with a dot.
    /// </summary>
    public string GetRTLoggingCmdArgument(string argument)
    {
      if (string.IsNullOrEmpty(argument))
        throw new ArgumentNullException("argument");

      if (argument == Constants.RTIntrval && Interval > 0)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTIntrval, Interval.ToString(CultureInfo.InvariantCulture));
      if (argument == Constants.RTPrefix && !string.IsNullOrEmpty(Prefics))
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTPrefix, Prefics);
      if (argument == Constants.RTRinex && Rinex)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTRinex, GetRinexString());
      // MessagesTimeout is multiplied by 1000 on output. Example: 5 gives the option name followed
      // by 5000.
      if (argument == Constants.RTTimeout && MessagesTimeout > 0)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTTimeout, MessagesTimeout * 1000);
      if (argument == Constants.RTTimespan && Period > 0)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTTimespan, Period);
      // Messages is written as its enum name in lower case.
      if (argument == Constants.RTMessageOutput && Messages!=OutputMessages.none)
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Constants.RTMessageOutput, Messages.ToString().ToLowerInvariant());
      
      return string.Empty;
    }
  }
}
