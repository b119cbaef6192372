using System.Threading.Tasks;
using GnssSpectraData;
using SpectraInterfaces;
using Utilities;

namespace GnssSpectraControls
{
    /// <summary>
    /// Curves and axes of the plots: harmonics, AGC, filtered, AJM and middle-frequency marks, and
    /// the fixed Y range.
    /// </summary>
    public interface ISpectrumPlotControl
    {
        void AddHarmonic(DoubleOption harmonic);
        void InitHarmonics(DoubleOption[] harmonics);
        void ShowAgc(bool visibility);
        void ShowFilt(bool visibility);
        void ShowAjm(bool visibility);
        void ShowMid(bool visibility);
        void FixYAxis(bool fix, int min, int max);
    }

    /// <summary>
    /// A spectrum view: shows a loaded spectrum, selects and updates its bands, saves its plots as
    /// images into a folder and clears them.
    /// </summary>
    public interface ISpectrumControl : ISpectrumPlotControl, IFilter
    {
        void FileLoaded(SpectrumInfoBase receiverSpectrum);
        void ShowPlots(SpectrumInfoBase receiverSpectrums);
        void SavePlots(string path);
        Task SavePlotsAsync(string path);
        void SelectBand(string band);
        void UpdateBand(string band);
        void Clear();
    }
}
