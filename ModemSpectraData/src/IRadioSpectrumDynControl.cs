/*
 * Contract for a control that plots modem spectra: InitParam takes the radio's frequency settings,
 * InitDyn, ClearSpectrumPoints and AddSpecPoints manage the plotted points, and UpdateMaxMeanPlots
 * with ShowMax and ShowMean handle the max and mean curves.
 */
using System;
using System.Collections.Generic;

namespace ModemSpectraData
{
    public interface IRadioSpectrumDynControl
    {
        void InitParam(ModemSpectrumParams radioParams);
        IEnumerable<ModemSpectrum> SpectrumData { get; }
        void InitDyn();
        void ClearSpectrumPoints();
        void AddSpecPoints(ModemSpectrum[] values);
        DateTime StartDate { get; }
        void UpdateMaxMeanPlots(IEnumerable<ModemSpectrum> maxSpectrum, IEnumerable<ModemSpectrum> meanSpectrum);
        void ShowMax(bool check);
        void ShowMean(bool check);
    }
}
