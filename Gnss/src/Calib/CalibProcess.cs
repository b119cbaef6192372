using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Gnss.Greis;
using LocalResources.Properties;

namespace Gnss.Calib
{
    /// <summary>
    /// One sensor calibration on a receiver: start (InitPack), poll progress (ProgressPack),
    /// save or cancel. Receiver must be set before any command is sent.
    /// </summary>
    public abstract class CalibProcess : INotifyPropertyChanged
    {
        private CalibDeviceProgress _calibProgress;
        private bool _isStarted;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IRcModel Receiver { get; set; }

        public CalibDeviceProgress CalibProgress
        {
            get { return _calibProgress; }
            // Also raises IsError and IsCompleted, because both are computed from this value and
            // have no setter of their own.
            protected set
            {
                _calibProgress = value;
                RaisePropertyChanged(nameof(CalibProgress));
                RaisePropertyChanged(nameof(IsError));
                RaisePropertyChanged(nameof(IsCompleted));
            }
        }

        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                _isStarted = value;
                RaisePropertyChanged(nameof(IsStarted));
            }
        }

        protected abstract IGreisCommand[] ProgressPack { get; }
        protected abstract IGreisCommand[] InitPack { get; }
        protected abstract IGreisCommand[] SavePack { get; }
        protected abstract IGreisCommand[] CancelPack { get; }
        protected abstract CalibDeviceProgress ParseProgress(IGreisReply[] reply);

        public virtual bool IsError => CalibProgress != null && CalibProgress.IsError;

        public virtual bool IsCompleted => CalibProgress != null && CalibProgress.IsCompleted;

        public virtual void Init()
        {
            CalibProgress = null;
            IsStarted = false;
        }

        public virtual void Complete()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Reads the progress once; the caller polls while IsStarted.
        /// </summary>
        public async Task<CalibDeviceProgress> UpdateProgressAsync()
        {
            // Assigns before returning so listeners see the new progress. A null progress makes
            // IsError and IsCompleted read false.
            CalibProgress = ParseProgress(await Receiver.SendParamPackAsync(ProgressPack));
            return CalibProgress;
        }

        /// <summary>
        /// An empty string means the receiver took the pack; otherwise its raw reply.
        /// </summary>
        protected async Task<string> SendPack(IGreisCommand[] pack)
        {
            var replies = await Receiver.SendParamPackAsync(pack);
            // A missing reply array, or fewer replies than commands, counts as failure and returns
            // the localized error text. For example, 3 commands with 2 replies fail.
            if (replies == null || replies.Length < pack.Length)
                return Resources.CalibrationErrorString;
            var failed = replies.FirstOrDefault(r => !r.Ok);
            // Only the first failing reply is returned, with surrounding whitespace trimmed.
            return failed == null ? string.Empty : failed.Raw.Trim();
        }

        public virtual async Task<string> StartCalibrate()
        {
            var res = await SendPack(InitPack);
            // IsStarted becomes true only when every reply was Ok, that is, when SendPack returned
            // an empty string.
            IsStarted = res.Length == 0;
            return res;
        }

        public virtual Task<string> SaveCalibrate()
        {
            return SendPack(SavePack);
        }

        public virtual async Task<string> CancelCalibrate()
        {
            // Cleared before sending, so IsStarted stays false even when the cancel pack fails.
            IsStarted = false;
            return await SendPack(CancelPack);
        }
    }
}
