/*
 * Gives the controller layer one façade over a modem session: detecting the device with baud-rate
 * fallback, reading its info, running firmware updates and publishing connection state. ModemModel
 * owns the session and forwards most calls to it. Port-state changes go to PortObservable
 * subscribers. ModemInfo is a plain snapshot of session fields, rebuilt each time the ModemInfo
 * property is read. The update methods reroute the session, run a FwLoadProcessor with a commander
 * chosen per target, then restore the route and cycle command mode.
 */
using Communication;
using Communication.Radio;
using Communication.Transport;
using LocalResources.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilities;

namespace Controllers.Modem
{

    public class ModemInfo : IModem
    {
        public ModemType Model { get; internal set; } = ModemType.AW;
        /// <summary>
        /// Falls back step by step. An AW model always gives the generic modem string. A known
        /// model with MCU info gives that info's text. Otherwise the radio info is used if present,
        /// and failing that the generic string. An Unknown model skips McuInfo even when it is set.
        /// </summary>
        public string ModemInfoTitle
        {
            get
            {
                if (Model == ModemType.AW)
                    return Resources.ModemString;
                else if (Model != ModemType.Unknown && McuInfo != null)
                    return McuInfo.ToString();
                else if (RadioInfo != null)
                    return RadioInfo.ToString();
                return Resources.ModemString;
            }
        }
        public string ModemDefaultName
        {
            get
            {
                if (Model == ModemType.AW)
                    return Resources.ModemString;
                if (Model != ModemType.Unknown && McuInfo != null)
                    return McuInfo.DefaultName;
                else if (RadioInfo != null)
                    return RadioInfo.DefaultName;
                return Resources.ModemString;
            }
        }
        public string OwnAdrress { get; internal set; } = string.Empty;

        public ModemStaticInfo McuInfo { get; internal set; }
        public ModemStaticInfo RadioInfo { get; internal set; }
        public string McuExt { get; internal set; } = string.Empty;
        public string AwMcuExt { get; internal set; } = string.Empty;
        public bool McuAwUpdateAvailable { get; internal set; }
        public bool McuUpdateAvailable { get; internal set; }
        public bool FwUpdateAvailable { get; internal set; }
        public bool IsMcu { get; internal set; }
        public string Route { get; internal set; }
        public string CurPort { get; internal set; }
        public string Rs { get; internal set; }
        public string McuVer { get; internal set; }
        public UUID McuUuid { get; internal set; }
        public bool IsSwitchedRadio { get; internal set; }
        public string JRadioModemType { get; internal set; } = string.Empty;
        /// <summary>
        /// Maps a radio type to its counterpart, regardless of letter case: "uhf" gives "FH", and
        /// "Beacon" gives "LBAND". Any other value, empty or null gives an empty string.
        /// </summary>
        public string SwitchType
        {
            get
            {
                if (string.IsNullOrEmpty(JRadioModemType)) return string.Empty;
                switch (JRadioModemType.ToUpper())//change modem type on switch
                {
                    case "UHF":
                        return "FH";
                    case "FH":
                        return "UHF";
                    case "LBAND":
                        return "BEACON";
                    case "BEACON":
                        return "LBAND";
                    default:
                        return string.Empty;
                }

            }
        }
        public string DestAddr { get; internal set; }
        public bool BltModeOn { get; internal set; }
        public NetInterfaces.DataInterface DataInterface { get; internal set; }
    }

    public class ModemModel : IModemModel, IClosableSession
    {
        private IModemSession _session;
        private IDisposable _portUnsubscriber;
        private bool _disposed;

