using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Controllers.Connections;
using LocalResources.Properties;
using NetInterfaces;
using Utilities;
using Environment = System.Environment;

namespace Controllers
{
    /// <summary>
    /// Contains methods for real time Logging jobs
    /// </summary>
    public class RealTimeLogger : IObservable<string>, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Hides the window.
        /// </summary>
        private const int SwHide = 0;

        /// <summary>
        /// The concelation token converting
        /// </summary>
        private CancellationTokenSource _concelationTokenConverting;

        /// <summary>
        /// ScheduleJob
        /// </summary>
        private readonly ScheduleJob _job;

        /// <summary>
        /// The command line
        /// </summary>
        private string _commandLine;

        /// <summary>
        /// The connect address
        /// </summary>
        private string _connectAddress;

        /// <summary>
        /// The Real Time Logging process
        /// </summary>
        private Process _realTimeLoggingProcess;

        /// <summary>
        /// The executable path
        /// </summary>
        private readonly string _exePath = Config.Instance.RealTimeLoggerPath;

        /// <summary>
        /// The rinex convert queue
        /// </summary>
        private readonly Queue<string> _rinexConvertQueue = new Queue<string>();

        /// <summary>
        /// The counter
        /// </summary>
        private int _counter = -1;

        /// <summary>
        /// The counter for user friendly represent
        /// </summary>
        public int CounterForState
        {
            // Counter starts at -1 and becomes 0 on the first "Log file closed", so this shows 1
            // after the first file, 2 after the second, and so on.
            get { return _counter + 1; }
        }

        /// <summary>
        /// The Last file
        /// </summary>
        private string _lastfile;

        /// <summary>
        /// The statistics monitor
        /// </summary>
        private Observable<string> _statisticMonitor = new Observable<string>();

        /// <summary>
        /// The statistics
        /// </summary>
        private string _statistics;

        /// <summary>
        /// The status
        /// </summary>
        private string _status;

