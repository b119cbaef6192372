using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;
using Gnss;
using NetInterfaces;

namespace App
{
    /// <summary>
    /// The files tab of the receiver's screen: the receiver's files with their sizes, downloading
    /// the selected ones into a folder the user picks and uploading a picked file (with progress),
    /// deleting them, downloading the selected ones into the cache folder, refreshing the list on a
    /// loop, and recording a file on a log with its parameters.
    /// </summary>
    public partial class FilesTab : UserControl
    {
        public FilesTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        private string[] SelectedNames => files.SelectedItems.Cast<TelnerenFile>().Select(f => f.Name).ToArray();

        private char Log => string.IsNullOrEmpty(log.Text) ? 'a' : log.Text[0];

        /// <summary>
        /// Runs a job and shows its result; the list is read again after it (file sizes and
        /// recording change in place, so the rows are redrawn).
        /// </summary>
        private async Task Run(Func<Task<string>> job)
        {
            if (Receiver == null) return;
            try
            {
                result.Text = await job();
                await Receiver.RefreshFileList();
            }
            catch (Exception ex)
            {
                result.Text = ex.Message;
            }
            files.Items.Refresh();
        }

        private static string Result(string error) => string.IsNullOrEmpty(error) ? "OK" : error;

        private async void RefreshFiles(object sender, RoutedEventArgs e) => await Run(() => Task.FromResult(string.Empty));

        /// <summary>
        /// Set by Cancel transfer: the download of the selected files ends with the file in progress.
        /// </summary>
        private bool _downloadCanceled;

        /// <summary>
        /// Downloads the selected files one by one into the picked folder, until cancelled; the
        /// error of each file that failed is shown.
        /// </summary>
        private async void DownloadFiles(object sender, RoutedEventArgs e)
        {
            var names = SelectedNames;
            if (Receiver == null || names.Length == 0) return;
            var folder = UIUtilities.GetSaveFolderPath();
            if (string.IsNullOrEmpty(folder)) return;
            _downloadCanceled = false;
            await Run(async () =>
            {
                var errors = "";
                foreach (var name in names.TakeWhile(n => !_downloadCanceled))
                {
                    var error = await Receiver.StartDownloadFile(folder, name, new TransferProgress(progress));
                    if (!string.IsNullOrEmpty(error)) errors += name + ": " + error + Environment.NewLine;
                }
                return Result(errors.Trim());
            });
        }

        private void CancelTransfer(object sender, RoutedEventArgs e)
        {
            _downloadCanceled = true;
            Receiver?.CancelFileTransfer();
        }

        private async void UploadFile(object sender, RoutedEventArgs e)
        {
            if (Receiver == null) return;
            var path = UIUtilities.OpenFile(string.Empty, LocalResources.Properties.Resources.FileTransferingString);
            if (string.IsNullOrEmpty(path)) return;
            await Run(async () =>
            {
                var loaded = await Receiver.StartUploadFile(path, Path.GetFileName(path), new TransferProgress(progress));
                return Result(loaded == OperationResult.Success ? null : loaded.ToString());
            });
        }

        private async void DeleteFiles(object sender, RoutedEventArgs e)
        {
            var names = SelectedNames;
            if (names.Length > 0 && UIUtilities.LongRemovalOperation(names.Length))
                await Run(async () => Result(await Receiver.DeleteFiles(names) ? null : "error"));
        }

        private async void DeleteAllFiles(object sender, RoutedEventArgs e)
        {
            if (Receiver != null && UIUtilities.DeleteAllConfirmation(Receiver.TelnerenFiles.Count))
                await Run(async () => Result(await Receiver.DeleteAllFiles() ? null : "error"));
        }

        private async void CreateFile(object sender, RoutedEventArgs e) => await Run(async () => Result(await Receiver.CreateFile(fileName.Text, Log)));

        private async void SetCurFile(object sender, RoutedEventArgs e) => await Run(async () => Result(await Receiver.SetCurFile(fileName.Text, Log)));

        private async void StartFile(object sender, RoutedEventArgs e) =>
            await Run(async () => Result(await Receiver.StartFile(Log, double.Parse(interval.Text, CultureInfo.InvariantCulture))));

        private async void StopFile(object sender, RoutedEventArgs e) => await Run(async () => Result(await Receiver.StoptFile(Log)));

        /// <summary>
        /// Sets the log's elevation mask, interval and messages; starts it with the messages.
        /// </summary>
        private async void SetFileParams(object sender, RoutedEventArgs e) => await Run(async () =>
            Result(await Receiver.SetCurFileParams(Log, int.Parse(mask.Text), double.Parse(interval.Text, CultureInfo.InvariantCulture), messages.Text)));

        private async void StartFileWithMessages(object sender, RoutedEventArgs e) =>
            await Run(async () => Result(await Receiver.StartFile(Log, double.Parse(interval.Text, CultureInfo.InvariantCulture), messages.Text)));

        /// <summary>
        /// Marks the selected files and downloads them into the cache folder; the error of each
        /// file that failed is shown.
        /// </summary>
        private async void DownloadToCache(object sender, RoutedEventArgs e)
        {
            var marked = files.SelectedItems.Cast<TelnerenFile>().ToArray();
            if (Receiver == null || marked.Length == 0) return;
            foreach (var file in marked)
                file.State = TelnerenFileState.Selected;
            await Run(async () =>
            {
                await Receiver.StartDownload();
                return Result(string.Join(Environment.NewLine, marked.Where(f => !string.IsNullOrEmpty(f.Info)).Select(f => f.Name + ": " + f.Info)));
            });
        }

        private void CancelCacheDownload(object sender, RoutedEventArgs e) => Receiver?.CancelAllFileCashing();

        private CancellationTokenSource _autoRefresh;

        private static readonly TimeSpan AutoRefreshPeriod = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Refreshes the recording files on a loop until unchecked; the rows change in place, so
        /// they are redrawn each period.
        /// </summary>
        private async void AutoRefreshOn(object sender, RoutedEventArgs e)
        {
            if (Receiver == null) return;
            _autoRefresh = new CancellationTokenSource();
            var loop = Receiver.UpdateFileList(AutoRefreshPeriod, _autoRefresh.Token);
            while (!loop.IsCompleted)
            {
                files.Items.Refresh();
                await Task.WhenAny(loop, Task.Delay(AutoRefreshPeriod));
            }
            files.Items.Refresh();
        }

        private void AutoRefreshOff(object sender, RoutedEventArgs e) => _autoRefresh?.Cancel();

        /// <summary>
        /// The file recording on each log.
        /// </summary>
        private async void ShowRecording(object sender, RoutedEventArgs e) => await Run(async () =>
            string.Join(Environment.NewLine, (await Receiver.GetRecordingAsync()).Select(r => r.Key + ": " + r.Value)));
    }

    /// <summary>
    /// Shows a transfer's progress (its observer is called off the UI thread) in a progress bar.
    /// </summary>
    internal sealed class TransferProgress : IObserver<IFileLoadStatus>
    {
        private readonly ProgressBar _bar;

        public TransferProgress(ProgressBar bar)
        {
            _bar = bar;
        }

        public void OnNext(IFileLoadStatus value) => _bar.Dispatcher.BeginInvoke(new Action(() =>
        {
            _bar.Maximum = Math.Max(value.FileLength, value.FileLoaded);
            _bar.Value = value.FileLoaded;
        }));

        public void OnError(Exception error) { }

        public void OnCompleted() { }
    }
}
