/*
 * Fills the header of a spectrum view: a title, a status panel with the date, the spectrum
 * conditions and the device list, and a statistics panel bound to the spectrum data. SetDate or
 * SetStatus shows the status panel, and ClearStatus hides it again.
 */
namespace SpectraControls
{
    using GnssSpectraData;
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AdditionalInfoControl.xaml
    /// </summary>
    public partial class AdditionalInfoControl : UserControl
    {
        public AdditionalInfoControl()
        {
            InitializeComponent();
        }

        internal void SetTitle(string title)
        {
            titleTb.Text = title;
        }

        internal void SetDate(DateTime date)
        {
            statusControl.SetDate(date);
            this.statusControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Binds the conditions and devices as the DataContext of the two status sub-panels. Any
        /// exception is caught and dropped, so a failed binding also skips the visibility change.
        /// </summary>
        internal void SetStatus(SpectrumCondition spectrumConditions, Device[] devices)
        {
            try
            {
                statusControl.conditions.DataContext = spectrumConditions;
                statusControl.devices.DataContext = devices;
                this.statusControl.Visibility = System.Windows.Visibility.Visible;
            }
            catch (System.Exception)
            {
            }
        }

        internal void ClearStatus()
        {
            try
            {
                // Hidden, unlike Collapsed, keeps the panel's layout space reserved.
                this.statusControl.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (System.Exception)
            {
            }
        }

        internal void InitStat(SpectrumData[] spectrumData)
        {
            statControl.DataContext = spectrumData;
        }
    }
}
