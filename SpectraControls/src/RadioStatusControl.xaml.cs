/*
 * Code-behind that only loads this control's XAML layout; the constructor holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SpectraControls {
    /// <summary>
    /// Interaction logic for RadioStatusControl.xaml
    /// </summary>
    public partial class RadioStatusControl
    {
        public RadioStatusControl()
        {
          
            InitializeComponent();
        }

       
    }
}
