/*
 * Runs one GNSS device session over a transport. Incoming chunks are split into raw records. ReEr
 * records become line replies that this object consumes itself. WrapMes records become wrapped
 * messages offered to TelnerenRawSource and, except id 100, to a decoder block that subscribers
 * link to with predicates. Commands go out as text, and GetReplyAsync waits until ConsumeChunk has
 * filled a queue of expected replies; one lock and one TaskCompletionSource keep a single batch
 * pending at a time. A detect strategy picked from the transport handles detection and port
 * restore, a ping checks the link, and Close, CloseSessionAsync and Dispose tear the pipelines
 * down once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Communication.Gnss;
using Communication.Transport;
using Gnss.Greis;
using Gnss.Utils;

using DorvoTor;
using Utilities;

using IGreisCommand = Gnss.Greis.IGreisCommand;
using IGreisReply = Gnss.Greis.IGreisReply;
using IGreisLineReply = Gnss.Greis.IGreisLineReply;
using static Utilities.Logger;

namespace Gnss
{
    public class GnssSession : Consumer<IGreisLineReply>, IGnssSession, IDeviceSession, IDisposable, IComparable
    {
        private readonly CommunicationSession<RawGnss> _session;
        private readonly GnssChunkHandler _chankHandler;
        /// <summary>
        /// Replies still expected for the current batch, in send order; ConsumeChunk only feeds the
        /// head of this queue.
        /// </summary>
        private Queue<IGreisReply> _waitingReplies;
        /// <summary>
        /// Completed replies of the current batch, returned by GetReplyAsync once the wait ends.
        /// </summary>
        private Queue<IGreisReply> _readyReplies;
        /// <summary>
        /// Source of numeric comments for commands that have none, so every expected reply has a
        /// comment to be built from.
        /// </summary>
        private int _comCount;
        /// <summary>
        /// Set by ConsumeChunk when all waiting replies are ready, or cancelled on timeout or when
        /// a newer batch replaces it.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletion;
        private readonly IDisposable _rawLinker;
        private readonly IDisposable _replyLinker;
        private readonly IDisposable _selfLinker;
        private readonly IDisposable _mesDecoderLinker;
        /// <summary>
        /// Link from the decoder block to a null target. It is always re-created after the
        /// subscriber links, so messages no predicate accepts are discarded instead of sitting in
        /// the block's output.
        /// </summary>
        private IDisposable _nullLinker;
        private readonly IDisposable _messLinker;
        /// <summary>
        /// Guards _taskCompletion and both reply queues between GetReplyAsync and ConsumeChunk.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// The decoder link is made first and takes every id other than 100, so consumers linked
        /// here later receive the id-100 messages.
        /// </summary>
        public ISourceBlock<IGnssMessage> TelnerenRawSource => _messTransformer;
        public ObservableCollection<IDisposable> EpochLinks { get; } = new ObservableCollection<IDisposable>();
        public ObservableCollection<IDisposable> NonEpochLinks { get; } = new ObservableCollection<IDisposable>();
        public ObservableCollection<IDisposable> SpecLinks { get; } = new ObservableCollection<IDisposable>();
        public UUID Uuid { get; private set; } = UUID.Random();

        private readonly ISourceBlock<RawGnss> _rawGnss;
        private readonly TransformBlock<IGnssMessage, IGnssMessage> _messTransformBlock;
        private readonly TransformBlock<RawGnss, WrapGnssMessage> _messTransformer;

        public ChannelParams ChannelParams { get; private set; }
        public IGreisCommand[] BeforeCloseCommand { get; set; }
       
        #region strategy

        private IDetectStrategy _strategy;

        public void SetStrategy(IDetectStrategy strategy)
        {
            _strategy = strategy;
        }

        public GnssSession(Communication.Transport.TransportBase transport)
            : base()
        {
            _chankHandler = new GnssChunkHandler();
            var protocol = new ChunkProtocol<RawGnss>(_chankHandler);
            _session = new GnssCommunicationSession(transport, protocol);


            // Flattens each chunk's Data into individual raw records for the filters below.
            _rawGnss = new TransformManyBlock<IChunk<RawGnss>, RawGnss>(x => x?.Data ?? null);


            var linkOptions = new DataflowLinkOptions { PropagateCompletion = true };

          
            // ReEr records become line replies that are linked into TargetBlock, this consumer's
            // own input, feeding ConsumeChunk.
            var lineTransformer = new TransformBlock<RawGnss, GnssLineReply>(x => new GnssLineReply(x));

            _rawLinker = protocol.LinkConsumer(_rawGnss as ITargetBlock<IChunk<RawGnss>>);
            _replyLinker = _rawGnss.LinkTo(lineTransformer, linkOptions, x => x.Type == RawGnssType.ReEr);

            // Body is copied into a new array, so the wrapped message does not share the raw
            // record's buffer.
            _messTransformer = new TransformBlock<RawGnss, WrapGnssMessage>(x => new WrapGnssMessage(x.Header, x.Body.ToArray()));
            _messLinker = _rawGnss.LinkTo(_messTransformer,
                new DataflowLinkOptions {PropagateCompletion = true},
                x => x.Type == RawGnssType.WrapMes);
            // Subscribers see the result of GetWrappedMessage rather than the wrapper itself.
            _messTransformBlock = new TransformBlock<IGnssMessage, IGnssMessage>(x => x.GetWrappedMessage());
            // Id 100 is kept out of the decoder path. ContentStreamer takes that id directly from
            // TelnerenRawSource.
            _mesDecoderLinker = _messTransformer.LinkTo(_messTransformBlock,
                new DataflowLinkOptions {PropagateCompletion = true},
                x => x is WrapGnssMessage wrapped && wrapped.Id != 100);
            InitActionBlock();
            _selfLinker = lineTransformer.LinkTo(TargetBlock, linkOptions);
            // Both the detect strategy and the channel parameters depend on the transport kind and
            // are chosen once here.
            SetStrategy(GetDetectStrategy(transport));
            ChannelParams = GetChannelParams(transport);
        }

        /// <summary>
        /// Removes the null-target link, adds the subscriber, then re-adds the null target.
        /// Dataflow offers messages to links in creation order, so a null target placed earlier
        /// would swallow messages before the subscriber sees them.
        /// </summary>
        public IDisposable LinkFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions linkOptions,
            Predicate<IGnssMessage> predicate)
        {
            UnlinkNullLinker();
            var links = _messTransformBlock.LinkTo(consumer, linkOptions, predicate);
            var oldCount = SpecLinks.Count;
            SpecLinks.Add(links);
            _nullLinker = _messTransformBlock.LinkTo(DataflowBlock.NullTarget<IGnssMessage>());
            return links;
        }

        /// <summary>
        /// Same as LinkFilteredMessageBlock, but the link is tracked in EpochLinks.
        /// </summary>
        public IDisposable LinkEpochFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions linkOptions,
           Predicate<IGnssMessage> predicate)
        {
            UnlinkNullLinker();
            var links = _messTransformBlock.LinkTo(consumer, linkOptions, predicate);
            var oldCount = EpochLinks.Count;
            EpochLinks.Add(links);
            _nullLinker = _messTransformBlock.LinkTo(DataflowBlock.NullTarget<IGnssMessage>());
            return links;
        }

        /// <summary>
        /// Same as LinkFilteredMessageBlock, but the link is tracked in NonEpochLinks.
        /// </summary>
        public IDisposable LinkNonEpochFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions linkOptions,
           Predicate<IGnssMessage> predicate)
        {
            UnlinkNullLinker();
            var links = _messTransformBlock.LinkTo(consumer, linkOptions, predicate);
            var oldCount = NonEpochLinks.Count;
            NonEpochLinks.Add(links);
            _nullLinker = _messTransformBlock.LinkTo(DataflowBlock.NullTarget<IGnssMessage>());
            return links;
        }

        /// <summary>
        /// Only removes the link from whichever collection holds it, checking SpecLinks, then
        /// EpochLinks, then NonEpochLinks. It does not dispose it, and an unknown link is ignored.
        /// </summary>
        public void UnlinkMessageBlockAsync(IDisposable link)
        {
            if (SpecLinks.Contains(link))
            {
                SpecLinks.Remove(link);
                var newCount = SpecLinks.Count;
                return;
            }

            if (EpochLinks.Contains(link))
            {
                EpochLinks.Remove(link);
                var newEpCount = EpochLinks.Count;
                return;
            }

            if (NonEpochLinks.Contains(link))
            {
                NonEpochLinks.Remove(link);
                var newNonEpCount = NonEpochLinks.Count;
            }

        }

        private void UnlinkNullLinker()
        {
            if (_nullLinker != null)
            {
                {
                    _nullLinker.Dispose();
                    _nullLinker = null;
                }
            }
        }
        #endregion

        #region Properties

        public ICommunicationSession ComnSession => _session;
        public string Error { get; set; }
        public int PortBaudRate => _session.PortBaudRate;
        public string ChannelInfo => _session.ChannelInfo;
        public string RtChannelInfo => _session.Transport.RtChannelInfo;

        public void SetLogicalPort(char port)
        {
            _session.Transport.LogicalPort = port;
        }
        public int UserBaudRate => _session.UserBaudRate;

        /// <summary>
        /// Reports 0 when the transport cannot change baud rate, otherwise the port rate.
        /// </summary>
        public int RealSerialBaudRate => !_session.Transport.IsBaudRateChangable ? 0 : PortBaudRate;
        public bool RtsEnable => _session.RtsEnable;
        public string Model { get; set; }
        public string CurTerm { get; set; }
        public string Id { get; set; }
        public string Main { get; set; }
        public string Board { get; set; }
        public GnssSessionMode Mode { get; set; }
        public bool ClosedByUser { get; set; }
        #endregion

        #region Session management

        /// <summary>
        /// Takes effect only when the transport reports IsBlt; block size and max buffer both get
        /// the same value.
        /// </summary>
        public void SetBufferSizeforOmegaBlt(int bufSize)
        {
            if (ComnSession.Transport.IsBlt)
            {
                ChannelParams.BlockSize = bufSize;
                ChannelParams.MaxBuffer = bufSize;
            }
        }

        /// <summary>
        /// Checks in order: non-raw TCP, then serial or FTDI, then FtdiSerial, else the generic
        /// strategy. A transport that is both IsFtdi and IsFtdiSerial therefore gets
        /// SerialDetectStrategy.
        /// </summary>
        private IDetectStrategy GetDetectStrategy(TransportBase transport)
        {

                if (transport is TcpTransport && !(transport as TcpTransport).Raw)
                    return new TcpDetectStrategy(this);
                if (transport.IsSerial || transport.IsFtdi)
                {
                    return new SerialDetectStrategy(this);
                }
                if (transport.IsFtdiSerial)
                {
                    return new FtdiDetectStrategy(this);
                }

                return new DetectStrategy(this);

        }

        public async Task<bool> DetectDevice()
        {
           return await _strategy.DetectDevice();

        }


        public Task[] StartAsync()
        {
            return _session.StartAsync();
        }

        public bool TryBaudRate(int scanRate)
        {
            return _session.TryBaudRate(scanRate);
        }
        #endregion

        #region Reply

        /// <summary>
        /// Packs queued commands into text blocks shorter than ChannelParams.BlockSize, sends each
        /// block in one call and gathers all ready replies. The timeout starts at 1000 ms per block
        /// and adds each command's Timeout divided by the running count cc, which is not reset
        /// between blocks; the sum is capped at 40000. With cc at 0, commands of 3000 and 2000 ms
        /// give 1000+3000/1+2000/2 = 5000.
        /// </summary>
        public async Task<IGreisReply[]> GetReplyAsync(IGreisCommand[] commands)
        {
            var readyReply = new List<IGreisReply>();

            var queue = new ConcurrentQueue<IGreisCommand>(commands);
            var cc = 0;

            while (queue.Count > 0)
            {
                var replies = new List<GreisReply>();
                var command = string.Empty;
                var augend = 1000;
                while (queue.TryPeek(out var cm))
                {
                    // Filled before the size check, so a command carries its comment even when it
                    // waits for the next block.
                    if (string.IsNullOrEmpty(cm.Comment))
                        cm.Comment = (_comCount++).ToString();
                    if (cm.GetCommand.Length + command.Length < ChannelParams.BlockSize)
                    {
                        if (!queue.TryDequeue(out cm)) break;
                        var c = cm.GetCommand;
                        command += c;
                        cc += 1;
                        augend += cm.Timeout / cc;
                        replies.Add(new GreisReply(cm.Comment, cm.IsList));
                        // A block is also closed once it expects more than 150 replies.
                        if (replies.Count > 150)
                            break;
                    }
                    else
                    {
                        // A command too big for the block waits for the next block rather than
                        // joining a partly filled one. It is sent alone when the block is empty.
                        if (!string.IsNullOrEmpty(command))
                            break;

                        command = cm.GetCommand;
                        augend += cm.Timeout;
                        replies.Add(new GreisReply(cm.Comment, cm.IsList));
                        if (!queue.TryDequeue(out cm)) break;
                    }
                }

                try
                {
                    if (!string.IsNullOrEmpty(command))
                    {
                        var readyReplies = await GetReplyAsync(command, replies.ToArray(), augend > 40000 ? 40000 : augend);
                        // A null result means timeout or failure, so no further blocks are sent
                        // and the replies gathered so far are returned.
                        if (readyReplies == null)
                            break;
                        readyReply.AddRange(readyReplies);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop moves on to the next block.
                    Logger.TraceError(ex);
                }
            }

            return readyReply.ToArray();
        }

        public async Task<IGreisReply[]> GetReplyAsync(string command, string comment, int timeout, bool isList = false)
        {
            return await GetReplyAsync(command, new[] { new GreisReply(comment, isList) }, timeout);
        }

        /// <summary>
        /// Starts a new batch. A still-pending wait is cancelled, so its caller gets null and only
        /// the newest call can receive replies. The queues are replaced under the lock before Send,
        /// so lines arriving at once land in the new batch.
        /// </summary>
        public async Task<IGreisReply[]> GetReplyAsync(string command, GreisReply[] replies, int timeout)
        {
            lock (_locker)
            {
                if (_taskCompletion != null && !_taskCompletion.Task.IsCompleted)
                {
                    _taskCompletion.TrySetCanceled();
                }
                _taskCompletion = new TaskCompletionSource<bool>();
                _waitingReplies = new Queue<IGreisReply>(replies);
                _readyReplies = new Queue<IGreisReply>();
            }
            try
            {

                using (var cancellationTokenSource = new CancellationTokenSource(timeout))
                {
                    // When the timeout elapses before ConsumeChunk sets the result, the await
                    // throws TaskCanceledException and null is returned.
                    cancellationTokenSource.Token
                        .Register(() =>
                        {
                            _taskCompletion.TrySetCanceled();
                        });
                    Send(command);
                    await _taskCompletion.Task;
                    return _readyReplies.ToArray();

                }

            }
            catch (TaskCanceledException ex)
            {
                Logger.TraceError(ex);
                return null;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                _taskCompletion.TrySetException(ex);
                return null;
            }

        }

        /// <summary>
        /// Returns the first reply, or null when the batch produced none.
        /// </summary>
        public async Task<IGreisReply> GetSingleReplyAsync(IGreisCommand command)
        {
            var replies = await GetReplyAsync(new[] { command });
            if (replies == null || replies.Length == 0)
                return null;
            return replies[0];
        }
        #endregion

        #region Send/Receive


        public void Send(string command)
        {
            _session.Send(command);
        }

        /// <summary>
        /// Feeds each incoming line to the reply at the head of the waiting queue. Lines are
        /// ignored when no batch is active or every reply is answered. A reply moves to the ready
        /// queue only when TryAddValue accepts the line and the reply reports IsReady, and the
        /// pending wait is released once the waiting queue is empty.
        /// </summary>
        public override void ConsumeChunk(IGreisLineReply data)
        {
            lock (_locker)
            {
                if (_taskCompletion == null || _waitingReplies.Count == 0)
                    return;
                var reply = _waitingReplies.Peek();
                if (reply == null)
                    return;

                if (reply.TryAddValue(data))
                    if (reply.IsReady)
                    {
                        _waitingReplies.Dequeue();
                        _readyReplies.Enqueue(reply);
                    }

                if (_waitingReplies.Count == 0)
                    _taskCompletion.TrySetResult(true);

            }
        }


        /// <summary>
        /// Orders sessions by ChannelParams.BlockSize. If this session has 1024 and the other 8192,
        /// the result is 1, so this one sorts after the other. Anything not a GnssSession also
        /// yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            var session = obj as GnssSession;
            if (session == null)
                return 1;
            if (session.ChannelParams.BlockSize > ChannelParams.BlockSize)
                return 1;
            if (session.ChannelParams.BlockSize == ChannelParams.BlockSize)
                return 0;
            return -1;
        }


        #endregion

        #region Close/Open

        /// <summary>
        /// Сoncrete session closing. No checks. No port restore. No commands send.
        /// WARNING : USE WITH CAUTION!
        /// </summary>
        public void Close()
        {
            // DestroyPipelines runs after the transport session closes and does nothing on a
            // second call.
            _session.Close();
            DestroyPipelines();
        }


        /// <summary>
        /// 1. Send "Before Close" commands list
        /// 2. Close session.
        /// </summary>
        public async Task CloseSessionAsync(bool closedByUser = true)
        {
            ClosedByUser = closedByUser;
      
            // The port is restored first. The before-close commands are sent only for user closes,
            // while the session is still open.
            await _strategy.RestorePort();
            if (closedByUser && BeforeCloseCommand != null)
            {
                var replies = await GetReplyAsync(BeforeCloseCommand);
                var replyOk = replies != null && replies.Length != 0 && replies.All(r => r.Ok);
            }

            await _session.CloseSessionAsync();
            DestroyPipelines();

        }

        /// <summary>
        /// Checks serial first, then IsBlt, then FTDI, where a baud rate below 1500000 picks the
        /// default block size and a higher one the maximum. IsNewUsb gets 8192 (1 &lt;&lt; 13), and
        /// any other transport gets the maximum.
        /// </summary>
        public ChannelParams GetChannelParams(TransportBase transport)
        {
            if (transport.IsSerial)
            {
                return new ChannelParams();
            }

            if (transport.IsBlt)
            {
                return new ChannelParams { BlockSize = Communication.Constants.BltBlockSize, MaxBuffer = Communication.Constants.BltMaxBuffer };
            }

            if (transport.IsFtdi)
            {
                if (transport.PortBaudRate < 1500000)
                {
                    return new ChannelParams { BlockSize = Communication.Constants.DefaultBlockSize };
                }
                else
                {
                    return new ChannelParams { BlockSize = Communication.Constants.MaxBlockSize };
                }
            }
            if (transport.IsNewUsb)
            {
                return new ChannelParams { BlockSize = (1 << 13) };
            }
            return new ChannelParams { BlockSize = Communication.Constants.MaxBlockSize };
            

        }

        public bool PortMatch()
        {
            return _session.PortMatch();
        }

        /// <summary>
        /// Waits one second after configuring before reporting success. On failure it stores the
        /// trimmed exception message in Error and returns false.
        /// </summary>
        public async Task<bool> ConfigurePort()
        {
            try
            {
                _session.ConfigurePort();
                await Task.Delay(1000);
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message.Trim();
                return false;
            }


        }


        #endregion
        #region Ping


        private CancellationTokenSource _cancellationTokenSource;

        public Queue<IGnssTask> WaitingTasks { get; } = new Queue<IGnssTask>();

        public bool IsWaitingTask => WaitingTasks.Count > 0;

        /// <summary>
        /// Stops any earlier ping, then hands Ping to TaskUtilities.Run with a three-second
        /// TimeSpan and this run's token. Cancellation and other errors are logged, not rethrown.
        /// </summary>
        public async Task StartPing()
        {
            StopPing();
            var cts = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                await TaskUtilities.Run(async () =>
                {
                    await Ping();
                }, TimeSpan.FromSeconds(3d), cts.Token);
            }
            catch (TaskCanceledException ex)
            {
                Logger.TraceError(ex);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                // A later StartPing has already stopped this run and put its own source here.
                if (_cancellationTokenSource == cts)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }

        public async Task Ping()
        {
            // A ping goes out only when more than 2900 ms have passed since the transport's last
            // data. At 3500 ms the ping command is sent, and the session is closed if no ready
            // reply comes back or the id read from it differs from Id.
            var timeAfterLastData = Math.Abs(DateTime.UtcNow.TimeOfDay.TotalMilliseconds - ComnSession.Transport.LastDataTod);
            if (timeAfterLastData <= 2900)
                return;
            var reply = await GetSingleReplyAsync(GreisParamUtilities.PingCommand);
            if (reply == null || !reply.IsReady || RcUtils.GetId(reply) != Id)
            {
                StopPing();
                Close();
            }
        }

        /// <summary>
        /// Clears the field after cancelling, so StartPing's finally block sees a different source
        /// and leaves disposal alone.
        /// </summary>
        public void StopPing()
        {
            TaskUtilities.CancelToken(_cancellationTokenSource);
            _cancellationTokenSource = null;
        }
        #endregion

        #region Destruction


        /// <summary>
        /// Disposes the links and the communication session; the flag makes repeated calls from
        /// Close, CloseSessionAsync and Dispose return at once.
        /// </summary>
        private void DestroyPipelines()
        {
            if (_pipelineDestroyed) return;
            _rawLinker?.Dispose();
            _messLinker?.Dispose();
            _replyLinker?.Dispose();
            _selfLinker?.Dispose();
            _messLinker?.Dispose();
            _mesDecoderLinker?.Dispose();
            _nullLinker?.Dispose();
            _session?.Dispose();
            _pipelineDestroyed = true;
        }

      

   

        #region IDisotable


        private bool _disposed;
        private bool _pipelineDestroyed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Ping stop and pipeline teardown happen only on an explicit Dispose; later calls return
        /// at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                if (_cancellationTokenSource != null)
                    StopPing();
                DestroyPipelines();
            }

            _disposed = true;
        }
        #endregion
        #endregion

    }
}
