/*
 * Declares the session modes and the contract for one receiver session. A session carries identity
 * fields and a current mode. It exchanges GREIS commands and returns parsed replies, and it can
 * also send raw text. It exposes a dataflow source of messages that consumers link to through
 * filtered link methods, which return an IDisposable handle that UnlinkMessageBlockAsync accepts.
 * Each session also holds a queue of waiting tasks and a set of commands for before close.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Gnss.Greis;
using DorvoTor;
using Utilities;

namespace Gnss
  {
  public enum GnssSessionMode
    {
    /// <summary>
    /// Cmd and Idle have an empty localization key, while every other mode names a resource string.
    /// </summary>
    [LocalizedEnum("")]
    Cmd,
    [LocalizedEnum("FileTransferingString",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    File,
    [LocalizedEnum("MessageStreamString",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    MessageStream,
    [LocalizedEnum("LockedString",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    Exclusive,
    [LocalizedEnum("")]
    Idle,
    [LocalizedEnum("DaisyChainModeString",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    DaisyChain,
    [LocalizedEnum("GreisCommandsString",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    Manual,
    [LocalizedEnum("RealtimeLogging",
                 NameResourceType = typeof(LocalResources.Properties.Resources))]
    RealTimeLog

    }

  public interface IGnssSession : IDeviceSession, IDisposable
    {
    UUID Uuid { get; }
    ICommunicationSession ComnSession { get; }
    string Model { get; set; }
    string CurTerm { get; set; }
    string Id { get; set; }
    string Main { get; set; }
    string Board { get; set; }
    GnssSessionMode Mode { get; set; }
    ChannelParams ChannelParams { get; }
    Task CloseSessionAsync(bool closedByUser = true);

    Task<IGreisReply> GetSingleReplyAsync(IGreisCommand command);
    Task<IGreisReply[]> GetReplyAsync(IGreisCommand[] commands);
    Task<IGreisReply[]> GetReplyAsync(string command, string comment, int timeout, bool isList = false);
    Task<IGreisReply[]> GetReplyAsync(string command, GreisReply[] replies, int timeout);
    void Send(string command);
    Task<bool> ConfigurePort();

    bool ClosedByUser { get; set; }

    void SetBufferSizeforOmegaBlt(int omegaBltBlock);
    int RealSerialBaudRate { get; }
    string RtChannelInfo { get; }
    /// <summary>
    /// Consumers such as IndGyroStreamer link to this source directly with their own predicate.
    /// </summary>
    ISourceBlock<IGnssMessage> TelnerenRawSource { get; }

    void SetLogicalPort(char port);

    Task StartPing();
    void StopPing();

    IGreisCommand[] BeforeCloseCommand { get; set; }

    /// <summary>
    /// The three link methods differ as plain, epoch and non-epoch; each takes a predicate that
    /// decides which messages reach the consumer.
    /// </summary>
    IDisposable LinkFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions linkOptions, Predicate<IGnssMessage> predicate);
    void UnlinkMessageBlockAsync(IDisposable link);
    IDisposable LinkEpochFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions linkOptions, Predicate<IGnssMessage> predicate);
    IDisposable LinkNonEpochFilteredMessageBlock(ITargetBlock<IGnssMessage> consumer, DataflowLinkOptions dataflowLinkOptions, Predicate<IGnssMessage> predicate);

    /// <summary>
    /// Being a Queue, waiting tasks come out in the order they were added.
    /// </summary>
    Queue<IGnssTask> WaitingTasks { get; }
    bool IsWaitingTask { get; }
    }
  }
