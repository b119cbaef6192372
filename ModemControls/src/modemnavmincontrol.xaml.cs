/*
 * Compact modem navigation control that can show the bundled default modem image. Double-clicking
 * the label shows the nameTb box, which is hidden again when it loses focus or Return is pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemNavMinControl.xaml
    /// </summary>
    public partial class ModemNavMinControl : UserControl
    {
        public ModemNavMinControl()
        {
            InitializeComponent();
        }

        public void SetDefaultImage()
        {
            // The pack URI loads oem.png from the ModemControls assembly's resources.
            this.im.Source = new BitmapImage(new System.Uri(@"pack://application:,,,/ModemControls;component/Images/Modems/oem.png"));
        }

        public void SetOemIcon()
        {
            // Has the same effect as SetDefaultImage.
            this.SetDefaultImage();
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.nameTb.Visibility = System.Windows.Visibility.Visible;
        }

        private void NameTb_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            this.nameTb.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void NameTb_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.nameTb.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
