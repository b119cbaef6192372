using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DorvoTor;
using Gnss.Greis;
using GnssSpectraData;
using LocalResources.Properties;
using SpectraInterfaces;

namespace Gnss
{
    /// <summary>
    /// Collects a spectrum stream: the receiver's messages go through Transformation into spectrum
    /// values, which are handed to SpecTarget (a spectra view model's SpecAction). Collect orders
    /// the messages and waits for the last value, Stop disables them.
    /// </summary>
    public abstract class SpectrumBase : MessageStreamerBase, ISpectrum
    {
        private ActionBlock<ISpectrumValue[]> _output;
        private TaskCompletionSource<bool> _last = new TaskCompletionSource<bool>();

        protected SpectrumBase(IRcModel rcDriver)
        {
            RcDriver = rcDriver;
        }

        public IRcModel RcDriver { get; }
        protected GnssReceiver Receiver => RcDriver as GnssReceiver;

        /// <summary>
        /// The messages the collector orders.
        /// </summary>
        public virtual GreisCommand[] Messages => Em?.OfType<GreisCommand>().ToArray();

        protected TransformBlock<IGnssMessage, ISpectrumValue[]> Transformation { get; set; }
        public ITargetBlock<ISpectrumValue[]> SpecTarget { get; set; }
        public ISpectrumParams SpectrumParams { get; set; }
        public SpectrumInitParams SpectrumInitParams { get; private set; }
        public bool Initialized => SpectrumParams != null;
        public int LastValue { get; protected set; }
        public bool NotAvailable { get; protected set; }
        public bool IsCollecting { get; protected set; }
        public bool IsCanceled { get; protected set; }
        public string Error { get; protected set; }
        /// <summary>
        /// Ends true with the last value, false with a band not available, the end of the stream or Cancel.
        /// </summary>
        protected Task<bool> LastReceived => _last.Task;

        protected abstract void InitTransformBlock();

        /// <summary>
        /// After the block is linked to the session its values are passed on; the last one, a band
        /// not available, or the end of the stream ends the wait in Collect.
        /// </summary>
        public override async Task LinkToSession(IGnssSession session)
        {
            await base.LinkToSession(session);
            if (Transformation == null) return;
            _output = new ActionBlock<ISpectrumValue[]>(async v =>
            {
                if (v == null) return;
                if (v.Length > 0 && SpecTarget != null) await SpecTarget.SendAsync(v);
                if (NotAvailable || v.Any(LastMessage)) _last.TrySetResult(!NotAvailable);
            });
            Transformation.LinkTo(_output, new DataflowLinkOptions { PropagateCompletion = true });
            _ = _output.Completion.ContinueWith(t => _last.TrySetResult(false));
        }

        public async Task<bool> Init(SpectrumInitParams spectrumInitParams)
        {
            SpectrumInitParams = spectrumInitParams;
            SpectrumParams = null;
            IsCanceled = false;
            Error = await InitParams(spectrumInitParams);
            return string.IsNullOrEmpty(Error);
        }

        public virtual Task<string> InitParams(SpectrumInitParams spectrumInitParams)
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Starts the spectrum and waits until its last value has been handed on (or Cancel). It is
        /// collecting until Stop.
        /// </summary>
        public virtual async Task<bool> Collect()
        {
            IsCanceled = false;
            InitInternal();
            Error = await StartSpec();
            if (!string.IsNullOrEmpty(Error)) return false;
            IsCollecting = true;
            await LastReceived;
            return CheckValues();
        }

        public virtual Task<string> StartSpec(int? band = null)
        {
            return Task.FromResult(string.Empty);
        }

        public async Task<bool> Stop()
        {
            var res = await StopSpectrum();
            await Complete();
            IsCollecting = false;
            return res;
        }

        public virtual Task GetStatistic()
        {
            return Task.FromResult<object>(null);
        }

        public void Cancel()
        {
            IsCanceled = true;
            _last.TrySetResult(false);
        }

        /// <summary>
        /// Unlinks from the session and waits until every value taken has been handed on (a faulted
        /// stream ends it too).
        /// </summary>
        public override async Task Complete()
        {
            Unlink();
            Transformation?.Complete();
            if (_output != null) await Task.WhenAny(_output.Completion);
        }

        protected void InitInternal()
        {
            LastValue = 0;
            _last = new TaskCompletionSource<bool>();
        }

        protected async Task<bool> OrderSpecMessages()
        {
            return await RcDriver.OrderMessages(this);
        }

        protected virtual bool CheckValues()
        {
            if (LastValue == 0 && string.IsNullOrEmpty(Error))
                Error = Resources.NotAllDataString;
            return LastValue != 0;
        }

        /// <summary>
        /// The value numbered LastNum ends the spectrum (or the band).
        /// </summary>
        protected virtual bool LastMessage(ISpectrumValue spectrumValue)
        {
            return spectrumValue is SpectrumValue v && SpectrumParams != null && v.Num >= SpectrumParams.LastNum;
        }

        protected virtual async Task<bool> StopSpectrum()
        {
            if (Session != null) await RcDriver.DisableMessages(this);
            return true;
        }
    }
}
