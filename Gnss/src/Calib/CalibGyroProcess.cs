using Gnss.Greis;

namespace Gnss.Calib
{
    /// <summary>
    /// Gyroscope calibration, run between the edges of an accelerometer calibration
    /// (CalibAccelProcess): IsReady asks for it at the current edge, CalibratedEdge is the last
    /// edge it ran at.
    /// </summary>
    public class CalibGyroProcess : CalibProcess
    {
        private bool _isReady;
        /// <summary>
        /// -2 marks that no edge has been calibrated yet. Clear restores it.
        /// </summary>
        private short _calibratedEdge = -2;

        public bool IsActivated { get; set; }

        public bool StopTable { get; set; }

        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _isReady = value;
                RaisePropertyChanged(nameof(IsReady));
            }
        }

        public short CalibratedEdge
        {
            get { return _calibratedEdge; }
            set
            {
                _calibratedEdge = value;
                RaisePropertyChanged(nameof(CalibratedEdge));
            }
        }

        protected override IGreisCommand[] ProgressPack => GreisParamUtilities.GyroSendPackProgr;

        protected override IGreisCommand[] InitPack => GreisParamUtilities.StartGyroCalib(true, 0);

        /// <summary>
        /// Expression-bodied, so every access builds a new command array.
        /// </summary>
        protected override IGreisCommand[] SavePack => new IGreisCommand[] { GreisParamUtilities.SaveGyroCalib };

        protected override IGreisCommand[] CancelPack => new IGreisCommand[] { GreisParamUtilities.InitGyroCalib(false) };

        protected override CalibDeviceProgress ParseProgress(IGreisReply[] reply)
        {
            return GreisParamUtilities.ParseGyroProgressReply(reply);
        }

        /// <summary>
        /// Resets for a new run. Setting CalibProgress to null also raises IsError and IsCompleted,
        /// which then read false.
        /// </summary>
        public void Clear()
        {
            IsReady = false;
            CalibratedEdge = -2;
            CalibProgress = null;
        }
    }
}
