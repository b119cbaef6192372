/*
 * Models one GNSS receiver that may be reached over several sessions, all held by the one
 * IGnssSessionManager made in the constructor. Almost every query builds a pack of Greis commands,
 * from SpecificModel or GreisParamUtilities, and sends it through SendParamPackAsync as a
 * ParamGnssTask queued on that manager. The replies then go to a parser in RcUtils or
 * GreisParamUtilities. Most public wrappers catch exceptions, log them and return a default
 * object, null, false or an error string instead of throwing. Message streaming is ordered through
 * the three streamers as MessStreamGnssTask. The file methods keep TelnerenFiles in step with the
 * receiver's file list and recording state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Gnss.Calib;
using Gnss.Greis;
using Gnss.Utils;
using Gnss.RcModels;
using GnssSpectraData;
using DorvoTor;
using LocalResources.Properties;
using NetInterfaces;
using SpectraInterfaces;
using Utilities;

namespace Gnss
{
    /// <summary>
    /// Besides IRcModel, it publishes session lists to observers by handing each subscription
    /// straight to the manager; disposal completes the three streamers and empties the file
    /// collection.
    /// </summary>
    public class GnssReceiver : IRcModel,
    IObservable<SessionInfo[]>, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor; every session, task and subscription of this receiver
        /// goes through it, and Connected counts its sessions.
        /// </summary>
        private readonly IGnssSessionManager _manager;

        /// <summary>
        /// The receiver found on a detected session (DetectDevice gives its Id and Model); further
        /// sessions join through AddSession. The specific model follows the model name, and Uuid
        /// follows the receiver id, so one receiver keeps it across connections.
        /// </summary>
        public GnssReceiver(IGnssSession session)
        {
            Id = session.Id;
            Model = session.Model;
            // A null Id is hashed as if it were an empty string, so construction does not fail on
            // a session without an id.
            Uuid = new UUID(Utilities.Utils.MD5(System.Text.Encoding.UTF8.GetBytes(Id ?? string.Empty)), 0);
            // A null model name is passed on as an empty string.
            SpecificModel = SpecificModelCreator.Create(Model ?? string.Empty);
            // Starts empty; GetFileList, UpdateRecording and AddNewFileAttrs fill it, and Dispose
            // clears it.
            TelnerenFiles = new ObservableCollection<TelnerenFile>();
            PositionStream = new PositionStreamer { Em = GreisParamUtilities.Position, Dm = GreisParamUtilities.PositionDm };
            // The epoch list is framed by the start and end markers. If the model gives messages
            // [A, B], Em becomes [EpochStart, A, B, EpochEnd].
            EpochStream = new EpochStreamer
            {
                Em = new[] { GreisParamUtilities.EpochStart }.Concat(SpecificModel.EpochMessages()).Concat(new[] { GreisParamUtilities.EpochEnd }).ToArray(),
                Dm = SpecificModel.DmEpochMessages()
            };
            // No message lists are assigned to this streamer here.
            NonEpochStream = new NonEpochStreamer();
            _manager = new GnssSessionManager();
            // A new manager has no queued task: the session is pooled at once (after any waiting
            // task of its own).
            _ = _manager.AddSession(session);
        }
    
        public string Id { get; private set; }
    
        public string Model { get; private set; }
    
        public UUID Uuid { get; private set; }
    
        public ObservableCollection<TelnerenFile> TelnerenFiles { get; private set; }

        public PositionStreamer PositionStream { get; private set; }

        /// <summary>
        /// The setter is public, so the streamer can be replaced; Dispose completes whichever
        /// instance is held at that moment.
        /// </summary>
        public EpochStreamer EpochStream { get; set; }

        public NonEpochStreamer NonEpochStream { get; set; }
    
        /// <summary>
        /// True while the manager holds at least one session; SendParamPackAsync tests it before
        /// anything is queued.
        /// </summary>
        public bool Connected
        {
            get { return _manager.SessionCount > 0; }
        }
    
        public RcSettings StaticInfo { get; private set; }
    
        public Vendor Vendor { get; set; }
    
        public ISpecificModel SpecificModel { get; private set; }
    
        public char DefaultModemDriver
        {
            // Falls back to the literal 'c' when no specific model exists.
            get { return SpecificModel == null ? 'c' : SpecificModel.Properties.DefaultModemDriver; }
        }
    
        public char DefaultPairDriver
        {
            // Falls back to the literal 'd' when no specific model exists.
            get { return SpecificModel == null ? 'd' : SpecificModel.Properties.DefaultPairDriver; }
        }
    
        public bool HasModem
        {
            get { return SpecificModel != null && SpecificModel.Properties.HasModem; }
        }
    
        public bool IsMultiAnt
        {
            get { return SpecificModel != null && SpecificModel.IsMultiAnt; }
        }
    
        public char[] AvailModems
        {
            // Reads SpecificModel.Properties with no null test, so it needs a specific model to be
            // set.
            get { return SpecificModel.Properties.AvailModemDrivers; }
        }
    
        #region Compass, Levels
        public bool HasCompass
        {
            get
            {
                return SpecificModel != null && SpecificModel.HasCompass;
            }
        }
    
        public bool HasLevels
        {
            get { return SpecificModel != null && SpecificModel.HasLevels; }
        }
    
        public bool HasGyro
        {
            get
            {
                return SpecificModel != null && SpecificModel.HasGyro;
            }
        }

        #endregion

        public string PartNumber
        {
            // Empty when no specific model exists.
            get { return SpecificModel == null ? string.Empty : SpecificModel.PartNumber; }
        }
    
        /// <summary>
        /// Reset to empty at the start of GetFileList and of the public UpdateRecording. It then
        /// holds the trimmed raw text of the last failed reply, or the message of a caught
        /// exception.
        /// </summary>
        public string Error { get; private set; }
    
        /// <summary>
        /// Adds another session to the same manager; the receiver's Id, Model and Uuid stay as
        /// taken from the first session.
        /// </summary>
        public async Task AddSession(IGnssSession session)
        {
            await _manager.AddSession(session);
        }
         
        /// <summary>
        ///     Removes the session described by UUID.
        /// </summary>
        /// <param name="uuid">UUID of the session.</param>
        /// <returns></returns>
        public async Task<IGnssSession> RemoveSessionAsync(UUID uuid)
        {
            return await _manager.RemoveSessionAsync(uuid);
        }

        /// <summary>
        /// Works synchronously. It looks up each session listed in SessionInfo by its uuid, skips
        /// any that the lookup no longer finds, closes the rest with Close and disposes them. It
        /// does not call RemoveSessionAsync.
        /// </summary>
        public void DisconnectAll()
        {
            var uuids = _manager.SessionInfo.Select(s => s.Uuid);

            foreach (var uuid in uuids)
            {
                var session = _manager.GetSessionByUuid(uuid);
                if (session != null)
                {
                    CloseSession(session.Uuid);
                    session.Dispose();
                }
            }
        }

        /// <summary>
        /// Repeats until the manager has no next session. Each pass closes the session with
        /// CloseSessionAsync(true), removes it, and disposes the object that removal returns. The
        /// loop ends only when removal takes each session out of the pool.
        /// </summary>
        public async Task DisconnectAllAsync()
        {

            // Logs and returns instead of throwing when there is no manager.
            if (_manager == null)
            {
                Logger.TraceInfo("DisconnectAllAsync null manager");
                return;
            }

            var session = _manager.NextSession;
            while (session != null)
            {
                await CloseSessionAsync(session.Uuid);
                var s = await RemoveSessionAsync(session.Uuid);
                if (s != null)
                {
                    s.Dispose();
                }
                session = _manager.NextSession;
            }
        }

        public async Task<bool> OrderNonEpochMessages()
        {
            // Wraps the non-epoch streamer in a MessStreamGnssTask and reports whether that task
            // completed with true.
            return await OrderMessages(NonEpochStream);
        }

        public async Task<bool> OrderPosMessages()
        {
            return await OrderMessages(PositionStream);
        }

        public async Task<bool> OrderEpochMessages()
        {
            return await OrderMessages(EpochStream);
        }

        /// <summary>
        /// Accepts any IMessageStreamer, so callers can order a streamer other than the three
        /// properties.
        /// </summary>
        public async Task<bool> OrderMessages(IMessageStreamer streamer)
        {
            IGnssTask gnssTask = new MessStreamGnssTask(streamer);
            return await OrderMessages(gnssTask);
        }

        /// <summary>
        /// Result comes from two steps: AddTask only queues the task, and the bool is whatever the
        /// task's completion source is later set to. An exception from queuing or from awaiting the
        /// completion is logged and gives false, so false means either a refused task or a failure.
        /// </summary>
        private async Task<bool> OrderMessages(IGnssTask gnssTask)
        {
            bool res = false;
            try
            {
                // Must finish before the completion is awaited; awaiting a task that was never
                // queued would wait for a result nobody sets.
                await _manager.AddTask(gnssTask);
                res = await gnssTask.TaskCompletion.Task;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }

            return res;
        }

        public async Task DisableMessages(IMessageStreamer streamer)
        {           
            // The streamer is told to disable its messages first, and only then is its Session
            // passed to AddWaitingTask.
            streamer.DisableMes();
            await _manager.AddWaitingTask(streamer.Session);
        }
    
        /// <summary>
        /// Sends one command pack as a single ParamGnssTask and returns its replies. A missing
        /// session throws before anything is queued. A task that completes with false throws, and
        /// so does one whose queuing or awaiting threw, because those exceptions are only logged
        /// and leave res false. Callers therefore get either the replies or a DravirixNetException.
        /// </summary>
        public async Task<IGreisReply[]> SendParamPackAsync(IGreisCommand[] commands)
        {
            // The connection test comes before the empty check. A disconnected receiver given null
            // commands therefore throws, and does not return an empty array.
            if (!Connected) throw new DravirixNetException(Resources.NoAvChannelString);
            // Null or empty input returns an empty array and queues nothing, so parsers further
            // down may receive zero replies.
            if (commands == null || commands.Count() == 0) return new IGreisReply[0];
            IGnssTask gnssTask = new ParamGnssTask(commands);
            bool res = false;
            try
            {
                await _manager.AddTask(gnssTask);
                res = await gnssTask.TaskCompletion.Task;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                Console.WriteLine(e);
            }

            // A false res covers both a task that completed with false and a logged exception.
            if (!res) throw new DravirixNetException("Task was canceled");
            // Replies are read from the ParamGnssTask only after its completion has reported true.
            var replies = (gnssTask as ParamGnssTask).Replies;
            return replies;
        }
    
        /// <summary>
        /// StaticInfo and SpecificModel.Board change only when at least one reply comes back. After
        /// an exception or an empty reply set they keep their earlier values; StaticInfo is null
        /// until the first success.
        /// </summary>
        public async Task GetStaticInfoAsync()
        {
            try
            {
                var commands = SpecificModel.StaticInfoPacket;
                var replies = await SendParamPackAsync(commands);
                if (replies != null && replies.Length > 0)
                {
                    StaticInfo = RcUtils.GetStaticInfo(replies);
                    SpecificModel.Board = StaticInfo.BoardName;
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }
    
        /// <summary>
        /// On any failure, including a disconnected receiver, this returns a new default
        /// SpectrumInitParams. Callers cannot tell that from a real answer.
        /// </summary>
        public async Task<SpectrumInitParams> GetSpecInitParamsAsync()
        {
            try
            {
                var commands = GreisParamUtilities.SpecInitParam;
                var replies = await SendParamPackAsync(commands);
                return RcUtils.ParseSpectrumInitReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return new SpectrumInitParams();
            }
        }
    
        /// <summary>
        /// Falls back to a new default ReceiverInfoParams on failure. UpdateRecording and
        /// GetRecordingAsync read RecFiles from this result.
        /// </summary>
        public async Task<ReceiverInfoParams> GetInfoParamsAsync()
        {
            try
            {
                var commands = SpecificModel.ParamInfoDataPacket;
                var replies = await SendParamPackAsync(commands);
                return RcUtils.GetInfoParams(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return new ReceiverInfoParams();
            }
        }

        /// <summary>
        /// When the model has no devices pack, nothing is sent. The model's CommunInerfaces are
        /// returned in every case, whether or not the update ran.
        /// </summary>
        public async Task<IEnumerable<RcCommunInerface>> GetDeviceStatesAsync()
        {
            if (SpecificModel.DevicesSendPack != null)
            {
                try
                {
                    var commands = SpecificModel.DevicesSendPack;
                    var replies = await SendParamPackAsync(commands);
                    SpecificModel.UpdateCommunInterfaces(replies);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            return SpecificModel.CommunInerfaces;
        }

        /// <summary>
        /// Returns null when there is no reply or the first reply is not Ok. Only a thrown
        /// exception, for example the not-connected exception or a parse error, leads to the second
        /// identical attempt below; null comes back after both attempts throw.
        /// </summary>
        public async Task<Dictionary<SatSystem, Dictionary<int, SignalFreq>>> GetSignalSlots()
        {
            try
            {
                var replies = await SendParamPackAsync(new[] { GreisParamUtilities.SlotSignalsParam });
                return replies.Length > 0 && replies[0].Ok ?
                    GreisParamUtilities.ParseSignalSlots(replies[0].Reply) : null;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            try
            {
                var replies = await SendParamPackAsync(new[] { GreisParamUtilities.SlotSignalsParam });
                return replies.Length > 0 && replies[0].Ok ?
                    GreisParamUtilities.ParseSignalSlots(replies[0].Reply) : null;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return null;
        }

        /// <summary>
        /// Null when the model has no compass pack or when sending or parsing fails.
        /// </summary>
        public async Task<CalibCompassDevice> GetCompassState()
        {
            var com = SpecificModel.CompassSendPack;
            if (com != null)
            {
                try
                {
                    var commands = com;
                    var replies = await SendParamPackAsync(commands);
                    return GreisParamUtilities.ParseCompassDeviceReply(replies);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the model has no levels pack or on failure.
        /// </summary>
        public async Task<CalibAccelDevice> GetLevelsState()
        {
            var com = SpecificModel.LevelsSendPack;
            if (com != null)
            {
                try
                {
                    var commands = com;
                    var replies = await SendParamPackAsync(commands);

                    var device = GreisParamUtilities.ParseAccelDeviceReply(replies);
                    if(device != null)
                            device.MatrixCheck = CalibMatrixCheck;
                    return device;
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses a fixed progress pack from GreisParamUtilities and not a model-specific one; null
        /// on failure.
        /// </summary>
        public async Task<CalibDeviceProgress> GetAccelProgress()
        {
            try
            {
                var commands = GreisParamUtilities.LevelsSendPackProgr;
                var replies = await SendParamPackAsync(commands);

                return GreisParamUtilities.ParseAccelProgressReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }

            return null;
        }

        /// <summary>
        /// Null when the model has no gyro pack or on failure.
        /// </summary>
        public async Task<CalibGyroDevice> GetGyroState()
        {
            var com = SpecificModel.GyroSendPack;
            if (com != null)
            {
                try
                {
                    var commands = com;
                    var replies = await SendParamPackAsync(commands);
                    return GreisParamUtilities.ParseGyroDeviceReply(replies);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                }
            }
            return null;
        }

        /// <summary>
        ///     Checks Blt feature
        /// </summary>
        /// <returns> True if channel for input BLT found.</returns>
        public bool CheckBlt()
        {
            // Needs exactly one session. With two sessions the result is false even if one of them
            // is on a BLT port; the session's CurTerm is matched against the model's BltPorts.
            if (_manager != null && _manager.SessionCount == 1)
            {
                var s = _manager.NextSession;
                return s != null && SpecificModel.Properties.BltPorts.Contains(s.CurTerm);
            }
            return false;
        }

        /// <summary>
        /// Needs exactly one session, else false. It is true when the block size is at most 4096: a
        /// size of 4096 gives true and 4097 gives false.
        /// </summary>
        public bool IsSmallBlock()
        {
            if (_manager != null && _manager.SessionCount == 1)
            {
                var s = _manager.NextSession;
                return !(s.ChannelParams.BlockSize > 4096);
            }

            return false;
        }

        /// <summary>
        /// Only a single reply is parsed; any other count, or a failure, gives false.
        /// </summary>
        public async Task<bool> CheckAttState()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.GetAttParam };
                var replies = await SendParamPackAsync(commands);
                if (replies != null && replies.Length == 1)
                {
                    return RcUtils.CheckAttParams(replies[0]);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return false;
        }

        /// <summary>
        /// Asks the receiver itself, unlike HasCompass, which reads the model. True only when
        /// exactly one reply comes back and it is Ok.
        /// </summary>
        public async Task<bool> CheckHasCompass()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.GetCompassParam };
                var replies = await SendParamPackAsync(commands);
                return replies != null && replies.Length == 1 && replies[0].Ok;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return false;
        }

        /// <summary>
        /// True only when the single levels query reply is Ok.
        /// </summary>
        public async Task<bool> CheckHasLevels()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.GetLevelsParam };
                var replies = await SendParamPackAsync(commands);
                return replies != null && replies.Length == 1 && replies[0].Ok;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return false;
        }

        /// <summary>
        /// True only when the single gyro query reply is Ok.
        /// </summary>
        public async Task<bool> CheckHasGyro()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.GetGyroParam };
                var replies = await SendParamPackAsync(commands);
                return replies != null && replies.Length == 1 && replies[0].Ok;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return false;
        }

        public async Task<RefGot> GetGotParamsAsync()
        {
            try
            {
                // The packet is built for the literal "gps"; a default RefGot is returned on
                // failure.
                var commands = GreisParamUtilities.GotInfoPacket("gps");
                var replies = await SendParamPackAsync(commands);
                return RcUtils.GetRefGotParams(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return new RefGot();
        }

        /// <summary>
        /// Exceptions here are dropped without logging, and a new default AgcState is returned.
        /// </summary>
        public async Task<AgcState> GetAgcParamsAsync()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.AgcPacket };
                var replies = await SendParamPackAsync(commands);
                return RcUtils.GetAgcParams(replies);
            }
            catch (Exception)
            {
                // ignored
            }
            return new AgcState();
        }

        #region Observable
        public IDisposable Subscribe(IObserver<SessionInfo[]> observer)
        {
            // The returned disposable comes straight from the manager; disposing it is how the
            // observer unsubscribes.
            var o = _manager.Subscribe(observer);
            return o;
        }
        #endregion

        /// <summary>
        /// Does nothing for an unknown uuid. It passes true to the session's CloseSessionAsync and
        /// leaves the session in the manager.
        /// </summary>
        public async Task CloseSessionAsync(UUID uuid)
        {
            var session = _manager.GetSessionByUuid(uuid);
            if (session != null)
            {
                await session.CloseSessionAsync(true);
            }
        }
    
        /// <summary>
        /// Synchronous counterpart of CloseSessionAsync; an unknown uuid is ignored.
        /// </summary>
        public void CloseSession(UUID uuid)
        {
            var session = _manager.GetSessionByUuid(uuid);
            if (session != null)
            {
                session.Close();
            }
        }
    
        public async Task<string> BltPairedAsync(string bltAddress)
        {
            // Null or empty input returns an empty string without sending anything.
            if (string.IsNullOrEmpty(bltAddress)) return string.Empty;
            // Normalises before comparing: end quotes are cut, colons removed, then whitespace
            // trimmed. "\"AA:BB:CC\"" becomes "AABBCC".
            return await CheckBltAsync(bltAddress.Trim('"').Replace(":", string.Empty).Trim());
        }
        
        /// <summary>
        /// Sends two packs in turn: BltPacket, then BltChanPacket. It returns the Comment of the
        /// first BltPacket reply whose address matches, but only if some BltChanPacket reply
        /// matches too. The inner loop returns on its first hit, so it only tests that such a reply
        /// exists. A failure of either send gives an empty string.
        /// </summary>
        public async Task<string> CheckBltAsync(string address)
        {
            try
            {
                var commands = GreisParamUtilities.BltPacket;
                var replies = await SendParamPackAsync(commands);
                var resCur = replies;

                commands = GreisParamUtilities.BltChanPacket;
                replies = await SendParamPackAsync(commands);
                foreach (var cur in resCur.Where(r => IsAddress(r, address)))
                {
                    foreach (var chan in replies.Where(r => IsAddress(r, address)))
                    {
                        return cur.Comment;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return string.Empty;
        }

        /// <summary>
        /// An Ok reply whose address, with quotes and colons removed, equals the given one without
        /// case.
        /// </summary>
        private static bool IsAddress(IGreisReply reply, string address)
        {
            // Only the reply side is stripped here, so the address argument must already be free
            // of quotes and colons. Example: reply " \"aa:BB:cc\" " and address "AABBCC" both
            // become "aabbcc" and match.
            return reply.Ok && reply.Reply.Trim().Trim('"').Replace(":", string.Empty).ToLower() == address.ToLower();
        }

        public async Task<string> BltSigmaPairedAsync(string bltAddress)
        {
            if (string.IsNullOrEmpty(bltAddress)) return string.Empty;
            // Uses the same normalisation as BltPairedAsync before the Sigma check.
            return await CheckBltSigmaAsync(bltAddress.Trim('"').Replace(":", string.Empty).Trim());
        }

        /// <summary>
        /// Sends the single client-address command and examines only the first reply. That reply's
        /// Comment is returned when it is Ok and matches; otherwise the result is an empty string.
        /// </summary>
        public async Task<string> CheckBltSigmaAsync(string address)
        {
            try
            {
                var commands = new IGreisCommand[] { GreisParamUtilities.GetBltAddrClientPack() };
                var replies = await SendParamPackAsync(commands);
                var resCur = replies.FirstOrDefault();
                if (resCur != null && IsAddress(resCur, address))
                    return resCur.Comment;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return string.Empty;
        }
    
        /// <summary>
        /// The manager picks and locks the session with the given uuid in the given mode.
        /// </summary>
        public async Task<IGnssSession> LockChannelAsync(UUID sessionUuid, GnssSessionMode mode)
        {
            return await _manager.LockSessionAsync(sessionUuid, mode);
        }
    
        /// <summary>
        /// Without a uuid, the manager chooses which session to lock.
        /// </summary>
        public async Task<IGnssSession> LockChannelAsync(GnssSessionMode mode)
        {
            return await _manager.LockSessionAsync(mode);
        }
    
        public async Task<bool> GetFileList()
        {
            Error = string.Empty;
            try
            {
                List<string> fileList;

                var commands = new[] { GreisParamUtilities.GetFileList };
                var replies = await SendParamPackAsync(commands);
                // Anything but exactly one reply counts as failure, and Error stays empty in that
                // case.
                if (replies == null || replies.Length != 1) return false;

                if (!replies[0].Ok)
                {
                    Error = replies[0].Raw.Trim();
                    return false;
                }

                // Names on the receiver are parsed from the single reply's text.
                fileList = RcUtils.ListParse(replies[0].Reply);

                // ToList takes a snapshot first; removing items from the collection while the live
                // Where query walks it would change the collection during enumeration.
                foreach (var oldFile in TelnerenFiles.Where(f2 => !fileList.Any(f1 => f1 == f2.Name)).ToList())
                {
                    TelnerenFiles.Remove(oldFile);
                }
                // Runs before the new-name query, so files it already added are not asked for
                // again. Its bool result is not used, and GetFileList still returns true.
                await UpdateRecording();

                // Deferred query: when TelnerenFiles holds b and the receiver lists a, b and c, it
                // yields a and c.
                var nFiles = from string f2 in fileList where !TelnerenFiles.Any(f1 => f1.Name == f2) select f2;
                if (nFiles != null && nFiles.Count() > 0)
                {
                    await AddNewFileAttrs(nFiles.ToArray());
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                Error = e.Message.Trim();
            }
            return false;
        }

        /// <summary>
        /// Refreshes the recording state. When nothing is recording, no attributes are asked for
        /// and the result is true. Otherwise it asks for attributes of the recording files and of
        /// files still flagged IsRecording from an earlier pass, so a file that just stopped gets
        /// its final size and time. Exceptions from sending are not caught here.
        /// </summary>
        public async Task<bool> UpdateRecording()
        {
            Error = string.Empty;
            var info = await GetInfoParamsAsync();

            var res = false;
            if (info.RecFiles.Count == 0)
            {
                res = true;
            }
            else
            {
                var filesToUpdate = info.RecFiles.Values.ToList();
                foreach (var curFile in TelnerenFiles.Where(f => f.IsRecording && !filesToUpdate.Contains(f.Name)))
                {
                    filesToUpdate.Add(curFile.Name);
                }
                res = await UpdateRecording(filesToUpdate.ToArray());
            }

            foreach (var f in TelnerenFiles)
            {
                // Every file's flag and Port are rebuilt from the info. A file not recording gets
                // the default pair's key, the char '\0', as Port.
                f.IsRecording = info.RecFiles.Values.Contains(f.Name);
                f.Port = info.RecFiles.FirstOrDefault(x => x.Value == f.Name).Key;
            }
            return res;
        }

        /// <summary>
        /// Asks for attributes of every non-empty name in one pack. The result is true only if all
        /// replies are Ok, and an empty list gives true. A failed reply's raw text goes to Error,
        /// so the last failure wins.
        /// </summary>
        private async Task<bool> UpdateRecording(string[] recFiles)
        {
            var attrAskList = new List<IGreisCommand>();
            foreach (var f in recFiles.Where(x => !string.IsNullOrEmpty(x)))
            {
                attrAskList.Add(GreisParamUtilities.GetFileAttr(f));
            }
            var newRes = await SendParamPackAsync(attrAskList.ToArray());

            var res = newRes.All(r => r.Ok);
            foreach (var r in newRes)
            {
                TelnerenFile f = null;
                if (!r.Ok) Error = r.Raw.Trim();
                else
                {
                    // The reply's Comment carries the file name; it is used to match an existing
                    // entry, whose Modified and Size are then updated in place.
                    f = RcUtils.AddFileAttr(r.Reply, r.Comment);
                    if (f != null)
                    {
                        var inCol = TelnerenFiles.FirstOrDefault(fl => fl.Name == r.Comment);
                        if (inCol == null)
                        {
                            TelnerenFiles.Add(f);
                        }
                        else
                        {
                            inCol.Modified = f.Modified;
                            inCol.Size = f.Size;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Adds an entry for each requested name. A failed reply still adds one, named from its
        /// Comment with the raw error text as Info, so the file stays listed. A successful reply
        /// whose parse yields null adds nothing.
        /// </summary>
        private async Task AddNewFileAttrs(string[] newFiles)
        {
            var ask = new List<IGreisCommand>();
            foreach (var f in newFiles)
            {
                ask.Add(GreisParamUtilities.GetFileAttr(f));
            }

            // An empty request list returns before anything is sent.
            if (ask.Count() == 0) return;

            var newRes = await SendParamPackAsync(ask.ToArray());
                
            foreach (var r in newRes)
            {
                if (!r.Ok)
                {
                    TelnerenFiles.Add(new TelnerenFile { Name = r.Comment, Info = r.Raw.Trim() });
                }
                else
                {
                    var f = RcUtils.AddFileAttr(r.Reply, r.Comment);
                    if (f != null)
                        TelnerenFiles.Add(f);
                }
            }
        }

        /// <summary>
        /// Returns the Selected file that sorts first by name, or null when none is selected.
        /// </summary>
        public TelnerenFile GetFileToDownLoad()
        {
            return TelnerenFiles.Where(j => j.State == TelnerenFileState.Selected)
                .OrderBy(x => x.Name)
                .ToList()
                .FirstOrDefault(j => j.State == TelnerenFileState.Selected);
        }

        /// <summary>
        /// Null when there is no reply or on failure.
        /// </summary>
        public async Task<SpectrumCondition> GetSpectrumCondition()
        {
            try
            {
                var commands = GreisParamUtilities.GetSpectrumConditionPack;
                var replies = await SendParamPackAsync(commands);
                if (replies != null && replies.Count() > 0)
                {
                    return GreisParamUtilities.ParseSpectrumConditionReply(replies);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return null;
        }
    
        /// <summary>
        /// Has no catch, so the not-connected exception reaches the caller. On Ok it returns the
        /// trimmed reply text, otherwise the trimmed raw text; null when no reply comes back.
        /// </summary>
        public async Task<string> CheckSpectrum()
        {
            var commands = new[] { GreisParamUtilities.CheckSpecCommand };
            var replies = await SendParamPackAsync(commands);
            if (replies == null || replies.Length < 1) return null;
            if (replies[0].Ok)
                return replies[0].Reply.Trim();
            return replies[0].Raw.Trim();
        }

        /// <summary>
        /// Has no catch, so send failures reach the caller; null when no replies come back.
        /// </summary>
        public async Task<SpectrumStatistic[][]> GetSpectrumStatistic()
        {
            var commands = SpecificModel.SpectrumStatisticPack;
            var replies = await SendParamPackAsync(commands);
            if (replies != null && replies.Count() > 0)
            {
                return GreisParamUtilities.ParseSpecByAntsStatisticReply(replies);
            }
            return null;
        }
    
        /// <summary>
        /// Null when there is no reply or on failure.
        /// </summary>
        public async Task<ISpectrumParams> GetSpecParams()
        {
            try
            {
                var commands = SpecificModel.SpectrumInitPack;
                var replies = await SendParamPackAsync(commands);
                if (replies != null && replies.Count() > 0)
                {
                    return GreisParamUtilities.ParseSpecByAntsParamReply(replies);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return null;
        }

        /// <summary>
        /// The command is built outside the try, so an exception from building it is not caught.
        /// Following ProcessSingleReply, an empty string means success and any other text is the
        /// error.
        /// </summary>
        public async Task<string> StartGnssSpec(SpectraInterfaces.CollectMode mode)
        {
            var command = GreisParamUtilities.SpecOutCommand(mode);
            try
            {
                var commands = new[] { command };
                var replies = await SendParamPackAsync(commands);
                return ProcessSingleReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Same convention as StartGnssSpec: empty means success, otherwise the reply's raw text or
        /// an exception message.
        /// </summary>
        public async Task<string> SetSpectrLogPoint(string logPoint)
        {
            var command = GreisParamUtilities.SetSpectrLogPoint(logPoint); 
            try
            {
                var commands = new[] { command };
                var replies = await SendParamPackAsync(commands);
                return ProcessSingleReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Same empty-means-success convention, with the output chosen by number.
        /// </summary>
        public async Task<string> StartGnssSpec(int num)
        {
            var command = GreisParamUtilities.SpecOutCommand(num);
            try
            {
                var commands = new[] { command };
                var replies = await SendParamPackAsync(commands);
                return ProcessSingleReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Has no catch, so send failures reach the caller.
        /// </summary>
        public async Task<string> OrderNewGnssSpec()
        {
            var commands = GreisParamUtilities.GnssSpecNew;
            var replies = await SendParamPackAsync(commands);
            return ProcessSingleReply(replies);
        }

        /// <summary>
        /// Same empty-means-success convention, using the default spectrum output command.
        /// </summary>
        public async Task<string> StartGnssSpec()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.SpecOutCommand() };
                var replies = await SendParamPackAsync(commands);
                return ProcessSingleReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Only the first reply is read. The result is empty when it is Ok, its trimmed raw text
        /// when it is not, and the literal "error" for null or no replies.
        /// </summary>
        public string ProcessSingleReply(IGreisReply[] reply)
        {
            if (reply != null && reply.Length >= 1 && reply[0].Ok)
            {
                return string.Empty;
            }
            return reply != null && reply.Length >= 1 ? reply[0].Raw.Trim() : "error";
        }

        /// <summary>
        /// The result is the trimmed reply text on Ok, the trimmed raw text on failure, or "error"
        /// when there is no reply; the string alone does not tell the three apart.
        /// </summary>
        public string ProcessSinglePrintReply(IGreisReply[] reply)
        {
            if (reply != null && reply.Length >= 1)
            {
                return !reply[0].Ok ? reply[0].Raw.Trim() : reply[0].Reply.Trim();
            }
            return "error";
        }

        /// <summary>
        /// Only the first reply decides the result; later replies are ignored.
        /// </summary>
        public async Task<bool> SendInitSettings(int nAver, string mAver, int n_out)
        {
            try
            {
                var commands = GreisParamUtilities.SpecInitCommand(nAver, mAver, n_out);
                var replies = await SendParamPackAsync(commands);
                return replies != null && replies.Length >= 1 && replies[0].Ok;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return false;
            }
        }
    
        /// <summary>
        /// Needs at least one reply, and every reply must be Ok.
        /// </summary>
        public async Task<bool> StopSpectrum()
        {
            try
            {
                var commands = GreisParamUtilities.SpecStopCommand;
                var replies = await SendParamPackAsync(commands);
                return replies != null && replies.Length >= 1 && replies.All(r => r.Ok);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return false;
            }
        }
    
        public void SetDuo()
        {
            // Sets both flags, and AntCount then reports 2.
            SpecificModel.IsMultiAnt = true;
            SpecificModel.IsDuo = true;
        }

        public void SetQua()
        {
            // Sets both flags, and AntCount then reports 4 unless IsDuo is also set.
            SpecificModel.IsMultiAnt = true;
            SpecificModel.IsQuatro = true;
        }

        public void SetNewSpec()
        {
            SpecificModel.IsNewSpectrum = true;
        }

        public int AntCount
        {
            get
            {
                // Duo is tested first, so with both flags set the count is 2. With only IsQuatro
                // it is 4, and with neither it is 1. Needs a specific model to be set.
                return SpecificModel.IsDuo
                           ? 2
                           : SpecificModel.IsQuatro ? 4 : 1;
            }
        }

        public bool IsNewSpectrum
        {
            get { return SpecificModel != null && SpecificModel.IsNewSpectrum; }
        }

        public bool HasAgc
        {
            get { return SpecificModel != null && SpecificModel.HasAgc; }
        }

        public float CalibMatrixCheck
        {
            // Zero without a specific model; GetLevelsState copies this value onto the levels
            // device.
            get { return SpecificModel == null ? 0 : SpecificModel.CalibMatrixCheck; }
        }

        public bool IsLinux
        {
            get { return SpecificModel != null && SpecificModel.IsLinux; }
        }

        public void SetBeforeCloseCommands(UUID uuid, IGreisCommand[] buildEm)
        {
            // The looked-up session is used without a null test, so the uuid must belong to a
            // session the manager still holds.
            var session = _manager.GetSessionByUuid(uuid);
            session.BeforeCloseCommand = buildEm;
        }

        public void ClearBeforeCloseCommands(UUID uuid)
        {
            // Clears the stored commands by setting null; the same session precondition applies.
            var session = _manager.GetSessionByUuid(uuid);
            session.BeforeCloseCommand = null;
        }

        public async Task<bool> CheckMultiRtk()
        {
            try
            {
                var commands = new[] { GreisParamUtilities.GetMultiRtk };
                var replies = await SendParamPackAsync(commands);
                if (replies != null && replies.Length == 1 && replies[0].Ok)
                {
                    // The trimmed reply text of the single Ok reply is turned into a bool; other
                    // outcomes give false.
                    return GreisParamUtilities.GetBool(replies[0].Reply.Trim());
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            return false;
        }

        public async Task<Dictionary<char, string>> GetRecordingAsync()
        {
            // Returns the recording map whose char keys become TelnerenFile.Port in
            // UpdateRecording.
            var info = await GetInfoParamsAsync();
            return info.RecFiles;
        }

        public async Task<RtpkStatus> GetRtpkStatusAsync()
        {
            try
            {
                var commands = GreisParamUtilities.RtpkStatusPacket;
                var replies = await SendParamPackAsync(commands);
                return RcUtils.ParseRtpkStatusParamReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            // A new default RtpkStatus is returned on failure.
            return new RtpkStatus();
        }

        /// <summary>
        /// Uses the ProcessSingleReply convention, where an empty string is success; on an
        /// exception it returns that exception's message.
        /// </summary>
        public async Task<string> SendSingleParam(GreisCommand command)
        {
            try
            {
                var commands = new IGreisCommand[] { command };
                var replies = await SendParamPackAsync(commands);
                return ProcessSingleReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Uses the ProcessSinglePrintReply convention: the reply text on success, the raw text on
        /// failure.
        /// </summary>
        public async Task<string> PrintSingleParam(GreisCommand command)
        {
            try
            {
                var commands = new IGreisCommand[] { command };
                var replies = await SendParamPackAsync(commands);
                return ProcessSinglePrintReply(replies);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                return e.Message;
            }
        }
        #region IDisposable Support

        /// <summary>
        /// Does work only when disposing is true; the finalizer path does nothing. It completes the
        /// three streamers and empties the file collection, and leaves the manager's sessions
        /// untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                EpochStream.Complete();
                NonEpochStream.Complete();
                PositionStream.Complete();
                TelnerenFiles.Clear();
            }
        }
    
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The finalizer would only call Dispose(false), which does nothing, so it is
            // suppressed once cleanup has run.
            GC.SuppressFinalize(this);
        }
        ~GnssReceiver()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion

    }
}
