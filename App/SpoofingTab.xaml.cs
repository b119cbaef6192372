using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;

namespace App
{
    /// <summary>
    /// Spoofing detection of the receiver: whether it offers it, its modes, and while detection runs
    /// the statistics of the signal slots of each system, read once a second.
    /// </summary>
    public partial class SpoofingTab : UserControl
    {
        public SpoofingTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        private async void Check(object sender, RoutedEventArgs e)
        {
            if (Receiver != null) await Receiver.InitSpoofParams();
        }

        /// <summary>
        /// Sends a mode to the receiver; its refusal is shown and the box goes back.
        /// </summary>
        private async Task Set(CheckBox box, Func<bool, Task<string>> set)
        {
            if (Receiver == null) return;
            var error = await set(box.IsChecked == true);
            if (string.IsNullOrEmpty(error)) return;
            box.IsChecked = !box.IsChecked;
            UIUtilities.ShowErrorMessageBox(error);
        }

        private async void SetMode(object sender, RoutedEventArgs e) => await Set(mode, m => Receiver.SetSpoofMode(m));

        private async void SetPosition(object sender, RoutedEventArgs e) => await Set(position, m => Receiver.SetSpoofPos(m));

        private async void SetIndependentLock(object sender, RoutedEventArgs e) => await Set(independentLock, m => Receiver.SetIndependentLock(m));

        /// <summary>
        /// Starts detection and, until it is stopped, shows whether its messages come and the slot statistics.
        /// </summary>
        private async void Start(object sender, RoutedEventArgs e)
        {
            if (Receiver == null || Receiver.SpoofProcessor?.IsProcessing == true) return;
            var receiver = Receiver;
            await receiver.StartSpoofDetect();
            while (receiver.SpoofProcessor.IsProcessing)
            {
                detecting.Text = await receiver.CheckSpoof() ? "Detecting" : "Waiting for the receiver's messages";
                slots.ItemsSource = null;
                slots.ItemsSource = receiver.SlotsStatistic;
                await Task.Delay(1000);
            }
            detecting.Text = "Stopped";
        }

        private async void Stop(object sender, RoutedEventArgs e)
        {
            if (Receiver != null) await Receiver.StopSpoofDetect();
        }
    }
}
