/*
 * Code-behind that only loads the conditions control's XAML layout; the constructor holds no other
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SpectraControls {
    /// <summary>
    /// Interaction logic for SpectrumConditionsControl.xaml
    /// </summary>
    public partial class SpectrumConditionsControl
    {
        public SpectrumConditionsControl()
        {
          
            InitializeComponent();
        }
    }
}
