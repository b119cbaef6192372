/*
 * Shows the modem header image; SetOemIcon and SetDefaultImage both load oem.png from this
 * assembly's resources through a pack URI into the image element. The image-failed and
 * source-updated handlers are empty, so those events do nothing here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Controllers;
using NetInterfaces;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemHeaderControl.xaml
    /// </summary>
    public partial class ModemHeaderControl : UserControl
    {
        public ModemHeaderControl()
        {
            this.InitializeComponent();
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        private void Image_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        public void SetDefaultImage()
        {
            this.im.Source = new BitmapImage(new Uri("pack://application:,,,/ModemControls;component/Images/Modems/oem.png", UriKind.RelativeOrAbsolute));
        }

        internal void SetOemIcon()
        {
            this.SetDefaultImage();
        }
    }
}
