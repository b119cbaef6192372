using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GnssSpectraData
{
    /// <summary>
    /// A band being collected: adds the receiver statistics and the per-epoch signal summaries
    /// that are averaged when the statistics arrive.
    /// </summary>
    public class SpectrumDataWrapper : SpectrumData, INotifyPropertyChanged
    {
        private SpectrumStatistic _statistic;
        private SpectrumSummary _summary;

        // The statistics row shows Statistic and Summary, which come after the plots are built.
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly List<SpectrumSummary> _epochs = new List<SpectrumSummary>();

        public SpectrumDataWrapper(string band)
        {
            Band = band;
        }

        public SpectrumStatistic Statistic
        {
            get => _statistic;
            set { _statistic = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Statistic))); }
        }

        public override SpectrumSummary Summary
        {
            get => _summary;
            set { _summary = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Summary))); }
        }

        /// <summary>
        /// Signal slot of the band's main signal in the epoch (0 C/A L1, 1 P L1, 2 P L2, 3 L2C /
        /// E5b / B2, 4 L5 / E5a / B2a); -1 for a band with none.
        /// </summary>
        public int SlotForBand
        {
            get
            {
                switch (BandToLower)
                {
                    case "gps1": case "gln1": case "gale1": case "beib1": case "lband": return 0;
                    case "gps2": case "gln2": case "gale6": case "beib3": return 2;
                    case "gln3": case "gale5b": case "beib2": return 3;
                    case "gps5": case "gale5a": case "gale5": case "beib2a": return 4;
                    default: return -1;
                }
            }
        }

        /// <summary>
        /// GPS and GLONASS L1 carry both C/A and P.
        /// </summary>
        public bool Is2SignalBand => BandToLower == "gps1" || BandToLower == "gln1";

        /// <summary>
        /// Keeps the current summary before the next epoch replaces it.
        /// </summary>
        public void CashEpochInfo()
        {
            if (Summary != null) _epochs.Add(Summary);
        }

        /// <summary>
        /// Replaces the summary by the mean of all epochs kept since the last call, the current one
        /// included.
        /// </summary>
        public void SetAverageSummary()
        {
            CashEpochInfo();
            if (_epochs.Count == 0) return;
            Summary = new SpectrumSummary
            {
                signal_summary = EpochSignalSummary.Average(_epochs.Select(s => s.signal_summary)),
                signal_summary_p = EpochSignalSummary.Average(_epochs.Select(s => s.signal_summary_p))
            };
            _epochs.Clear();
        }
    }
}
