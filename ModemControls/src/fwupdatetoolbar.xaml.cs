/*
 * Code-behind for a firmware update toolbar that lets the user flash the modem's radio, MCU or AW
 * MCU firmware from a local file or from a download, with development-mode variants. Every toolbar
 * command comes from a RoutedCommand resource and goes through Execute. Execute sets the
 * _mcuUpdate and _mcuAwUpdate flags, which later choose both the download file name and the upload
 * routine. Each path picks a file or checks the web for a version and asks the user to confirm. It
 * then calls an upload on the ModemViewModel taken from DataContext while the toolbar is disabled,
 * and the modem is kept from closing for the whole operation.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AuxControls;
using Microsoft.Win32;
using Controllers;
using Controllers.Modem;
using FwService;
using Version = System.Version;
using LocalResources.Properties;
using NetInterfaces;
using Utilities;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for FwUpdateToolbar.xaml
    /// </summary>
    public partial class FwUpdateToolbar
    {
        /// <summary>
        /// Raised with a null sender and null args after a successful MCU update on a session whose
        /// IsBlt is true.
        /// </summary>
        public EventHandler BltDisconnect;

        /// <summary>
        /// Execute sets both flags before each operation, and in every case at most one of them is
        /// true. UpdateFromInternetAsync reads them to choose the file name and the upload call, so
        /// they must be set before it runs.
        /// </summary>
        private bool _mcuUpdate;
        private bool _mcuAwUpdate;

        public FwUpdateToolbar()
        {
            InitializeComponent();

            // registring commands
            foreach (object key in Resources.Keys)
            {
                // Each RoutedCommand resource gets a binding on this toolbar. Its key string is the
                // case label in Execute, so renaming a key in XAML needs the matching case renamed.
                var command = Resources[key] as RoutedCommand;
                if (command == null) continue;
                var keyStr = key.ToString();
                // CanExecute is always true, so no command is ever disabled through its binding.
                // Repeated use is only blocked by the toolbar's IsEnabled being cleared during
                // uploads.
                CommandBindings.Add(
                    new CommandBinding(command, async (s, e) => await Execute(keyStr),
                        (s, e) =>
                        {
                            // check execute 
                            e.CanExecute = true;
                        }));
            }
            
            // The development buttons are visible only when Config.Instance.Development is set;
            // otherwise they are collapsed.
            devRadio.Visibility = Config.Instance.Development
                ? Visibility.Visible
                : Visibility.Collapsed;
            devMcu.Visibility = Config.Instance.Development
                ? Visibility.Visible
                : Visibility.Collapsed;
            devMcuAw.Visibility = Config.Instance.Development
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps a command key to the matching load routine. If DataContext is not a ModemViewModel,
        /// every command does nothing.
        /// </summary>
        private async Task Execute(string key)
        {
            var modem = DataContext as ModemViewModel;
            if (modem == null) return;

            try
            {
                // Blocks closing the modem for the whole operation. The finally restores it, even
                // after the early returns on a declined confirmation or after an exception.
                modem.CanClose = false;

                switch (key)
                {
                    case "cmdFwFromFile":
                        _mcuUpdate = false;
                        _mcuAwUpdate = false;
                        await LoadFwFromFile();
                        break;
                    case "cmdFwFromWeb":
                        _mcuUpdate = false;
                        _mcuAwUpdate = false;
                        await LoadFwFromInternet();
                        break;

                    case "cmdFwFromFileMcu":
                        // On an IsBlt session the user must answer Yes before an MCU update
                        // starts. BltDisconnect is raised only if the update then reports success.
                        if (modem.Session.IsBlt && !BltDisconnectConfirmation()) return;
                        _mcuUpdate = true;
                        _mcuAwUpdate = false;
                        if (await LoadFwFromFileMcu(modem) && modem.Session.IsBlt)
                            BltDisconnect(null, null);
                        break;

                    case "cmdFwFromWebMcu":
                        if (modem.Session.IsBlt && !BltDisconnectConfirmation()) return;
                        _mcuUpdate = true;
                        _mcuAwUpdate = false;
                        if (await LoadFwFromInternetMcu(modem) && modem.Session.IsBlt)
                            BltDisconnect(null, null);
                        break;

                    // AW MCU updates skip the disconnect confirmation and never raise
                    // BltDisconnect.
                    case "cmdFwFromFileMcuAw":
                        {
                            _mcuUpdate = false;
                            _mcuAwUpdate = true;
                            await LoadFwFromFileMcuAw(modem);
                            break;
                        }

                    case "cmdFwFromWebMcuAw":
                        {
                            _mcuUpdate = false;
                            _mcuAwUpdate = true;
                            await LoadFwFromInternetMcuAw();
                            break;
                        }

                    // Same flow as cmdFwFromWebMcu, but the web check uses mode.development.
                    case "cmdDevMcu":
                        if (modem.Session.IsBlt && !BltDisconnectConfirmation()) return;
                        _mcuUpdate = true;
                        _mcuAwUpdate = false;
                        if (await LoadFwFromInternetMcu(modem, mode.development) && modem.Session.IsBlt)
                            BltDisconnect(null, null);
                        break;
                    case "cmdDevRadio":
                        _mcuUpdate = false;
                        _mcuAwUpdate = false;
                        await LoadFwFromInternet(mode.development);
                        break;

                    // Runs the AW MCU download path with mode.development.
                    case "cmdDevRadioMcu":
                    {
                        _mcuUpdate = false;
                        _mcuAwUpdate = true;
                        await LoadFwFromInternetMcuAw(mode.development);

                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Shows and logs errors that escape the load routines. The upload helpers below
                // catch and log their own failures, so those failures never reach this handler.
                UIUtilities.ShowErrorMessageBox(exc.Message);
                Logger.TraceError(exc);
            }
            finally
            {
                modem.CanClose = true;
            }
        }

        /// <summary>
        /// Release buttons use mode.release; the DEV buttons pass mode.development.
        /// </summary>
        private async Task LoadFwFromInternet(mode mode = FwService.mode.release)
        {
            var modem = DataContext as ModemViewModel;
            // Does nothing when there is no view model or no RadioInfo.
            if (modem == null || modem.Modem.RadioInfo == null) return;
            var uuid = modem.Modem.RadioInfo.Uuid;
            // The current version is parsed from the radio's SoftwareVer string and compared with
            // the version the web check reports.
            var curVersion = RadioFwVersion.ParseSoftVer(modem.Modem.RadioInfo.SoftwareVer).Version;
            var fwInfo = WebFwUpdater.CheckFwFromInternet(uuid.ToString(), mode);
            if (!FwUpdateConfirm(uuid, curVersion, fwInfo.Version)) return;
            await UpdateFromInternetAsync(modem, fwInfo);
        }

        /// <summary>
        /// Returns true only when the user confirms and UpdateFromInternetAsync reports success;
        /// Execute uses this to decide whether to raise BltDisconnect.
        /// </summary>
        private async Task<bool> LoadFwFromInternetMcu(ModemViewModel modem, mode mode = FwService.mode.release)
        {
            var uuid = modem.Modem.McuInfo.Uuid;
            var curVersion = RadioFwVersion.ParseSoftVer(modem.Modem.McuInfo.SoftwareVer).Version;
            var fwInfo = WebFwUpdater.CheckFwFromInternet(uuid.ToString(), mode);
            if (!FwUpdateConfirm(uuid, curVersion, fwInfo.Version)) return false;
            return await UpdateFromInternetAsync(modem, fwInfo);
        }
        private async Task LoadFwFromInternetMcuAw(mode mode = FwService.mode.release)
        {
            ModemViewModel modem = DataContext as ModemViewModel;
            if (modem == null) return;
            var uuid = modem.Modem.McuUuid;
            var curVersion = RadioFwVersion.ParseSoftVer(modem.Modem.McuVer).Version;
            // Only Major.Minor of the current version is kept, and the offered version is rebuilt
            // from its Major and Build parts. For example, current 3.2.7 becomes 3.2 and offered
            // 3.0.2 also becomes 3.2, so FwUpdateConfirm shows the same-version prompt.
            curVersion = new Version(curVersion.Major, curVersion.Minor);
            var fwInfo = WebFwUpdater.CheckFwFromInternet(uuid.ToString(), mode);
            var newVersion = new Version(fwInfo.Version.Major, fwInfo.Version.Build);

            if (!FwUpdateConfirm(uuid, curVersion, newVersion)) return;
            await UpdateFromInternetAsync(modem, fwInfo);
        }

        /// <summary>
        /// Picks the prompt by comparing versions: equal uses FwConfirmationString, lower uses
        /// FwLowConfirmationString, and higher uses FwWebConfirmationString.
        /// </summary>
        private static bool FwUpdateConfirm(UUID uuid, Version curVersion, Version newversion)
        {
            string message;
            if (newversion == curVersion)
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalResources.Properties.Resources.FwConfirmationString, newversion);
            else if (newversion < curVersion)
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalResources.Properties.Resources.FwLowConfirmationString, newversion);
            else
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalResources.Properties.Resources.FwWebConfirmationString, newversion);

            // Any answer other than No counts as consent, whereas the file and disconnect prompts
            // require Yes.
            return UIUtilities.ShowConfirmationMessageBox(message) != MessageBoxResult.No;
        }

        /// <summary>
        /// Downloads into the temp folder, then uploads from there. Returns false when the download
        /// Result is not Success or anything throws. Upload errors are caught inside the Load
        /// helpers, so after a successful download the result is still true.
        /// </summary>
        private async Task<bool> UpdateFromInternetAsync(ModemViewModel modemModel, FwUpdateInfo fwInfo)
        {
            try
            {
                // MCU and AW MCU downloads are named from PublicFilePath, and radio downloads from
                // ShortComment; both names go through GetDownloadPath.
                var temPath = GetDownloadPath(_mcuUpdate || _mcuAwUpdate ? fwInfo.PublicFilePath : fwInfo.ShortComment);
                await modemModel.DownloadFirmware(fwInfo, temPath);
                if (modemModel.Result != OperationResult.Success) return false;

                if (_mcuUpdate) await LoadMcuFwFromFile(modemModel, temPath);
                else if (_mcuAwUpdate) await LoadMcuAwFromFile(modemModel, temPath);
                else await LoadFwFromFile(temPath);
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
                UIUtilities.ShowErrorMessageBox(exc.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a full path under the temp folder, adding a trailing separator if needed. Throws
        /// InvalidOperationException unless the resolved path lies strictly inside that folder.
        /// </summary>
        private static string GetDownloadPath(string fileName)
        {
            var basePath = Path.GetFullPath(Path.GetTempPath());
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before the check. A name like "..\x.bin" ends up
            // in the temp folder's parent and fails StartsWith, and an empty name resolves to the
            // base itself and fails the length test.
            var fullPath = Path.GetFullPath(basePath + fileName);
            if (fullPath.Length <= basePath.Length ||
                !fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Firmware file path is outside the temporary folder.");
            return fullPath;
        }

        /// <summary>
        /// Returns false when the dialog is cancelled or the user declines, and true once the
        /// upload has been attempted.
        /// </summary>
        private async Task<bool> LoadFwFromFileMcu(ModemViewModel modemModel)
        {
            var filePath = GetFile(GetMcuFilter());
            if (string.IsNullOrEmpty(filePath) || !FileLoadConfirmation(filePath))
                return false;
            await LoadMcuFwFromFile(modemModel, filePath);

            return true;
        }
        private async Task LoadFwFromFileMcuAw(ModemViewModel modemModel)
        {
            var filePath = GetFile(GetAwMcuFilter());
            if (string.IsNullOrEmpty(filePath) || !FileLoadConfirmation(filePath))
                return;
            await LoadMcuAwFromFile(modemModel, filePath);
        }

        private string GetMcuFilter()
        {
            var modem = DataContext as ModemViewModel;
            if (modem == null) return string.Empty;
            // The extension comes from the modem, so McuExt "bin" gives "MCU File (*.bin)|*.bin;".
            // Without a view model the filter is empty.
            return string.Format(CultureInfo.InvariantCulture, "MCU File (*.{0})|*.{0};", modem.Modem.McuExt);
        }
        private string GetAwMcuFilter()
        {
            var modem = DataContext as ModemViewModel;
            if (modem == null) return string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "MCU File (*.{0})|*.{0};", modem.Modem.AwMcuExt);
        }

        private async Task LoadFwFromFile()
        {
            var filePath = GetFile("XMD File (*.xmd)|*.xmd");
            if (string.IsNullOrEmpty(filePath) || !FileLoadConfirmation(filePath))
                return;
            await LoadFwFromFile(filePath);
        }

        private async Task LoadFwFromFile(string path)
        {
            var modem = DataContext as ModemViewModel;
            if (modem == null) return;

            // The toolbar is disabled for the upload and re-enabled in finally. Exceptions from
            // FwUpload are logged, not rethrown.
            Dispatcher.Invoke(() => IsEnabled = false);
            try
            {
                await modem.FwUpload(path);
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
            }
            finally
            {
                Dispatcher.Invoke(() => IsEnabled = true);
            }
        }

        /// <summary>
        /// Follows the same disable, upload and re-enable pattern as LoadFwFromFile, but calls
        /// McuUpload.
        /// </summary>
        private async Task LoadMcuFwFromFile(ModemViewModel modemModel, string path)
        {
            Dispatcher.Invoke(() => IsEnabled = false);
            try
            {
                await modemModel.McuUpload(path);
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
            }
            finally
            {
                Dispatcher.Invoke(() => IsEnabled = true);
            }
        }
        private async Task LoadMcuAwFromFile(ModemViewModel modemModel, string path)
        {
            Dispatcher.Invoke(() => IsEnabled = false);
            try
            {
                await modemModel.McuAwUpload(path);
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
            }
            finally
            {
                Dispatcher.Invoke(() => IsEnabled = true);
            }
        }

        /// <summary>
        /// Puts the disconnect confirmation and the reconnect warning on separate lines; only Yes
        /// lets the update go ahead.
        /// </summary>
        private bool BltDisconnectConfirmation()
        {
            var message = LocalResources.Properties.Resources.McuBltDisconnectConfirm + Environment.NewLine +
                          LocalResources.Properties.Resources.McuBltReconnectWarning;
            return UIUtilities.ShowConfirmationMessageBox(message) == MessageBoxResult.Yes;
        }

        private bool FileLoadConfirmation(string path)
        {
            return UIUtilities.ShowConfirmationMessageBox(
                        string.Format(CultureInfo.CurrentCulture,
                            LocalResources.Properties.Resources.FwUpdateFromFileConfirmationString, Path.GetFileName(path)))
                   == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled or throws.
        /// Callers treat an empty string as cancellation.
        /// </summary>
        private static string GetFile(string filter)
        {
            try
            {
                var ofd = new OpenFileDialog { Filter = filter, Title = LocalResources.Properties.Resources.OpenFirmwareString };
                var result = ofd.ShowDialog();
                return result == true ? ofd.FileName : string.Empty;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return string.Empty;
            }
        }
    }
}
