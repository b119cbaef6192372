using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;
using Controllers.Rtpk;
using NetInterfaces;

namespace App
{
    /// <summary>
    /// The receiver's RTPK job: a new input file is recorded on a log (started, stopped, continued), or a
    /// file on the receiver is set as its input; processing runs until the receiver is ready again or the
    /// user stops following it, and the report it wrote is shown.
    /// </summary>
    public partial class RtpkTab : UserControl
    {
        public RtpkTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        private RtpkViewModel Rtpk => Receiver?.RtpkViewModel as RtpkViewModel;

        /// <summary>
        /// The RTPK model is made on first use; reading its state also refreshes the receiver's file list.
        /// </summary>
        private async Task<bool> Init()
        {
            if (Receiver == null) return false;
            if (Rtpk == null) Receiver.CreateRtpkModel();
            await Rtpk.InitAsync(Receiver);
            return true;
        }

        private async void Refresh(object sender, RoutedEventArgs e) => await Init();

        private async void SetFile(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(file.Text) || !await Init()) return;
            if (await Rtpk.Processor.SetRtpkFileAsync(Receiver, file.Text) != OperationResult.Success)
                UIUtilities.ShowErrorMessageBox(Rtpk.Processor.Error);
        }

        private char Log => string.IsNullOrEmpty(log.Text) ? 'a' : log.Text[0];

        /// <summary>
        /// Records a new file of the given name on the log at the given interval; it becomes the RTPK file.
        /// </summary>
        private async void StartCollecting(object sender, RoutedEventArgs e)
        {
            if (!await Init()) return;
            Rtpk.Collector.NewName = newName.Text;
            Rtpk.Interval = double.Parse(interval.Text, CultureInfo.InvariantCulture);
            if (await Rtpk.StartCollectingAsync(Receiver, Log) != OperationResult.Success)
                UIUtilities.ShowErrorMessageBox(string.IsNullOrEmpty(Rtpk.Collector.Error) ? Rtpk.Processor.Error : Rtpk.Collector.Error);
        }

        private async void StopCollecting(object sender, RoutedEventArgs e)
        {
            if (!await Init()) return;
            if (await Rtpk.StopCollectingAsync(Receiver, Log) != OperationResult.Success)
                UIUtilities.ShowErrorMessageBox(Rtpk.Collector.Error);
            await Rtpk.UpdateCollectorAsync(Receiver);
        }

        /// <summary>
        /// Records on the log again into the collected file (made anew if it is gone).
        /// </summary>
        private async void ContinueCollecting(object sender, RoutedEventArgs e)
        {
            if (!await Init()) return;
            Rtpk.Interval = double.Parse(interval.Text, CultureInfo.InvariantCulture);
            if (await Rtpk.ContinueCollectingAsync(Receiver, Log) != OperationResult.Success)
                UIUtilities.ShowErrorMessageBox(Rtpk.Collector.Error);
            await Rtpk.UpdateCollectorAsync(Receiver);
        }

        /// <summary>
        /// Starts the job on the set file (the receiver must be Ready), follows it to its end (or until
        /// Stop processing) and shows its report.
        /// </summary>
        private async void StartProcessing(object sender, RoutedEventArgs e)
        {
            if (!await Init()) return;
            report.Text = string.Empty;
            if (await Rtpk.StartProcessingAsync(Receiver) != OperationResult.Success)
            {
                UIUtilities.ShowErrorMessageBox("RTPK is not ready: " + Rtpk.Processor.RtpkStatus.State);
                return;
            }
            await Rtpk.StartUpdateAsync(Receiver);
            report.Text = await Rtpk.GetReportAsync(Receiver, Rtpk.Processor.CurReport);
            await Rtpk.UpdateReportAsync(Receiver, Rtpk.Processor.CurReport);
        }

        /// <summary>
        /// Stops following the job (one that ended in an error, with no data or full, keeps it polling), so its report is shown.
        /// </summary>
        private void StopProcessing(object sender, RoutedEventArgs e) => Rtpk?.StopUpdate();
    }
}
