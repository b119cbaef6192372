/*
 * Tracks the receiver's modem drivers by sending parameter packs through the IRcModel and reading
 * the replies by their Comment labels. The Pair, Dc, Spec and Internal roles each hold a driver
 * letter and a ModemDriverState, and every setter raises PropertyChanged so bound views update.
 * ModemModeStoreAsync saves a driver's mode and output, and ModemModeRestoreAsync later sends them
 * back. GetSpectrumParams fills SpecParams, which GetModemAutoIdAsync and GetModemSpecParamsAsync
 * read and write. Pairing checks return an empty string when the devices are ready and a message
 * otherwise, and exceptions are mostly logged or returned as messages rather than thrown.
 */
using Gnss;
using Gnss.Greis;
using Gnss.RcModels;
using LocalResources.Properties;
using ModemSpectraData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Utilities;

namespace Controllers.GnssModem
{
    internal class GnssModem: IGnssModem, IBltPacker, INotifyPropertyChanged
    {
        private readonly IRcModel _rcModel;
        /// <summary>
        /// These hold the driver and mode that ModemModeRestoreAsync sends back.
        /// ModemModeStoreAsync overwrites them; until then they hold the internal driver and "off".
        /// </summary>
        private char _driverToRestore;
        private string _modemModeToRestore = "off";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter below calls this even when the value is unchanged, so assigning an equal
        /// state still notifies listeners.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        private char _pairDriver;
        private ModemDriverState _pairDriverState;
        private char _dcDriver;
        private ModemDriverState _dcDriverState;
        private char _specDriver;
        private ModemDriverState _specDriverState;
        private char _internalDriver;
        private ModemDriverState _internalDriverState;
        private bool _bltMode;
        private bool _isPaired;
        private IEnumerable<BltPortState> _bltPorts;
        private PairingWaiting _pairingWaiting;

        public GnssModem(IRcModel rcModel)
        {
            _rcModel = rcModel;

            PairDriver = _rcModel.DefaultPairDriver;
            // The Simple model always starts on driver 'b' instead of the model's default. The
            // Spec driver, the Dc driver and the restore driver all start equal to the internal
            // one.
            InternalDriver = _rcModel.SpecificModel.Model == RcModel.Simple ? 'b' : _rcModel.DefaultModemDriver;
            SpecDriver = InternalDriver;
            DcDriver = InternalDriver;

            _driverToRestore = InternalDriver;
        }

        public char PairDriver
        {
            get { return _pairDriver; }
            set
            {
                _pairDriver = value;
                RaisePropertyChanged("PairDriver");
            }
        }

        public ModemDriverState PairDriverState
        {
            get { return _pairDriverState; }
            set
            {
                _pairDriverState = value;
                RaisePropertyChanged("PairDriverState");
            }
        }

        public char DcDriver
        {
            get { return _dcDriver; }
            set
            {
                _dcDriver = value;
                RaisePropertyChanged("DcDriver");
            }
        }

        public ModemDriverState DcDriverState
        {
            get { return _dcDriverState; }
            set
            {
                _dcDriverState = value;
                RaisePropertyChanged("DcDriverState");
            }
        }

        public char SpecDriver
        {
            get { return _specDriver; }
            set
            {
                _specDriver = value;
                RaisePropertyChanged("SpecDriver");
            }
        }

        public ModemDriverState SpecDriverState
        {
            get { return _specDriverState; }
            set
            {
                _specDriverState = value;
                RaisePropertyChanged("SpecDriverState");
            }
        }

        public char InternalDriver
        {
            get { return _internalDriver; }
            set
            {
                _internalDriver = value;
                RaisePropertyChanged("InternalDriver");
            }
        }

        public ModemDriverState InternalDriverState
        {
            get { return _internalDriverState; }
            set
            {
                _internalDriverState = value;
                RaisePropertyChanged("InternalDriverState");
            }
        }

        public bool BltMode
        {
            get { return _bltMode; }
            set
            {
                _bltMode = value;
                RaisePropertyChanged("BltMode");
            }
        }

        public bool IsPaired
        {
            get { return _isPaired; }
            set
            {
                _isPaired = value;
                RaisePropertyChanged("IsPaired");
            }
        }

        public IEnumerable<BltPortState> BltPorts
        {
            get { return _bltPorts; }
            set
            {
                _bltPorts = value;
                RaisePropertyChanged("BltPorts");
            }
        }

