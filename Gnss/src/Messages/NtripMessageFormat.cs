/*
 * Formats that can be selected for NTRIP data. Each is tagged with a LocalizedEnum whose first
 * argument is literal display text such as "RTCM 2.3" together with the Resources type.
 */
using System.Linq.Expressions;
using Utilities;

namespace Gnss.Messages
  {
  public enum NtripMessageFormat
    {
    /// <summary>
    /// Values follow declaration order from RTCM20 at 0 to Telneren at 14, so inserting a member
    /// renumbers every member after it.
    /// </summary>
    [LocalizedEnum("RTCM 2.0", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCM20,
    [LocalizedEnum("RTCM 2.1", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCM21,
    [LocalizedEnum("RTCM 2.3", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCM23,
    /// <summary>
    /// RTCM2 sits apart from the versioned RTCM20, RTCM21 and RTCM23 entries as its own value, 3.
    /// </summary>
    [LocalizedEnum("RTCM 2", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCM2,
    [LocalizedEnum("RTCM 3", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCM3,
    [LocalizedEnum("RTCM SAPOS", NameResourceType = typeof(LocalResources.Properties.Resources))]
    RTCMSapos,
    [LocalizedEnum("CMR", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Cmr,
    [LocalizedEnum("CMR+", NameResourceType = typeof(LocalResources.Properties.Resources))]
    CmrPlus,
    [LocalizedEnum("SAPOS-AdV", NameResourceType = typeof(LocalResources.Properties.Resources))]
    SaposAdV,
    /// <summary>
    /// Rtca is 9, Raw 10, Rinex 11, Sp3 12 and Binex 13 by position.
    /// </summary>
    [LocalizedEnum("RTCA", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Rtca,
    [LocalizedEnum("RAW", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Raw,
    [LocalizedEnum("RINEX", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Rinex,
    [LocalizedEnum("SP3", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Sp3,
    [LocalizedEnum("BINEX", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Binex,
    [LocalizedEnum("TELNEREN", NameResourceType = typeof(LocalResources.Properties.Resources))]
    Telneren
    }
  }
