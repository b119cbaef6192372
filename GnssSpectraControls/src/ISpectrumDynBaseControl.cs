using System.Collections.Generic;
using System.Threading.Tasks;
using GnssSpectraData;

namespace GnssSpectraControls
{
    /// <summary>
    /// A spectrum view filled while the spectrum is collected: one plot per band of an antenna, the
    /// points handed over in batches (isCompleted with the last one), the ranges set once the
    /// number of points is known.
    /// </summary>
    public interface ISpectrumDynBaseControl
    {
        void InitDyn(SpectrumData[] spectrumData, int nAver, int ant = 0);
        void SetMax();
        void SetMax(string band);
        Task AddPointsDyn(SpectrumDataWrapper[] spectrumData, List<SpectrumPoint>[] tmpPoints, bool isCompleted = false);
        void AddWideRanges(SpectrumDataWrapper[] spectrumData, Dictionary<string, List<SpectrumPoint>> tmpPointsToPaste);
    }
}
