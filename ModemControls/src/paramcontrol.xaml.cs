using System.Windows.Controls;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ParamControl.xaml
    /// </summary>
    public partial class ParamControl : UserControl
    {
        /// <summary>
        /// Only builds the empty grid declared in the XAML.
        /// </summary>
        public ParamControl()
        {
            InitializeComponent();
        }
    }
}
