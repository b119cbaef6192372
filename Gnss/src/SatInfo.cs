using System.Collections.Generic;
using DorvoTor;

namespace Gnss
{
    /// <summary>
    /// One satellite of an epoch (EpochInfo.GetSatellites). Values the epoch does not carry keep
    /// the "no data" sentinels of TelnerenMessageBin.
    /// </summary>
    public class SatInfo
    {
        public SatSystem SatSys { get; set; }
        public int Num { get; set; }
        public int Freq { get; set; }
        public char Antenna { get; set; }

        /// <summary>
        /// Azimuth as sent (AZ): degrees / 2.
        /// </summary>
        public byte AzRaw { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public sbyte Elev { get; set; } = TelnerenMessageBin.NoSByteDataVal;

        /// <summary>
        /// Signal-to-noise of the six signal slots (EC, E1, E2, E3, E5, El).
        /// </summary>
        public byte Sn1 { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public byte Sn2 { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public byte Sn3 { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public byte Sn4 { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public byte Sn5 { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public byte Sn6 { get; set; } = TelnerenMessageBin.NoDataByteVal;

        public int Doppler { get; set; } = TelnerenMessageBin.NoDataIntVal;

        /// <summary>
        /// Navigation status (SS); 0 means the satellite is used in the position.
        /// </summary>
        public byte Status { get; set; } = TelnerenMessageBin.NoDataByteVal;
        public ushort TrackT { get; set; } = TelnerenMessageBin.NoDataUShortVal;
        public ushort CSlipL1 { get; set; } = TelnerenMessageBin.NoDataUShortVal;
        public ushort CSlipL2 { get; set; } = TelnerenMessageBin.NoDataUShortVal;

        /// <summary>
        /// Lock-loop flags per signal, keyed by the flag messages the epoch orders (FC..Fl).
        /// </summary>
        public Dictionary<string, ushort> Flags { get; } = new Dictionary<string, ushort>
        {
            { "FC", TelnerenMessageBin.NoDataUShortVal }, { "F1", TelnerenMessageBin.NoDataUShortVal },
            { "F2", TelnerenMessageBin.NoDataUShortVal }, { "F3", TelnerenMessageBin.NoDataUShortVal },
            { "F5", TelnerenMessageBin.NoDataUShortVal }, { "Fl", TelnerenMessageBin.NoDataUShortVal }
        };

        public bool UsedInPosition => Status == 0;
    }
}