        /// <summary>
        /// The is started
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// The disposed
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Shows the window.
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <param name="nCmdShow">The n command show.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd,
            int nCmdShow);

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers PropertyChanged is null and the notification is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets the cur term.
        /// </summary>
        /// <value>
        /// The cur term.
        /// </value>
        public string CurTerm { get; internal set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Gets or sets the counter.
        /// </summary>
        /// <value>
        /// The counter.
        /// </value>
        public int Counter
        {
            get { return _counter; }
            set
            {
                _counter = value;
                RaisePropertyChanged(nameof(Counter));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is started.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is started; otherwise, <c>false</c>.
        /// </value>
        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                _isStarted = value;
                RaisePropertyChanged(nameof(IsStarted));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeLogger"/> class.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="connectAddress">The connect address.</param>
        public RealTimeLogger(ScheduleJob job, string connectAddress)
        {
            _job = job;
            _connectAddress = connectAddress;
        }

        /// <summary>
        /// Gets the command line.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="path">The path.</param>
        /// <param name="connectionAddress">The local address.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">job
        /// or
        /// path
        /// or
        /// connectionAddress</exception>
        internal string GetCommandLine(ScheduleJob job, string path, string connectionAddress)
        {
            // Empty strings are rejected the same way as null, both as ArgumentNullException.
            if (job == null) { throw new ArgumentNullException(nameof(job)); }
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }
            if (string.IsNullOrEmpty(connectionAddress)) { throw new ArgumentNullException(nameof(connectionAddress)); }
            // The path is quoted so it stays one argument even with spaces. Trim removes the
            // separators left behind when the last job arguments come back empty.
            var format = string.Format(CultureInfo.InvariantCulture,
                "{0} {1} {2} \"{3}\" {4} {5} {6} {7} {8} {9}",
                Constants.RTAddress,
                connectionAddress,
                Constants.RTDir,
                path,
                job.GetRTLoggingCmdArgument(Constants.RTTimespan),
                job.GetRTLoggingCmdArgument(Constants.RTIntrval),
                job.GetRTLoggingCmdArgument(Constants.RTMessageOutput),
                job.GetRTLoggingCmdArgument(Constants.RTPrefix),
                job.GetRTLoggingCmdArgument(Constants.RTTimeout),
                job.GetRTLoggingCmdArgument(Constants.RTRinex)).Trim();
            return format;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // A trailing backslash is trimmed because inside quotes \" would escape the closing
            // quote. Spaces are removed from the address so it stays a single argument.
            _commandLine = GetCommandLine(_job, _job.Path.TrimEnd('\\'), _connectAddress.Replace(" ", ""));
            Logger.TraceInfo("RealTimeLogger Start _commandLine " + _commandLine);
            // The output directory must exist before the tool starts writing into it.
            if (!Directory.Exists(_job.Path))
            {
                Directory.CreateDirectory(_job.Path);
            }
            var periodtext = _job.PeriodEnum.GetLocalizedDescription();
            // For the Secondly period the text is built from the numeric period and the seconds
            // word rather than the enum description.
            if (_job.PeriodEnum == Periods.Secondly)
            {
                periodtext = string.Format(CultureInfo.CurrentCulture, "{0}, {1}.", _job.Period, Resources.SecondString);
            }
            CurTerm = string.Format(CultureInfo.CurrentCulture, Resources.StartRealTimeLoggingString, DateTime.Now, _connectAddress, periodtext, _job.Interval);
            // Resetting Counter and _lastfile keeps a restart from counting or deleting files of
            // the previous run.
            Counter = -1;
            _lastfile = string.Empty;
            // This call blocks until the logging tool exits and the final conversion has finished.
            StartRealTimeLogging();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Does nothing if logging was never started.
            if (_realTimeLoggingProcess != null)
            {
                StopRealTimeLogging();
            }
        }

        /// <summary>
        /// Stops the real time logging.
        /// </summary>
        internal void StopRealTimeLogging()
        {
            // Status becomes "Finished" even when there is no process.
            Status = "Finished";
            Logger.TraceInfo("StopRealTimeLogging");
            if (_realTimeLoggingProcess == null)
            {
                return;
            }
            try
            {
                // Any of these calls can throw once the process has already exited. The catch
                // absorbs that, and IsStarted is always cleared.
                _realTimeLoggingProcess.CloseMainWindow();
                _realTimeLoggingProcess.CancelErrorRead();
                _realTimeLoggingProcess.CancelOutputRead();
                _realTimeLoggingProcess.Kill();
            }
            catch (Exception)
            {
                // Error mean that process already killed.
            }
            finally
            {
                IsStarted = false;
            }
        }

        /// <summary>
        /// Starts the real time logging.
        /// </summary>
        internal void StartRealTimeLogging()
        {
            // A previous process is stopped before the field is replaced by a new one.
            if (_realTimeLoggingProcess != null)
            {
                StopRealTimeLogging();
            }
            try
            {
                // Redirecting output requires UseShellExecute to be false.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = _exePath,
                    Arguments = _commandLine,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    WindowStyle = ProcessWindowStyle.Normal,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                _realTimeLoggingProcess = new Process { StartInfo = processStartInfo };
                _realTimeLoggingProcess.StartInfo.Verb = "runas";
                // Handlers are attached before Start so that no early output or exit is missed.
                _realTimeLoggingProcess.ErrorDataReceived += RealTimeLoggingProcessErrorDataReceived;
                _realTimeLoggingProcess.OutputDataReceived += RealTimeLoggingProcessOutputDataReceived;
                _realTimeLoggingProcess.Exited += RealTimeLoggingProcessExited;
                // Without this the Exited event is never raised.
                _realTimeLoggingProcess.EnableRaisingEvents = true;
                _realTimeLoggingProcess.Start();
                IsStarted = true;
                // Asynchronous reading can begin only after Start.
                _realTimeLoggingProcess.BeginOutputReadLine();
                _realTimeLoggingProcess.BeginErrorReadLine();
                Status = "Logging";
                // The calling thread blocks here. The output and error handlers keep running on
                // other threads meanwhile.
                _realTimeLoggingProcess.WaitForExit();
                Status = "Finished";
                // Periodic conversion from StartRinexConvert is cancelled first, so the pass below
                // drains whatever is still queued.
                if (_concelationTokenConverting != null && !_concelationTokenConverting.IsCancellationRequested)
                {
                    _concelationTokenConverting.Cancel();
                }
                ConvertertToRinex();
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                // Always runs, so IsStarted is cleared even if Start threw.
                StopRealTimeLogging();
            }
        }

        /// <summary>
        /// Converts the queued log files to RINEX with the job's converter and RINEX version.
        /// </summary>
        internal void ConvertertToRinex()
        {
            var convertorPath = Path.Combine(Config.ExecutableDirectoryName, _job.RinexSettings.Convertor);
            // Drains the queue one file at a time. An empty entry ends the loop and leaves the
            // remaining entries queued.
            while (_rinexConvertQueue.Count > 0)
            {
                var outputFile = _rinexConvertQueue.Dequeue();
                if (string.IsNullOrEmpty(outputFile)) { break; }
                var commandLine = _job.RinexSettings.CommandLine;
                // The output directory is added only when the job's own command line has no -o=.
                // For job path C:\Data this appends " -o="C:\Data\Rin"".
                if (!commandLine.Contains("-o="))
                {
                    commandLine = commandLine + " -o=\"" + _job.Path + "\\Rin\"";
                }
                try
                {
                    // Argument order is input file, -v=version, then the job command line. Output
                    // is not redirected and the converter gets its own console window.
                    var convertProcessStartInfo = new ProcessStartInfo
                    {
                        FileName = convertorPath,
                        Arguments = "\"" + outputFile + "\" -v=" + _job.RinexSettings.RinexVersion + " " + commandLine,
                        RedirectStandardError = false,
                        RedirectStandardOutput = false,
                        WindowStyle = ProcessWindowStyle.Normal,
                        CreateNoWindow = false,
                        UseShellExecute = false
                    };
                    Logger.TraceInfo("Rinex Converter " + convertProcessStartInfo.Arguments);
                    var convertProccess = new Process { StartInfo = convertProcessStartInfo };
                    convertProccess.StartInfo.Verb = "runas";
                    convertProccess.Start();

                    // Conversions run one after another; the next starts only after this one
                    // exits.
                    convertProccess.WaitForExit();
                }
                catch (Exception ex)
                {
                    // A failed conversion is only logged. The file was already dequeued, so it is
                    // not retried.
                    Logger.TraceError(ex);
                }
            }
        }

        /// <summary>
        /// Handles the Exited event of the _realTimeLoggingProcess control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RealTimeLoggingProcessExited(object sender, EventArgs e)
        {
            // Signals completion to all subscribers before any file cleanup.
            Logger.TraceInfo("RealTimeLoggingProcessExited ");
            ExitedCalback();
            // Only with a file-count limit: files whose path contains the last started file name,
            // with '~' removed, are deleted.
            if (_job.FileCount > 0 && !string.IsNullOrEmpty(_lastfile))
            {
                DeleteLastFile(_job.Path, _lastfile.Trim('~'));
            }
        }

        /// <summary>
        /// Handles the ErrorDataReceived event of the _realTimeLoggingProcess control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        private void RealTimeLoggingProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Logger.TraceInfo("RealTimeLoggingProcessExited " + e.Data);
            // Null data marks the end of the error stream.
            if (e.Data == null)
            {
                return;
            }
            var error = e.Data;
            // An error line replaces any accumulated statistics text and is pushed to subscribers
            // at once.
            _statistics = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", Resources.ErrorString, error);
            StatisticCalback();
        }

        /// <summary>
        /// Deletes the last file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="lastfile">The lastfile.</param>
        private static void DeleteLastFile(string path, string lastfile)
        {
            // Matching is by substring over the top directory only, so any file whose path
            // contains the name is deleted.
            foreach (var file in Directory.GetFiles(path).Where(f => f.Contains(lastfile)))
            {
                try
                {
                    // A file that cannot be deleted does not stop deletion of the others.
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Handles the OutputDataReceived event of the _realTimeLoggingProcess control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        private void RealTimeLoggingProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Null marks the end of the stream. Empty lines are ignored.
            if ((e.Data == null) || (string.IsNullOrEmpty(e.Data)))
            {
                return;
            }
            try
            {
                // Hides the tool's main window again on every output line (a tool with no window has none to hide).
                if (_realTimeLoggingProcess.MainWindowHandle != IntPtr.Zero)
                    ShowWindow(_realTimeLoggingProcess.MainWindowHandle, SwHide);
                var str = e.Data;
                // Lines accumulate in _statistics until a marker line below pushes them out.
                _statistics += Encoding.UTF8.GetString(Encoding.Default.GetBytes(str)).TrimEnd();
                _statistics += Environment.NewLine;
                if (str.Contains("Log file started"))
                {
                    // The file name is the fifth space-separated word. Shorter lines leave
                    // _lastfile unchanged.
                    var s = str.Split(' ');
                    if (s.Length > 4)
                    {
                        _lastfile = s[4];
                    }
                    StatisticCalback();
                    return;
                }
                if (str.Contains("Log file closed"))
                {
                    // The first close moves Counter from -1 to 0.
                    Counter++;
                    StatisticCalback();
                    if (_job.Rinex)
                    {
                        // The file name is the text after the last ':', with '~' and spaces
                        // trimmed and ".telneren" appended.
                        var log = str.Split(':');
                        if (log.Length < 1)
                        {
                            return;
                        }
                        var infph = log.LastOrDefault();
                        if (string.IsNullOrEmpty(infph))
                        {
                            return;
                        }
                        _rinexConvertQueue.Enqueue(Path.Combine(_job.Path, infph.Trim('~').Trim() + ".telneren"));
                    }
                    // CounterForState is 1 after the first close, so with FileCount 3 Stop runs on
                    // the third close.
                    if ((_job.FileCount > 0) && (CounterForState >= _job.FileCount))
                    {
                        Stop();
                    }
                    return;
                }
                // "Stream check" lines push the accumulated text. Any other line keeps
                // accumulating.
                if (str.Contains("Stream check"))
                {
                    StatisticCalback();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <param name="outputMessages">The output messages.</param>
        /// <returns></returns>
        internal string GetExtension(OutputMessages outputMessages)
        {
            // The proprietary extension is lower-cased and all other formats use the upper-cased
            // RTCM3 extension.
            if (outputMessages == OutputMessages.Proprietary)
            {
                return Constants.TelnerenExtension.ToLowerInvariant();
            }
            return Constants.Rtcm3Extension.ToUpperInvariant();
        }

        /// <summary>
        /// Statistics the calback.
        /// </summary>
        public void StatisticCalback()
        {
            // Nothing is pushed for empty text. The buffer is cleared after each notification so
            // no line is sent twice.
            if (string.IsNullOrEmpty(_statistics))
            {
                return;
            }
            _statisticMonitor.Notify(_statistics);
            _statistics = string.Empty;
        }

        /// <summary>
        /// Exiteds the calback.
        /// </summary>
        public void ExitedCalback()
        {
            _statisticMonitor.NotifyCompleted();
        }

        /// <summary>
        /// Subscribes the specified observer.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <returns></returns>
        public IDisposable Subscribe(IObserver<string> observer)
        {
            return _statisticMonitor.Subscribe(observer);
        }

        /// <summary>
        /// Starts the rinex convert.
        /// </summary>
        /// <param name="period">The period.</param>
        public async Task StartRinexConvert(TimeSpan period)
        {
            // Only one periodic conversion runs at a time; any earlier one is cancelled before a
            // new one starts.
            if (_concelationTokenConverting != null)
            {
                TaskUtilities.CancelToken(_concelationTokenConverting);
            }
            _concelationTokenConverting = new CancellationTokenSource();
            try
            {
                await TaskUtilities.Run(() => ConvertertToRinex(), period, _concelationTokenConverting.Token);
            }
            catch (TaskCanceledException)
            {
                // Operation was stopped.
            }
            finally
            {
                // The field is cleared so the check in StartRealTimeLogging sees no running
                // conversion.
                if (_concelationTokenConverting != null)
                {
                    _concelationTokenConverting.Dispose();
                    _concelationTokenConverting = null;
                }
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// 	<c>true</c> to release both managed and unmanaged resources; <c>false</c>
        /// to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }
            // On the finalizer path no managed objects are touched.
            if (disposing)
            {
                if (_realTimeLoggingProcess != null)
                {
                    StopRealTimeLogging();
                }

                if (_concelationTokenConverting != null && !_concelationTokenConverting.IsCancellationRequested)
                {
                    _concelationTokenConverting.Cancel();
                    _concelationTokenConverting.Dispose();
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="RealTimeLogger"/> is reclaimed by garbage collection.
        /// </summary>
        ~RealTimeLogger()
        {
            Dispose(false);
        }
    }
}
