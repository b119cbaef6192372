/*
 * Compact modem tile whose code-behind only loads its XAML component.
 */
using System.Windows;
using System.Windows.Controls;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemTileMinControl.xaml
    /// </summary>
    public partial class ModemTileMinControl : UserControl
    {
        public ModemTileMinControl()
        {
            this.InitializeComponent();
        }
    }
}
