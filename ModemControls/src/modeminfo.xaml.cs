/*
 * Code-behind that only loads the ModemInfo XAML; its Button_Click handler has an empty body.
 */
using System.Windows.Controls;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemInfo.xaml
    /// </summary>
    public partial class ModemInfo : UserControl
    {
        public ModemInfo()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
