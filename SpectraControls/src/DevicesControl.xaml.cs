/*
 * The code-behind only builds the XAML-defined component, so its content comes from markup and the
 * DataContext it inherits.
 */
namespace SpectraControls
{
    using GnssSpectraData;
    using LocalResources;
    using NetInterfaces;
    using SpectraInterfaces;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DevicesControl.xaml
    /// </summary>
    public partial class DevicesControl : UserControl
    {
        public DevicesControl()
        {
            InitializeComponent();
        }
    }
}
