using System.Collections.Generic;
using System.Linq;

namespace GnssSpectraData
{
    /// <summary>
    /// Satellite signals seen in a band: signal_summary for its main signal, signal_summary_p for
    /// the P signal of a two-signal band.
    /// </summary>
    public class SpectrumSummary
    {
        public EpochSignalSummary signal_summary { get; set; }
        public EpochSignalSummary signal_summary_p { get; set; }
    }

    public class EpochSignalSummary
    {
        public double sat_count { get; set; }
        public double av_sn { get; set; }
        public double av_el { get; set; }
        public double av_sn_loss { get; set; }

        /// <summary>
        /// Field by field mean of the given summaries; nulls are skipped, none at all gives null.
        /// </summary>
        public static EpochSignalSummary Average(IEnumerable<EpochSignalSummary> summaries)
        {
            var s = summaries.Where(x => x != null).ToList();
            if (s.Count == 0) return null;
            return new EpochSignalSummary
            {
                sat_count = s.Average(x => x.sat_count),
                av_sn = s.Average(x => x.av_sn),
                av_el = s.Average(x => x.av_el),
                av_sn_loss = s.Average(x => x.av_sn_loss)
            };
        }
    }

    /// <summary>
    /// Receiver statistics of one band: AGC mean and RMS, spectrum mean and calibration.
    /// </summary>
    public class SpectrumStatistic
    {
        public double agc_mean { get; set; }
        public double agc_rms { get; set; }
        public double mean { get; set; }
        public double calib { get; set; }
    }

    /// <summary>
    /// Receiver settings a spectrum was taken with.
    /// </summary>
    public class SpectrumCondition
    {
        public bool _ajm;
        public int _n_aver;
        public int _agc_persent;
        public double _asic_freq;
        public int _el_mask;
        public string _antenna_type;
    }
}
