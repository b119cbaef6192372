using System.Windows.Controls;

namespace GnssSpectraControls
{
    /// <summary>
    /// Interaction logic for SpectrumStatisticControl.xaml
    /// </summary>
    public partial class SpectrumStatisticControl : UserControl
    {
        public SpectrumStatisticControl()
        {
            InitializeComponent();
        }
    }
}
