using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities;

namespace GnssSpectraControls
{
    /// <summary>
    /// Interaction logic for HarmonicsControl.xaml
    /// </summary>
    public partial class HarmonicsControl : UserControl
    {
        private readonly ISpectrumControl _control;
        public HarmonicsControl()
        {
            InitializeComponent();
        }
        public HarmonicsControl(ISpectrumControl control, IEnumerable<DoubleOption> harms)
            : this()
        {
            _control = control;
            DataContext = harms;
        }
        // Добавление гармоники
        private void HarmCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Adding is always allowed; null parameters are filtered out in HarmExecuted.
            e.CanExecute = true;
            e.Handled = true;
        }
        private void HarmExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Each DoubleEnabledControl of the list passes its DoubleOption here, Checked already
            // set by its check box.
            var newHarm = e.Parameter as DoubleOption;
            // The parameterless constructor leaves _control null, so in that case the command does
            // nothing.
            if (newHarm != null && _control != null)
            {
                ((ISpectrumPlotControl)_control).AddHarmonic(newHarm);
            }
            e.Handled = true;
        }
    }
}
