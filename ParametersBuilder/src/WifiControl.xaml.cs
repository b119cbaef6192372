using System.Windows;
using System.Windows.Controls;

namespace ParametersBuilder
{
    /// <summary>
    /// Логика взаимодействия для WifiControl.xaml
    /// </summary>
    public partial class WifiControl : UserControl
    {
        /// <summary>
        /// The markup holds only an empty grid, so this control shows nothing.
        /// </summary>
        public WifiControl()
        {
            InitializeComponent();
        }
    }
}
