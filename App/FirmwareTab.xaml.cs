using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers;
using Controllers.Receiver;
using NetInterfaces;

namespace App
{
    /// <summary>
    /// The firmware and options tab of the receiver's screen: the firmware loaded from a picked
    /// file or from the update service (checked the way the modem's firmware toolbar checks it),
    /// and the receiver's options, loaded from a picked options file or from the options service.
    /// </summary>
    public partial class FirmwareTab : UserControl
    {
        public FirmwareTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        /// <summary>
        /// Runs a job and shows its result; a job that throws (no update, a refused options file,
        /// no service) shows its message.
        /// </summary>
        private async Task Run(Func<Task<string>> job)
        {
            if (Receiver == null) return;
            try
            {
                result.Text = await job();
            }
            catch (Exception ex)
            {
                result.Text = ex.Message;
            }
        }

        private async Task<string> UpdateFw(string path)
        {
            var loaded = await Receiver.UpdateFw(new[] { path }, new TransferProgress(progress));
            return loaded == OperationResult.Success ? "OK" : loaded.ToString();
        }

        private async void UpdateFromFile(object sender, RoutedEventArgs e)
        {
            if (Receiver == null) return;
            var path = UIUtilities.OpenFile(string.Empty, LocalResources.Properties.Resources.OpenFirmwareString);
            if (string.IsNullOrEmpty(path) || UIUtilities.ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture,
                    LocalResources.Properties.Resources.FwUpdateFromFileConfirmationString, Path.GetFileName(path))) != MessageBoxResult.Yes)
                return;
            await Run(() => UpdateFw(path));
        }

        /// <summary>
        /// Asks the update service (FwUri) for the receiver's newest firmware, and when the user
        /// takes it, downloads it into the temporary folder and loads it.
        /// </summary>
        private async void UpdateFromService(object sender, RoutedEventArgs e) => await Run(async () =>
        {
            var id = Receiver.Id;
            var fwInfo = await Task.Run(() => WebFwUpdater.CheckFwFromInternet(id));
            if (!FwUpdateConfirm(fwInfo)) return string.Empty;
            var temp = Path.Combine(Path.GetTempPath(), Path.GetFileName(fwInfo.ShortComment));
            var downloaded = await Receiver.DownloadFw(fwInfo.DownloadUri, temp);
            if (downloaded != OperationResult.Success)
                return downloaded + " " + Receiver.ActivityStatus.ActionError;
            return await UpdateFw(temp);
        });

        /// <summary>
        /// The same, an older or a newer version: only an explicit No cancels.
        /// </summary>
        private bool FwUpdateConfirm(FwUpdateInfo fwInfo)
        {
            var message = LocalResources.Properties.Resources.FwWebConfirmationString;
            if (Receiver.CheckFwUpToDate(fwInfo.ShortComment))
                message = LocalResources.Properties.Resources.FwConfirmationString;
            else if (Version.TryParse(Receiver.FWVersion?.Trim('"'), out var current) && fwInfo.Version < current)
                message = LocalResources.Properties.Resources.FwLowConfirmationString;
            return UIUtilities.ShowConfirmationMessageBox(string.Format(CultureInfo.CurrentCulture, message, fwInfo.Version)) != MessageBoxResult.No;
        }

        private async void LoadOptions(object sender, RoutedEventArgs e) => await Run(async () =>
        {
            await Receiver.LoadOptions();
            return string.Empty;
        });

        /// <summary>
        /// Uploads the option commands and reads the options again; the receiver's errors follow
        /// the count loaded.
        /// </summary>
        private async Task<string> Upload(string[] options)
        {
            var loaded = await Receiver.UploadOptions(options);
            await Receiver.LoadOptions();
            return string.Join(Environment.NewLine, new[] { string.Format(CultureInfo.CurrentCulture, LocalResources.Properties.Resources.OptionsLoadedString, loaded.Loaded, loaded.Count) }.Concat(loaded.Errors));
        }

        /// <summary>
        /// An options file made for this receiver: one for another receiver or with a wrong hash is
        /// refused with the reason.
        /// </summary>
        private async void UploadOptionsFile(object sender, RoutedEventArgs e)
        {
            if (Receiver == null) return;
            var path = UIUtilities.OpenFile(string.Empty, "Options file (*.oaf)|*.oaf|All files (*.*)|*.*", LocalResources.Properties.Resources.OpenOptionsFileString);
            if (!string.IsNullOrEmpty(path))
                await Run(() => Upload(Receiver.GetOptionsFromFile(path)));
        }

        /// <summary>
        /// Asks the options service (OafUri) whether new options are ready for this receiver. The
        /// service is called off the UI thread.
        /// </summary>
        private async void CheckOptions(object sender, RoutedEventArgs e) => await Run(async () =>
        {
            var receiver = Receiver;
            return await Task.Run(() => receiver.CheckOptions(receiver.OafServiceClient)) ? LocalResources.Properties.Resources.OptionsReadyString : LocalResources.Properties.Resources.NoNewOptionsString;
        });

        private async void DownloadOptions(object sender, RoutedEventArgs e) => await Run(async () =>
        {
            var receiver = Receiver;
            var options = await Task.Run(() => receiver.DownloadOptions(receiver.OafServiceClient, TimeSpan.FromSeconds(30)));
            return await Upload(options.Select(o => o.data).ToArray());
        });
    }
}
