/*
 * Builds receiver info from static settings, copying the identity fields and the vendor as text.
 * Position is optional: without a GeoPoint, latitude, longitude and altitude stay unset. Altitude
 * is set only from a non-empty string, parsed with invariant culture, so "12.5" reads as 12.5 in
 * any locale; a malformed string throws FormatException.
 */
using System;
using System.Globalization;
using GnssSpectraData;
using NetInterfaces;

namespace SpectraControls {
    public class ReceiverSpectrumInfo : ReceiverSpectrumInfoBase {
        public Device[] devices { get; set; }

        public ReceiverSpectrumInfo(RcSettings staticInfo) {
            receiver_id = staticInfo.ID;
            model = staticInfo.Model;
            vendor = staticInfo.Vendor.ToString();
            fw_version = staticInfo.FWVersion;
            board_ver = staticInfo.BoardVer;
            hw = staticInfo.Hw;
            serial = staticInfo.Serial;
            if (staticInfo.GeoPoint == null) return;
            lat = staticInfo.GeoPoint.LatDouble;
            lon = staticInfo.GeoPoint.LonDouble;
            if (string.IsNullOrEmpty(staticInfo.GeoPoint.Alt)) return;
            alt = Double.Parse(staticInfo.GeoPoint.Alt, CultureInfo.InvariantCulture);
        }
    }
}
