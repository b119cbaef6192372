/*
 * Connects a transport to a dataflow pipeline. The transport writes received byte arrays into a
 * buffer block, which feeds the protocol's source block and any consumers linked later. StartAsync
 * returns the transport's read task together with the buffer's completion. The other members
 * mostly pass port settings and login calls through to the transport, and disposal disposes the
 * transport at most once.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

using Utilities;

using Communication.Transport;
using System.Text;

namespace Communication
{
	public class CommunicationSession<T> : ICommunicationSession, IClosableSession, IDisposable
	{
		private ChunkProtocol<T> _protocol;
		private ISourceBlock<byte[]> _buffer = new BufferBlock<byte[]>();

		public TransportBase Transport { get; private set; }

		protected virtual ISourceBlock<byte[]> Buffer
		{
			get { return _buffer; }
		}

		public CommunicationSession(IChannelInfo info, ChunkProtocol<T> protocol)
			: this(TransportFactory.CreateTransport(info), protocol)
		{
		}

		public CommunicationSession(TransportBase transport, ChunkProtocol<T> protocol)
		{
			this.Transport = transport;
			
			_protocol = protocol;

			// Any target the transport already had is completed before this session's buffer
			// replaces it.
			if (this.Transport.Target != null)
			{
				((IDataflowBlock)this.Transport.Target).Complete();
			}

			// Buffer is exposed as a source, so it is cast; an override returning a block that is
			// not a target leaves Target null.
			this.Transport.Target = Buffer as ITargetBlock<byte[]>;

			// With PropagateCompletion, completing the buffer also completes the protocol's source
			// block.
			Buffer.LinkTo(_protocol.SourceBlock, new DataflowLinkOptions { PropagateCompletion = true });
		}

		/// <summary>
		/// A BufferBlock hands each message to only one linked target. With append false the
		/// consumer is placed ahead of existing links and is offered messages before the protocol.
		/// Disposing the returned handle unlinks it.
		/// </summary>
		public IDisposable LinkConsumer(ITargetBlock<byte[]> consumer, bool append = false)
		{
			return Buffer.LinkTo(consumer, new DataflowLinkOptions 
										   { 
											  PropagateCompletion = true ,
											  Append = append
											});
		}

		public virtual Task[] StartAsync()
		{
			return new []{this.Transport.AsyncRead(), ((IDataflowBlock)Buffer).Completion};
		}

		public void Send(byte[] bytes)
		{
			this.Transport.Send(bytes);
		}

		public void Send(string command)
		{
			this.Send(Encoding.UTF8.GetBytes(command));
		}

		/// <summary>
		/// Closes the transport and then waits for its current target, normally the buffer, to
		/// complete.
		/// </summary>
		public virtual async Task CloseSessionAsync()
		{
			Close();

			await ((IDataflowBlock)Transport.Target).Completion;
		}

		public virtual void Close()
		{
            if (this.Transport != null)
            {
                this.Transport.Close();
            }
        }

        public bool IsSerial
        {
            get { return Transport is SerialTransport && ((SerialTransport)Transport).IsSerial; }
        }

		public bool TryBaudRate(int baudRate)
		{
			// Returns false without changing anything when the baud rate can't change. If the
			// transport throws, the error is logged and false is returned.
			if (!Transport.IsBaudRateChangable)
				return false;

			try
			{
				Transport.PortBaudRate = baudRate;

				return true;
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex);

				return false;
			}
		}

		public string ChannelInfo { get { return Transport.ChannelInfo; } }

		public int PortBaudRate { get { return Transport.PortBaudRate; } }

        public string RtChannelInfo { get { return Transport.RtChannelInfo; } }

        private bool _disposed = false;

		public bool IsOpened 
		{
			get { return !_disposed && Transport.IsOpen; }
		}

		public int UserBaudRate { get { return Transport.UserBaudRate; } }

		public bool RtsEnable { get { return Transport.RtsEnable; } }

		public void ConfigurePort()
		{
			Transport.SetHandshake();

			Transport.SetBaudRate();
		}

		public void Login()
		{
			this.Transport.Login();
		}

		public void Password()
		{
			Transport.Password();
		}

		public bool PortMatch()
		{
			return Transport.PortMatch();
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The managed transport is disposed only from Dispose(), never from the finalizer; the
		/// flag turns repeat calls into no-ops and makes IsOpened false.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
                if (Transport != null)
                {
                    try
                    {
                        Transport.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceError(ex);
                    }
                }
			}

			_disposed = true;
		}

		~CommunicationSession()
		{
			Dispose(false);
		}
	}
}
