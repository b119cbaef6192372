using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Communication;
using Communication.Gnss;
using Controllers.Modem;
using Controllers.Processors;
using Controllers.Rtpk;
using Controllers.Spoofing;
using DorvoTor;
using Gnss;
using Gnss.Calib;
using Gnss.Greis;
using Gnss.Messages;
using GnssSpectraData;
using NetInterfaces;
using SpectraInterfaces;
using Utilities;

namespace Controllers.Receiver
{
    /// <summary>
    /// Receiver view model: one per receiver Id, over every channel connected to it. Commands,
    /// parameters, files and streams go through the receiver model (GnssReceiver), which hands
    /// each request to a free channel; locked channels (manual, daisy chain, file transfer, real
    /// time logging) are taken out of that pool until they are unlocked.
    /// </summary>
    public class ReceiverViewModel : IGnssViewModel, IObserver<SessionInfo[]>, IDisposable
    {
        private readonly IGnssConnectionModel _connection;
        private readonly List<IConnectionChannel> _channels = new List<IConnectionChannel>();
        private readonly ActivityState _activity = new ActivityState();
        private GnssReceiver _rcModel;
        private IDisposable _sessionsUnsubscriber;
        private SlotsStatisticProcessor _slotsProcessor;
        private FileTransferProcessor _transfer;
        private IGnssSession _rtSession;
        private OAFServiceInterfaceClient _oafServiceClient;

