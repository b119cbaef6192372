/*
 * Runs and monitors post-processing jobs on the receiver and loads their reports through the view
 * model. InitAsync reads the status and the current job number. StartProcessingAsync starts a job
 * only from the Ready state. UpdateAsync is polled and finishes an action when the receiver's job
 * number differs from the stored one. When a job has finished, GetResultAsync picks up its error
 * text and report file, and UpdateReportAsync parses that report from JSON into RtpkReport.
 * Properties raise change notifications, and the RtpkStatus setter also raises IsProcessing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Communication.Gnss;
using Controllers.Receiver;
using NetInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;

namespace Controllers.Rtpk
{
    public class RtpkProcessor : INotifyPropertyChanged
    {
        private RtpkReport _rtpkReport;
        private RtpkStatus _rtpkStatus;
        private string _curReport;
        private string _error;
        private string _procError;
        /// <summary>
        /// Holds the last job number seen. Starting at -1, it is overwritten by InitAsync or
        /// StartProcessingAsync.
        /// </summary>
        private int _jobNumber = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public RtpkReport RtpkReport
        {
            get => _rtpkReport;
            set
            {
                _rtpkReport = value;
                RaisePropertyChanged();
            }
        }

        public RtpkStatus RtpkStatus
        {
            get => _rtpkStatus;
            set
            {
                _rtpkStatus = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsProcessing));
            }
        }

        public string CurReport
        {
            get => _curReport;
            set
            {
                _curReport = value;
                RaisePropertyChanged();
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                RaisePropertyChanged();
            }
        }

        public string ProcError
        {
            get => _procError;
            set
            {
                _procError = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Queued and Processing both count as processing.
        /// </summary>
        public bool IsProcessing => RtpkStatus.State == RtpkState.Queued || RtpkStatus.State
                                 == RtpkState.Processing;

        public async Task InitAsync(IGnssViewModel model)
        {
            // The job number is stored here, so a later UpdateAsync counts a change from this
            // value as a finished job.
            RtpkStatus = await GetRtpkStatusAsync(model);
            _jobNumber = await GetRtpkJobAsync(model);
            await CheckState(model);
        }

        public async Task<OperationResult> SetRtpkFileAsync(IGnssViewModel model, string file)
        {
            Error = await model.SetRtpkFile(file);
            
            if(!string.IsNullOrEmpty(Error))
            {
                return OperationResult.Fail;
            }
            RtpkStatus = await GetRtpkStatusAsync(model);
            return OperationResult.Success;
        }

        public async Task<OperationResult> StartProcessingAsync(IGnssViewModel model)
        {
            RtpkStatus = await GetRtpkStatusAsync(model);
            // Processing can start only from the Ready state. Any other state fails without
            // changing the job.
            if (RtpkStatus.State != RtpkState.Ready)
                return OperationResult.Fail;
            
            // The old report and error are cleared before the new job, so values from an earlier
            // run are not shown.
            ClearStatus();
            _jobNumber = await GetRtpkJobAsync(model);
            // The receiver's current job number is read and written back. An error string from
            // that step fails the start.
            Error = await SetRtpkJobAsync(model, _jobNumber);
            if (!string.IsNullOrEmpty(Error))
                return OperationResult.Fail;
            RtpkStatus = await GetRtpkStatusAsync(model);
            return OperationResult.Success;
        }

        private void ClearStatus()
        {
            CurReport = string.Empty;
            ProcError = string.Empty;
        }

        public async Task GetResultAsync(IGnssViewModel model)
        {
            RtpkStatus = await GetRtpkStatusAsync(model);
            // The status's error description is copied even when it is empty, which clears any
            // earlier ProcError.
            ProcError = RtpkStatus.ErrorDescription;
            // The file list is refreshed first so the existence check sees the new report file.
            await model.RefreshFileList();
            if (!string.IsNullOrEmpty(RtpkStatus.LastReportFile) 
              && await model.CheckFileExists(RtpkStatus.LastReportFile))
            {
                CurReport = RtpkStatus.LastReportFile;
            }
        }

        internal async Task<bool> CheckLastFile(IGnssViewModel model)
        {
            bool isOk = !string.IsNullOrEmpty(RtpkStatus.FileName);
            if (isOk)
                isOk = await model.CheckFileExists(RtpkStatus.FileName);
            return isOk;
        }

        internal async Task CheckState(IGnssViewModel model)
        {
            // ReSharper disable once PossibleNullReferenceException
            var report = !string.IsNullOrEmpty(CurReport);
            // A report name whose file no longer exists on the receiver is cleared.
            if (report)
                report = !await model.CheckFileExists(CurReport);
            if (report)
            {
                CurReport = string.Empty;
            }

            var proc = !string.IsNullOrEmpty(CurReport);
            if (proc)
                proc = !await model.CheckFileExists(CurReport);
            if (proc)
            {
                ProcError = string.Empty;
            }
        }

        public async Task<string> GetReportFileAsync(IGnssViewModel model, string lastReportFile)
        {
            var isBad = string.IsNullOrEmpty(lastReportFile);
            if (!isBad)
                isBad = !await model.CheckFileExists(lastReportFile);
            if (isBad)
            {
                return string.Empty;
            }

            // An existing but empty report gives an empty string, the same as a missing one.
            if (await model.GetFileSizeAsync(lastReportFile) == 0)
            {
                return string.Empty;
            }

            // File content is read with a two-second timeout.
            return await model.GetFileContentAsync(lastReportFile, TimeSpan.FromSeconds(2));
        }

        public async Task UpdateReportAsync(IGnssViewModel model, string lastReportFile)
        {
            // ReSharper disable once PossibleNullReferenceException
            var isBad = string.IsNullOrEmpty(lastReportFile);
            if (!isBad)
                isBad = !await model.CheckFileExists(lastReportFile);
            if (isBad)
            {
                return;
            }

            var file = await GetReportFileAsync(model, lastReportFile);
            // Content starting with "ER" is treated as an error message from the receiver and is
            // stored in Error instead of being parsed.
            if (file.StartsWith("ER"))
            {
                Error = file;
                return;
            }

            var jobject = ParseJsonReport(file);
            RtpkReport = new RtpkReport() { Report = jobject };
        }

        private async Task<string> SetRtpkJobAsync(IGnssViewModel model, int jobNumber)
        {
            _jobNumber = jobNumber;
            return await model.SetRtpkJobAsync(jobNumber);
        }

        private async Task<int> GetRtpkJobAsync(IGnssViewModel model)
        {
            return await model.GetRtpkJobAsync();
        }

        private async Task<RtpkStatus> GetRtpkStatusAsync(IGnssViewModel model)
        {
            return await model.GetRtpkStatusAsync();
        }

        public JObject ParseJsonReport(string json)
        {
            // Throws if the text is not valid JSON.
            return JsonConvert.DeserializeObject<JObject>(json);
        }

        public async Task<bool> UpdateAsync(IGnssViewModel model)
        {
            var jobNumber = await GetRtpkJobAsync(model);
            RtpkStatus = await GetRtpkStatusAsync(model);

            // A job number different from the stored one means the job has ended. The result is
            // reported as Success when ErrorCode is 0 and Fail otherwise, and then the result is
            // collected.
            if (jobNumber != _jobNumber)
            {
                _jobNumber = jobNumber;
                model.FinishAction(RtpkStatus.ErrorCode==0 
                    ? OperationResult.Success : OperationResult.Fail);

                await GetResultAsync(model);

                // Returns false only when a finished job leaves the receiver Ready, and true in
                // every other case.
                return RtpkStatus.State != RtpkState.Ready;
            }
            if (RtpkStatus.State == RtpkState.Processing)
            {
                // While the receiver is processing, each poll signals the post-processing action
                // again.
                model.StartAction(ReceiverAction.PostProcessing);
            }

            return true;
        }
    }
}
