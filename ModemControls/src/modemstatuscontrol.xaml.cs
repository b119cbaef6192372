using System.Windows.Controls;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemStatusControl.xaml
    /// </summary>
    public partial class ModemStatusControl : UserControl
    {
        /// <summary>
        /// Only builds the status bar declared in the XAML; no behaviour is added here.
        /// </summary>
        public ModemStatusControl()
        {
            InitializeComponent();
        }
    }
}
