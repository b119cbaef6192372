/*
 * Abstract base for byte transports that hand received data to a dataflow target block. Send wraps
 * the subclass SendBytes and turns any exception into the Error text plus a log entry instead of
 * letting it propagate. Close completes the target, and the dispose pattern runs Close at most
 * once, skipping it on the finalizer path. Every capability flag defaults to false except
 * RtsEnable, and the handshake, baud-rate, login and password hooks do nothing unless overridden.
 */
namespace Communication.Transport
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;
    using Utilities;

    public abstract class TransportBase : ITransport
    {
        private bool disposed = false;

        /// <summary>
        /// Receives each byte array passed to ProduceAsync and is completed by Close.
        /// </summary>
        public ITargetBlock<byte[]> Target { get; set; }

        public string Error { get; protected set; } = string.Empty;
        public char LogicalPort { get; set; }
        /// <summary>
        /// UTC time of day in milliseconds, taken at construction. It runs from 0 to just under
        /// 86400000 and wraps at midnight; for example, 01:00:00 UTC gives 3600000.
        /// </summary>
        public double LastDataTod { get; protected set; } = DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
        public object BlockSize { get; internal set; }

        public abstract string ChannelInfo { get; }

        /// <summary>
        /// Error keeps the last failure message; a later successful send does not clear it.
        /// </summary>
        public void Send(byte[] bytes)
        {
            try
            {
                this.SendBytes(bytes);
            }
            catch(IOException ex)
            {
                this.Error = ex.Message;
                Logger.TraceError(ex);
            }
            catch(TimeoutException ex)
            {
                this.Error = ex.Message;
                Logger.TraceError(ex);
            }
            catch(Exception ex)
            {
                this.Error = ex.Message;
                Logger.TraceError(ex);
            }
        }

        public abstract Task<bool> OpenAsync();
        public abstract bool Open();
        public abstract Task AsyncRead();
        public abstract void SendBytes(byte[] bytes);

        /// <summary>
        /// Completing the target tells downstream blocks that no more data will arrive. A null
        /// Target is skipped.
        /// </summary>
        public virtual void Close()
        {
            if(Target != null)
                Target.Complete();
        }

        /// <summary>
        /// Target must be set before data is produced, because SendAsync throws when its target is
        /// null.
        /// </summary>
        protected virtual async Task ProduceAsync(byte[] data)
        {
            await Target.SendAsync(data);
        }

        public virtual bool IsOpen { get; protected set; }

        public virtual int PortBaudRate { get; set; }
        /// <summary>
        /// This is a get-only auto property, so it reads 0 unless a subclass overrides it.
        /// </summary>
        public virtual int UserBaudRate { get; }

        public virtual Boolean IsBaudRateChangable
        {
            get { return false; }
        }

        public virtual Boolean IsSerial
        {
            get { return false; }
        }
        public virtual bool IsFtdi
        {
            get { return false; }
        }
        public virtual bool IsFtdiSerial
        {
            get { return false; }
        }
        public virtual bool IsBlt
        {
            get { return false; }
        }

        public virtual bool IsUsb
        {
            get { return false; }
        }
        public virtual bool IsNewUsb
        {
            get { return false; }
        }

        public virtual bool RtsEnable
        {
            get { return true; }
        }

        /// <summary>
        /// Defaults to the ChannelInfo text, but a subclass can override it separately.
        /// </summary>
        public virtual string RtChannelInfo
        {
            get { return this.ChannelInfo; }
        }

        public virtual bool PortMatch()
        {
            return true;
        }
        public virtual void SetHandshake()
        { }

        public virtual void SetBaudRate()
        { }
        public virtual void Login()
        { }
        public virtual void Password()
        { }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. Close runs only from Dispose() and not
        /// from the finalizer, where other managed objects such as Target may already have been
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (disposed)
            return;

          if (disposing)
          {
            Close();
          }

          disposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~TransportBase()
        {
          Dispose(false);
        }
    }
}
