using System;
using System.Threading;
using System.Threading.Tasks;
using Controllers.Receiver;
using NetInterfaces;
using Utilities;

namespace Controllers.Rtpk
{
    /// <summary>
    /// RTPK on a receiver: Collector records the epochs into a file on a port, Processor runs the
    /// job on that file and reads its report.
    /// </summary>
    public class RtpkViewModel : IRtpkViewModel
    {
        private CancellationTokenSource _update;

        public EpochCollector Collector { get; } = new EpochCollector();
        public RtpkProcessor Processor { get; } = new RtpkProcessor();

        /// <summary>
        /// Recording interval in seconds.
        /// </summary>
        public double Interval { get; set; } = 1;

        public async Task InitAsync(IGnssViewModel model)
        {
            await Collector.UpdateAsync(model);
            await Processor.InitAsync(model);
        }

        /// <summary>
        /// A new file named NewName is created on the port, recording starts and the file becomes
        /// the RTPK input.
        /// </summary>
        public async Task<OperationResult> StartCollectingAsync(IGnssViewModel model, char port)
        {
            var name = Collector.NewName;
            var res = await Collector.CreateFileAsync(model, name, port);
            if (res == OperationResult.Success)
                res = await Collector.StartFileAsync(model, port, Interval);
            if (res != OperationResult.Success)
                return res;
            await Collector.UpdateAsync(model);
            return await Processor.SetRtpkFileAsync(model, Collector.CurrentName);
        }

        public async Task<OperationResult> StopCollectingAsync(IGnssViewModel model, char port)
        {
            Collector.CurrentPort = port;
            return await Collector.StopFileAsync(model);
        }

        public async Task<OperationResult> ContinueCollectingAsync(IGnssViewModel model, char port)
        {
            var res = await Collector.ContinueCollectingAsync(model, port);
            return res == OperationResult.Success ? await Collector.StartFileAsync(model, port, Interval) : res;
        }

        public async Task<OperationResult> StartProcessingAsync(IGnssViewModel model)
        {
            return await Processor.StartProcessingAsync(model);
        }

        public void StopUpdate()
        {
            TaskUtilities.CancelToken(_update);
            _update = null;
        }

        /// <summary>
        /// Polls the job status and the epochs recorded every second until StopUpdate or until the
        /// job has ended.
        /// </summary>
        public async Task StartUpdateAsync(IGnssViewModel model)
        {
            StopUpdate();
            var cts = _update = new CancellationTokenSource();
            try
            {
                while (!cts.IsCancellationRequested && await Processor.UpdateAsync(model))
                {
                    await Collector.UpdateEpochsAsync(model);
                    await Task.Delay(1000, cts.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Stopped by StopUpdate.
            }
        }

        public async Task<string> GetReportAsync(IGnssViewModel model, string reportName)
        {
            return await Processor.GetReportFileAsync(model, reportName);
        }

        public async Task UpdateReportAsync(IGnssViewModel model, string lastReportFile)
        {
            await Processor.UpdateReportAsync(model, lastReportFile);
        }

        public async Task UpdateCollectorAsync(IGnssViewModel model)
        {
            await Collector.UpdateAsync(model);
        }
    }
}
