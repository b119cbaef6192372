using GnssSpectraControls;
using GnssSpectraData;
using SpectraInterfaces;
using System;
using System.Windows.Controls;

namespace SpectraControls
{
    /// <summary>
    /// Spectrum view that also shows the measurement conditions, the devices used and the date.
    /// </summary>
    public interface ISpectrumDynControl : ISpectrumDynBaseControl, ISpectrumControl, ISpectrumPlotControl, IFilter
    {
        /// <summary>
        /// Установка дату и времени
        /// </summary>
        /// <param name="date"></param>
        void SetDate(DateTime date);

        /// <summary>
        /// Инициализация графика
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="devices"></param>
        /// <param name="date"></param>
        void InitAdditional(SpectrumCondition conditions, Device[] devices, DateTime date, string title = "GNSS spectrum");
        
        /// <summary>
        /// Shows the calibration tip.
        /// </summary>
        void ShowCalibTip();
    }
}
