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
    /// The receiver's RTPK job: a file on the receiver is set as its input, processing runs until the
    /// receiver is ready again, and the report it wrote is shown.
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

        /// <summary>
        /// Starts the job on the set file (the receiver must be Ready), follows it to its end and shows its report.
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
        }
    }
}
