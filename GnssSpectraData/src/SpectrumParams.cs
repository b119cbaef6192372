using System.Collections.Generic;
using System.Linq;
using SpectraInterfaces;

namespace GnssSpectraData
{
    /// <summary>
    /// Spectrum parameters of a receiver, one BandFreqs per antenna. LastNum is the number of the
    /// last point of the spectrum being collected.
    /// </summary>
    public class SpectrumParams : ISpectrumParams
    {
        public SpectrumParams(IEnumerable<BandFreqs> bandsFreqs)
        {
            BandsFreqs = bandsFreqs.ToArray();
        }

        public BandFreqs[] BandsFreqs { get; }
        public bool AjmMode { get; set; }
        public int LastNum { get; set; }
    }

    /// <summary>
    /// Bands of one antenna: start frequency and step of each band, by position in Bands.
    /// </summary>
    public class AntSpectrumParams
    {
        public double[] MinFreq { get; set; }
        public string[] Bands { get; set; }
        public double[] FreqSteps { get; set; }
    }

    /// <summary>
    /// Bands of one antenna as the receiver reports them, with the bands under anti-jamming.
    /// </summary>
    public class BandFreqs : AntSpectrumParams
    {
        public bool[] AjmBands { get; set; }
    }
}
