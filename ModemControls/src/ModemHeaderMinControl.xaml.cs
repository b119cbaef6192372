/*
 * Compact modem header that loads the same oem.png image into its image element and has a name
 * text box. A double-click on the label shows the box, and it is hidden again when it loses focus
 * or when Return is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Controllers;
using System.Windows.Input;
using NetInterfaces;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemHeaderMinControl.xaml
    /// </summary>
    public partial class ModemHeaderMinControl : UserControl
    {
        public ModemHeaderMinControl()
        {
            this.InitializeComponent();
        }

        public void SetDefaultImage()
        {
            this.im.Source = new BitmapImage(new Uri("pack://application:,,,/ModemControls;component/Images/Modems/oem.png", UriKind.RelativeOrAbsolute));
        }

        public void SetOemIcon()
        {
            this.SetDefaultImage();
        }

        /// <summary>
        /// This only makes the box visible and does not move focus to it.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.nameTb.Visibility = Visibility.Visible;
        }

        private void NameTb_LostFocus(object sender, RoutedEventArgs e)
        {
            this.nameTb.Visibility = Visibility.Collapsed;
        }

        private void NameTb_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys, including Escape, leave the box visible.
            if (e.Key == Key.Return)
            {
                this.nameTb.Visibility = Visibility.Collapsed;
            }
        }
    }
}