        public PairingWaiting PairingWaiting
        {
            get { return _pairingWaiting; }
            set
            {
                _pairingWaiting = value;
                RaisePropertyChanged("PairingWaiting");
            }
        }

        public bool IsInternalModemReady
        {
            // This is a substring match on the last refreshed state, so any state text containing
            // "ready" counts.
            get { return InternalDriverState.ModemState.Contains("ready"); }
        }

        public bool IsInternalModemOff
        {
            get { return InternalDriverState.ModemState.Contains("off"); }
        }

        public string Out { get; set; }
        public ModemSpectrumParams SpecParams { get; private set; }

        /// <summary>
        /// Each Refresh*PortAndStateAsync queries one driver and stores the result in its state
        /// property. It returns IsValid, which is true only when a port string came back.
        /// </summary>
        public async Task<bool> RefreshPairPortAndStateAsync()
        {
            var pSt = await RefreshPortAndStateAsync(PairDriver);
            PairDriverState = pSt;
            return PairDriverState.IsValid;
        }

        public async Task<bool> RefreshDcPortAndStateAsync()
        {
            var pSt = await RefreshPortAndStateAsync(DcDriver);
            DcDriverState = pSt;
            return DcDriverState.IsValid;
        }

        public async Task<bool> RefreshSpecPortAndStateAsync()
        {
            var pSt = await RefreshPortAndStateAsync(SpecDriver);
            SpecDriverState = pSt;
            return SpecDriverState.IsValid;

        }

        public async Task<bool> RefreshInternalPortAndStateAsync()
        {
            var pSt = await RefreshPortAndStateAsync(InternalDriver);
            InternalDriverState = pSt;
            return InternalDriverState.IsValid;
        }

        /// <summary>
        /// Queries the internal driver once, then reuses an already fetched state whenever another
        /// role shares its driver letter, checking earlier roles first. For example, with Internal
        /// 'b', Pair 'b', Dc 'c' and Spec 'c': Pair copies Internal, Dc is queried, and Spec copies
        /// Dc, so only two round trips are made.
        /// </summary>
        public async Task RefreshAllDriverPortAndStateAsync()
        {
            await RefreshInternalPortAndStateAsync();
            if (PairDriver == InternalDriver)
            {
                PairDriverState = InternalDriverState;
            }
            else
            {
                await RefreshPairPortAndStateAsync();
            }

            if (DcDriver == InternalDriver)
            {
                DcDriverState = InternalDriverState;
            }
            else if (DcDriver == PairDriver)
            {
                DcDriverState = PairDriverState;
            }
            else
            {
                await RefreshDcPortAndStateAsync();
            }

            if (SpecDriver == InternalDriver)
            {
                SpecDriverState = InternalDriverState;
            }
            else if (SpecDriver == PairDriver)
            {
                SpecDriverState = PairDriverState;
            }
            else if (SpecDriver == DcDriver)
            {
                SpecDriverState = DcDriverState;
            }
            else
            {
                await RefreshSpecPortAndStateAsync();
            }
        }

        public async Task<ModemDriverState> RefreshPortAndStateAsync(char driver)
        {
            // A null result stands for a failed query and yields a default ModemDriverState with
            // IsValid false. Otherwise the slots map in order to port, mode and state.
            var pmsArr = await GetModemPortModeStateAsync(driver);
            if (pmsArr == null)
            {
                return new ModemDriverState();
            }
            return new ModemDriverState
            {
                Driver = driver,
                Model = _rcModel.SpecificModel.Model, 
                ModemPortRaw = pmsArr[0],
                ModemMode = pmsArr[1],
                ModemState = pmsArr[2]
            };
        }

