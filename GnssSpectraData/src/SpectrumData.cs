using System;
using System.Linq;
using Utilities;

namespace GnssSpectraData
{
    /// <summary>
    /// The plotted spectrum of one band. Band names are those the receiver lists in
    /// /par/spectr/name (Gps1, Gln2, GalE5A, BeiB3, ...); W1, W2 and W3 are the wide bands around
    /// L1, L2 and L5, whose points come in two halves (the second in SpectrumWidePoints).
    /// Frequencies are in MHz as the receiver gives them.
    /// </summary>
    public class SpectrumData
    {
        // Bands inside each wide band, lower case.
        private static readonly string[][] WideGroups =
        {
            new[] { "gps1", "gln1", "gale1", "beib1" },
            new[] { "gps2", "gln2", "gale6", "beib3" },
            new[] { "gps5", "gln3", "gale5a", "gale5b", "gale5", "beib2", "beib2a" }
        };

        public string Band { get; set; }
        public string BandToLower => Band?.ToLowerInvariant() ?? string.Empty;
        public double MinFreqRaw { get; set; }
        public double FreqStepRaw { get; set; }
        public int LastNum { get; set; }
        public bool NotAvailable { get; set; }
        public double MinFreq => MinFreqRaw;
        public double FreqStep => FreqStepRaw;
        public double LastFreqRaw => MinFreqRaw + FreqStepRaw * LastNum;

        public SmartCollection<SpectrumPoint> SpectrumPoints { get; } = new SmartCollection<SpectrumPoint>();
        public SmartCollection<SpectrumPoint> SpectrumWidePoints { get; } = new SmartCollection<SpectrumPoint>();
        public SmartCollection<SpectrumPoint> SpectrumAjmPoints { get; } = new SmartCollection<SpectrumPoint>();

        public virtual SpectrumSummary Summary { get; set; }

        public bool IsWideBand => W1(Band) || W2(Band) || W3(Band);
        // A band that holds other bands: the wide ones and Galileo E5 (E5a + E5b).
        public bool IsComplexBand => IsWideBand || BandToLower == "gale5";

        /// <summary>
        /// True when the other band's frequency range overlaps this one's.
        /// </summary>
        public bool IsIntersected(SpectrumData sp)
        {
            return sp != null && sp != this &&
                   Math.Min(sp.MinFreq, sp.LastFreqRaw) < Math.Max(MinFreq, LastFreqRaw) &&
                   Math.Max(sp.MinFreq, sp.LastFreqRaw) > Math.Min(MinFreq, LastFreqRaw);
        }

        public static bool W1(string band) => IsBand(band, "w1");
        public static bool W2(string band) => IsBand(band, "w2");
        public static bool W3(string band) => IsBand(band, "w3");
        public static bool InW1Band(string band) => InGroup(band, 0);
        public static bool InW2Band(string band) => InGroup(band, 1);
        public static bool InW3Band(string band) => InGroup(band, 2);

        private static bool IsBand(string band, string name) => string.Equals(band, name, StringComparison.OrdinalIgnoreCase);
        private static bool InGroup(string band, int group) => band != null && WideGroups[group].Contains(band.ToLowerInvariant());
    }
}
