/*
 * A user control whose constructor only loads its markup; it also serves as the owner type of
 * ChangedCommand's routed command.
 */
using System.Windows;
using System.Windows.Controls;
using Utilities;

namespace GnssSpectraControls
{
    /// <summary>
    /// Логика взаимодействия для DoubleEnabledListBox.xaml
    /// </summary>
    public partial class DoubleEnabledListBox : System.Windows.Controls.UserControl
    {
        public DoubleEnabledListBox()
        {
            InitializeComponent();
        }
    }
}