        /// <summary>
        /// Path to persist device id by user name
        /// </summary>
        private readonly string _devicePath = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.AppPath),
            "devices_gnss.json");

        /// <summary>
        /// Files downloaded by StartDownload are kept here.
        /// </summary>
        private string CacheFolder => Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.AppPath), "Files", Id);

        public ReceiverViewModel(IGnssConnectionModel connection)
        {
            _connection = connection;
            _activity.ClearAction();
        }

        #region Change notification

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The change is raised even when the value is the same.
        /// </summary>
        private T Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
            return value;
        }

        #endregion

        #region Fields of properties

        private bool _connected;
        private ReceiverState _state;
        private string _customName;
        private List<OptInfo> _options;
        private ReceiverInfoParams _infoParams = new ReceiverInfoParams();
        private SessionInfo[] _sessions = new SessionInfo[0];
        private ObservableCollection<IDeviceViewModel> _gnssModels;
        private IModemViewModel _innerModem;
        private GnssModem.IGnssModem _modems;
        private IGnssSession _daisyChaned;
        private IGnssSession _manualCaptured;
        private IGnssSession _fileTransfer;
        private RcSettings _staticInfo;
        private GeodeticPosition _gdPosition;
        private CartesianPositionMessage _ctPosition;
        private RealTimeLogger _rtLogger;
        private SpectrumBase _specCollector;
        private SpectrumBase _radioSpecCollector;
        private List<PortOut> _ports = new List<PortOut>();
        private CalibCompassDevice _compass;
        private CalibAccelDevice _levels;
        private CalibGyroDevice _gyro;
        private Dictionary<SatSystem, Dictionary<int, SignalFreq>> _slotSignals = SysSignal.DefaultSignals;
        private ISpectrumParams _specParams;
        private string _currentTransferring;
        private bool _isMultiRtk;
        private bool _spoofAvailable;
        private IRtpkViewModel _rtpkViewModel;
        private SpoofParams _spoofParams;
        private SpoofProcessor _spoofProcessor;

        #endregion

        #region Identity and state

        public string Id => _rcModel?.Id ?? _connection.Id;

        public string Model => _rcModel?.Model ?? _connection.Model;

        public string Board => _rcModel?.SpecificModel.Board;

        public string BoardVer => StaticInfo.BoardVer;

        public int Hw => StaticInfo.Hw;

        /// <summary>
        /// The board version after its last "_": "TR2_G3T" gives "G3T".
        /// </summary>
        public string Revision => StaticInfo.BoardVer == null ? string.Empty : StaticInfo.Revision;

        public string FWVersion => StaticInfo.FWVersion;

        public string Serial => StaticInfo.Serial ?? _connection.Sn;

        public string PartNumber => _rcModel?.PartNumber;

        public RcSettings StaticInfo
        {
            get => _staticInfo;
            private set
            {
                Set(ref _staticInfo, value);
                // The values read from StaticInfo change with it, so each of them is raised too.
                foreach (var name in new[] { "Board", "BoardVer", "Hw", "Revision", "FWVersion", "Serial", "Model" })
                    RaisePropertyChanged(name);
            }
        }

        public ReceiverInfoParams InfoParams { get => _infoParams; private set => Set(ref _infoParams, value); }

        public IRcModel RcModel => _rcModel;

        public ReceiverState State { get => _state; private set => Set(ref _state, value); }

        public bool Connected { get => _connected; private set => Set(ref _connected, value); }

        public SessionInfo[] Sessions
        {
            get => _sessions;
            private set
            {
                Set(ref _sessions, value);
                RaisePropertyChanged("ChannelInfo");
                RaisePropertyChanged("IsActive");
            }
        }

        public string ChannelInfo => string.Join(", ", Sessions.Select(s => s.ChannelInfo));

        public ConnectionProtocolType Protocol => ConnectionProtocolType.Gnss;

        public string CustomName { get => _customName; set => Set(ref _customName, value); }

        public bool CanClose => true;

        /// <summary>
        /// True while a channel is free for commands.
        /// </summary>
        public bool IsActive => Connected && Sessions.Length > 0;

        public bool IsLocked => ManualCaptured != null || DaisyChaned != null;

        public IActivityState ActivityStatus => _activity;

        public bool HasModem => _rcModel.HasModem;

        public bool HasModemDriver => _rcModel.SpecificModel.HasModemDriver;

        public char DefaultModemDriver => _rcModel.DefaultModemDriver;

        public char DefaultPairDriver => _rcModel.DefaultPairDriver;

        public char[] AvailModems => _rcModel.AvailModems;

        public bool IsMultiAnt => _rcModel.IsMultiAnt;

        public int AntCount => _rcModel.AntCount;

        public bool IsSigmaPair => _rcModel.SpecificModel.IsSigmaPair;

        public bool IsNewSpectrum => _rcModel.IsNewSpectrum;

        public bool HasAgc => _rcModel.HasAgc;

        public double CalibMatrixCheck => _rcModel.CalibMatrixCheck;

        public bool IsLinux => _rcModel.IsLinux;

        public bool IsMultiRtk { get => _isMultiRtk; private set => Set(ref _isMultiRtk, value); }

        public int RestoreDelay { get; set; }

        /// <summary>
        /// The first channel joins the receiver model made for it; later channels of the same
        /// receiver join that model.
        /// </summary>
        public async Task AddSession(IGnssSession session)
        {
            // The model is made with the first session, so that session is not added again.
            if (_rcModel == null)
            {
                _rcModel = new GnssReceiver(session) { Vendor = _connection.Vendor };
                _sessionsUnsubscriber = _rcModel.Subscribe(this);
                Modems = new GnssModem.GnssModem(_rcModel);
                return;
            }
            await _rcModel.AddSession(session);
        }

        public async Task Init()
        {
            Connected = true;
            State = ReceiverState.Connected;
            await GnssInfoUpdate();
            IsMultiRtk = await _rcModel.CheckMultiRtk();
            // A receiver that gives no slot map keeps the default signals.
            SlotSignals = await _rcModel.GetSignalSlots() ?? SysSignal.DefaultSignals;
            // A restored connection ends the reconnect.
            if (_activity.Activity is ReceiverAction action && (action == ReceiverAction.Reconnecting || action == ReceiverAction.WaitingForReceiver))
                _activity.FinishAction(OperationResult.Success);
        }

        /// <summary>
        /// Static info (model, board, firmware, serial) and the changing state (uptime, memory,
        /// files recording) read again from the receiver.
        /// </summary>
        public async Task GnssInfoUpdate()
        {
            await _rcModel.GetStaticInfoAsync();
            StaticInfo = _rcModel.StaticInfo;
            InfoParams = await _rcModel.GetInfoParamsAsync();
        }

        public async Task<string> GetTotalInfo()
        {
            await GnssInfoUpdate();
            var lines = new List<string>
            {
                "Model: " + Model, "ID: " + Id, "Serial: " + Serial, "Firmware: " + FWVersion,
                "Board: " + BoardVer, "Hardware: " + Hw, "Uptime, s: " + InfoParams.Uptime,
                "Memory: " + ConvertUtils.ConvertMemoryToString(InfoParams.MemFree) + " / " +
                ConvertUtils.ConvertMemoryToString(InfoParams.MemSize), "Files: " + InfoParams.FileCount
            };
            lines.AddRange(InfoParams.RecFiles.Select(r => "Recording on " + r.Key + ": " + r.Value));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// The last epoch of the epoch stream as text; empty before the first epoch.
        /// </summary>
        public string GetTotalEpoch()
        {
            var e = EpochStream.Epoch;
            if (e == null)
                return string.Empty;
            var pos = e.GeodeticPosition;
            return string.Join(Environment.NewLine, new[]
            {
                "Epoch: " + e.Num, "Satellites: " + (e.Si?.ValArray?.Length ?? 0),
                pos == null ? "Position: -" : "Position: " + pos.Lat + " " + pos.Lon + " " + pos.Alt.ToString("0.000"),
                "PDOP: " + e.PDop.ToString("0.00")
            });
        }

        public void OnNext(SessionInfo[] value)
        {
            // A null list becomes empty, so Sessions, ChannelInfo and IsActive never see null.
            Sessions = value ?? new SessionInfo[0];
        }

        #endregion

        #region Activity

        public void StartAction(ReceiverAction activity) => _activity.StartAction(activity);

        public void StartAction(RcParameterAction activity) => _activity.StartAction(activity);

        public void FinishAction(OperationResult result) => _activity.FinishAction(result);

        public void FinishCancel() => _activity.FinishCancel();

        public void FinishError(string message) => _activity.FinishError(message);

        public void ClearAction() => _activity.ClearAction();

        public void StartError(string message) => _activity.StartError(message);

        /// <summary>
        /// An empty reply means the receiver took the command; any text is its error.
        /// </summary>
        public OperationResult GetActionResult(string reply)
        {
            // A null reply counts as success, like an empty one.
            return string.IsNullOrEmpty(reply) ? OperationResult.Success : OperationResult.Error;
        }

        #endregion

        #region Commands

        public async Task<IGreisReply[]> GetParams(IGreisCommand[] greisCommand)
        {
            return await _rcModel.SendParamPackAsync(greisCommand);
        }

        /// <summary>
        /// Empty when every command succeeded; otherwise the receiver's error reply of the first
        /// that failed, or why nothing could be sent.
        /// </summary>
        public async Task<string> SendCommands(IGreisCommand[] greisCommand)
        {
            try
            {
                var replies = await _rcModel.SendParamPackAsync(greisCommand);
                // Fewer replies than commands counts as failure even when every reply is Ok.
                if (replies.Length < greisCommand.Length)
                    return "error";
                // Only the first failing reply is reported. Its raw text is trimmed.
                return replies.FirstOrDefault(r => !r.Ok)?.Raw.Trim() ?? string.Empty;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        public Task<IGreisReply> GetSingleReply(GreisCommand command) => SingleReply(command);

        private async Task<IGreisReply> SingleReply(IGreisCommand command)
        {
            return (await _rcModel.SendParamPackAsync(new[] { command })).FirstOrDefault();
        }

        public async Task<string> GetActionReply(GreisCommand command)
        {
            return await _rcModel.SendSingleParam(command);
        }

        /// <summary>
        /// The whole parameter tree as the receiver prints it.
        /// </summary>
        public async Task<string> GetAllParameters()
        {
            var reply = await GetSingleReply(GreisParamUtilities.AllParamsPacket);
            // When the receiver refuses, its raw error text is returned in place of the
            // parameters.
            return reply == null ? string.Empty : reply.Ok ? reply.Reply : reply.Raw;
        }

        #endregion

        #region Maintenance

        public Task<string> ResetReceiver() => RunAction(ReceiverAction.Reset, GreisParamUtilities.ResetPacket);

        public Task<string> ResetRtk() => RunAction(ReceiverAction.ResetRtk, GreisParamUtilities.ResetRtkPacket);

        public Task<string> InitParam() => RunAction(ReceiverAction.InitParams, GreisParamUtilities.InitParPacket);

        public Task<string> ClearNVRam() => RunAction(ReceiverAction.ClearNvRam, GreisParamUtilities.ClearNVRAMPacket);

        public Task<string> InitFs() => RunAction(ReceiverAction.InitFs, GreisParamUtilities.InitFsPacket);

        /// <summary>
        /// Sends the command under the given activity; the receiver's error text, if any, is both
        /// the result and the activity's error.
        /// </summary>
        private async Task<string> RunAction(ReceiverAction action, GreisCommand command)
        {
            StartAction(action);
            var reply = await _rcModel.SendSingleParam(command);
            if (GetActionResult(reply) == OperationResult.Success)
                FinishAction(OperationResult.Success);
            else
                FinishError(reply);
            return reply;
        }

        #endregion

        #region Position

        public GeodeticPosition GdPosition { get => _gdPosition; private set => Set(ref _gdPosition, value); }

        public CartesianPositionMessage CtPosition { get => _ctPosition; private set => Set(ref _ctPosition, value); }

        /// <summary>
        /// Orders the position messages once and waits up to 3 s for both.
        /// </summary>
        public async Task GetPosition()
        {
            var stream = _rcModel.PositionStream;
            // Both values are cleared first, so a position from an earlier call is never taken for
            // a new one.
            stream.GeodeticPosition = null;
            stream.CartesianPosition = null;
            if (await _rcModel.OrderPosMessages())
            {
                // The stream is polled at most 30 times, 100 ms apart (3 s), and stops early once
                // both messages have arrived.
                for (var i = 0; i < 30 && (stream.GeodeticPosition == null || stream.CartesianPosition == null); i++)
                    await Task.Delay(100);
            }
            // The stream is completed whether or not the messages were ordered or arrived, so the
            // next GetPosition starts from a closed stream.
            await stream.Complete();
            var pg = stream.GeodeticPosition;
            // The geodetic position is built from the decimal degrees, with the altitude passed to
            // the constructor.
            GdPosition = pg == null ? null : new GeodeticPosition { Geo = new Geodetic(pg.Alt) { BDeg = pg.DecLatDouble, LDeg = pg.DecLonDouble } };
            // The receiver's place, kept with what it saves (a GNSS spectrum's latitude, longitude and altitude).
            if (pg != null)
                _staticInfo.GeoPoint = new GeoPoint { Lat = pg.Lat, Lon = pg.Lon, Alt = pg.Alt.ToString(System.Globalization.CultureInfo.InvariantCulture), LatDouble = pg.DecLatDouble, LonDouble = pg.DecLonDouble };
            CtPosition = stream.CartesianPosition;
        }

        public async Task GetBaseParams()
        {
            BaseParams = await _rcModel.GetGotParamsAsync();
            RaisePropertyChanged("BaseParams");
        }

        /// <summary>
        /// The reference station position read by GetBaseParams.
        /// </summary>
        public RefGot BaseParams { get; private set; }

        #endregion

        #region Interfaces and output ports

        public async Task<IEnumerable<RcCommunInerface>> GetDeviceStatesAsync()
        {
            return await _rcModel.GetDeviceStatesAsync();
        }

        public List<PortOut> Ports { get => _ports; private set => Set(ref _ports, value); }

        public PortsOutput PortsOut { get; } = new PortsOutput();

        /// <summary>
        /// Reads the messages output on every port; a deferred set stored for a port stays with it.
        /// </summary>
        public async Task<string> RefreshPorts()
        {
            var reply = await GetSingleReply(GreisParamUtilities.OutOnCommand);
            if (reply == null || !reply.Ok)
                return reply?.Raw.Trim() ?? "error";
            var ports = GreisParamUtilities.ParseOutAll(reply.Reply);
            // A port with a deferred set that the receiver no longer lists is kept as an empty
            // entry, so its set is not lost on refresh.
            foreach (var deferred in Ports.Where(p => p.DelayMsgSet != null && ports.All(n => n.Name != p.Name)))
                ports.Add(new PortOut { Name = deferred.Name });
            foreach (var port in ports)
            {
                // The new entries take over the stored sets by name; a port with a set is always
                // InUse.
                var old = Ports.FirstOrDefault(p => p.Name == port.Name && p.DelayMsgSet != null);
                if (old != null)
                {
                    port.InUse = true;
                    port.DelayMsgSet = old.DelayMsgSet;
                }
            }
            // The whole list is replaced, which raises Ports; in-place edits elsewhere do not.
            Ports = ports;
            return string.Empty;
        }

        public void StoreDefferMsgSet(string port, MsgSet msg)
        {
            var p = Ports.FirstOrDefault(x => x.Name == port);
            // A port not read yet is added, so the set waits for it until RefreshPorts or
            // DisconnectAsync.
            if (p == null)
                Ports.Add(p = new PortOut { Name = port });
            p.InUse = true;
            p.DelayMsgSet = msg;
        }

        public void ClearDefferMsgSet(string port)
        {
            foreach (var p in Ports.Where(x => x.Name == port))
            {
                p.InUse = false;
                p.DelayMsgSet = null;
            }
        }

        public void ClearAllDefferMsgSets()
        {
            foreach (var p in Ports)
                ClearDefferMsgSet(p.Name);
        }

        /// <summary>
        /// Reads the messages of every predefined set; the errors of sets that failed, one a line.
        /// </summary>
        public async Task<string> GetPredifSetsMessages()
        {
            var errors = new List<string>();
            foreach (var set in PortsOut.PredifSets)
                errors.Add(await GetPredifSetsMessages(set));
            // Sets that succeeded give empty text and are left out.
            return string.Join(Environment.NewLine, errors.Where(e => !string.IsNullOrEmpty(e)));
        }

        public async Task<string> GetPredifSetsMessages(PredifinedMessageSet set)
        {
            var reply = await SingleReply(set.GetCommand);
            if (reply == null || !reply.Ok)
                return reply?.Raw.Trim() ?? "error";
            set.Messages = new SmartCollection<OutMsg>();
            set.Messages.AddRange(GreisParamUtilities.ParseDefSet(reply.Reply));
            return string.Empty;
        }

        public async Task<string> DmPort(string port)
        {
            return await _rcModel.SendSingleParam(GreisParamUtilities.DmPort(port));
        }

        /// <summary>
        /// Stops the output on every port that has one.
        /// </summary>
        public async Task<string> DmAllPorts()
        {
            var error = await RefreshPorts();
            if (!string.IsNullOrEmpty(error))
                return error;
            // Only ports that output something get a dm. Names are kept without the leading '/',
            // which the command needs.
            return await SendCommands(Ports.Where(p => p.Messages.Count > 0)
                .Select(p => (IGreisCommand)GreisParamUtilities.DmPort("/" + p.Name)).ToArray());
        }

        #endregion

        #region Channels

        public IGnssSession DaisyChaned
        {
            get => _daisyChaned;
            set { Set(ref _daisyChaned, value); RaisePropertyChanged("IsLocked"); }
        }

        public IGnssSession ManualCaptured
        {
            get => _manualCaptured;
            set { Set(ref _manualCaptured, value); RaisePropertyChanged("IsLocked"); }
        }

        public IGnssSession FileTransfer { get => _fileTransfer; private set => Set(ref _fileTransfer, value); }

        public void StoreConnector(IConnectionChannel channel)
        {
            if (!_channels.Contains(channel))
                _channels.Add(channel);
        }

        /// <summary>
        /// Takes the channel out of the pool for the given use; Manual, DaisyChain and File
        /// channels are kept in ManualCaptured, DaisyChaned and FileTransfer.
        /// </summary>
        public async Task<IGnssSession> LockChannelAsync(UUID uuid, GnssSessionMode mode)
        {
            var session = await _rcModel.LockChannelAsync(uuid, mode);
            if (session == null)
                return null;
            // Other modes (real time logging among them) are locked but not kept in these
            // properties.
            if (mode == GnssSessionMode.Manual)
                ManualCaptured = session;
            else if (mode == GnssSessionMode.DaisyChain)
                DaisyChaned = session;
            else if (mode == GnssSessionMode.File)
                FileTransfer = session;
            return session;
        }

        /// <summary>
        /// Gives a locked channel back to the pool of command channels.
        /// </summary>
        public async Task UnlockChannel(IGnssSession session)
        {
            if (session == null)
                return;
            if (ManualCaptured == session)
                ManualCaptured = null;
            if (DaisyChaned == session)
                DaisyChaned = null;
            if (FileTransfer == session)
                FileTransfer = null;
            // The channel rejoins as a command channel whatever it was locked for.
            session.Mode = GnssSessionMode.Cmd;
            // A channel closed meanwhile (the receiver disconnected) does not go back to the pool.
            if (!session.ClosedByUser)
                await _rcModel.AddSession(session);
        }

        /// <summary>
        /// Drops the channel whose session has ended (it is not closed again, so the session keeps
        /// whether the user closed it); with the last one the receiver is disconnected.
        /// </summary>
        public async Task<bool> DisonnectChannel(UUID uuid)
        {
            // RemoveSessionAsync gives null for an unknown channel, and the result is then false.
            var session = await _rcModel.RemoveSessionAsync(uuid);
            session?.Dispose();
            if (ManualCaptured?.Uuid == uuid)
                ManualCaptured = null;
            if (DaisyChaned?.Uuid == uuid)
                DaisyChaned = null;
            if (_rtSession?.Uuid == uuid)
                _rtSession = null;
            if (!_rcModel.Connected)
                Finish();
            return session != null;
        }

        /// <summary>
        /// Chains the given channel to the receiver's modem: the modem's port is set to echo to the
        /// channel's terminal, then the terminal to echo to the modem's port. The channel then
        /// carries the modem's traffic until DaisyChainOffAsync.
        /// </summary>
        public async Task<bool> DaisyChainOnAsync(SessionInfo session)
        {
            // The modem's daisy chain port is read before the channel is locked, so a failed read
            // leaves no channel to unlock. If either pack fails, the channel goes back to the
            // pool.
            if (!await Modems.RefreshDcPortAndStateAsync())
                return false;
            var port = Modems.DcDriverState.ModemDaisyChainPort;
            var locked = await LockChannelAsync(session.Uuid, GnssSessionMode.DaisyChain);
            if (locked == null)
                return false;
            var term = locked.CurTerm.TrimStart('/');
            if (await DriverConfigure(locked, _rcModel.SpecificModel.GetDaisyChainOnPack(port, Modems.DcDriver.ToString(), term))
                && await DriverConfigure(locked, GreisParamUtilities.GetDaisyChainPacket(port, term)))
                return true;
            await UnlockChannel(locked);
            return false;
        }

        /// <summary>
        /// Ends the daisy chain of the terminal: its escape sequence turns its echo off, then the
        /// modem's port and the terminal are set back and the channel rejoins the pool.
        /// </summary>
        public async Task<bool> DaisyChainOffAsync(string term)
        {
            var session = DaisyChaned;
            // Terminals are compared without a leading '/', so "/dev/ser/a" and "dev/ser/a" name
            // the same one.
            if (session == null || session.CurTerm.TrimStart('/') != term.TrimStart('/'))
                return false;
            // The escape goes on a line of its own. The terminal then has 500 ms to leave echo
            // before the off pack is sent on the same channel.
            session.Send("\n" + DaisyChainEscape + "\n");
            await Task.Delay(500);
            var res = await DriverConfigure(session, _rcModel.SpecificModel.GetDaisyChainOffPack(
                Modems.DcDriverState.ModemDaisyChainPort, Modems.DcDriver.ToString(), term.TrimStart('/')));
            await UnlockChannel(session);
            return res;
        }

        /// <summary>
        /// The escape sequence the daisy chain packs set on the terminal (eoff).
        /// </summary>
        private const string DaisyChainEscape = "#OFF#";

        public async Task<bool> EchoOnAsync(string modemPort, string term)
        {
            return string.IsNullOrEmpty(await SendCommands(GreisParamUtilities.GetDaisyChainPacket(modemPort, term)));
        }

        public async Task<bool> DriverConfigureOnAsync(string modemPort, string modemDriver, string term)
        {
            return string.IsNullOrEmpty(await SendCommands(_rcModel.SpecificModel.GetDaisyChainOnPack(modemPort, modemDriver, term)));
        }

        public async Task<bool> DriverConfigureOffAsync(string modemPort, string modemDriver, string term)
        {
            return string.IsNullOrEmpty(await SendCommands(_rcModel.SpecificModel.GetDaisyChainOffPack(modemPort, modemDriver, term)));
        }

        /// <summary>
        /// Sends a pack on a locked channel; true when every command succeeded.
        /// </summary>
        private static async Task<bool> DriverConfigure(IGnssSession session, IGreisCommand[] pack)
        {
            var replies = await session.GetReplyAsync(pack);
            // A missing reply counts as failure, even when every reply that came is Ok.
            return replies.Length == pack.Length && replies.All(r => r.Ok);
        }

        public void StopConnecting()
        {
            foreach (var channel in _channels)
            {
                channel.IsRestorable = false;
                channel.RestoreParams.Count = channel.RestoreParams.Attempts;
            }
        }

        #endregion

        #region Modems

        public GnssModem.IGnssModem Modems { get => _modems; private set => Set(ref _modems, value); }

        public IModemViewModel InnerModem { get => _innerModem; set => Set(ref _innerModem, value); }

        public ObservableCollection<IDeviceViewModel> GnssModels { get => _gnssModels; set => Set(ref _gnssModels, value); }

        public async Task<bool> CheckBltPaired()
        {
            await Modems.RefreshBltPortsAsync();
            return Modems.IsPaired;
        }

        public async Task<bool> CheckWaitingPairing()
        {
            await Modems.CheckPairingWaiting();
            return Modems.PairingWaiting.IsWaiting;
        }

        public async Task CheckPairedModems()
        {
            // The models are copied before the loop, so a change to GnssModels during the awaits
            // does not break it. A null collection counts as empty.
            foreach (var modem in (GnssModels ?? new ObservableCollection<IDeviceViewModel>()).OfType<IModemViewModel>().ToList())
                await CheckPairedModem(modem);
        }

        /// <summary>
        /// The modem is paired with this receiver when a Bluetooth port of the receiver is
        /// connected to the modem's own address; that port becomes the modem's PairedBlt.
        /// </summary>
        public async Task<bool> CheckPairedModem(IModemViewModel modem)
        {
            // Sigma pair models are queried their own way. Either query gives the receiver's
            // Bluetooth port, or empty when not paired.
            var blt = IsSigmaPair ? await _rcModel.BltSigmaPairedAsync(modem.OwnAddress) : await _rcModel.BltPairedAsync(modem.OwnAddress);
            if (string.IsNullOrEmpty(blt))
                return false;
            modem.Paired = this;
            modem.PairedBlt = blt;
            return true;
        }

        public void OnNext(IPairingStatus value)
        {
            _activity.Info = value.ModemState.GetLocalizedDescription();
        }

        public void OnError(Exception error)
        {
            Logger.TraceError(error);
            _activity.FinishError(error.Message);
        }

        public void OnCompleted()
        {
            _activity.Info = string.Empty;
        }

        #endregion

        #region Options

        public List<OptInfo> Options { get => _options; set => Set(ref _options, value); }

        public async Task LoadOptions()
        {
            var reply = await GetSingleReply(GreisParamUtilities.OptionsPacket);
            Options = reply != null && reply.Ok ? OptionUtilities.MapOption(reply.Reply) : new List<OptInfo>();
        }

        public void InvalidateOptions()
        {
            Options = null;
        }

        /// <summary>
        /// The option commands of an options file made for this receiver; the file's id and hash
        /// are checked.
        /// </summary>
        public string[] GetOptionsFromFile(string optFile)
        {
            return OptionUtilities.OptionsToList(OptionUtilities.ParseOaf(optFile, Id)).ToArray();
        }

        public async Task<OptionLoadingResult> UploadOptions(string[] options)
        {
            // Each option line is parsed into its own command and all of them go in one pack.
            var replies = await _rcModel.SendParamPackAsync(options.Select(o => (IGreisCommand)GreisParamUtilities.Parse(o)).ToArray());
            // Options are dropped, so the next LoadOptions reads the receiver again.
            InvalidateOptions();
            // Errors hold the text of every failing reply plus one "error" for each missing reply.
            // For example, 5 options with 3 replies, one of them not Ok, give 1 + 2 = 3 errors and
            // Count 5.
            return new OptionLoadingResult
            {
                Count = options.Length,
                Errors = replies.Where(r => !r.Ok).Select(r => r.Raw.Trim())
                    .Concat(Enumerable.Repeat("error", Math.Max(0, options.Length - replies.Length))).ToArray()
            };
        }

        /// <summary>
        /// The client is made on first use and kept.
        /// </summary>
        public OAFServiceInterfaceClient OafServiceClient => _oafServiceClient ?? (_oafServiceClient = new OAFServiceInterfaceClient());

        public async Task<bool> CheckOptions(OAFServiceInterfaceClient oafServiceClient)
        {
            return await OptionUtilities.CheckOptions(oafServiceClient, Id, Serial);
        }

        public async Task<option[]> DownloadOptions(OAFServiceInterfaceClient oafServiceClient, TimeSpan timeSpan)
        {
            return await OptionUtilities.DownloadOptions(oafServiceClient, Id, Serial, timeSpan);
        }

        #endregion

        #region Firmware

        /// <summary>
        /// True when the firmware file is named after the version the receiver runs.
        /// </summary>
        public bool CheckFwUpToDate(string fwFile)
        {
            // The quotes around FWVersion are removed before the file name is searched for it. An
            // empty version is never up to date.
            return !string.IsNullOrEmpty(FWVersion) && Path.GetFileName(fwFile).Contains(FWVersion.Trim('"'));
        }

        public async Task<OperationResult> DownloadFw(string uri, string tempPath)
        {
            return await WebFwUpdater.DownloadFirmware(uri, tempPath, ActivityStatus);
        }

        /// <summary>
        /// Loads each firmware file into the receiver by XMODEM on a channel locked for it.
        /// </summary>
        public async Task<OperationResult> UpdateFw(string[] fwFiles, IObserver<IFileLoadStatus> observer)
        {
            foreach (var fwFile in fwFiles)
            {
                // Every file gets its own locked channel. The first failure returns Fail and the
                // later files are not sent.
                if (!await Upload(block => GreisParamUtilities.GetFldCommand(Id, block), File.ReadAllBytes(fwFile), Path.GetFileName(fwFile), observer))
                    return OperationResult.Fail;
            }
            return OperationResult.Success;
        }

        #endregion

        #region Files

        public ObservableCollection<TelnerenFile> TelnerenFiles => _rcModel.TelnerenFiles;

        public string CurrentTransferring { get => _currentTransferring; private set => Set(ref _currentTransferring, value); }

        public long CurrentTransferringTot { get; private set; }

        public async Task<OperationResult> StartUploadFile(string path, string fileName, IObserver<IFileLoadStatus> observer)
        {
            var ok = await Upload(block => GreisParamUtilities.GetPutCommand(fileName, block), File.ReadAllBytes(path), fileName, observer);
            await RefreshFileList();
            return ok ? OperationResult.Success : OperationResult.Fail;
        }

        /// <summary>
        /// Receives the file into the folder by XMODEM on a channel locked for it. Empty on
        /// success, otherwise why it failed. The receiver answers get only when it refuses it, so
        /// its answer is awaited for the command's timeout: its error is returned and no transfer
        /// starts; otherwise the transfer follows.
        /// </summary>
        public async Task<string> StartDownloadFile(string path, string fileName, IObserver<IFileLoadStatus> observer)
        {
            var session = await _rcModel.LockChannelAsync(GnssSessionMode.File);
            if (session == null)
                return LocalResources.Properties.Resources.NoAvChannelString;
            FileTransfer = session;
            // A file not in the list has size 0.
            var size = TelnerenFiles.FirstOrDefault(f => f.Name == fileName)?.Size ?? 0;
            var downloader = new FileDownloader(session.ComnSession, session.ChannelParams.BlockSize, false);
            var error = string.Empty;
            try
            {
                Directory.CreateDirectory(path);
                // The transfer is registered before get is sent, so CancelFileTransfer and the
                // observer cover the whole exchange, including the wait for a refusal.
                StartTransfer(downloader, fileName, size, observer);
                var get = GreisParamUtilities.GetGetCommand(fileName, session.ChannelParams.BlockSize);
                // A null reply list counts as no refusal, so the download goes ahead; only a reply
                // that is not Ok stops it, and its trimmed text becomes the result.
                var refused = (await session.GetReplyAsync(get.GetCommand, get.Comment, get.Timeout))?.FirstOrDefault(r => !r.Ok);
                if (refused != null)
                    error = refused.Raw.Trim();
                else if (!await downloader.FileDownload(Path.Combine(path, fileName), (int)size))
                    error = "error";
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                error = e.Message;
            }
            finally
            {
                _transfer = null;
                CurrentTransferring = null;
                await UnlockChannel(session);
            }
            return error;
        }

        /// <summary>
        /// Sends the command that makes the receiver take a file, then the bytes by XMODEM, on a
        /// channel locked for it.
        /// </summary>
        private async Task<bool> Upload(Func<int, IGreisCommand> command, byte[] bytes, string name, IObserver<IFileLoadStatus> observer)
        {
            var session = await _rcModel.LockChannelAsync(GnssSessionMode.File);
            if (session == null)
                return false;
            FileTransfer = session;
            var uploader = new FileUploader(session.ComnSession, session.ChannelParams.BlockSize, false);
            try
            {
                StartTransfer(uploader, name, bytes.Length, observer);
                // The command is sent without waiting for a reply; the uploader then carries the
                // exchange. The block size given to the command is the channel's own, the same one
                // the uploader uses.
                session.Send(command(session.ChannelParams.BlockSize).GetCommand);
                return await uploader.FileUpload(bytes);
            }
            finally
            {
                _transfer = null;
                CurrentTransferring = null;
                await UnlockChannel(session);
            }
        }

        private void StartTransfer(FileTransferProcessor transfer, string name, long size, IObserver<IFileLoadStatus> observer)
        {
            _transfer = transfer;
            CurrentTransferringTot = size;
            CurrentTransferring = name;
            if (observer != null)
                transfer.FileMonitor.Subscribe(observer);
        }

        public void CancelFileTransfer()
        {
            (_transfer as IFileTransferProcess)?.CancelFileTransfer();
        }

        public async Task RefreshFileList()
        {
            if (!await _rcModel.GetFileList())
                Logger.TraceError("RefreshFileList " + _rcModel.Error);
        }

        public async Task UpdateFileList()
        {
            await _rcModel.UpdateRecording();
        }

        /// <summary>
        /// Refreshes the recording files every timeSpan until the token is cancelled.
        /// </summary>
        public async Task UpdateFileList(TimeSpan timeSpan, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await UpdateFileList();
                    // A cancel during the delay throws TaskCanceledException, which ends the loop
                    // without an error.
                    await Task.Delay(timeSpan, token);
                }
            }
            catch (TaskCanceledException)
            {
                // Stopped.
            }
        }

        /// <summary>
        /// Downloads the selected files one by one into the cache folder.
        /// </summary>
        public async Task StartDownload()
        {
            TelnerenFile file;
            // Files are taken until GetFileToDownLoad gives null. Each one's state is reset before
            // its download, and its Info gets the error text, or empty on success.
            while ((file = _rcModel.GetFileToDownLoad()) != null)
            {
                file.State = TelnerenFileState.None;
                file.Info = await StartDownloadFile(CacheFolder, file.Name, null);
            }
        }

        public void CancelFileCashing(string telnerenFile)
        {
            foreach (var f in TelnerenFiles.Where(f => f.Name == telnerenFile))
                f.State = TelnerenFileState.None;
            // Only the file being transferred is cancelled; the others just lose their queued
            // state.
            if (CurrentTransferring == telnerenFile)
                CancelFileTransfer();
        }

        public void CancelDownLoadingFiles(TelnerenFile[] telnerenFiles)
        {
            foreach (var f in telnerenFiles)
                CancelFileCashing(f.Name);
        }

        public void CancelAllFileCashing()
        {
            CancelDownLoadingFiles(TelnerenFiles.ToArray());
        }

        public async Task<bool> CheckFileExists(string fileName)
        {
            // No reply counts as no file.
            return (await GetSingleReply(GreisParamUtilities.FileExistsPack(fileName)))?.Ok ?? false;
        }

        public async Task<bool> DeleteFiles(string[] fileNames)
        {
            var error = await SendCommands(GreisParamUtilities.FileRemovePack(fileNames));
            await RefreshFileList();
            return string.IsNullOrEmpty(error);
        }

        public Task<bool> DeleteFile(string fileName) => DeleteFiles(new[] { fileName });

        public Task<bool> DeleteAllFiles() => DeleteFiles(null);

        public async Task<string> GetFileListRaw()
        {
            var reply = await GetSingleReply(GreisParamUtilities.GetFileListRaw);
            return reply == null ? string.Empty : reply.Ok ? reply.Reply : reply.Raw;
        }

        public async Task<int> GetFileSizeAsync(string file)
        {
            // A reply that does not parse gives 0.
            int.TryParse(await _rcModel.PrintSingleParam(GreisParamUtilities.FileSizeCommand(file)), out var size);
            return size;
        }

        /// <summary>
        /// Reads a file's content on a channel locked for it, waiting at most the timeout.
        /// </summary>
        public async Task<string> GetFileContentAsync(string file, TimeSpan timeout)
        {
            var session = await _rcModel.LockChannelAsync(GnssSessionMode.File);
            if (session == null)
                return string.Empty;
            FileTransfer = session;
            var streamer = new ContentStreamer { Em = new IGreisCommand[] { GreisParamUtilities.FileContentCommand(file) } };
            try
            {
                await streamer.LinkToSession(session);
                // Whatever content arrived by the timeout is returned, complete or not.
                await Task.WhenAny(streamer.IsCompleted(), Task.Delay(timeout));
                return streamer.Content;
            }
            finally
            {
                // The streamer is unlinked before the channel goes back to the pool.
                streamer.Unlink();
                await UnlockChannel(session);
            }
        }

        public Task<string> SetCurFile(string fileName, char fileL) => _rcModel.SendSingleParam(GreisParamUtilities.SetCurFile(fileName, fileL));

        public Task<string> CreateFile(string fileName, char fileL) => _rcModel.SendSingleParam(GreisParamUtilities.CreateFilePack(fileName, fileL));

        public Task<string> SetCurFileParams(char fileL, int mask, double interval, string msgs) =>
            SendCommands(GreisParamUtilities.SetCurFileParams(fileL, mask, interval, msgs));

        public Task<string> StartFile(char file, double interval, string msgs) => _rcModel.SendSingleParam(GreisParamUtilities.StartFile(file, interval, msgs));

        public Task<string> StartFile(char file, double interval) => _rcModel.SendSingleParam(GreisParamUtilities.StartFile(file, interval));

        public Task<string> StoptFile(char fileL) => _rcModel.SendSingleParam(GreisParamUtilities.StopFile(fileL));

        public async Task<bool> SendFreeEvent(string siteName, string antType, string antHeqight, bool antSlant)
        {
            return string.IsNullOrEmpty(await SendCommands(GreisParamUtilities.AntFreeEventClientPack(siteName, antType, antHeqight, antSlant)));
        }

        public Task<Dictionary<char, string>> GetRecordingAsync() => _rcModel.GetRecordingAsync();

        public async Task<int> GetCurEpochAsync(char currentPort)
        {
            int.TryParse(await _rcModel.PrintSingleParam(GreisParamUtilities.GetCurEpochCommand(currentPort)), out var epochs);
            return epochs;
        }

        public Task<string> OutRtcm3ToFile(char port) => _rcModel.SendSingleParam(GreisParamUtilities.OutRtcm3ToFile(port));

        #endregion

        #region RTPK

        public IRtpkViewModel RtpkViewModel { get => _rtpkViewModel; private set => Set(ref _rtpkViewModel, value); }

        public void CreateRtpkModel()
        {
            RtpkViewModel = new RtpkViewModel();
        }

        public async Task<int> GetRtpkJobAsync()
        {
            int.TryParse(await _rcModel.PrintSingleParam(GreisParamUtilities.GetJobCommand()), out var job);
            return job;
        }

        public Task<string> SetRtpkJobAsync(int jobNumber) => _rcModel.SendSingleParam(GreisParamUtilities.SetJobCommand(jobNumber));

        public Task<RtpkStatus> GetRtpkStatusAsync() => _rcModel.GetRtpkStatusAsync();

        public Task<string> SetRtpkFile(string file) => _rcModel.SendSingleParam(GreisParamUtilities.SetRtpkFile(file));

        #endregion

        #region Real time logging

        public RealTimeLogger RTLogger { get => _rtLogger; set => Set(ref _rtLogger, value); }

        /// <summary>
        /// Takes the channel for real time logging and starts the logger on its address.
        /// </summary>
        public async Task<RealTimeLogger> LockRealTimeChannel(SessionInfo session, ScheduleJob job)
        {
            _rtSession = await _rcModel.LockChannelAsync(session.Uuid, GnssSessionMode.RealTimeLog);
            if (_rtSession == null)
                return null;
            RTLogger = new RealTimeLogger(job, _rtSession.RtChannelInfo);
            var logger = RTLogger;
            // The logger is started on the thread pool and not awaited. The local copy makes Start
            // act on this logger even if RTLogger is replaced meanwhile.
            _ = Task.Run(() => logger.Start());
            return logger;
        }

        public void ReleaseRealTimeChannel()
        {
            RTLogger?.Stop();
            RTLogger?.Dispose();
            RTLogger = null;
            // The field is cleared before the unlock, which is not awaited; a null session returns
            // at once in UnlockChannel.
            var session = _rtSession;
            _rtSession = null;
            _ = UnlockChannel(session);
        }

        #endregion

        #region Streams

        public EpochStreamer EpochStream => _rcModel.EpochStream;

        public NonEpochStreamer NonEpochStream => _rcModel.NonEpochStream;

        public async Task StartEpoch(IGreisCommand[] em = null, IGreisCommand[] dm = null)
        {
            if (em != null)
                EpochStream.Em = em;
            if (dm != null)
                EpochStream.Dm = dm;
            await _rcModel.OrderEpochMessages();
        }

        public async Task EpochStreamComplete()
        {
            await _rcModel.DisableMessages(EpochStream);
            await EpochStream.Complete();
        }

        public Task<bool> CheckEpoch() => Task.FromResult(EpochStream.IsLinked && !EpochStream.IsExpired);

        public async Task StartNonEpochStream(IGreisCommand[] em)
        {
            NonEpochStream.Em = em;
            await _rcModel.OrderNonEpochMessages();
        }

        public async Task StopNonEpochStream(IGreisCommand[] dm)
        {
            NonEpochStream.Dm = dm;
            await _rcModel.DisableMessages(NonEpochStream);
            await NonEpochStream.Complete();
        }

        /// <summary>
        /// Orientation of a two-antenna receiver (ha) or a four-antenna one (AR).
        /// </summary>
        public async Task MultiAntOrientationStart()
        {
            // Dm is set ahead of ordering, so the stream already holds the matching disable
            // command. Two antennas take the duo messages; any other count takes the quad ones.
            NonEpochStream.Dm = new IGreisCommand[] { AntCount == 2 ? GreisParamUtilities.DmDuoCompassEpoch : GreisParamUtilities.DmQuaCompassEpoch };
            await StartNonEpochStream(new IGreisCommand[] { AntCount == 2 ? GreisParamUtilities.DuoCompassEpoch : GreisParamUtilities.QuaCompassEpoch });
        }

        public async Task MultiAntOrientationStop()
        {
            await StopNonEpochStream(new IGreisCommand[] { AntCount == 2 ? GreisParamUtilities.DmDuoCompassEpoch : GreisParamUtilities.DmQuaCompassEpoch });
        }

        public async Task Em10HzOrient()
        {
            await StartNonEpochStream(new IGreisCommand[] { AntCount == 2 ? GreisParamUtilities.Duo10HzCompassEpoch : GreisParamUtilities.Qua10HzCompassEpoch });
        }

        /// <summary>
        /// Ordering the normal-rate messages again replaces the 10 Hz ones.
        /// </summary>
        public Task Reset10HzOrient() => MultiAntOrientationStart();

        #endregion

        #region Spectra

        public SpectrumBase SpecCollector { get => _specCollector; private set => Set(ref _specCollector, value); }

        public SpectrumBase RadioSpecCollector { get => _radioSpecCollector; set => Set(ref _radioSpecCollector, value); }

        public ISpectrumParams SpecParams { get => _specParams; private set => Set(ref _specParams, value); }

        public void CreateSpecProc()
        {
            // New-spectrum receivers get their collector from the factory; the others get
            // RcSpectrum.
            SpecCollector = IsNewSpectrum ? new NewRcSpectrumCreator().FactoryMethod(_rcModel) : new RcSpectrum(_rcModel);
        }

        public void CreateRadioSpecProc()
        {
            RadioSpecCollector = new RadioSpectrum(_rcModel, Modems);
        }

        public Task<SpectrumInitParams> GetSpectrumInitParams() => _rcModel.GetSpecInitParamsAsync();

        public async Task GetSpecParams()
        {
            SpecParams = await _rcModel.GetSpecParams();
        }

        public Task<SpectrumCondition> GetSpectrumCondition() => _rcModel.GetSpectrumCondition();

        /// <summary>
        /// Collects a spectrum (SpecCollector or RadioSpecCollector) into a spectra view model: the
        /// model is set up with the collector's parameters and its SpecAction takes the values until
        /// the last one (the radio scan runs until the collector is cancelled).
        /// </summary>
        public async Task<bool> CollectSpectrum(SpectrumBase collector, IDynSpectraInterface spectra)
        {
            var init = await GetSpectrumInitParams();
            // A failed Init returns before anything is started, so Stop is not called for it.
            if (!await collector.Init(init))
                return false;
            // A radio scan whose set-up fails or is cancelled leaves the modem scanning: Stop puts it back.
            if (collector is RadioSpectrum radio && !string.IsNullOrEmpty(await radio.WaitForParams()))
            {
                await collector.Stop();
                return false;
            }
            spectra.InitDyn(collector.SpectrumParams, init.NAver);
            spectra.InitParamsDyn(collector.SpectrumParams);
            collector.SpecTarget = spectra.SpecAction;
            bool res;
            // Stop ends the collecting (and puts a radio scan's modem back) whatever the collect did.
            try
            {
                res = await collector.Collect();
            }
            finally
            {
                await collector.Stop();
            }
            // After Stop, the target block is completed and drained before the spectra model
            // itself completes, so no value arrives after Complete.
            spectra.SpecAction.Complete();
            await spectra.SpecAction.Completion;
            await spectra.Complete();
            return res;
        }

        #endregion

        #region Calibration

        public CalibCompassDevice Compass { get => _compass; private set => Set(ref _compass, value); }

        public CalibAccelDevice Levels { get => _levels; private set => Set(ref _levels, value); }

        public CalibGyroDevice Gyro { get => _gyro; private set => Set(ref _gyro, value); }

        public bool NeedAccelReoprt { get; set; }

        public bool NeedGyroReoprt { get; set; }

        public bool NeedCompassReoprt { get; set; }

        public async Task CompassUpdate()
        {
            Compass = await _rcModel.GetCompassState();
        }

        public async Task LevelsUpdate()
        {
            Levels = await _rcModel.GetLevelsState();
        }

        public async Task GyroUpdate()
        {
            Gyro = await _rcModel.GetGyroState();
        }

        public async Task CompassLevelsUpdate()
        {
            await CompassUpdate();
            await LevelsUpdate();
        }

        public Task<bool> CheckCompassStream() => Task.FromResult(NonEpochStream.IsLinked && !NonEpochStream.IsExpired);

        #endregion

        #region Spoofing

        public Dictionary<SatSystem, Dictionary<int, SignalFreq>> SlotSignals { get => _slotSignals; set => Set(ref _slotSignals, value); }

        public SysSlotInfo[] SlotsStatistic => _slotsProcessor?.SlotsStatistic ?? new SysSlotInfo[0];

        public SpoofParams SpoofParams { get => _spoofParams; set => Set(ref _spoofParams, value); }

        public SpoofProcessor SpoofProcessor { get => _spoofProcessor; private set => Set(ref _spoofProcessor, value); }

        public bool SpoofAvailable { get => _spoofAvailable; private set => Set(ref _spoofAvailable, value); }

        public Task<string> SetSpoofMode(bool mode) => _rcModel.SendSingleParam(GreisParamUtilities.SetSpoofMode(mode));

        public Task<string> SetSpoofPos(bool mode) => _rcModel.SendSingleParam(GreisParamUtilities.SetSpoofPos(mode));

        public Task<string> SetIndependentLock(bool mode) => _rcModel.SendSingleParam(GreisParamUtilities.SetIndependentLock(mode));

        public async Task InitSpoofParams()
        {
            SpoofParams = new SpoofParams();
            SlotSignals = await _rcModel.GetSignalSlots() ?? SlotSignals;
            await CheckSpoofOption();
        }

        /// <summary>
        /// "sj" messages go to SpoofProcessor, which hands each slot to the statistics.
        /// </summary>
        public async Task StartSpoofDetect()
        {
            // Each start makes new statistics over the current SlotSignals, so counts from an
            // earlier detection are not carried over.
            _slotsProcessor = new SlotsStatisticProcessor(SlotSignals);
            SpoofProcessor = new SpoofProcessor
            {
                Em = new IGreisCommand[] { GreisParamUtilities.SpoofEm },
                Dm = new IGreisCommand[] { GreisParamUtilities.SpoofDm },
                MessageProcessor = _slotsProcessor
            };
            await _rcModel.OrderMessages(SpoofProcessor);
        }

        public async Task StopSpoofDetect()
        {
            if (SpoofProcessor == null)
                return;
            await _rcModel.DisableMessages(SpoofProcessor);
            await SpoofProcessor.Complete();
        }

        public Task<bool> CheckSpoof() => Task.FromResult(SpoofProcessor != null && SpoofProcessor.IsProcessing && !SpoofProcessor.IsExpired);

        /// <summary>
        /// Spoofing detection is there when the receiver takes the query of its mode.
        /// </summary>
        public async Task<bool> CheckSpoofOption()
        {
            var reply = await GetSingleReply(GreisParamUtilities.GetSpoofParams[0]);
            // The result is stored in SpoofAvailable and also returned.
            return SpoofAvailable = reply != null && reply.Ok;
        }

        #endregion

        #region IDeviceViewModel

        public void RemoveViewModel()
        {
            GnssModels?.Remove(this);
            Persist();
        }

        public void Disconnect()
        {
            _rcModel?.DisconnectAll();
        }

        public async Task DisconnectAsync()
        {
            if (_rcModel == null)
                return;
            // The sets stored for ports (cleared ones are gone) are output on them as the first channel closes.
            var em = Ports.Where(p => p.DelayMsgSet != null).SelectMany(p => p.DelayMsgSet.BuildEm("/" + p.Name)).ToArray();
            // The stored sets are only attached when a channel is left to close with them.
            if (em.Length > 0 && Sessions.Length > 0)
                _rcModel.SetBeforeCloseCommands(Sessions[0].Uuid, em);
            // Locked channels are out of the pool: they are closed first (a transfer is cancelled), then
            // the pooled ones.
            CancelFileTransfer();
            // Distinct keeps a session held in two roles from being closed twice.
            foreach (var session in new[] { ManualCaptured, DaisyChaned, FileTransfer, _rtSession }.Where(s => s != null).Distinct().ToList())
                await session.CloseSessionAsync(true);
            await _rcModel.DisconnectAllAsync();
        }

        public void Finish()
        {
            Connected = false;
            State = ReceiverState.Disconnected;
        }

        /// <summary>
        /// A receiver already back through another of its channels waits for nothing: only Init
        /// ends a reconnect, and it runs for the first channel back.
        /// </summary>
        public void TryRestoreConnection(string info)
        {
            if (Connected)
                return;
            _activity.StartAction(ReceiverAction.Reconnecting);
            _activity.WaitingInfo = info;
        }

        public void FaultRestoreConnection(string message)
        {
            _activity.ClearAction();
            _activity.FinishError(message);
        }

        public void WaitRestoreConnection(int delay, string info)
        {
            RestoreDelay = delay;
            // The delay is kept even when the receiver is already back.
            if (Connected)
                return;
            _activity.StartAction(ReceiverAction.WaitingForReceiver);
            _activity.WaitingInfo = info;
        }

        /// <summary>
        /// Restores the custom name saved for this receiver's Id.
        /// </summary>
        public void Restore()
        {
            // A missing file or Id leaves CustomName as it is.
            var names = File.Exists(_devicePath) ? ConvertUtils.GetStringByStringFromJson(_devicePath) : null;
            if (names != null && names.ContainsKey(Id))
                CustomName = names[Id];
        }

        private void Persist()
        {
            // Names of other receivers in the file are kept; only this Id's entry is written.
            var names = (File.Exists(_devicePath) ? ConvertUtils.GetStringByStringFromJson(_devicePath) : null)
                        ?? new Dictionary<string, string>();
            names[Id] = CustomName;
            ConvertUtils.JsonSerializeToFile(names, _devicePath);
        }

        public void Dispose()
        {
            // Notifications are stopped before the model is disposed.
            _sessionsUnsubscriber?.Dispose();
            _rcModel?.Dispose();
        }

        #endregion
    }
}
