using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;

namespace App
{
    /// <summary>
    /// The receiver's data streams: epochs (satellites per system, position, the last epoch as text), the compass, levels and
    /// gyro values, and a multi-antenna receiver's orientation at 1 or 10 Hz.
    /// </summary>
    public partial class StreamsTab : UserControl
    {
        public StreamsTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        /// <summary>
        /// Runs a job of the receiver; its error is shown.
        /// </summary>
        private async void Run(Func<IGnssViewModel, Task> job)
        {
            if (Receiver == null) return;
            try
            {
                await job(Receiver);
            }
            catch (Exception ex)
            {
                UIUtilities.ShowErrorMessageBox(ex.Message);
            }
        }

        private void StartEpochs(object sender, RoutedEventArgs e) => Run(r => r.StartEpoch());

        private void StopEpochs(object sender, RoutedEventArgs e) => Run(r => r.EpochStreamComplete());

        private void ShowTotalEpoch(object sender, RoutedEventArgs e) => totalEpoch.Text = Receiver?.GetTotalEpoch();

        private void ReadCompassLevels(object sender, RoutedEventArgs e) => Run(r => r.CompassLevelsUpdate());

        private void ReadGyro(object sender, RoutedEventArgs e) => Run(r => r.GyroUpdate());

        private void StartOrientation(object sender, RoutedEventArgs e) => Run(r => r.MultiAntOrientationStart());

        private void StopOrientation(object sender, RoutedEventArgs e) => Run(r => r.MultiAntOrientationStop());

        private void Orientation10Hz(object sender, RoutedEventArgs e) => Run(r => r.Em10HzOrient());

        private void Reset10Hz(object sender, RoutedEventArgs e) => Run(r => r.Reset10HzOrient());
    }
}
