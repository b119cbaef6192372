/*
 * ModemSession runs a command-and-answer dialogue with a radio modem over a transport. Incoming
 * text goes from the chunk protocol into BroadcastBlock, then to this consumer's TargetBlock, and
 * then to ConsumeChunk. ConsumeChunk adds it to the pending ModemAnswer and completes the wait
 * that WaitAnswer armed. SendCommand arms that wait before sending, and each new wait cancels the
 * previous one, so only the newest command can receive an answer. DetectDevice chooses an
 * IModemCommander, which turns ModemCommands into command text for all later queries and settings,
 * and most of those bracket their work with CmdModeOn and CmdModeOff. ModemStateProcessor lets a
 * state machine send the command for each state through the session and turn the reply into its
 * next symbol.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using NetInterfaces;
using Utilities;

#endregion

namespace Communication.Radio
{
    /// <summary>
    /// Consumes the chunks it also broadcasts, and reports every command string it sends to
    /// observers that subscribe to _commandMonitor.
    /// </summary>
    public class ModemSession : ChunkConsumer<string>, IChunkBroadcaster<string>, IModemSession, IDeviceSession, IDisposable, IObservable<string>
    {
        #region Fields

        /// <summary>
        /// Splits incoming characters into chunks; its Datamode flag is set by
        /// CmdModeOff(ModemCommand) and cleared by CmdModeOn(ModemCommand).
        /// </summary>
        private readonly CharChunkHandler _chunkHandler;
        /// <summary>
        /// Guards WaitingAnswer and _taskCompletion, which ConsumeChunk reaches from the dataflow
        /// side while WaitAnswer replaces and copies them from the caller's side.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Receives each command text right after it is sent; SendCommand passes it untrimmed,
        /// CmdModeOff passes it trimmed.
        /// </summary>
        private Observable<string> _commandMonitor = new Observable<string>();
        /// <summary>
        /// True when a JLink 3G/LTE was found in terminal mode. While set, LoginToLte skips
        /// authentication and the JLink operations first run JLinkPrepareToCommands. CheckAwId or
        /// WaitJLinkRebootProcess sets it, and ClearTerminal clears it.
        /// </summary>
        private bool _lteTerminal;
        /// <summary>
        /// The single pending wait. It is null until the first WaitAnswer, and each WaitAnswer
        /// cancels it and replaces it.
        /// </summary>
        private TaskCompletionSource<ModemAnswer> _taskCompletion;
        private CommunicationSession<string> _session;

        /// <summary>
        /// Accumulates the reply text for the pending wait; always replaced together with
        /// _taskCompletion under _locker.
        /// </summary>
        private ModemAnswer _waitingAnswer;
        /// <summary>
        /// The MCU commander that GetInfo saves, so RestoreCommander can return to it after
        /// GetRadioInfo briefly uses an AwModemCommander.
        /// </summary>
        private IModemCommander _mcuCommander;
        bool _disposed = false;

        private ModemAnswer WaitingAnswer
        {
            get { return _waitingAnswer; }
            set { _waitingAnswer = value; }
        }


        /// <summary>
        /// Read from the en_uhf key by GetJLinkRoute; when false, SetJLinkRoute sends JLinkSetupSet
        /// "Enable" before changing routes.
        /// </summary>
        private bool _lteUhfEnable;

        #endregion

        /// <summary>
        /// The protocol posts received chunks here. With a null cloning function, every linked
        /// target receives the same chunk instance.
        /// </summary>
        public BroadcastBlock<IChunk<string>> BroadcastBlock { get; } = new BroadcastBlock<IChunk<string>>(null);

        /// <summary>
        /// The route last read by GetAwRoute, GetJLinkRoute or GetMcuRoute; None until one of them
        /// runs or when the reply matches nothing.
        /// </summary>
        public DataInterface DataInterface { get; private set; } = DataInterface.None;

        #region Constructors

        /// <summary>
        /// The order matters: the protocol is built on the chunk handler, the session on the
        /// protocol, and the protocol feeds BroadcastBlock. TargetBlock is linked only after
        /// InitActionBlock has run.
        /// </summary>
        public ModemSession(Transport.TransportBase transport)
        {
            _chunkHandler = new CharChunkHandler();
            var protocol = new ChunkProtocol<string>(_chunkHandler);
            _session = new ModemCommunicationSession(transport, protocol);
            protocol.LinkConsumer(BroadcastBlock);
            InitActionBlock();
            LinkToBroadcast(TargetBlock);

        }

        /// <summary>
        /// Observers see the text of each command sent, not the modem's replies.
        /// </summary>
        public IDisposable Subscribe(IObserver<string> observer)
        {
            return _commandMonitor.Subscribe(observer);
        }

        /// <summary>
        /// Builds the transport from the channel description and then runs the main constructor.
        /// </summary>
        public ModemSession(Transport.IChannelInfo info)
            : this(Transport.TransportFactory.CreateTransport(info))
        {
        }

        #endregion



        #region Public Methods and Operators
        private readonly DataflowLinkOptions _linkOptions = new DataflowLinkOptions { PropagateCompletion = true };
      
        /// <summary>
        /// Disposing the returned link detaches the consumer from further chunks.
        /// </summary>
        public IDisposable LinkToBroadcast(ITargetBlock<IChunk<string>> consumer)
        {
            return BroadcastBlock.LinkTo(consumer);
        }

        /// <summary>
        /// Entry point for every received chunk batch. If no wait is pending, or the wait already
        /// ended by answer, timeout or cancel, the batch is dropped. Otherwise each piece is
        /// appended to WaitingAnswer, and the wait completes only once ModemAnswer.Valid holds. For
        /// example, a reply split into two batches completes on the second batch.
        /// </summary>
        public override void ConsumeChunk(string[] data)
        {
            lock (_locker)
            {
                // Output that arrives between commands, or after a timeout, is discarded rather
                // than kept for the next command.
                if (_taskCompletion == null || _taskCompletion.Task.IsCompleted)
                {
                    return;
                }


                foreach (string dataAnswer in data)
                {
                    WaitingAnswer.Answer += dataAnswer;
                }

                // A partial reply leaves the wait pending, so later batches keep appending to the
                // same answer.
                if (!WaitingAnswer.Valid)
                {
                    return;
                }


                try
                {
                    // TrySetResult returns false instead of throwing if a timeout or a newer
                    // WaitAnswer already ended this wait; the catches only log.
                    _taskCompletion.TrySetResult(WaitingAnswer);
                }
                catch (ObjectDisposedException ex)
                {
                    Logger.TraceError(ex);
                }
                catch (InvalidOperationException ex)
                {
                    Logger.TraceError(ex);
                }
            }
        }


        #endregion

        #region Public Properties

        public bool UseSlowFw { get; set; }

        public string CurPort { get; private set; }

         

        /// <summary>
        /// Set when a JLink on USB or Bluetooth is rebooted, because WaitJLinkRebootProcess does
        /// not wait for the reboot on those links. CloseSessionAsync clears it.
        /// </summary>
        public bool IsWaitingReconnect { get; internal set; }
        public string Rs { get; private set; }

        public string Route { get; private set; }

        public string AwRoute { get; private set; }

        public string JRadioModemType { get; private set; }

        public IModemCommander Commander { get; set; }

        /// <summary>
        /// None whenever no commander is chosen, which happens before detection and after
        /// CloseSessionAsync.
        /// </summary>
        public ModemType Model
        {
            get { return Commander == null ? ModemType.None : Commander.Model; }
        }

        /// <summary>
        /// False only for the two JLink models; true otherwise, including when Model is None.
        /// </summary>
        public bool FwUpdateAvailable
        {
            get
            {
                return Model != ModemType.JLink3G && Model != ModemType.JLinkLte;
            }
        }

        /// <summary>
        /// Requires an MCU with McuInfo, and then one of two cases. One is a serial session on
        /// RS232, current port SER (case ignored) at 115200 baud. The other is ProductID "133",
        /// whatever the link. For example, RS232/SER at 9600 baud gives false unless the product ID
        /// is "133".
        /// </summary>
        public bool McuUpdateAvailable
        {
            get
            {
                return IsMcu && McuInfo != null && ((_session.IsSerial && Rs != null
                                                     && Rs.Equals("RS232", StringComparison.InvariantCultureIgnoreCase)
                                                     && CurPort != null
                                                     && CurPort.Equals("SER", StringComparison.InvariantCultureIgnoreCase)
                                                     && PortBaudRate == 115200) || McuInfo.ProductID == "133");
            }
        }
        /// <summary>
        /// Becomes true once GetInfo or GetRadioInfo stores a non-default MCU UUID.
        /// </summary>
        public bool McuAwUpdateAvailable
        {
            get
            {
                return McuUuid != default(UUID);
            }
        }

        public ModemStaticInfo Info { get; private set; }

        public bool IsMcu { get; private set; }

        public bool IsSwitchedRadio { get; private set; }

        /// <summary>
        /// Filled by GetInfo when the device is an MCU and the commander reports a model.
        /// </summary>
        public ModemStaticInfo McuInfo { get; set; }
        
        public string OwnAddress { get; private set; }

        public UUID McuUuid { get; set; }

        public bool IsBlt
        {
            get { return _session.Transport.IsBlt; }
        }

        public bool IsUsb
        {
            get { return _session.Transport.IsUsb; }
        }

        /// <summary>
        /// Matches the models for which SetJLinkDefault is meaningful.
        /// </summary>
        public bool IsResetToDefault
        {
            get { return Model == ModemType.JLink3G || Model == ModemType.JLinkLte; }
        }

        public bool IsClosed
        {
            get { return !_session.IsOpened; }
        }
        #endregion

        /// <summary>
        /// The JLink 3G login is probed first, with 2 s; a reply that is Ok or Valid means a JLink,
        /// and LoginToLte decides the rest. Otherwise command mode off and data mode are sent, with
        /// their answers ignored. Then the MCU probe runs, and the AW probe only if the MCU probe
        /// fails. The result is true only when one of them set a commander.
        /// </summary>
        public async Task<bool> DetectDevice()
        {
            var reply = await SendCommand(ModemCommander.JLink3GLogin, JLink3GCommander.ValidRootAnswer, JLink3GCommander.JLink3GAnswer, 2000);
            if (reply.Ok || reply.Valid)
            {
                return await LoginToLte(reply);
            }
            // These two answers are not checked; only the probes that follow decide the result.
            await SendCommand(ModemCommander.JLinkCommandModeOff, ModemCommander.ValidAnswer,
                                        Constants.ModemAnswer, 500);
            await SendCommand(ModemCommander.Datamode, ModemCommander.ValidAnswer,
                                         Constants.ModemAnswer, 500);

            bool jliinkDetectres = await TryDetectJLink();
            if (!jliinkDetectres)
            {
                // CheckAwId may return false here after setting _lteTerminal for a JLink. A later
                // detection whose login reply matches then takes the terminal branch of
                // LoginToLte.
                jliinkDetectres = await TryDetectAw();

            }
            return jliinkDetectres;
        }



        /// <summary>
        /// In terminal mode there is no authentication: the prompt decides the model, with
        /// "root@jlink:~#" at the end meaning LTE and anything else 3G, and terminal commands are
        /// added. Otherwise the auth processor runs. The commander is chosen from authProc.Lte even
        /// when login fails, and the login outcome is returned.
        /// </summary>
        private async Task<bool> LoginToLte(ModemAnswer reply)
        {
            if (_lteTerminal)
            {
                Commander = reply.Answer.EndsWith("root@jlink:~#")
                    ? (IModemCommander)new JLinkLteCommander()
                    : new JLink3GCommander();
                Commander.AddTerminalCommands();
                return true;
            }

            var authProc = new JLink3GAuthProcessor(this);
            var result = await TryLoginJlink3G(authProc, reply);

            Commander = authProc.Lte ? (IModemCommander)new JLinkLteCommander() : new JLink3GCommander();

            // Over USB or Bluetooth the commander's reboot answer is replaced.
            if (IsUsb || IsBlt)
                Commander.ReplaceRebootUsbAnswer();

            // write modem type, lte/3g
            return result;
        }


        /// <summary>
        /// Never throws. On failure, Error receives the login state name or the exception message,
        /// and the result is false.
        /// </summary>
        public async Task<bool> TryLoginJlink3G(JLink3GAuthProcessor authProc, ModemAnswer firstAnswer)
        {
            try
            {
                authProc.InitProcessor(firstAnswer);
                var login = await authProc.Process();
                if (login == LoginState.Logged)
                {
                    return true;
                }
                Error = login.ToString();
                return false;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }

        }


        /// <summary>
        /// Detecting is notified of the stage first. The command-mode reply must be Ok; a merely
        /// Valid reply is not enough.
        /// </summary>
        private async Task<bool> TryDetectJLink()
        {
            Detecting("MCU");
            var answer = await SendCommand(ModemCommander.JLinkCommandMode, ModemCommander.ValidAnswer,
                                        ModemCommander.JLinkCommandModeAnswer, 500);
            if (answer == null || !answer.Ok)
            {
                return false;
            }
            Commander = new McuModemCommander();
            return true;
        }

        /// <summary>
        /// After the AW command mode is entered, CheckAwId must also accept the device ID before
        /// the AW commander is set.
        /// </summary>
        private async Task<bool> TryDetectAw()
        {
            Detecting("Radio");
            var answer = await SendCommand(ModemCommander.AwCommandMode, ModemCommander.ValidAnswer,
                                        ModemCommander.AwCommandModeAnswer, 1000);
            if (answer == null || !answer.Ok)
            {
                return false;
            }
            var result = await CheckAwId();
            if (!result)
            {
                return false;
            }
            
            Commander = new AwModemCommander();
            return result;
        }

        /// <summary>
        /// Returns true only for an ID that parses and is not a JLink 3G ID. Only CR and LF are
        /// trimmed, and NumberStyles.Any also accepts spaces and signs. A JLink ID always returns
        /// false: the first time it sets _lteTerminal, and when the flag is already set it writes
        /// an Error naming the model.
        /// </summary>
        public  async Task<bool> CheckAwId()
        {
            var answer = await SendCommand(ModemCommander.AwInfoIdCommand, ModemCommander.InfoValidIdAnswer,
                                        ModemCommander.AwInfoIdAnswer, 5000);
            if (answer == null || !answer.Ok)
            {
                return false;
            }
            int modemId;
            if (!int.TryParse(answer.Answer.Trim(new[] { '\n', '\r' }), NumberStyles.Any, CultureInfo.InvariantCulture, out modemId))
            {
                return false;
            }
            if (!ModemCommander.IsJLink3G(modemId))
            {
                return true;
            }

            var model = ModemCommander.JLink3GModel(modemId);
            if (_lteTerminal)
            {
                Error = "Modem " + model + " is in terminal mode. Please switch to Console mode first.";
            }
            else
            {
                _lteTerminal = true;
            }

            
            
            return false;
        }

        /// <summary>
        /// Any exception, including the ArgumentNullException from SendCommand for a missing
        /// command field, is logged and turns into a null answer, so every caller must check for
        /// null.
        /// </summary>
        public async Task<ModemAnswer> GetAnswer(ModemCommand modemCommand)
        {
            ModemAnswer answer = null;
            try
            {
                answer = await SendCommand(modemCommand.Command, modemCommand.ValidAnswer, modemCommand.AnswerOk, modemCommand.Timeout);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return answer;
        }

        /// <summary>
        /// An empty command string is allowed: nothing is sent, and the method just waits for
        /// unsolicited output such as boot messages. Only null fields throw.
        /// </summary>
        private async Task<ModemAnswer> SendCommand(string command, Regex validAnswer, string okAnswer, int timeout)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (validAnswer == null)
            {
                throw new ArgumentNullException("validAnswer");
            }

            if (okAnswer == null)
            {
                throw new ArgumentNullException("okAnswer");
            }

            // The wait is set up before the command goes out, so a reply that comes back at once is
            // not lost to the previous wait.
            var answer = WaitAnswer(validAnswer, okAnswer, timeout);
            if (!string.IsNullOrEmpty(command))
            {
                _session.Send(command);

               _commandMonitor.Notify(command);
            }
            return await answer;
        }

        private async Task SendOffCommand(string command, int timeout)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (!string.IsNullOrEmpty(command))
            {
                _session.Send(command);
                _commandMonitor.Notify(command.Trim());
               
            }
            await Task.Delay(timeout);
        }

        /// <summary>
        /// Requires Commander to be set; the failure handling of GetAnswer applies.
        /// </summary>
        public async Task<ModemAnswer> SendCommand(ModemCommands command)
        {
            return await GetAnswer(Commander.GetCommand(command));
        }

        /// <summary>
        /// True only when an answer arrived and reports Ok. After a timeout, WaitAnswer returns the
        /// partial answer, so the result depends on that answer's Ok.
        /// </summary>
        public async Task<bool> SetParam(ModemCommands command)
        {
            var c = Commander.GetCommand(command);
            var modemAnswer = await GetAnswer(c);
            
            return modemAnswer != null && modemAnswer.Ok;
        }
        public async Task<bool> SetParam(ModemCommands command, List<string> args)
        {
            // The arguments are handed to the commander as an array, in list order.
            var c = Commander.GetCommand(command, args.ToArray());
            var modemAnswer = await GetAnswer(c);
            return modemAnswer != null && modemAnswer.Ok;
        }
        /// <summary>
        /// Any failure gives an empty string, so callers cannot tell an empty value from a failed
        /// query.
        /// </summary>
        public async Task<string> GetParam(ModemCommands command)
        {
            var c = Commander.GetCommand(command);
            var answer = await GetAnswer(c);
            if (answer != null && answer.Ok)
                return answer.TrimmedAnswer;
            return string.Empty;
        }

        public string LastAnswer { get; set; }


        public string McuExt
        {
            get
            {
                // Empty when no commander is chosen; otherwise the commander's MCU extension.
                return Commander == null ? string.Empty : Commander.GetMcuExt();
            }

        }

        /// <summary>
        /// Empty when Info is missing or its ProductID is not an integer; otherwise the extension
        /// looked up by that numeric ID.
        /// </summary>
        public string AwMcuExt
        {
            get
            {
                if (Info == null)
                {
                    return string.Empty;
                }

                int id;
                return !int.TryParse(Info.ProductID, out id) ? string.Empty : ModemCommander.GetMcuExt(id);
            }
        }

        /// <summary>
        /// Installs a fresh answer and completion source under the lock and arms a timeout that
        /// cancels the wait. When the answer completes, that same object is returned. After cancel,
        /// timeout or any other exception, the method returns a copy of whatever had accumulated,
        /// so it returns a value rather than throwing.
        /// </summary>
        public async Task<ModemAnswer> WaitAnswer(Regex validAnswer, string okAnswer, int timeout)
        {
            ModemAnswer result;
            lock (_locker)
            {
                WaitingAnswer = new ModemAnswer(validAnswer, okAnswer);
                if (_taskCompletion != null)
                {
                    // Cancelling the old wait wakes its caller at once with its partial answer
                    // instead of letting it wait out its own timeout.
                    _taskCompletion.TrySetCanceled();
                }
                _taskCompletion = new TaskCompletionSource<ModemAnswer>();
            }
            result = null;
            try
            {
                // The timeout is in milliseconds; for example, 500 cancels the wait half a second
                // after it is armed unless an answer completes it first.
                using (new CancellationTokenSource(timeout).Token.Register(() =>
                                                                               {
                                                                                   _taskCompletion.TrySetCanceled();
                                                                               }))
                {

                    return await _taskCompletion.Task;
                }
            }
            catch (TaskCanceledException ex)
            {
                Logger.TraceError(ex);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                // Marks the wait as faulted so that ConsumeChunk no longer appends to it.
                _taskCompletion.TrySetException(ex);
            }
            lock (_locker)
            {
                // The copy is taken under the lock so ConsumeChunk cannot append while it is being
                // made.
                result = WaitingAnswer.Copy();
            }
            return result;
        }

        /// <summary>
        /// CmdModeOff and Exit must run before Commander is cleared, because both return early
        /// without a commander. After this, Model reports None and Info is gone.
        /// </summary>
        public async Task CloseSessionAsync()
        {
            IsWaitingReconnect = false;
            await CmdModeOff();
            await Exit();
            _session.Close();
            Commander = null;
            Info = null;

        }

        /// <summary>
        /// Does nothing when there is no commander or it has no exit command; the exit reply is
        /// awaited with the command's own timeout.
        /// </summary>
        public async Task Exit()
        {
            if (Commander == null)
            {
                return;
            }
            var exitCommand = Commander.GetCommand(ModemCommands.Exit);
            if (exitCommand == null)
            {
                return;
            }
            await SendCommand(exitCommand.Command, exitCommand.ValidAnswer, exitCommand.AnswerOk, exitCommand.Timeout);
        }
         

        /// <summary>
        /// Without a commander there is nothing to send, and data mode is left unchanged.
        /// </summary>
        public async Task CmdModeOff()
        {
            if (Commander == null)
            {
                return;
            }
            await CmdModeOff(Commander.GetCommand(ModemCommands.CmdOff));
        }

        /// <summary>
        /// False without a commander; otherwise the result of entering command mode.
        /// </summary>
        public async Task<bool> CmdModeOn()
        {
            if (Commander == null)
            {
                return false;
            }
            return await CmdModeOn(Commander.GetCommand(ModemCommands.CmdOn));
        }

        /// <summary>
        /// Switches the chunk handler to data mode before sending. No answer is awaited: the
        /// command is sent once, or twice for an MCU, with a fixed 2 s pause after each send. An
        /// MCU therefore always takes 4 s.
        /// </summary>
        public async Task CmdModeOff(ModemCommand command)
        {
            if (command == null)
            {
                return;
            }
            _chunkHandler.Datamode = true;
            var count = IsMcu ? 2 : 1;
            for (var i = 0; i < count; i++)
            {
                _session.Send(command.Command);
               _commandMonitor.Notify(command.Command.Trim());
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Leaves data mode even when there is no command, and in that case reports success. The
        /// wait is five times the command's timeout; for example, 1000 ms becomes 5000 ms.
        /// Exceptions from SendCommand are not caught here.
        /// </summary>
        public async Task<bool> CmdModeOn(ModemCommand command)
        {
            _chunkHandler.Datamode = false;
            var result = command == null;
            if (!result)
            {
                var res = await SendCommand(command.Command, command.ValidAnswer,
                                          command.AnswerOk, command.Timeout*5);
                result = res.Ok;
                
            }
            
            return result;
        }

        /// <summary>
        /// Requires Commander; returns the raw command text without sending it.
        /// </summary>
        public string GetCommand(ModemCommands command)
        {
            return Commander.GetCommand(command).Command;
        }

        public ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing)
        {
            // The commander decides the pairing sequence; the session only forwards the call.
            return Commander.PairingNextCommand(lastCommand, pairing);
        }

        /// <summary>
        /// Queries Info and parses it once the ModemAnswer marker text is removed, while
        /// ParseMcuInfo receives the raw reply. IsMcu changes only when ProductID parses as a
        /// number. For an MCU, a commander without a model means the device's own info is stored
        /// with its MCU version and UUID. Otherwise the info is stored as MCU info, the MCU
        /// parameters are read, and the commander is saved.
        /// </summary>
        public async Task<bool> GetInfo()
        {
            if (Commander == null)
            {
                return false;
            }
            var answer = await GetParam(ModemCommands.Info);
            if (string.IsNullOrEmpty(answer))
            {
                return false;
            }
            var temp = Commander.ParseInfo(answer.Replace(Constants.ModemAnswer, string.Empty).Trim());
            uint id;
            if (uint.TryParse(temp.ProductID, out id))
            {
                temp.Uuid = new UUID(ModemDescription.GetModemUuid(id, false));
                IsMcu = ModemCommander.IsMcu(temp.ProductID);
            }
            if (IsMcu)
            {
                if (Commander.Model == ModemType.None)
                {
                    Info = temp;
                    McuVer = Commander.ParseMcuInfo(answer).InnerMcuVer;
                    McuUuid = new UUID(ModemDescription.GetModemUuid(id, true));
                    await GetAwRoute();
                }
                else
                {
                    McuInfo = temp;

                    await GetMcuParams();
                    _mcuCommander = Commander;
                    McuInfo.Uuid = new UUID(ModemDescription.GetModemUuid(id, true));
                }
            }
            else
            {
                Info = temp;

                if (Model == ModemType.JLink3G || Model == ModemType.JLinkLte)
                {
                    // JLink models report their route through setup dictionaries, while other
                    // radios answer the AW port query.
                    await GetJLinkRoute();
                }
                else
                {
                    await GetAwRoute();
                }
            }
            // Bluetooth details are refreshed for every kind of device that answered the Info
            // query.
            await GetBltInfoParams();
            return true;
        }

        /// <summary>
        /// False if command mode cannot be entered; in that case nothing is read and command mode
        /// is not left.
        /// </summary>
        public async Task<bool> GetBltInfo()
        {
            if (await CmdModeOn())
            {
                await GetBltInfoParams();
                await CmdModeOff();
                return true;
            }
            return false;
        }

        /// <summary>
        /// OwnAddress and BltMode keep their old values when GetBtInfo returns null, while DestAddr
        /// is always overwritten.
        /// </summary>
        private async Task GetBltInfoParams()
        {
            var info = await GetBtInfo();
            if (info != null)
            {
                OwnAddress = info.Address;
                BltMode = info.Mode;
            }
            DestAddr = await GetDestAddress();
        }
        public string McuVer { get; set; }

        public ICommunicationSession CommunicateSession
        {
            get { return _session; }
        }

        public int PortBaudRate
        {
            get { return _session.PortBaudRate; }
        }
        public string ChannelInfo
        {
            get
            {
                return _session.ChannelInfo; 
            }
        }

        public string Error { get; set; }



        public BtMode BltMode { get; private set; }

        public string DestAddr { get; private set; }

        /// <summary>
        /// MCU only. Routes the MCU to its current port, then talks to the radio behind it with an
        /// AwModemCommander. It reads the radio's info, MCU version and UUIDs, and finally restores
        /// the commander and the route. The UUID includes JRadioModemType when that is set and the
        /// ID is in Constants.SwitchedRadio.
        /// </summary>
        public async Task GetRadioInfo()
        {
            if (!IsMcu)
            {
                return;
            }
            await SetRouteToCurPort();

            Commander = new AwModemCommander();

            await CmdModeOn();
            var answer = await GetParam(ModemCommands.Info);

            if (string.IsNullOrEmpty(answer))
            {
                await CmdModeOff();
                // The commander is restored before RestoreRoute so the route commands go out in
                // the MCU's syntax.
                RestoreCommander();
                await RestoreRoute();
                return;
            }
            Info = Commander.ParseInfo(answer);

            uint id;
            if (uint.TryParse(Info.ProductID, out id))
            {
                IsSwitchedRadio = !string.IsNullOrEmpty(JRadioModemType) && Constants.SwitchedRadio.Contains(id);
                if (IsSwitchedRadio)
                {
                    Info.Uuid = new UUID(ModemDescription.GetModemUuid(id, false, JRadioModemType));
                }
                else
                {
                    Info.Uuid = new UUID(ModemDescription.GetModemUuid(id, false));
                }

                McuUuid = new UUID(ModemDescription.GetModemUuid(id, true));
                McuVer = Commander.ParseMcuInfo(answer).InnerMcuVer;
            }
            await CmdModeOff();
            RestoreCommander();
            await RestoreRoute();
        }

        /// <summary>
        /// The JLink path does not enter command mode itself; GetJLinkRoute deals with terminal
        /// mode on its own.
        /// </summary>
        public async Task CheckRoute()
        {
            if (Model == ModemType.JLink3G || Model == ModemType.JLinkLte)
            {
                await GetJLinkRoute();
                return;
            }
            await CmdModeOn();
            if (IsMcu)
            {
                await GetMcuRoute();
            }
            else
            {
                await GetAwRoute();
            }
            await CmdModeOff();
        }

        /// <summary>
        /// Accepts either numeric codes or names: "2"/"BT" is Wireless, "0"/"UART" is Serial,
        /// "1"/"USB" is Usb. Anything else, including the empty string from a failed query, is
        /// None.
        /// </summary>
        public async Task GetAwRoute()
        {
            AwRoute = await GetParam(ModemCommands.PortDataPar);
            if (AwRoute == "2" || AwRoute == "BT")
            {
                DataInterface = DataInterface.Wireless;
            }
            else if (AwRoute == "0" || AwRoute == "UART")
            {
                DataInterface = DataInterface.Serial;
            }
            else if (AwRoute == "1" || AwRoute == "USB")
            {
                DataInterface = DataInterface.Usb;
            }
            else
            {
                DataInterface = DataInterface.None;
            }
        }

        /// <summary>
        /// Reads three dictionaries in turn. If en_uhf is missing, the exception is swallowed and
        /// _lteUhfEnable keeps its previous value. UHF must be a source in the router map, and
        /// missing keys there give None. The route is Serial or Wireless only when that destination
        /// is enabled and its port mode is Terminal.
        /// </summary>
        public async Task GetJLinkRoute()
        {
            if (_lteTerminal)
            {
                await JLinkPrepareToCommands();
            }
            var jlnk = await GetParam(ModemCommands.JLinkSetup);
            var paramsDict = Commander.ParseDict(jlnk);
            try
            {
                _lteUhfEnable = paramsDict["en_uhf"] == "Enable";
                if (!_lteUhfEnable)
                {
                    DataInterface = DataInterface.None;
                    return;
                }
            }
            catch (Exception)
            {
            }
          

            var jMap = await GetParam(ModemCommands.JLinkRouterMap);
            var jDict = Commander.ParseDict(jMap);
            
            bool routeSer;
            bool routeBt;
            try
            {
                if (jDict["uhf_src"] != "Enable")
                {
                    DataInterface = DataInterface.None;
                    return;
                }
                routeSer = jDict["uhf_ser_dst"] == "Enable";
                routeBt = jDict["uhf_bt_dst"] == "Enable";
            }
            catch (KeyNotFoundException)
            {
                DataInterface = DataInterface.None;
                return;
            }
           
            var jAdv = await GetParam(ModemCommands.JLinkAdvsetup);
            var cmdDict = Commander.ParseDict(jAdv);
            var setSerCmd = cmdDict["ser_mode"] == "Terminal";
            var setBtCmd = cmdDict["bt_ser_mode"] == "Terminal";
            // Serial is chosen when both destinations qualify.
            if (routeSer && setSerCmd)
            {
                DataInterface = DataInterface.Serial;
            }
            else if (routeBt && setBtCmd)
            {
                DataInterface = DataInterface.Wireless;
            }
            else
            {
                DataInterface = DataInterface.None;
            }
        }
        /// <summary>
        /// Fills Route, CurPort, Rs and JRadioModemType, which McuUpdateAvailable,
        /// SetRouteToCurPort, GetRadioInfo and SwitchModemType depend on.
        /// </summary>
        public async Task GetMcuParams()
        {
            await GetMcuRoute();
            CurPort = await GetParam(ModemCommands.Curport);
            Rs = await GetParam(ModemCommands.JlDevSer);
            JRadioModemType = await GetParam(ModemCommands.JlDevModemType);
        }
        /// <summary>
        /// Substring tests on the lowercased route, in order: "bt" is checked first, so a route
        /// containing both "bt" and "ser" counts as Wireless. An empty route gives None.
        /// </summary>
        public async Task GetMcuRoute()
        {
            Route = await GetParam(ModemCommands.RoutePar);
            if (Route.ToLower().Contains("bt"))
            {
                DataInterface = DataInterface.Wireless;
            }
            else if (Route.ToLower().Contains("ser"))
            {
                DataInterface = DataInterface.Serial;
            }
            else if (Route.ToLower().Contains("usb"))
            {
                DataInterface = DataInterface.Usb;
            }
            else
            {
                DataInterface = DataInterface.None;
            }
        }

        /// <summary>
        /// Skipped when the device is not an MCU, no route is known, or the route already equals
        /// Mdm plus CurPort (case and outer spaces ignored). Route itself is not updated here, so
        /// RestoreRoute can later write the original back.
        /// </summary>
        public async Task SetRouteToCurPort()
        {
            if (!IsMcu || string.IsNullOrEmpty(Route))
            {
                return;
            }
            if (Route.Trim().Equals(Constants.Mdm + CurPort.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            await CmdModeOn();
            await SetParam(ModemCommands.RouteParSet, new List<string> { (Constants.Mdm + CurPort).ToUpper(CultureInfo.InvariantCulture) });
            await CmdModeOff();
        }

        /// <summary>
        /// Reads the live route and writes the saved Route only if they differ, ignoring case.
        /// </summary>
        public async Task RestoreRoute()
        {
            if (!IsMcu || string.IsNullOrEmpty(Route))
            {
                return;
            }
            await CmdModeOn();
            var r = await GetParam(ModemCommands.RoutePar);
            if (!Route.Equals(r, StringComparison.InvariantCultureIgnoreCase))
            {
                await SetParam(ModemCommands.RouteParSet, new List<string> { Route });
            }
            await CmdModeOff();
        }

        public void RestoreCommander()
        {
            if (_mcuCommander == null)
            {
                return;
            }
            // Has no effect unless GetInfo saved an MCU commander.
            Commander = _mcuCommander;
        }

        /// <summary>
        /// Only for an MCU that reported a modem type. Over Bluetooth the Bluetooth-specific
        /// command is used, and the type is sent lowercased. Command mode is left and then entered
        /// again, so the session ends in command mode. The result is only the set command's
        /// outcome.
        /// </summary>
        public async Task<bool> SwitchModemType(string type)
        {
            if (!IsMcu || string.IsNullOrEmpty(JRadioModemType))
            {
                return false;
            }
            
            await CmdModeOn();
            var res = await SetParam(IsBlt ? ModemCommands.BltDevModemTypeSet : ModemCommands.JlDevModemTypeSet,
                                     new List<string> { type.ToLower() });
            await CmdModeOff();
            await CmdModeOn();

            return res;
        }

        /// <summary>
        /// Only Wireless and Serial change anything; for any other value the route is just read
        /// again. The returned value is what the modem reports afterwards, not what was requested.
        /// </summary>
        public async Task<DataInterface> SetRoute(DataInterface dataInterface)
        {
            if (Model == ModemType.JLink3G || Model == ModemType.JLinkLte)
            {
                return await SetAndWaitJLinkRoute(dataInterface);
            }
          
           
            await CmdModeOn();
            if (IsMcu)
            {
                switch (dataInterface)
                {
                    case DataInterface.Wireless:
                        await SetParam(ModemCommands.RouteParSet, new List<string> { Constants.JlrouteBtValue });
                        break;
                    case DataInterface.Serial:
                        await SetParam(ModemCommands.RouteParSet, new List<string> { Constants.JlrouteOffValue });
                        break;
                }
                await GetMcuRoute();
            }
            else
            {
                switch (dataInterface)
                {
                    case DataInterface.Wireless:
                        await SetParam(ModemCommands.PortDataSet, new List<string> { Constants.AwPortBT });
                        break;
                    case DataInterface.Serial:
                        await SetParam(ModemCommands.PortDataSet, new List<string> { Constants.AwPortSer });
                        break;
                }
                await GetAwRoute();
            }
            await CmdModeOff();
            return DataInterface;
        }

        /// <summary>
        /// The route is only waited for and read again when every setting step succeeded; otherwise
        /// the previous DataInterface is returned.
        /// </summary>
        public async Task<DataInterface> SetAndWaitJLinkRoute(DataInterface dataInterface)
        {
            if (_lteTerminal)
            {
                await JLinkPrepareToCommands();
            }
            if (await SetJLinkRoute(dataInterface))
            {
                await WaitJLinkRoute();
            }
            return DataInterface;
        }

        /// <summary>
        /// Terminal state is dropped because the modem reboots. On USB or Bluetooth it returns with
        /// IsWaitingReconnect set. Otherwise the route is read again once the modem is back, and
        /// command mode is left if it returned in terminal mode.
        /// </summary>
        public async Task WaitJLinkRoute()
        {
            ClearTerminal();
            var res = await WaitJLinkRebootProcess();
            if (IsWaitingReconnect)
            {
                return;
            }
                
            if (res)
            {
                await GetJLinkRoute();
            }
            if (_lteTerminal)
            {
                await CmdModeOff();
            }
        }

        public void SetWaitUsbBltReboot()
        {
            // True only for JLink models on USB or Bluetooth.
            IsWaitingReconnect = (Model == ModemType.JLinkLte || Model == ModemType.JLink3G) && (IsBlt || IsUsb);
        }

        /// <summary>
        /// Up to 30 rounds. The first waits 40 s for boot output. With no "login" text, the AW
        /// command mode is probed for 1 s: success means terminal mode, so terminal commands are
        /// added and the loop stops. Otherwise later rounds wait 5 s. A login prompt triggers
        /// login, and the loop ends once authentication succeeds. If every round finds nothing, the
        /// total is 41 + 29 × 6 = 215 s.
        /// </summary>
        public async Task<bool> WaitJLinkRebootProcess()
        {
            if (IsBlt || IsUsb)
            {
                IsWaitingReconnect = true;
                return true;
            }
            var authRes = false;
            var rebootCommand = Commander.GetCommand(ModemCommands.Boot);
            var timeout = 40000;
            for (var i = 0; i < 30; i++)
            {
                var answer = await SendCommand(rebootCommand.Command, rebootCommand.ValidAnswer, rebootCommand.AnswerOk, timeout);


                if (string.IsNullOrEmpty(answer.Answer) || !answer.Answer.Contains("login"))
                {
                    answer = await SendCommand(ModemCommander.AwCommandMode, ModemCommander.ValidAnswer, ModemCommander.AwCommandModeAnswer, 1000);
                    _lteTerminal = answer.Ok;
                    if (_lteTerminal)
                    {
                        Commander.AddTerminalCommands();
                        break;
                    }
                    if (string.IsNullOrEmpty(answer.Answer) || !answer.Answer.Contains("login"))
                    {
                        timeout = 5000;
                        continue;
                    }
                }

                if (answer.Answer.Contains("login"))
                {
                    ModemAnswer result = await SendCommand(ModemCommander.JLink3GLogin, JLink3GCommander.ValidRootAnswer, JLink3GCommander.JLink3GAnswer, 1000);
                    if (result.Ok || result.Valid)
                    {
                        var authProc = new JLink3GAuthProcessor(this);

                        authRes = await TryLoginJlink3G(authProc, result);
                    }
                    if (authRes)
                    {
                        break;
                    }

                }

            }
            // True when the modem came back in terminal mode or login succeeded.
            return _lteTerminal | authRes;
        }

        /// <summary>
        /// Enables UHF first if GetJLinkRoute found it off. The port modes are Terminal then
        /// Console for Serial, and Console then Terminal for any other value. Then Wireless maps to
        /// Bluetooth and every other value to serial. The first failed step returns false and
        /// leaves the earlier steps applied.
        /// </summary>
        private async Task<bool> SetJLinkRoute(DataInterface dataInterface)
        {
            if (!_lteUhfEnable)
            {
                if (!await SetParam(ModemCommands.JLinkSetupSet, new List<string> { "Enable", }))
                {
                    return false;
                }
            }
            var por = (dataInterface == DataInterface.Serial ? new List<string> { "Terminal", "Console" } : new List<string> { "Console", "Terminal" });
            var val = await SetParam(ModemCommands.JLinkAdvsetupSet, por);
            if (!val)
            {
                return false;
            }

            var resp = dataInterface == DataInterface.Wireless ? await SetParam(ModemCommands.JLinkRouteToBtMapSet) : await SetParam(ModemCommands.JLinkRouteToSerMapSet);
            if (!resp)
            {
                return false;
            }

            return true;
        }
     

        /// <summary>
        /// Null without a commander. When Model is None, the commander parses a null parameter. On
        /// a JLink with Bluetooth disabled, Bluetooth is switched on and the address read again;
        /// null if switching on fails.
        /// </summary>
        public async Task<BtInfo> GetBtInfo()
        {
            if (Commander == null)
            {
                return null;
            }
            string param = null;
            if (Model != ModemType.None)
            {
                param = await GetParam(ModemCommands.Ownaddr);
            }

            var info = Commander.GetBtInfo(param);

            if (Model == ModemType.JLink3G || Model == ModemType.JLinkLte)
            {
                if (info.Status == BtStatus.Disabled)
                {
                    if (!await SetParam(ModemCommands.BtOn))
                        return null;
                    param = await GetParam(ModemCommands.Ownaddr);
                    return Commander.GetBtInfo(param);
                }
            }
            return info;
        }

        public async Task<string> GetDestAddress()
        {
            if (Commander == null)
            {
                return string.Empty;
            }
            var param = await GetParam(ModemCommands.DstaddrGet);
            // The commander extracts the destination address from the raw reply, which is empty on
            // failure.
            return Commander.GetBtConfigInfo(param);
        }


        /// <summary>
        /// A successful reset is followed by a reboot and the full wait for the modem to come back.
        /// </summary>
        public async Task<bool> SetJLinkDefault()
        {

            if (_lteTerminal)
            {
                await JLinkPrepareToCommands();
            }
            if (!await SetParam(ModemCommands.JLinkResetToDefault))
            {
                return false;
            }
            return await JLinkReboot();
           
        }

        public async Task<bool> JLinkReboot()
        {
            if (!await SetParam(ModemCommands.JLinkReboot))
            {
                return false;
            }
            // Terminal state is cleared before waiting, so WaitJLinkRebootProcess finds the mode
            // again.
            ClearTerminal();
            return await WaitJLinkRebootProcess();
        }

        /// <summary>
        /// Leaves command mode, pauses 1 s and enters it again, only while in terminal mode.
        /// </summary>
        public async Task JLinkPrepareToCommands()
        {
            if (_lteTerminal)
            {
                await CmdModeOff();
                await Task.Delay(1000);
                await CmdModeOn();
            }
        }

        /// <summary>
        /// Requires a commander, since its terminal commands are removed.
        /// </summary>
        public void ClearTerminal()
        {
            _lteTerminal = false;
            Commander.RemoveTerminalCommands();
        }
        
        /// <summary>
        /// Called with "MCU" and then "Radio" as detection moves on; does nothing unless a derived
        /// class overrides it.
        /// </summary>
        public virtual void Detecting(string info)
        {
        }
        public bool TryBaudRate(int scanRate)
        {
            return _session.TryBaudRate(scanRate);
        }

        #region IDisposable

        /// <summary>
        /// Disposes the session once; later calls, and the finalizer, only find _disposed already
        /// set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The session is disposed only when called from Dispose(); the finalizer path just marks
        /// the object disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_session != null)
                    _session.Dispose();
            }

            _disposed = true;
        }

        #endregion

        ~ModemSession()
        {
            Dispose(false);
 
        }


        /// <summary>
        /// Returns the tasks that the communication session starts.
        /// </summary>
        public Task[] StartAsync()
        {
            return _session.StartAsync();
            
        }

        /// <summary>
        /// Closes the session directly, without the CmdModeOff and Exit steps of CloseSessionAsync.
        /// </summary>
        public void Close()
        {
            _session.Close();
        }
    }




    #region Modem detection process
    /// <summary>
    /// Turns each state-machine state into a modem command and each answer into the next input
    /// symbol.
    /// </summary>
    public abstract class ModemStateProcessor<T1, T2> : StateProcessor<T1, T2>
    {
        public abstract ModemCommand GetNextCommand(T1 state);
        protected abstract T2 GetSymbol(ModemAnswer result);
        protected IModemSession Session { get; private set; }
        public ModemStateProcessor(DeterministicFSM<T1, T2> stateMachine, IModemSession session) : base(stateMachine)
        {
            Session = session;
        }

        /// <summary>
        /// GetSymbol receives null when the state has no command or the send is skipped, so
        /// implementations must handle a null answer.
        /// </summary>
        public async override Task<T2> PermitNextStep(T1 state)
        {
            var state2 = GetNextCommand(state);
            ModemAnswer result = null;
            // isSending is true exactly when the step is skipped: over Bluetooth, with empty
            // command text, and when the expected answer is the very ValidRebootAnswer instance (a
            // reference comparison).
            bool isSending = (state2 != null && (Session.IsBlt
                && string.IsNullOrEmpty(state2.Command)) 
                && state2.ValidAnswer == ModemCommander.ValidRebootAnswer);
            if (state2 != null && !isSending)
            {
                result = await Session.GetAnswer(state2);
            }
            return GetSymbol(result);

        }
    }
    #endregion
}
