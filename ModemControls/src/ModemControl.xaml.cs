/*
 * Hosts the modem panel, whose data context must be an IModemViewModel. The constructor binds
 * every toolbar command resource to Execute, which switches on the resource key to pair, unpair,
 * switch modem type, set the route, reset J-Link, look up the driver port or close. Execute sets
 * the model's Result to Wait while a command runs, then stores the command's outcome, and replaces
 * it with WaitToReconnect when the model reports a pending reconnect. Pairing and unpairing create
 * a PairProcessor whose two subscriptions are kept in fields and disposed after each command and
 * on unload. Changing the driver or GNSS selection, or the panel becoming visible, runs the driver
 * port lookup again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Specialized;
using System.Globalization;
using Controllers;
using NetInterfaces;
using System.Threading.Tasks;
using LocalResources.Properties;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Controllers.Modem;
using Controllers.Processors;
using Controllers.Receiver;

namespace ModemControls
{
    /// <summary>
    /// Interaction logic for ModemControl.xaml
    /// </summary>
    public partial class ModemControl : UserControl
    {
        /// <summary>
        /// Subscription of the modem view model to the current PairProcessor; StartPair sets it,
        /// and Execute's finally block and Unloaded dispose it.
        /// </summary>
        private IDisposable _pairUnsub;
        private IDisposable _pairGnssUnsub;
        public ModemControl()
        {
            InitializeComponent();
            // Each resource that is a C1ToolbarCommand gets a binding whose resource key becomes
            // the Execute switch value; CanExecute is always true.
            foreach (object key in this.Resources.Keys)
            {
                C1.WPF.Toolbar.C1ToolbarCommand cmd = this.Resources[key] as C1.WPF.Toolbar.C1ToolbarCommand;
                if (cmd != null)
                {
                    // The key is copied into a local string on each pass, so each handler keeps
                    // its own key.
                    string keyStr = key.ToString();
                    this.CommandBindings.Add(new CommandBinding(cmd, async (s, e) => { await this.Execute(keyStr, e.OriginalSource, e); }, (s, e) => { e.CanExecute = true; }));
                }
            }

            // A Bluetooth disconnect from the toolbar closes the modem as cmdClose does, but
            // without Execute's handling of Result.
            this.modemTb.BltDisconnect += this.BltDisconnectHandler;
        }

        private async void BltDisconnectHandler(object sender, EventArgs e)
        {
            await this.Close();
        }

        private async Task Execute(string key, object originalSource, ExecutedRoutedEventArgs e)
        {
            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return;
            }

            // Kept so that cmdGetDriverPort can put the previous result back when no connected
            // GNSS is selected.
            var curResult = model.Result;
            model.Result = OperationResult.Wait;
            try
            {
                switch (key)
                {
                    case "cmdClose":
                        model.Result = await this.Close();
                        break;
                    case "cmdPair":
                        var gnssModelPair = e.Parameter as IGnssViewModel;
                        if (gnssModelPair == null)
                        {
                            break;
                        }

                        model.Result = await this.StartPair(gnssModelPair, model);
                        // Even if StartPair returned Failure, Success is recorded when this check
                        // finds the GNSS paired.
                        var paired = await model.CheckPairedGnss(gnssModelPair);
                        if (paired)
                        {
                            model.Result = OperationResult.Success;
                        }

                        break;
                    case "cmdUnpair":
                        var gnssModelUnpair = e.Parameter as IGnssViewModel;
                        if (gnssModelUnpair == null)
                        {
                            break;
                        }

                        model.Result = await this.StartPair(gnssModelUnpair, model, false);
                        // For unpair the driver port is refreshed first, and Success is recorded
                        // only when the check no longer finds the GNSS paired.
                        await this.RefreshDriverPort(model);
                        var unpaired = await model.CheckPairedGnss(gnssModelUnpair);
                        if (!unpaired)
                        {
                            model.Result = OperationResult.Success;
                        }

                        break;
                    case "cmdswitchModemType":
                        model.Result = await this.SwitchModemType(model);
                        break;
                    case "cmdGetDriverPort":
                        var gnssModel = this.gnssItems.SelectedItem as IGnssViewModel;
                        if (gnssModel == null || !gnssModel.Connected)
                        {
                            model.Result = curResult;
                            // Returning inside try still runs the finally block, which sets
                            // IsEnabled and disposes the pair subscriptions.
                            return;
                        }

                        // The source's selected item must be a driver letter; if the source is not
                        // a Selector or nothing is selected, the cast throws and the catch block
                        // records Failure.
                        var drv = (char)(originalSource as Selector).SelectedItem;
                        model.Result = await this.GetDriverPort(drv, model, gnssModel);
                        break;
                    case "cmdSerRoute":
                    case "cmdBltRoute":
                        // Each button chooses its own route, which SetModemRoute then sends.
                        model.DataInterface = key == "cmdSerRoute" ? DataInterface.Serial : DataInterface.Wireless;
                        model.Result = await this.SetModemRoute(model);
                        break;
                    case "cmdJLinkReset":
                        model.Result = await this.ResetJLinkToDefault(model);
                        break;
                    default:
                        return;
                }

                // Checked after every handled command, so a pending reconnect replaces whatever
                // result the command stored.
                if (model.IsWaitingReconnect)
                {
                    model.State = ModemState.WaitToReconnect;
                    model.Result = OperationResult.WaitToReconnect;
                }
            }
            catch (Exception ex)
            {
                model.Result = OperationResult.Failure;
                Utilities.Logger.TraceError(ex);
            }
            finally
            {
                // The control stays disabled while the model waits to reconnect and is enabled
                // again otherwise.
                this.Dispatcher.Invoke(() => this.IsEnabled = !model.IsWaitingReconnect);

                if (this._pairUnsub != null)
                {
                    this._pairUnsub.Dispose();
                }

                if (this._pairGnssUnsub != null)
                {
                    this._pairGnssUnsub.Dispose();
                }
            }
        }

        /// <summary>
        /// Repeats the driver port lookup for the selected GNSS and driver letter, returning
        /// without a change if either is missing.
        /// </summary>
        public async Task RefreshDriverPort(IModemViewModel model)
        {
            var gnssModel = this.gnssItems.SelectedItem as IGnssViewModel;
            if (gnssModel == null)
            {
                return;
            }

            Selector driverSelector = this.driver;
            if (driverSelector == null)
            {
                return;
            }

            var drv = (char)driverSelector.SelectedItem;

            // A letter below 'a' is skipped; for example 'A' (65) is less than 'a' (97).
            if (drv < 'a')
            {
                return;
            }

            await GetDriverPort(drv, model, gnssModel);
        }

        public void SetOemIcon()
        {
            this.modem_header.SetOemIcon();
        }

        public void HideSetRoutePanel()
        { 
            this.dataInterfacePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the control only while the model changes the route; if the call throws,
        /// Execute's finally block sets IsEnabled again.
        /// </summary>
        private async Task<OperationResult> SetModemRoute(IModemViewModel model)
        {
            this.Dispatcher.Invoke(() => this.IsEnabled = false);
            var resSetRoute = await model.SetModemRoute();
            this.Dispatcher.Invoke(() => this.IsEnabled = true);
            return resSetRoute;
        }

        private async Task<OperationResult> ResetJLinkToDefault(IModemViewModel model)
        {
            this.Dispatcher.Invoke(() => this.IsEnabled = false);
            var res = await model.ResetJLinkToDefault();
            this.Dispatcher.Invoke(() => this.IsEnabled = true);
            return res;
        }

        private async Task<OperationResult> GetDriverPort(char driver, IModemViewModel modemModel, IGnssViewModel gnssModel)
        {
            // Only the first element of the returned array is used; a null or empty array gives
            // Failure and leaves DriverPort unchanged.
            var res = await gnssModel.Modems.GetModemPortModeStateAsync(driver);
            if (res == null || res.Length == 0)
            {
                return OperationResult.Failure;
            }

            modemModel.DriverPort = res[0];
            return OperationResult.Success;
        }

        private async Task<OperationResult> SwitchModemType(IModemViewModel model)
        {
            // A Bluetooth session gets the prompt that includes the reconnect warning; declining
            // either prompt returns Cancel before the control is disabled.
            if (model.Session.IsBlt && !this.ModemTypeChangeBltConfirmation(model.Modem.SwitchType))
            {
                return OperationResult.Cancel;
            }

            if (!model.Session.IsBlt && !this.ModemTypeChangeConfirmation(model.Modem.SwitchType))
            {
                return OperationResult.Cancel;
            }

            this.Dispatcher.Invoke(() => this.IsEnabled = false);
            var switchRes = await model.SwitchModemType();
            // Over Bluetooth the panel is closed after the switch, and Close's result replaces the
            // switch result.
            if (model.Session.IsBlt)
            {
                switchRes = await this.Close();
            }

            this.Dispatcher.Invoke(() => this.IsEnabled = true);
            return switchRes;
        }

        private bool ModemTypeChangeConfirmation(string switchType)
        {
            return AuxControls.UIUtilities
                .ShowConfirmationMessageBox(string.Format(
                    CultureInfo.CurrentCulture,
                    LocalResources.Properties.Resources.SwitchModemConfirm,
                    switchType))
                    == MessageBoxResult.Yes;
        }

        private bool ModemTypeChangeBltConfirmation(string switchType)
        {
            return AuxControls.UIUtilities
                .ShowConfirmationMessageBox(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        LocalResources.Properties.Resources.SwitchBltModemConfirm,
                        switchType)
                    + Environment.NewLine
                    + LocalResources.Properties.Resources.McuBltReconnectWarning)
                    == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Enables the control, disconnects, then removes the view model on the UI thread; it
        /// returns Failure only when the data context is not an IModemViewModel.
        /// </summary>
        private async Task<OperationResult> Close()
        {
            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return OperationResult.Failure;
            }

            this.Dispatcher.Invoke(() => this.IsEnabled = true);

            await model.DisconnectAsync();
            this.Dispatcher.Invoke(
                () =>
                {
                    model.RemoveViewModel();
                });

            return OperationResult.Success;
        }

        /// <summary>
        /// With pair true the port comes from the GNSS PairDriverState; with false the port in the
        /// model's PairedBlt is unpaired.
        /// </summary>
        private async Task<OperationResult> StartPair(IGnssViewModel gnssModel, IModemViewModel model, bool pair = true)
        {
            if (model == null || gnssModel == null)
            {
                return OperationResult.Failure;
            }

            // Only pairing refreshes the pair port and state first; if that returns false, the
            // method fails before the model's state is changed.
            if (pair && !await gnssModel.Modems.RefreshPairPortAndStateAsync())
            {
                return OperationResult.Failure;
            }

            model.State = pair ? ModemState.WaitingPair : ModemState.WaitingUnpair;
            var err = pair ? await gnssModel.Modems.CheckDevicesForPairingAsync() : await gnssModel.Modems.CheckDevicesForUnpairingAsync(model.PairedBlt);
            // A non-empty message from the device check is shown to the user and the operation
            // fails without disabling the control.
            if (!string.IsNullOrEmpty(err))
            {
                this.ErrorShow(err);
                return OperationResult.Failure;
            }

            var modemPort = pair ? gnssModel.Modems.PairDriverState.ModemPort : model.PairedBlt;
            this.Dispatcher.Invoke(() => this.IsEnabled = false);

            // LastOrDefault passes the final character of the port string, or '\0' when the string
            // is empty.
            var pairProc = new PairProcessor(gnssModel.Modems, model.Session, modemPort.ToCharArray().LastOrDefault(), null);
            // Both subscriptions are kept so Execute's finally block and Unloaded can dispose
            // them.
            this._pairUnsub = pairProc.Subscribe(model);
            gnssModel.ClearAction();
            this._pairGnssUnsub = pairProc.Subscribe(gnssModel);

            bool res;
            // IsSigmaPair picks the Sigma variants of pair and unpair.
            if (!gnssModel.IsSigmaPair)
            {
                res = pair ? await pairProc.Pair() : await pairProc.Unpair();
            }
            else
            {
                res = pair ? await pairProc.PairSigma() : await pairProc.UnpairSigma();
            }

            // When a reconnect is pending, the waiting state is kept in LastState and Success is
            // returned; Execute then turns this into WaitToReconnect.
            if (model.IsWaitingReconnect)
            {
                model.LastState = pair ? ModemState.WaitingPair : ModemState.WaitingUnpair;
                return OperationResult.Success;
            }

            // Route and modem info are refreshed even when pairing failed, so the screen matches
            // the device.
            await model.CheckRoute();
            // The destination is read again, so the screen shows the one just paired or cleared.
            await model.Session.GetBltInfo();
            model.SetModemInfo();
            if (!res)
            {
                // On a PCL200 a failed pair or unpair also shows the J-Link firmware update
                // message.
                if (model.Modem.Model == Communication.Radio.ModemType.PCL200)
                {
                    AuxControls.UIUtilities.ShowErrorMessageBox(LocalResources.Properties.Resources.UpdateJLinkFwString);
                }

                return OperationResult.Failure;
            }

            model.State = pair ? ModemState.Pair : ModemState.NotPair;
            return OperationResult.Success;
        }

        private void ErrorShow(string error)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    AuxControls.UIUtilities.ShowErrorMessageBox(error);
                });
        }

        public void HidePairingPanel()
        {
            this.pairPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// When the device collection changes, the first GNSS is selected if none is, and the
        /// pairing state is checked again.
        /// </summary>
        private async void GnssChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return;
            }

            this.SelectModemsItems();
            await model.CheckPaired();
        }

        /// <summary>
        /// Only IGnssViewModel items are shown in the GNSS list.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is IGnssViewModel;
        }

        /// <summary>
        /// The icon is set even without a model; Init(false) runs only for a model that is already
        /// inited, then the control subscribes to device changes.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetOemIcon();
            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return;
            }

            if (model.Inited)
            {
                await model.Init(false);
            }

            model.Devices.CollectionChanged += this.GnssChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._pairUnsub != null)
            {
                this._pairUnsub.Dispose();
            }

            if (this._pairGnssUnsub != null)
            {
                this._pairGnssUnsub.Dispose();
            }

            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return;
            }

            model.Devices.CollectionChanged -= this.GnssChanged;
        }

        /// <summary>
        /// Passes the changed selector as the source; the null arguments are fine because this
        /// branch never reads e.
        /// </summary>
        private async void Driver_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await this.Execute("cmdGetDriverPort", sender, null);
        }

        /// <summary>
        /// A new GNSS selection looks up the port again using the driver selector's current letter.
        /// </summary>
        private async void GnssItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await this.Execute("cmdGetDriverPort", this.driver, null);
        }

        private async void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }

            var model = this.DataContext as IModemViewModel;
            if (model == null)
            {
                return;
            }

            // Skipped while a command is in progress, so the lookup does not run alongside it.
            if (model.Result == OperationResult.Wait)
            {
                return;
            }

            await this.Execute("cmdGetDriverPort", this.driver, null);
        }

        /// <summary>
        /// Selects the first GNSS only when nothing is selected and the list is not empty.
        /// </summary>
        private void SelectModemsItems()
        {
            if (this.gnssItems.SelectedIndex == -1 && this.gnssItems.Items.Count > 0)
            {
                this.gnssItems.SelectedIndex = 0;
            }
        }
    }
}
