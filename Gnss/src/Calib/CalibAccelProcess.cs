/*
 * Drives accelerometer calibration one orientation at a time. Edge walks through the six entries
 * of Edges, and each step sends an edge-specific init command and waits until the progress report
 * shows that orientation at 100. Complete then advances the edge, or, on even edges, first hands
 * over to an attached, active gyro process. The run finishes only past the last edge and only when
 * every per-edge progress value is 100. Save and cancel run on the gyro process before this one.
 */
using Gnss.Greis;
using LocalResources.Properties;
using System.Linq;
using System.Threading.Tasks;

namespace Gnss.Calib
{
    public class CalibAccelProcess : CalibProcess
    {
        /// <summary>
        /// -1 means no edge is selected, so IsInited is false; CalibratedEdge uses -2 as its own
        /// unset value.
        /// </summary>
        private short _edge = -1;
        private const short _initEdge = -1;
        private short _calibratedEdge = -2;
        private bool _completed = false;
        private CalibGyroProcess _gyroProcess = null;

        public CalibAccelProgress AccelProgr
        {
            get { return CalibProgress as CalibAccelProgress; }
        }

        public short[] Edges { get; } = new short[] { 0, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Setting Edge also notifies IsInited, which is computed from it.
        /// </summary>
        public short Edge
        {
            get { return _edge; }
            set
            {
                _edge = value;
                RaisePropertyChanged(nameof(Edge));
                RaisePropertyChanged(nameof(IsInited));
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

        public bool Completed
        {
            get { return _completed; }
            set
            {
                _completed = value;
                RaisePropertyChanged(nameof(Completed));
            }
        }

        public CalibGyroProcess GyroProcess
        {
            get { return _gyroProcess; }
            set
            {
                _gyroProcess = value;
                RaisePropertyChanged(nameof(GyroProcess));
                RaisePropertyChanged(nameof(HasGyro));
            }
        }

        public bool HasGyro
        {
            get { return GyroProcess != null; }
        }

        public bool IsInited
        {
            get { return Edges.Contains(Edge); }
        }

        protected override IGreisCommand[] ProgressPack
        {
            get { return GreisParamUtilities.LevelsSendPackProgr; }
        }

        /// <summary>
        /// Built from the current Edge on each read, so it targets whichever orientation is
        /// selected at that moment.
        /// </summary>
        protected override IGreisCommand[] InitPack
        {
            get { return new IGreisCommand[] { GreisParamUtilities.InitLevelsCalibEdge(Edge) }; }
        }

        protected override IGreisCommand[] SavePack
        {
            get { return new GreisCommand[] { GreisParamUtilities.SaveLevelsCalib }; }
        }

        protected override IGreisCommand[] CancelPack
        {
            get { return new GreisCommand[] { GreisParamUtilities.InitLevelsCalib(false) }; }
        }

        /// <summary>
        /// Flags a wrong orientation: more than 20 percent collected for the current edge while the
        /// device reports another Orient. Example: Edge 2, Progress[2] of 35 and Orient 4 give
        /// true.
        /// </summary>
        public override bool IsError
        {
            get { return (AccelProgr != null &&
                            AccelProgr.CurrentProgress(Edge) > 20 &&
                            AccelProgr.Orient != Edge); }
        }

        /// <summary>
        /// Requires the reported orientation to equal Edge, so 100 percent on a different edge does
        /// not count.
        /// </summary>
        public override bool IsCompleted
        {
            get { return (AccelProgr != null && 
                            AccelProgr.Orient == Edge && 
                            AccelProgr.OrientProgress == 100); }
        }

        protected override CalibDeviceProgress ParseProgress(IGreisReply[] reply)
        {
            return GreisParamUtilities.ParseAccelProgressReply(reply);
        }

        /// <summary>
        /// Resets to the first edge and clears the gyro before the base initialization runs.
        /// </summary>
        public override void Init()
        {
            Completed = false;
            Edge = Edges.First();
            CalibratedEdge = -2;
            if (GyroProcess != null)
                GyroProcess.Clear();
            base.Init();
        }

        public override void Complete()
        {
            IsStarted = false;

            // Edge is held when the gyro is attached and active, Edge is even and the gyro's
            // CalibratedEdge is still below it; the gyro is marked ready instead. Once the gyro's
            // CalibratedEdge reaches Edge, a later Complete call moves on. Example: finishing edge
            // 2 while the gyro's CalibratedEdge is 0 keeps Edge at 2.
            if (IsCompleted)
            {
                CalibratedEdge = Edge;
                if (GyroProcess != null &&
                    GyroProcess.IsActivated &&
                    Edge % 2 != 1 &&
                    GyroProcess.CalibratedEdge < Edge)
                        GyroProcess.IsReady = true;
                else
                    Edge++;
            }

            // Example: after edge 5 completes, Edge becomes 6. Only if every entry of Progress is
            // 100 is the run marked completed, the edges reset to their unset values and the base
            // completion called. Otherwise Edge stays past the last edge.
            if (AccelProgr != null && Edge > Edges.Last())
            {
                if (AccelProgr.Progress.All(p => p == 100))
                {
                    Completed = true;
                    Edge = _initEdge;
                    CalibratedEdge = -2;
                    base.Complete();
                }
            }
        }

        public override async Task<string> StartCalibrate()
        {
            // Clears the gyro's StopTable before anything is sent.
            if (GyroProcess != null)
                GyroProcess.StopTable = false;

            // Sends the edge init command directly. A missing reply returns the localized error
            // string and a rejected one returns the receiver's trimmed raw text; in both cases the
            // base start is not run.
            var rps = await Receiver.SendParamPackAsync(new IGreisCommand[] { GreisParamUtilities.InitLevelsCalibEdge(Edge) });
            if (rps == null || rps.Length < 1)
                return Resources.CalibrationErrorString;
            if (!rps[0].Ok) return rps[0].Raw.Trim();

            return await base.StartCalibrate();
        }

        public override async Task<string> SaveCalibrate()
        {
            // The gyro's save result is discarded; only the base result is returned.
            if (GyroProcess != null && GyroProcess.IsActivated)
                await GyroProcess.SaveCalibrate();
            return await base.SaveCalibrate();
        }

        public override async Task<string> CancelCalibrate()
        {
            if (GyroProcess != null && GyroProcess.IsActivated)
                await GyroProcess.CancelCalibrate();
            return await base.CancelCalibrate();
        }
    }
}
