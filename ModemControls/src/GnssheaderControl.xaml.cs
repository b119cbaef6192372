using System.Windows;
using System.Windows.Controls;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for GnssHeaderControl.xaml
    /// </summary>
    public partial class GnssHeaderControl : UserControl
    {
        /// <summary>
        /// Holds no logic of its own; its XAML defines only an empty grid.
        /// </summary>
        public GnssHeaderControl()
        {
            InitializeComponent();
        }
    }
}
