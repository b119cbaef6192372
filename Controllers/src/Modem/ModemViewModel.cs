/*
 * Presents a modem session to the UI as a bindable view model. Each settable property stores its
 * value and raises PropertyChanged, and long operations set State to a ModemState and Result to an
 * OperationResult around their awaits on the modem model or its session. Init reads session info
 * from the model, copies ModemInfo into Modem and then asks the GNSS view models in the shared
 * Devices collection which one is paired with this modem. Route and JLink operations that make the
 * device reboot park the view model in WaitingReconnect and record LastState so
 * FinishLastOperation can judge the outcome afterwards. The constructor subscribes a logger to the
 * model's command and reply streams and Dispose releases both, while custom names are kept per Id
 * in a JSON file under the roaming application data folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using Communication.Radio;
using Controllers.Processors;
using Controllers.Receiver;
using NetInterfaces;
using Utilities;

namespace Controllers.Modem
{
    /// <summary>
    /// Pairs a sent command with the reply lines it produced; WholeReply joins the lines with no
    /// separator, so "OK" and "\r\n" give "OK\r\n".
    /// </summary>
    public class CommandReply
    {
        public string Command { get; set; }
        public List<string> Reply { get; set; }
        public string WholeReply => string.Join("", Reply);
    }

    /// <summary>
    /// Modem view model
    /// </summary>
    public class ModemViewModel : IModemViewModel, IDeviceViewModel, IObserver<IFwUploadStatus>, IObserver<IPairingStatus>, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Link logger
        /// </summary>
        public CommandObserverReplyConsumer Logger { get; } = new CommandReplyLogger();

        /// <summary>
        /// Object locker
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Model of modem
        /// </summary>
        private readonly IModemModel _modemModel;
        /// <summary>
        /// Starts as a new ModemInfo so the Id, Sn and address getters have an object to read
        /// before Init or SetModemInfo replace it with the model's info.
        /// </summary>
        private IModem _modem = new ModemInfo();

        /// <summary>
        /// Modem state
        /// </summary>
        private ModemState _state;

        /// <summary>
        /// Command observer unsubscriber
        /// </summary>
        private readonly IDisposable _unsubscriber;

        /// <summary>
        /// Link reply observer unsubscriber
        /// </summary>
        private readonly IDisposable _replyUnsubscriber;
        private string _info;

        /// <summary>
        /// Firmware upload status
        /// </summary>
        private IFwUploadStatus _fwUploadStatus = new FwUploadStatus();

        /// <summary>
        /// Firmware updating status
        /// </summary>
        private bool _fwUpdating;

        /// <summary>
        /// Firmware file path
        /// </summary>
        private string _fwPath;

        /// <summary>
        /// Connection state
        /// </summary>
        private bool _connected = true;
        private OperationResult _result;
        private string _customName;
        private IPairingStatus _pairingStatus;
        /// <summary>
        /// GNSS view model found to be paired with this modem; CheckPaired and CheckPairedGnss
        /// reset it before asking the devices again.
        /// </summary>
        private IDeviceViewModel _paired;
        private string _pairedBlt;
        private string _driverPort;

        /// <summary>
        /// Path to persist device id by user name
        /// </summary>
        private readonly string _devicePath = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVIRIX NET"),
            "devices_modem.json");
        /// <summary>
        /// Holds a progress object only while DownloadFirmware runs; it is set back to null when
        /// the download returns.
        /// </summary>
        private DownloadingProgressState _downloadingState;

        /// <summary>
        /// List of base devices
        /// </summary>
        public List<IDeviceViewModel> Gnss => Devices.Where(d => d.Protocol == ConnectionProtocolType.Gnss).ToList();
        public IModem Modem
        {
            get { return _modem; }
            set
            {
                _modem = value;
                RaisePropertyChanged("Modem");
            }
        }

        public bool Connected
        {
            get { return _connected; }
            set
            {
                _connected = value;
                RaisePropertyChanged("Connected");
            }
        }

        public ModemState State
        {
            get => _state;
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
                // Setting Info also overwrites CustomName, so any text put here, such as a
                // download error, replaces the displayed custom name too.
                CustomName = Info;
            }
        }

        public OperationResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        /// <summary>
        /// Reset to false at the start of Init and set true only after session info was read and
        /// pairing checked; it stays false when GetSessionInfo fails.
        /// </summary>
        public bool Inited { get; private set; } = false;

        /// <summary>
        /// Firmware upload status
        /// </summary>
        public IFwUploadStatus FwUploadStatus
        {
            get
            {
                return _fwUploadStatus;
            }
            set
            {
                _fwUploadStatus = value;
                RaisePropertyChanged("FwUploadStatus");
            }
        }

        /// <summary>
        /// Read straight from the modem model on each access, so it reflects the model's current
        /// channel rather than a cached value.
        /// </summary>
        public string ChannelInfo => _modemModel.ChannelInfo;

        /// <summary>
        /// Device colls
        /// </summary>
        public ObservableCollection<IDeviceViewModel> Devices { get; internal set; } = new ObservableCollection<IDeviceViewModel>();

        /// <summary>
        /// Firmware  updating status
        /// </summary>
        public bool FwUpdating
        {
            get
            {
                return _fwUpdating;
            }
            set
            {
                _fwUpdating = value;
                RaisePropertyChanged("FwUpdating");
            }
        }

        /// <summary>
        /// Firmware file path
        /// </summary>
        public string FwPath
        {
            get
            {
                // The getter returns only the file name of the stored path, e.g. a path ending in
                // "\fw\radio.bin" reads back as "radio.bin"; the full path stays in _fwPath.
                return Path.GetFileName(_fwPath);
            }
            set
            {
                _fwPath = value;
                RaisePropertyChanged("FwPath");
            }
        }

        /// <summary>
        /// Close router tab if has error in loading
        /// </summary>
        private bool _canClose = true;

        /// <summary>
        /// Can be close tab in route
        /// </summary>
        public bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                _canClose = value;
                RaisePropertyChanged("CanClose");
            }
        }

        /// <summary>
        /// Paired Com Port
        /// </summary>
        public string PairedBlt
        {
            get { return _pairedBlt; }
            set
            {
                _pairedBlt = value;
                RaisePropertyChanged("PairedBlt");
            }
        }

        /// <summary>
        /// Com driver
        /// </summary>
        public string DriverPort
        {
            get { return _driverPort; }
            set
            {
                _driverPort = value;
                RaisePropertyChanged("DriverPort");
            }
        }

        public DownloadingProgressState DownloadingState
        {
            get { return _downloadingState; }
            set
            {
                _downloadingState = value;
                RaisePropertyChanged("DownloadingState");
            }
        }

        #region IDeviceViewModel naming

        /// <summary>
        /// Chooses the identifier by modem model: BltPort gives an empty string, a non-JLink modem
        /// with MCU info uses the MCU Id, otherwise the radio Id, and empty when neither info is
        /// present; a JLink modem therefore uses the radio Id even when MCU info exists.
        /// </summary>
        public string Id
        {
            get
            {
                if (Modem.Model == ModemType.BltPort)
                    return string.Empty;
                if (Modem.Model != ModemType.JLink && Modem.McuInfo != null)
                    return Modem.McuInfo.Id;
                if (Modem.RadioInfo != null)
                    return Modem.RadioInfo.Id;
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same selection as Id, applied to serial numbers instead of identifiers.
        /// </summary>
        public string Sn
        {
            get
            {
                if (Modem.Model == ModemType.BltPort)
                    return string.Empty;
                if (Modem.Model != ModemType.JLink && Modem.McuInfo != null)
                    return Modem.McuInfo.SerialNum;
                if (Modem.RadioInfo != null)
                    return Modem.RadioInfo.SerialNum;
                return string.Empty;
            }
        }

        /// <summary>
        /// Always Modem, so the Gnss list and the device filter in CheckPaired never include this
        /// instance.
        /// </summary>
        public ConnectionProtocolType Protocol => ConnectionProtocolType.Modem;
        public string CustomName
        {
            get
            {
                return _customName;
            }
            set
            {
                _customName = value;
                RaisePropertyChanged("CustomName");
            }
        }

        /// <summary>
        /// These pass through to the current Modem object, so they change whenever Init or
        /// SetModemInfo assigns a new one.
        /// </summary>
        public string OwnAddress => Modem.OwnAdrress;
        public string DestAddr => Modem.DestAddr ;
        public bool BltModeOn => Modem.BltModeOn;

        #endregion
        /// <summary>
        /// Taken from the model on every access; IsWaitingReconnect, IsResetToDefault and the route
        /// and switch methods all read it.
        /// </summary>
        public IModemSession Session => _modemModel.Session;

        #region PairingStatus

        public IPairingStatus PairingStatus
        {
            get { return _pairingStatus; }
            set { _pairingStatus = value; RaisePropertyChanged("PairingStatus"); }
        }
        /// <summary>
        /// Setting Paired to null also empties PairedBlt, so the paired port text is cleared
        /// together with the pairing.
        /// </summary>
        public IDeviceViewModel Paired
        {
            get => _paired;
            set
            {
                _paired = value;
                RaisePropertyChanged("Paired");
                if (_paired == null)
                    PairedBlt = string.Empty;
            }
        }

        /// <summary>
        /// Stays None until Init or SetModemInfo copies the modem's interface, or a route call
        /// replaces it.
        /// </summary>
        private DataInterface _dataInterface = DataInterface.None;
        /// <summary>
        /// Data Interface
        /// </summary>
        public DataInterface DataInterface
        {
            get { return _dataInterface; }
            set { _dataInterface = value; RaisePropertyChanged("DataInterface"); }
        }

        #endregion 

        /// <summary>
        /// LastState and ExpectedDataInteface are filled by SetModemRoute and ResetJLinkToDefault
        /// when they return WaitingReconnect, and match the arguments FinishLastOperation takes
        /// once the modem is back.
        /// </summary>
        public ModemState LastState { get; set; }
        public DataInterface ExpectedDataInteface { get; set; }
        public bool IsWaitingReconnect => Session.IsWaitingReconnect;

        public bool IsResetToDefault => Session.IsResetToDefault;

        /// <summary>
        /// ModemViewModel constructor
        /// </summary>
        /// <param name="modemModel">IModem Model</param>
        public ModemViewModel(IModemModel modemModel)
        {
            // Logger is subscribed to both the command stream and the link reply stream; the
            // returned handles are kept so Dispose can unsubscribe both.
            _modemModel = modemModel;
            //subscribe to logger
            _unsubscriber = _modemModel.SubscribeCommandObserver(Logger);
            _replyUnsubscriber = _modemModel.LinkReplyConsumer(Logger);
            Connected = true;
        }

        /// <summary>
        /// Remove from Current Scope
        /// </summary>
        public void RemoveViewModel()
        {
            // Removes this instance from Devices, then writes its Id and CustomName to the JSON
            // file so Restore can apply the name again later.
            Devices.Remove(this);
            PersistToJson(this);
        }
        /// <summary>
        ///     Gets session info(model, version)
        /// </summary>
        /// <param name="inner">is recursion</param>
        public async Task Init(bool inner = false)
        {
            Inited = false;
            // WaitingReconnect and Refresh are shown while session info is read; on failure only
            // Result changes, so State stays Refresh and Modem keeps its previous value.
            Result = OperationResult.WaitingReconnect;
            State = ModemState.Refresh;
            if (await _modemModel.GetSessionInfo())
            {
                Modem = _modemModel.ModemInfo;
                Result = OperationResult.Successful;
                State = ModemState.Successful;
                DataInterface = Modem.DataInterface;
                // The pairing check runs only after Modem and DataInterface were refreshed, and
                // before Inited becomes true.
                await CheckPaired();
                Inited = true;
            }
            else
            {
                Result = OperationResult.Failed;
            }
        }

        /// <summary>
        /// Copies the model's info without re-reading the session; SetModemRoute calls it when no
        /// reconnect is pending.
        /// </summary>
        public void SetModemInfo()
        {
            Modem = _modemModel.ModemInfo;
            DataInterface = Modem.DataInterface;
        }
        /// <summary>
        /// Judges an operation that finished after a reconnect: Paired succeeds only if a pairing
        /// was found, Unpaired only if none was, Setting only if the current DataInterface equals
        /// the expected one, and any other state counts as successful.
        /// </summary>
        public void FinishLastOperation(ModemState lastState, DataInterface dataInteface)
        {
            State = lastState;
            switch (State)
            {
                case ModemState.Paired:
                    Result = Paired == null ? OperationResult.Failed : OperationResult.Successful;
                    break;
                case ModemState.Unpaired:
                    Result = Paired != null ? OperationResult.Failed : OperationResult.Successful;
                    break;
                case ModemState.Setting:
                    Result = DataInterface == dataInteface ? OperationResult.Successful : OperationResult.Failed;
                    break;
                default:
                    Result = OperationResult.Successful;
                    break;
            }
        }

        public async Task<OperationResult> DownloadFirmware(FwUpdateInfo fwInfo, string tempPath)
        {
            // A fresh progress object is bound before the download; an error text it collects is
            // copied to Info, and State stays FwServerUpdating when the method returns.
            DownloadingState = new DownloadingProgressState();
            Result = OperationResult.InProgress;
            State = ModemState.FwServerUpdating;
            Result = await WebFwUpdater.DownloadFirmware(fwInfo.DownloadUri, tempPath, DownloadingState);
            if (!string.IsNullOrEmpty(DownloadingState.ActionError))
            {
                Info = DownloadingState.ActionError;
            }
            DownloadingState = null;
            return Result;
        }

        public async Task FwUpload(string path)
        {
            Result = OperationResult.InProgress;
            FwUpdating = true;
            FwPath = path;
            State = ModemState.FwUpdating;
            // Passes this, which implements IObserver<IFwUploadStatus>, so status updates can
            // reach OnNext and FwUploadStatus during the upload.
            if (await _modemModel.RadioUpdate(path, this))
            {
                FwUpdating = false;
                // Init sets State to Successful, so FwUpdated and Successful are assigned after it
                // to become the final values.
                await Init();
                State = ModemState.FwUpdated;
                Result = OperationResult.Successful;
            }
            else
            {
                FwUpdating = false;
                Result = OperationResult.Failed;
            }
        }

        public async Task McuUpload(string path)
        {
            Result = OperationResult.InProgress;
            FwUpdating = true;
            FwPath = path;
            State = ModemState.McuUpdating;
            if (await _modemModel.McuUpdate(path, this))
            {
                FwUpdating = false;
                // A session with IsBlt set is not re-initialised after an MCU update; only State
                // and Result change.
                if (!Session.IsBlt)
                    await Init();
                State = ModemState.McuUpdated;
                Result = OperationResult.Successful;
            }
            else
            {
                FwUpdating = false;
                Result = OperationResult.Failed;
            }
        }

        public async Task McuAwUpload(string path)
        {
            Result = OperationResult.InProgress;
            FwUpdating = true;
            FwPath = path;
            State = ModemState.McuUpdating;
            // Follows the same flow as McuUpload but goes through McuRadioUpdate and always
            // re-runs Init on success.
            if (await _modemModel.McuRadioUpdate(path, this))
            {
                FwUpdating = false;
                await Init();
                State = ModemState.McuUpdated;
                Result = OperationResult.Successful;
            }
            else
            {
                FwUpdating = false;
                Result = OperationResult.Failed;
            }
        }

        #region Observers

        /// <summary>
        /// Recieves observable object(status of operation uploading firmaware)
        /// </summary>
        /// <param name="value">status of operation</param>
        public void OnNext(IFwUploadStatus value)
        {
            FwUploadStatus = value;
        }

        /// <summary>
        /// Shared by both observer interfaces: any error marks the operation failed, logs it and
        /// resets the pairing status.
        /// </summary>
        public void OnError(Exception error)
        {
            Result = OperationResult.Failed;
            Utilities.Logger.TraceError(error);
            PairingStatus = new PairingStatus();
        }

        public void OnCompleted()
        {
            // Completion resets both progress objects and reports success, whichever stream
            // completed.
            FwUploadStatus = new FwUploadStatus();
            PairingStatus = new PairingStatus();
            Result = OperationResult.Successful;
        }

        /// <summary>
        /// Set connetion status to false for finishing observe sessions
        /// </summary>
        public void Finish()
        {
            // Only clears the Connected flag; the session itself is closed by DisconnectAsync.
            Connected = false;
        }
        public void Disconnect()
        {
        }

        /// <summary>
        /// Close command session asynchroniously
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAsync()
        {
            // State stays Disconnecting after the session is closed; only Result moves to
            // Successful.
            Result = OperationResult.InProgress;
            State = ModemState.Disconnecting;
            await _modemModel.CloseSessionAsync();
            Result = OperationResult.Successful;
        }

        public void OnNext(IPairingStatus value)
        {
            // Maps the pairing flag to the Paired or Unpaired state; Result stays InProgress until
            // OnCompleted, OnError or FinishLastOperation sets it.
            State = value.Pairing ? ModemState.Paired : ModemState.Unpaired;
            PairingStatus = value;
            Result = OperationResult.InProgress;
        }

        #endregion

        /// <summary>
        /// Asks each GNSS view model in turn whether it is paired with this modem and stops at the
        /// first that answers true; without an open session with a commander nothing is checked and
        /// Paired is left as it was.
        /// </summary>
        public async Task CheckPaired()
        {
            // Modem is not connected
            if (Session ==null || Session.Commander == null ||
                Session.IsClosed)
                return;
            // Iterates over a copy, so changes to Devices made during the awaits do not break the
            // loop.
            var devices = Devices.ToList();
            foreach (var device in devices.Where(d => d.Protocol == ConnectionProtocolType.Gnss && d is IGnssViewModel)
            )
            {
                if (device is IGnssViewModel gnssModel)
                {
                    //If this modem is in pairing status with this device
                    if (Paired == gnssModel)
                        Paired = null;
                    // Run check pairing
                    if (await gnssModel.CheckPairedModem(this))
                        return;// found the first one with paired
                }
            }
        }

        /// <summary>
        /// Throws on a null model, clears Paired before anything else and returns false without
        /// asking the device when the session is missing or closed.
        /// </summary>
        public async Task<bool> CheckPairedGnss(IGnssViewModel gnssModel)
        {
            if (gnssModel == null)
                throw new ArgumentNullException(nameof(gnssModel));
            Paired = null;
            // Modem is not connected
            if (Session == null || Session.Commander == null || Session.IsClosed)
                return false;
            return await gnssModel.CheckPairedModem(this);
        }

        /// <summary>
        /// After the session re-checks the route, DataInterface is refreshed from the session so
        /// bindings show the result.
        /// </summary>
        public async Task CheckRoute()
        {
            await Session.CheckRoute();
            DataInterface = Session.DataInterface;
        }

        /// <summary>
        /// Switches to the type given by Modem.SwitchType; on failure State stays Switching, and a
        /// session with IsBlt set reports success without re-running Init.
        /// </summary>
        public async Task<OperationResult> SwitchModemType()
        {
            State = ModemState.Switching;
            if (!await Session.SwitchModemType(Modem.SwitchType))
            {
                return OperationResult.Failed;
            }
            if (Session.IsBlt)
            {
                return OperationResult.Successful;
            }
            await Init();
            return OperationResult.Successful;
        }

        public async Task<OperationResult> SetModemRoute()
        {
            State = ModemState.Setting;
            // The requested interface is saved before SetRoute replaces DataInterface with the
            // value the session returns.
            var dataInt = DataInterface;
            Session.SetWaitUsbBltReboot();
            DataInterface = await Session.SetRoute(DataInterface);
            // When the device has to reconnect, the request is recorded in LastState and
            // ExpectedDataInteface and the real outcome is left to FinishLastOperation.
            if (IsWaitingReconnect)
            {
                LastState = ModemState.Setting;
                ExpectedDataInteface = dataInt;
                State = ModemState.WaitingReconnect;
                return OperationResult.WaitingReconnect;
            }
            SetModemInfo();
            // Success means the session returned the same interface that was requested; any other
            // returned value gives Failed.
            return DataInterface == dataInt ? OperationResult.Successful : OperationResult.Failed;
        }

        public async Task<OperationResult> ResetJLinkToDefault()
        {
            State = ModemState.Launching;
            Session.SetWaitUsbBltReboot();
            // A failed reset returns Failed with State still Launching.
            if (await Session.SetJLinkDefault())
            {
                if (IsWaitingReconnect)
                {
                    LastState = ModemState.Launching;
                    State = ModemState.WaitingReconnect;
                    return OperationResult.WaitingReconnect;
                }
                else
                {
                    // Init leaves State at Successful, so Launching is set again after it.
                    await Init();
                    State = ModemState.Launching;
                }
                return OperationResult.Successful;
            }
            return OperationResult.Failed;
        }

        public async Task JLinkPrepareToCommands()
        {
            await Session.JLinkPrepareToCommands();
        }
        #region Persist devices
        /// <summary>
        /// Restore saved pair pair of IDeviceViewModel.Id and CustomName to Modem session object
        /// </summary>
        public void Restore()
        {
            // A missing file, a null map or an Id not in the map leaves CustomName unchanged.
            if (File.Exists(_devicePath))
            {
                var d = ConvertUtils.GetStringByStringFromJson(_devicePath);
                if (d == null) return;

                if (d.ContainsKey(Id))
                {
                    CustomName = d[Id];
                }
            }
        }

        /// <summary>
        /// Saves pair of IDeviceViewModel.Id and CustomName to _devicePath
        /// </summary>
        /// <param name="modemViewModel">writting view model with needed Id and CustomName</param>
        private void PersistToJson(ModemViewModel modemViewModel)
        {
            // For a new file the map holds just this entry; when the file exists its contents
            // replace that map and this Id's name is updated or added before the whole map is
            // written back.
            var m = new Dictionary<string, string>
            {
               {modemViewModel.Id, modemViewModel.CustomName}
            };
            if (File.Exists(_devicePath))
            {
                m = ConvertUtils.GetStringByStringFromJson(_devicePath);
                if (m.ContainsKey(Id))
                {
                    m[Id] = CustomName;
                }
                else
                {
                    m.Add(Id, modemViewModel.CustomName);
                }
            }
            ConvertUtils.JsonSerializeToFile(m, _devicePath);
        }
        #endregion

        public void TryRestoreConnection(string info)
        {
        }

        public void FaultRestoreConnection(string message)
        {
        }

        public void WaitRestoreConnection(int delay, string info)
        {
        }

        #region Implements IDisposable

        /// <summary>
        /// Is it disposed
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing, whether they come from Dispose or the
            // finalizer.
            if (_disposed) return;
            // The subscriptions are released only on an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                // Cleanup managed objects by calling their 
                // Dispose() methods.
                _unsubscriber?.Dispose();
                _replyUnsubscriber?.Dispose();
            }
            _disposed = true;
        }
        /// <summary>
        /// Dispose pattern
        /// </summary>
        ~ModemViewModel()
        {
            Dispose(false);
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing; callers pass the
            // property name as a string literal.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
