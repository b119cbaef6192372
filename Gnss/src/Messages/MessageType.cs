/*
 * Enumerates message protocol families, using lower-case members with default values 0 to 7.
 */
using System.Linq.Expressions;
using DorvoTor;

namespace Gnss.Messages
  {
// ReSharper disable once InconsistentNaming
  public enum MessageType
    {
    telneren,
    rtcm,
    rtcm3,
    cmr,
    nmea,
    misc,
    binex,
    gbas
    }
  }
