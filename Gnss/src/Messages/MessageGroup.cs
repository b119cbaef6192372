/*
 * Categories for grouping receiver messages, running from time and position through MSM signal
 * families to RTCM, CMR and BINEX aggregates, with multiword names joined by underscores.
 */
using System;
using System.Linq.Expressions;

namespace Gnss.Messages
  {
  public enum MessageGroup
    {
    Time,
    Position_Velocity,
    Satellite_Measurements,
    Almanacs_and_Ephemeris,
    Raw_Navigation_Data,
    Spectrum,
    Hardware_Calibrator,
    ADU_Messages,
    Event_Marker_and_PPS,
    Heading_and_Pitch,
    Integrated,
    Miscellaneous,
    Text,
    Obsolete,
    ADU,
    Interactive,
    Msm_Gps,
    Msm_Glo,
    Msm_Gal,
    Msm_Qzss,
    Msm_Bds,
    Rtk,
    All_Rtcm,
    All_Cmr,
    All,
    All_Binex
    }
  }