        /// <summary>
        /// BltMode is read first, so IsPaired needs both the mode on and at least one paired port.
        /// BltPorts holds a deferred LINQ query over the replies, so each enumeration reruns
        /// Where/Select on that same result. If an exception occurs, the properties keep whatever
        /// was assigned before it.
        /// </summary>
        public async Task RefreshBltPortsAsync()
        {
            try
            {
                BltMode = await CheckBltModeAsync();
                var res = await _rcModel.SendParamPackAsync(GreisParamUtilities.BltPacket);
                BltPorts = res.Where(r => r.Ok).Select(r =>
                    new BltPortState { Port = r.Comment, CurAddr = r.Reply.Trim().Trim('"') });
                IsPaired = BltMode && BltPorts.Any(b => b.Paired);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
        }

        /// <summary>
        /// Does nothing unless a pairing wait is active. Each call refreshes the ports first. The
        /// wait then ends either 150 seconds after LastTime, or once a port whose name ends in the
        /// awaited BltPort letter shows the Paired value that IsPairing expects.
        /// </summary>
        public async Task CheckPairingWaiting()
        {
            if (!PairingWaiting.IsWaiting)
            {
                return;
            }
            await RefreshBltPortsAsync();
            if (DateTime.Now - PairingWaiting.LastTime > TimeSpan.FromSeconds(150))
            {
                // A new default PairingWaiting has IsWaiting false, which ends the wait.
                PairingWaiting = new PairingWaiting();
                return;
            }
            if (BltPorts.Any(b => 
                b.Paired == PairingWaiting.IsPairing &&
                b.Port.EndsWith(PairingWaiting.BltPort.ToString())))
            {
                PairingWaiting = new PairingWaiting();
            }
        }

        /// <summary>
        /// Maps the replies by Comment into a three-slot array: 0 is port, 1 is mode, 2 is state. A
        /// null result, any failed reply or an exception gives null. A label that never arrives
        /// leaves its slot null.
        /// </summary>
        public async Task<string[]> GetModemPortModeStateAsync(char driver)
        {
            var portStatePack = GreisParamUtilities.GetModemPortModeStatePacket(driver);
            try
            {
                var res = await _rcModel.SendParamPackAsync(portStatePack.ToArray());
                var pms = new string[3];
                if (res == null || !res.All(r => r.Ok))
                {
                    return null;
                }
                foreach (var r in res.Where(r => r.Ok))
                {
                    switch (r.Comment)
                    {
                        case "modem_port":
                            pms[0] = r.Reply.Trim();
                            break;
                        case "modem_mode":
                            pms[1] = r.Reply.Trim();
                            break;
                        case "modem_state":
                            pms[2] = r.Reply.Trim();
                            break;
                    }
                }
                return pms;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return null;
            }
        }

        /// <summary>
        /// Strips outer spaces, double quotes and colons from each reply before comparing. For
        /// example, the reply "\"00:1A:2B\"" matches the address "001A2B", so the caller's address
        /// must already be in colon-free form.
        /// </summary>
        public async Task<bool> CheckBltAsync(string address)
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync(GreisParamUtilities.BltPacket);
                return res.Any(r => r.Ok && r.Reply.Trim().Trim('"').Replace(":", string.Empty) == address);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return false;
            }
        }

