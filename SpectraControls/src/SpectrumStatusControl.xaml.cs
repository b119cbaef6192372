/*
 * Status panel that shows a measurement time, the spectrum conditions and the device list; each
 * setter fills its own part and then makes the whole control visible.
 */
using GnssSpectraData;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SpectraControls
{
    /// <summary>
    /// Логика взаимодействия для SpectrumStatusControl.xaml
    /// </summary>
    public partial class SpectrumStatusControl : UserControl
    {
        public SpectrumStatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The text uses the current culture's default DateTime format.
        /// </summary>
        public void SetDate(DateTime date)
        {
            time.Text = date.ToString();
            Visibility = Visibility.Visible;
        }

        public void SetStatus(SpectrumCondition spectrumConditions, Device[] devices)
        {
            try
            {
                // Setting DataContext lets the XAML elements bind to the condition and device
                // properties themselves.
                conditions.DataContext = spectrumConditions;
                this.devices.DataContext = devices;
                Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }

        }
    }
}