        public ModemModel(IChannelInfo info) : this(TransportFactory.CreateTransport(info)) { }
        /// <summary>
        /// Fallback rates are tried in this order: 57600, then 38400, then 115200. They are queued
        /// once per instance and never refilled, so across the object's lifetime at most three
        /// fallbacks are tried.
        /// </summary>
        private readonly List<int> _scanRates = new List<int> { 57600, 38400, 115200 };
        private ConcurrentQueue<int> _usedRates = new ConcurrentQueue<int>();
        private PortObservable _portMonitor = new PortObservable();
        public ModemModel(TransportBase transport)
        {
            _session = new ModemSession(transport);
            foreach (var b in _scanRates)
            {
                _usedRates.Enqueue(b);
            }
        }
        public IDisposable SubscribeCommandObserver(IObserver<string> observer)
        {
            return (_session as IObservable<string>).Subscribe(observer);
        }
        public IDisposable LinkReplyConsumer(IChunkConsumer<string> consumer)
        {
            return (_session as IChunkBroadcaster<string>).LinkToBroadcast(consumer.TargetBlock);
        }
        /// <summary>
        /// Makes a single detection attempt at the current rate with no baud fallback. It publishes
        /// an error state only when the session reports an error text.
        /// </summary>
        public async Task<bool> TryOpenSession()
        {
            await Task.Delay(200);
            var res = await _session.DetectDevice();
            if (res) return res;
            if (!string.IsNullOrEmpty(_session.Error))
            {
                _portMonitor.Update(PortState.GetErrorState(_session.Error));
            }
            return res;
        }
        /// <summary>
        /// Recursive detection. A session error stops the search at once, without trying other
        /// rates. A silent failure moves to the next queued rate and retries, waiting 200 ms again.
        /// For example, a failure at the current rate leads to tries at 57600, 38400 and 115200;
        /// after that the queue is empty and "not detected" is published.
        /// </summary>
        public async Task<bool> OpenSession()
        {
            await Task.Delay(200);
            var res = await _session.DetectDevice();
            if (res) return res;
            if (!string.IsNullOrEmpty(_session.Error))
            {
                _portMonitor.Update(PortState.GetErrorState(_session.Error));
                return res;
            }
            if (!TryNextBaudRate())
            {
                _portMonitor.Update(PortState.GetErrorState(Resources.ModemNotDetectedString));
                return false;
            }
            _portMonitor.Update(PortState.GetDetectingState(Resources.DetectingString, _session.PortBaudRate));
            return await OpenSession();
        }
        /// <summary>
        /// Consumes a rate even when the session rejects it. A rejected rate ends the search in
        /// OpenSession even though other rates remain queued.
        /// </summary>
        internal bool TryNextBaudRate()
        {
            if (!_usedRates.TryDequeue(out var br)) return false;
            if (!_session.TryBaudRate(br)) return false;
            return true;
        }
        /// <summary>
        /// Command mode is left whether or not GetInfo succeeds. Radio info is fetched only when
        /// the session is an MCU session of the Mcu model.
        /// </summary>
        public async Task<bool> GetSessionInfo()
        {
            var result = await _session.GetInfo();
            await _session.CmdModeOff();
            if (!result) return false;
            if (_session.IsMcu && _session.Model == ModemType.Mcu) await _session.GetRadioInfo();
            return true;
        }
        internal void CloseSession()
        {
            _session.Close();
        }
        public Task[] StartAsync()
        {
            return _session.StartAsync();
        }
        /// <summary>
        /// McuModemCommander is not an AwModemCommander, so this processor never performs the
        /// reboot cycle. On success over a Blt session, the method returns without restoring the
        /// route or cycling command mode.
        /// </summary>
        public async Task<bool> McuUpdate(string path, IObserver<NetInterfaces.IFwUploadStatus> observer = null)
        {
            bool res = false;
            await _session.SetRouteToCurPort();
            var proccessor = new FwLoadProcessor(_session, new McuModemCommander());
            res = await FwUpdate(path, proccessor, observer);
            if (res && Session.IsBlt) return res;
            await _session.RestoreRoute();
            await _session.CmdModeOff();
            await _session.CmdModeOn();
            return res;
        }
        /// <summary>
        /// Uses the processor's default AwModemCommander, so the Rebooting state may cycle command
        /// mode. The route is restored and command mode cycled whatever the result.
        /// </summary>
        public async Task<bool> RadioUpdate(string path, IObserver<NetInterfaces.IFwUploadStatus> observer = null)
        {
            bool res = false;
            await _session.SetRouteToCurPort();
            var proccessor = new FwLoadProcessor(_session);
            res = await FwUpdate(path, proccessor, observer);
            await _session.RestoreRoute();
            await _session.CmdModeOff();
            await _session.CmdModeOn();
            return res;
        }
        /// <summary>
        /// Routing to the current port and restoring it happen only for MCU sessions. Command mode
        /// is cycled in every case.
        /// </summary>
        public async Task<bool> McuRadioUpdate(string path, IObserver<NetInterfaces.IFwUploadStatus> observer = null)
        {
            bool res = false;
            if (_session.IsMcu) await _session.SetRouteToCurPort();
            var proccessor = new FwLoadProcessor(_session, new AwMcuCommander());
            res = await FwUpdate(path, proccessor, observer);
            if (_session.IsMcu) await _session.RestoreRoute();
            await _session.CmdModeOff();
            await _session.CmdModeOn();
            return res;
        }
        /// <summary>
        /// Reads the whole file into memory. The observer is subscribed only for this one load, and
        /// unsubscribed after FwLoad returns.
        /// </summary>
        public async Task<bool> FwUpdate(string path, IFwLoadProcessor proccessor, IObserver<NetInterfaces.IFwUploadStatus> observer = null)
        {
            IDisposable unsub = null;
            if (observer != null) unsub = proccessor.Subscribe(observer);
            var res = await proccessor.FwLoad(System.IO.File.ReadAllBytes(path));
            if (unsub != null) unsub.Dispose();
            return res;
        }
        string IModemModel.ChannelInfo
        {
            get
            {
                return _session.ChannelInfo;
            }
        }
        /// <summary>
        /// Each read builds a new snapshot, so a ModemInfo obtained earlier does not reflect later
        /// session changes.
        /// </summary>
        public IModem ModemInfo
        {
            get
            {
                return new ModemInfo()
                {
                    OwnAdrress = _session.OwnAddress,
                    RadioInfo = _session.Info,
                    McuInfo = _session.McuInfo,
                    Model = _session.Model,
                    McuExt = _session.McuExt,
                    AwMcuExt = _session.AwMcuExt,
                    McuAwUpdateAvailable = _session.McuAwUpdateAvailable,
                    McuUpdateAvailable = _session.McuUpdateAvailable,
                    FwUpdateAvailable = _session.FwUpdateAvailable,
                    IsMcu = _session.IsMcu,
                    Route = _session.Route,
                    CurPort = _session.CurPort,
                    Rs = _session.Rs,
                    McuVer = _session.McuVer,
                    McuUuid = _session.McuUuid,
                    IsSwitchedRadio = _session.IsSwitchedRadio,
                    JRadioModemType = _session.JRadioModemType,
                    DestAddr = _session.DestAddr,
                    BltModeOn = _session.BltMode == BtMode.CompleteOff,
                    DataInterface = _session.DataInterface
                };
            }
        }

        public string Error
        {
            get
            {
                return _session.Error;
            }

        }

        public int BaudRate
        {
            get
            {
                return _session.PortBaudRate;
            }
        }

        public IModemSession Session
        {
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// The field keeps only the most recent subscription handle. Earlier subscriptions stay
        /// live until their callers dispose them.
        /// </summary>
        public IDisposable Subscribe(IObserver<PortState> observer)
        {
            _portUnsubscriber = _portMonitor.Subscribe(observer);
            return _portUnsubscriber;
        }

        public void Detecting(string info)
        {
            _portMonitor.Update(new PortState() { State = NetInterfaces.ConnectionState.Detecting, Info = Resources.TryString + " " + info });
        }

        public async Task CloseSessionAsync()
        {
            await _session.CloseSessionAsync();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the session is disposed only by an explicit Dispose. The
        /// flag makes repeated calls do nothing.
        /// </summary>
        private  void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing) if (_session != null) _session.Dispose();
            _disposed = true;
        }
        ~ModemModel()
        {
            Dispose(false);
        }
    }
}
