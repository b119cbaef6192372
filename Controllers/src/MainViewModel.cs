using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Controllers.Connections;
using Controllers.Modem;
using Controllers.Receiver;
using Controllers.Terminal;
using LocalResources.Properties;
using Utilities;

namespace Controllers
{
    /// <summary>
    /// The main window's view model: the ports, the connected devices, and the connect, disconnect
    /// and restore of each channel. Connect from the UI thread: the connect strategies run their
    /// continuations on its SynchronizationContext.
    /// </summary>
    public class MainViewModel : IMainViewModel, INotifyPropertyChanged
    {
        private IDeviceViewModel _currentDevice;
        // The channel each open transport belongs to, so a device can find its channel.
        private readonly Dictionary<TransportBase, ConnectionChannel> _transports = new Dictionary<TransportBase, ConnectionChannel>();
        private readonly Dictionary<IConnectionChannel, IDeviceViewModel> _channelDevices = new Dictionary<IConnectionChannel, IDeviceViewModel>();
        // The receiver view model each receiver session was handed to, until the session ends.
        private readonly Dictionary<UUID, IGnssViewModel> _sessionDevices = new Dictionary<UUID, IGnssViewModel>();

        public MainViewModel() : this(new CommunicationViewModel())
        {
        }

        public MainViewModel(CommunicationViewModel communicationViewModel)
        {
            CommunicationViewModel = communicationViewModel;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CommunicationViewModel CommunicationViewModel { get; }
        public ObservableCollection<IDeviceViewModel> Devices { get; } = new ObservableCollection<IDeviceViewModel>();

        public IDeviceViewModel CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                _currentDevice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentDevice)));
            }
        }

        /// <summary>
        /// Makes the receiver view model (IGnssViewModel) for a newly detected receiver.
        /// </summary>
        public Func<GnssConnectionModel, IGnssViewModel> CreateReceiverViewModel { get; set; } = m => new ReceiverViewModel(m);

        #region Connect

        public Task ConnectGnss(IPort port) => Connect(port, new GnssConnectStrategy());
        public Task ConnectModem(IPort port) => Connect(port, new ModemConnectStrategy());
        public Task ConnectTerminal(IPort port) => Connect(port, new TerminalConnectStrategy());

        /// <summary>
        /// Connects the port's channel with the strategy. When the session ends and the channel
        /// is restorable, waits and connects again as its RestoreParams say, telling the device.
        /// </summary>
        public async Task Connect(IPort port, IConnectStrategy strategy)
        {
            var channel = CommunicationViewModel.GetChannel(port);
            if (!port.ValidatePort())
            {
                channel.State = PortState.GetErrorState(Resources.InvalidPortString);
                return;
            }
            var connector = new ChannelConnector();
            connector.SetStrategy(strategy);
            channel.IsRestorable = channel.IsModemRestorable = false;
            channel.RestoreParams.Reset();
            channel.RestoreParams.Count = 0;
            while (true)
            {
                channel.State = PortState.GetConnectingState(port.Name ?? port.ToString());
                var transport = TransportFactory.CreateTransport(ConnectionUtils.ParseSettings(channel.GetConnectionSet()));
                if (transport == null || !await transport.OpenAsync())
                {
                    channel.State = PortState.GetErrorState(transport?.Error ?? string.Empty);
                    transport?.Dispose();
                }
                else
                {
                    _transports[transport] = channel;
                    await connector.ConnectAsync(transport, channel, this);
                    _transports.Remove(transport);
                    if (!channel.State.Error)
                        channel.State = PortState.GetDisconnectedState(channel.State.Info);
                }
                if (!channel.IsRestorable && !channel.IsModemRestorable)
                    return;
                _channelDevices.TryGetValue(channel, out var device);
                if (channel.RestoreParams.IsFinished)
                {
                    channel.IsRestorable = channel.IsModemRestorable = false;
                    device?.FaultRestoreConnection(Resources.RestoreFaultString);
                    return;
                }
                var delay = channel.RestoreParams.CurrentDelay;
                if (device is IGnssViewModel gnss && channel.DelayRestore && gnss.RestoreDelay > delay)
                    delay = gnss.RestoreDelay;
                var info = string.Format(CultureInfo.CurrentCulture, Resources.RestoreWaitString, (delay + 999) / 1000);
                device?.WaitRestoreConnection(delay, info);
                channel.State = PortState.GetConnectingState(info);
                await Task.Delay(delay);
                // StopConnecting, DisconnectAll or a user close may have ended the restore meanwhile.
                if (!channel.IsRestorable && !channel.IsModemRestorable)
                    return;
                channel.RestoreParams.Count++;
                device?.TryRestoreConnection(port.Name ?? port.ToString());
            }
        }

        private ConnectionChannel ChannelOf(TransportBase transport)
        {
            return transport != null && _transports.TryGetValue(transport, out var channel) ? channel : null;
        }

        #endregion

        #region IMainViewModel

        public void AddTerminalViewModel(TerminalViewModel terminalModel)
        {
            terminalModel.Terminals = Devices;
            Devices.Add(terminalModel);
            CurrentDevice = terminalModel;
        }

        /// <summary>
        /// Reads the modem's info and lists it. A modem that comes back after a reboot it was
        /// waiting for takes the place of its old view model and finishes the operation.
        /// </summary>
        public async Task AddModemViewModel(ModemViewModel modemViewModel)
        {
            try
            {
                modemViewModel.Devices = Devices;
                var channel = ChannelOf(modemViewModel.Session.CommunicateSession.Transport);
                if (channel != null) _channelDevices[channel] = modemViewModel;
                await modemViewModel.Init();
                modemViewModel.Restore();
                var old = Devices.OfType<ModemViewModel>().FirstOrDefault(m => !m.Connected && m.Id == modemViewModel.Id
                                                                               && m.State == ModemState.WaitingReconnect);
                if (old != null)
                {
                    modemViewModel.FinishLastOperation(old.LastState, old.ExpectedDataInteface);
                    Devices[Devices.IndexOf(old)] = modemViewModel;
                    old.Dispose();
                }
                else
                {
                    Devices.Add(modemViewModel);
                }
                CurrentDevice = modemViewModel;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Finds the receiver's view model by its id, or makes one, and hands it the session; a
        /// second channel to the same receiver joins the same view model.
        /// </summary>
        public async Task AddGnssViewModel(GnssConnectionModel gnssModel)
        {
            try
            {
                var channel = ChannelOf(gnssModel.Session.ComnSession.Transport);
                // Also among those still being made, so two channels opening at once meet in one.
                var model = Devices.OfType<IGnssViewModel>().Concat(_sessionDevices.Values).FirstOrDefault(d => d.Id == gnssModel.Id);
                var isNew = model == null;
                if (isNew)
                {
                    if (CreateReceiverViewModel == null)
                        return;
                    model = CreateReceiverViewModel(gnssModel);
                    model.GnssModels = Devices;
                }
                var init = isNew || !model.Connected;
                if (channel != null)
                {
                    channel.LastDevice = gnssModel.Id;
                    _channelDevices[channel] = model;
                    model.StoreConnector(channel);
                }
                _sessionDevices[gnssModel.Uuid] = model;
                await model.AddSession(gnssModel.Session);
                if (init)
                    await model.Init();
                if (isNew)
                {
                    model.Restore();
                    Devices.Add(model);
                }
                CurrentDevice = model;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        public async void RemoveDevice(IDeviceViewModel model)
        {
            if (model == null || !model.CanClose)
                return;
            try
            {
                if (model.Connected)
                    await model.DisconnectAsync();
                model.RemoveViewModel();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            Devices.Remove(model);
            if (CurrentDevice == model)
                CurrentDevice = Devices.FirstOrDefault();
        }

        /// <summary>
        /// Ends every restore and disconnects every connected device; returns those it disconnected.
        /// </summary>
        public async Task<IDeviceViewModel[]> DisconnectAll()
        {
            foreach (var channel in CommunicationViewModel.Channels)
                channel.IsRestorable = channel.IsModemRestorable = false;
            var devices = Devices.Where(d => d.Connected).ToArray();
            foreach (var device in devices)
            {
                try
                {
                    await device.DisconnectAsync();
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            return devices;
        }

        public void ClearAll()
        {
            foreach (var device in Devices.ToList())
            {
                try
                {
                    device.RemoveViewModel();
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            Devices.Clear();
            CurrentDevice = null;
        }

        public async Task RemoveGnssSession(UUID uuid, IConnectionChannel channel)
        {
            if (_sessionDevices.TryGetValue(uuid, out var model))
            {
                _sessionDevices.Remove(uuid);
                await model.DisonnectChannel(uuid);
            }
        }

        /// <summary>
        /// The name of the receiver that holds the session: its custom name, else its model.
        /// </summary>
        public string GetCustomName(UUID uuid)
        {
            if (!_sessionDevices.TryGetValue(uuid, out var model))
                return null;
            return string.IsNullOrEmpty(model.CustomName) ? model.Model : model.CustomName;
        }

        /// <summary>
        /// Ends the restore of every channel last used by the receiver with this id, and its own.
        /// </summary>
        public void StopConnecting(string lastDevice)
        {
            foreach (var channel in CommunicationViewModel.Channels.Where(c => c.LastDevice == lastDevice))
                channel.IsRestorable = false;
            foreach (var model in Devices.OfType<IGnssViewModel>().Where(d => d.Id == lastDevice))
                model.StopConnecting();
        }

        #endregion
    }
}
