/*
 * Wraps a communication session for a raw byte terminal. Bytes from the transport pass through a
 * chunk protocol into a broadcast block. That block feeds this consumer's own target block and any
 * further consumers linked through LinkToBroadcast, such as a file logger. Each received chunk is
 * decoded as UTF-8 into Data, which raises a property change for the view. Outgoing bytes and
 * commands go straight to the session, and disposal disposes that session.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Communication.Transport;
using LocalResources;
using Utilities;

namespace Controllers.Terminal
{
  public class TerminalSession : ChunkConsumer<byte>, IChunkBroadcaster<byte>, IClosableSession, INotifyPropertyChanged, IDisposable
  {
    private ICommunicationSession _session;
    private string _data;
    private bool _disposed;
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Completion propagates, so when the broadcast source completes, every linked consumer
    /// completes too.
    /// </summary>
    private readonly DataflowLinkOptions _linkOptions = new DataflowLinkOptions { PropagateCompletion = true };
    /// <summary>
    /// A null cloning function means every linked target receives the same chunk instance.
    /// </summary>
    public BroadcastBlock<IChunk<byte>> BroadcastBlock { get; } = new BroadcastBlock<IChunk<byte>>(null);

    /// <summary>
    /// The protocol is linked to the broadcast block, and the base consumer's block is set up with
    /// InitActionBlock before TargetBlock is linked. Incoming chunks then reach ConsumeChunk.
    /// </summary>
    public TerminalSession(TransportBase transport)
    {
      var casterProtocol = new ChunkProtocol<byte>(new RawChunkHandler());
      _session = new CommunicationSession<byte>(transport, casterProtocol);
      casterProtocol.LinkConsumer(BroadcastBlock);
    
      InitActionBlock();

      BroadcastBlock.LinkTo(TargetBlock, _linkOptions);
    }

    /// <summary>
    /// Builds the transport from the channel description through TransportFactory, then runs the
    /// main constructor.
    /// </summary>
    public TerminalSession(IChannelInfo info) : this(TransportFactory.CreateTransport(info))
    {
      
    }

    internal void Send(byte[] bytes)
    {
      _session.Send(bytes);
    }

    internal void Send(string command)
    {
      _session.Send(command);
    }

    #region IClosableSession

    public ConnectionProtocolType ProtocolType { get { return ConnectionProtocolType.Rcom; } }

    public string Data
    {
      get { return _data; }
      set
      {
        _data = value;
        RaisePropertyChanged("Data");
      }
    }

    public string ChannelInfo { get { return _session.ChannelInfo; } }
    public bool IsOpened { get { return true; } }
    public Task[] StartAsync()
    {
      return _session.StartAsync();
    }

    internal void Close()
    {
      _session.Close();
    }

    public async Task CloseSessionAsync()
    {
      await ((IClosableSession)_session).CloseSessionAsync();
    }

    #endregion

    public override void ConsumeChunk(byte[] data)
    {
      // Each chunk replaces Data rather than adding to it, so listeners see only the latest
      // chunk's text.
      Data = Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// Disposing the returned handle removes the link. TerminalViewModel uses this to detach its
    /// file logger.
    /// </summary>
    public IDisposable LinkToBroadcast(ITargetBlock<IChunk<byte>> consumer)
    {
      return BroadcastBlock.LinkTo(consumer, _linkOptions);
    }

    #region Implement IDisposable

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The session is disposed only on the explicit Dispose path. The finalizer path only marks the
    /// object disposed.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          if (_session != null) ((IDisposable)_session).Dispose();
        }

        _disposed = true;
      }
    }

    ~TerminalSession()
    {
      Dispose(false);
    }
    #endregion
  }
}