        public async Task<bool> CheckBltOffAsync(char bltPort)
        {
            try
            {
                // The port letter also serves as the reply's comment text.
                var res = await _rcModel.SendParamPackAsync(
                    new[] { GreisParamUtilities.GetBltCurAddrClientPack(bltPort, bltPort.ToString()) });
                // A current address of "unknown" (after quotes are removed) counts as off. Errors
                // return false.
                return res.Any(r => r.Ok && r.Reply.Trim().Trim('"') == "unknown");
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the trimmed replies that succeeded, in reply order. The array can therefore be
        /// shorter than the pack, or empty on error, so positions are not fixed when some replies
        /// fail.
        /// </summary>
        public async Task<string[]> GetBltAddrAndPinAsync()
        {
            var res = new List<string>();
            try
            {
                var r = await _rcModel.SendParamPackAsync(GreisParamUtilities.BltAddrAndPin);
                res.AddRange(r.Where(element => element.Ok).Select(element => element.Reply.Trim()));
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return res.ToArray();
        }

        public async Task<string> GetChanAddrAsync(char bltPort)
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync(new[] { GreisParamUtilities.BltChanAddress(bltPort) });
                // Null when no reply succeeds or the send throws.
                return res.FirstOrDefault(r => r.Ok)?.Reply.Trim();
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the off command, then polls mode and state every 2 seconds, up to 22 times (about
        /// 44 seconds). Success needs both replies Ok, mode equal to state, and text containing
        /// "off". Short or failed poll replies just wait for the next round.
        /// </summary>
        public async Task<bool> ModemModeOffAsync(char driver)
        {
            try
            {
                var pcmd = GreisParamUtilities.SetModemModeOffPacket(driver.ToString());
                var res = await _rcModel.SendParamPackAsync(pcmd);
                if (!res.All(r => r.Ok))
                {
                    return false;
                }

                for (int i = 0; i < 22; i++)
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));                    

                    pcmd = GreisParamUtilities.GetModemModeAndStatePacket(driver.ToString());
                    res = await _rcModel.SendParamPackAsync(pcmd);

                    if (res.Length < 2)
                    {
                        continue;
                    }

                    if (!res.All(r => r.Ok))
                    {
                        continue;
                    }

                    // This relies on the reply order: mode first, then state.
                    var mode = res[0].Reply.Trim();
                    var state = res[1].Reply.Trim();

                    if (mode != state || !mode.Contains("off"))
                    {
                        continue;
                    }

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the saved mode for _driverToRestore and, if one was stored, the saved output
        /// setting, all in one pack. Nothing is sent when both are empty, and failures are only
        /// logged.
        /// </summary>
        public async Task ModemModeRestoreAsync()
        {
            var pack = new List<GreisCommand>();
            if (!string.IsNullOrEmpty(_modemModeToRestore))
            {
                pack.Add(GreisParamUtilities.SetModemModePacket(_driverToRestore.ToString(), _modemModeToRestore));
            }
            if (!string.IsNullOrEmpty(Out))
            {
                pack.Add(GreisParamUtilities.SetModemOutputPacket(Out));
            }
            if (pack.Count > 0)
            {
                try
                {
                    await _rcModel.SendParamPackAsync(pack.ToArray());
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            }
        }

        /// <summary>
        /// Clears Out and records the driver before sending, so a later restore targets this driver
        /// even if the send fails. Mode and output come from the replies labelled modem_mode and
        /// modem_out. The method returns true whenever nothing throws; if no reply succeeds, the
        /// earlier mode to restore is kept.
        /// </summary>
        public async Task<bool> ModemModeStoreAsync(char driver, string port)
        {
            Out = string.Empty;
            _driverToRestore = driver;
            try
            {
                var res = await _rcModel.SendParamPackAsync(GreisParamUtilities.ModemModeStorePacket(port, driver.ToString()));
                foreach (var r in res.Where(r => r.Ok))
                {
                    switch (r.Comment)
                    {
                        case "modem_mode":
                            _modemModeToRestore = r.Reply.Trim();
                            break;
                        case "modem_out":
                            Out = GreisParamUtilities.ParseOutToEm(r.Reply, port);
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return false;
            }
        }

        public async Task<bool> OwnAddressSendAsync(char blt, string ownAddr)
        {
            var pcmd = GreisParamUtilities.SetChanAddressPack(blt, ownAddr);
            var result = false;
            try
            {
                var res = await _rcModel.SendParamPackAsync(new[] { pcmd }); 
                result = res != null && res.All(r => r.Ok);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return result;
        }

        /// <summary>
        /// True only for a non-empty, all-Ok reply whose first value is not "off". Null, empty or
        /// thrown results count as off.
        /// </summary>
        public async Task<bool> CheckBltModeAsync()
        {
            var pcmd = GreisParamUtilities.GetBltClientPack();
            var result = false;
            try
            {
                var res = await _rcModel.SendParamPackAsync(new[] { pcmd });
                result = res != null && res.Length > 0 && res.All(r => r.Ok) && res[0].Reply.Trim() != "off";
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return result;
        }

        public async Task<bool> SetSerEAsync(char driver)
        {
            var result = false;
            try
            {
                var res = await _rcModel.SendParamPackAsync(new[] { GreisParamUtilities.SetSerE(driver) });
                // Requires exactly one reply, and that reply must be Ok.
                result = res != null && res.Length == 1 && res.All(r => r.Ok);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            return result;
        }

        /// <summary>
        /// Runs its checks in order and returns the first failure's message. Quattro and Twain must
        /// pair on driver 'd', the receiver mode must be on, and the pair driver's modem mode must
        /// contain "off". Sigma-pair models then try SetSerEAsync on the pair driver, while the
        /// others check the port. An empty result means ready.
        /// </summary>
        public async Task<string> CheckDevicesForPairingAsync()
        {
            if (_rcModel.SpecificModel.Model == RcModel.Quattro || _rcModel.SpecificModel.Model == RcModel.Twain)
            {
                if (PairDriver != 'd')
                {
                    return Resources.PairToDString;
                }
            }

            var isBltMode = await CheckBltModeAsync();
            if (!isBltMode)
            {
                return Resources.ReceiverBltOffString;
            }

            await RefreshPairPortAndStateAsync();

            // A null mode, as left by a failed refresh, is treated like a mode that is not off.
            if (!(PairDriverState.ModemMode?.Contains("off") ?? false))
            {
                return string.Format(CultureInfo.CurrentUICulture, Resources.ModemModeError, PairDriver);
            }
            if (!_rcModel.SpecificModel.IsSigmaPair)
            {
                return CheckPairModemPort();
            }
            return await TrySetPairModemDriverAsync();
        }

        /// <summary>
        /// The port must contain "blt/". Quattro and Twain need "blt/b" specifically.
        /// </summary>
        private string CheckPairModemPort()
        {
            if (!PairDriverState.ModemPort.Contains("blt/"))
            {
                return string.Format(CultureInfo.CurrentUICulture, Resources.ReceiverModemPortError, PairDriver);
            }
            if ((_rcModel.SpecificModel.Model == RcModel.Quattro || _rcModel.SpecificModel.Model == RcModel.Twain)
                && !PairDriverState.ModemPort.Contains("blt/b"))
            {
                return Resources.UseBltBString;
            }
            return string.Empty;
        }

        private async Task<string> TrySetPairModemDriverAsync()
        {
            if (!await SetSerEAsync(PairDriver))
            {
                return string.Format(CultureInfo.CurrentUICulture, Resources.SigmaModemDriverError, PairDriver);
            }
            return string.Empty;
        }

        /// <summary>
        /// Sigma-pair models skip all checks. Otherwise the first available modem whose port
        /// contains the given text decides: a mode without "off" gives the mode error, anything
        /// else gives empty. If no modem matches, a fixed not-found message is returned.
        /// </summary>
        public async Task<string> CheckDevicesForUnpairingAsync(string blt)
        {
            if (_rcModel.SpecificModel.IsSigmaPair)
            {
                return string.Empty;
            }
            var isBltMode = await CheckBltModeAsync();
            if (!isBltMode)
            {
                return Resources.ReceiverBltOffString;
            }
            foreach (var driver in _rcModel.AvailModems)
            {
                var pms = await GetModemPortModeStateAsync(driver);
                if (pms == null || !(pms[0]?.Contains(blt) ?? false))
                {
                    continue;
                }

                return pms[1] != null && !pms[1].Contains("off")
                    ? string.Format(CultureInfo.CurrentUICulture, Resources.ModemModeError, PairDriver)
                    : string.Empty;
            }
            return "Modem Driver not found";
        }

        /// <summary>
        /// On success the reply is stored in SpecParams.Id, so SpecParams must already exist.
        /// Returns empty on success, the raw reply on failure, the exception message on a throw,
        /// and a fixed message when no reply came back.
        /// </summary>
        public async Task<string> GetModemAutoIdAsync(char driver)
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync(
                    new[] { GreisParamUtilities.GetModemIdClientPack(driver, "auto_id") });
                if (res != null && res.Length != 0)
                {
                    if (res[0].Ok)
                    {
                        SpecParams.Id = res[0].Reply.Trim();
                        return string.Empty;
                    }
                    return res[0].Raw.Trim();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "Auto Id Error";
        }

        public async Task<string> GetModemInternalIdAsync()
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync(
                    new[] { GreisParamUtilities.GetModemInternalIdClientPack(InternalDriver, "int_id") });               
                // Returns the first reply's text whether or not it succeeded, or empty when there
                // is none.
                return (res != null && res.Length != 0) ? res[0].Reply.Trim() : string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private async Task<bool> GetPreferUhfAsync(char driver)
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync( new[] { GreisParamUtilities.GetModemPreferUhf(driver, "prefer") });
                // Only an Ok reply of exactly "on" counts. Anything else, including errors, gives
                // false.
                return res != null && res.Length != 0 && res[0].Ok && res[0].Reply.Trim() == "on";                
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return false;
            }
        }

        /// <summary>
        /// Passes whether SpecParams.Type is Uhf to the pack builder. With fewer than three
        /// replies, nothing is updated and empty (success) is returned. Replies are handled in
        /// order, and the first failed or non-integer one returns its raw text, so fields set from
        /// earlier replies stay set. Replies with other labels are parsed but ignored.
        /// </summary>
        private async Task<string> GetModemSpecParamsAsync()
        {
            try
            {
                var res = await _rcModel.SendParamPackAsync(
                    GreisParamUtilities.GetModemUhfFhSpectClientPack(SpecDriver, SpecParams.Type == RadioType.Uhf).ToArray());
                if (res != null && res.Length >= 3)
                {
                    foreach (var r in res)
                    {
                        if (!r.Ok)
                        {
                            return r.Raw.Trim();
                        }
                        if (!int.TryParse(r.Reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out var val))
                        {
                            return r.Raw.Trim();
                        }

                        switch (r.Comment)
                        {
                            case "start":
                                SpecParams.MinFreq = val;
                                break;
                            case "stop":
                                SpecParams.MaxFreq = val;
                                break;
                            case "step":
                                SpecParams.FreqStep = val;
                                break;
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns "Error" when the spec driver's port cannot be read. For ports containing "blt",
        /// the last character is taken as the port letter ("blt/b" gives 'b') and the check fails
        /// if that link reads unknown. Unless the port reads "off", the modem mode is then switched
        /// off and awaited; empty means ready.
        /// </summary>
        public async Task<string> PrepareSpectrum()
        {
            if (!await RefreshSpecPortAndStateAsync())
            {
                return "Error";
            }
            if (SpecDriverState.ModemPort.Contains("blt")
                && await CheckBltOffAsync(SpecDriverState.ModemPort.ToCharArray().LastOrDefault()))
            {
                return "Modem not paired via bluetooth";
            }
            if (SpecDriverState.ModemPort != "off"
                && !await ModemModeOffAsync(SpecDriver))
            {
                return "Modem mode off error";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns empty on success. Otherwise it returns the first reply's raw text, a fixed
        /// message when no reply came back, or the exception message.
        /// </summary>
        public async Task<string> SetModeScan()
        {
            try
            {
                var pcmd = new[] { GreisParamUtilities.SetModemModePacket(SpecDriver.ToString(), "scan") };
                var res = await _rcModel.SendParamPackAsync(pcmd);
                if (res.Length == 0)
                {
                    return "Error set mode scan";
                }

                var r0 = res[0];
                if (!r0.Ok)
                {
                    return r0.Raw.Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces SpecParams on each call, keeping only the driver, so values from an earlier run
        /// do not carry over. The auto id must succeed first. The prefer flag is read only for id
        /// "111", then the start, stop and step values are filled in.
        /// </summary>
        public async Task<string> GetSpectrumParams()
        {
            SpecParams = new ModemSpectrumParams { Driver = SpecDriver };
            var resId = await GetModemAutoIdAsync(SpecDriver);
            if (!string.IsNullOrEmpty(resId))
            {
                return resId;
            }
            if (SpecParams.Id == "111")
            {
                SpecParams.PreferUhf = await GetPreferUhfAsync(SpecDriver);
            }
            return await GetModemSpecParamsAsync();
        }
    }

    /// <summary>
    /// Snapshot of one driver's port, mode and state strings. The default value, with all strings
    /// null, is invalid.
    /// </summary>
    public struct ModemDriverState
    {
        public char Driver { get; set; }
        public RcModel Model { get; set; }
        public string ModemPortRaw { get; set; }
        public string ModemMode { get; set; }
        public string ModemState { get; set; }

        public string ModemPort
        {
            get
            {
                // Drops leading slashes, so "/dev/ser/c" becomes "dev/ser/c". An invalid state
                // gives empty.
                return IsValid ? ModemPortRaw.TrimStart('/') : string.Empty;
            }
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(ModemPortRaw); }
        }

        public string ModemDaisyChainPort
        {
            get
            {
                // Quattro and Twain on driver 'c' report the fixed port "dev/ser/d". Every other
                // case returns ModemPort.
                return (Model == RcModel.Quattro || Model == RcModel.Twain)
                    && Driver == 'c' ? "dev/ser/d" : ModemPort;
            }
        }
    }

    /// <summary>
    /// A default instance has IsWaiting false, which CheckPairingWaiting treats as no wait in
    /// progress.
    /// </summary>
    public struct PairingWaiting
    {
        public bool IsWaiting { get; set; }
        public bool IsPairing { get; set; }
        public bool IsRebooting { get; set; }
        public string ModemModel { get; set; }
        public char BltPort { get; set; }
        public DateTime LastTime { get; set; }
    }
}
