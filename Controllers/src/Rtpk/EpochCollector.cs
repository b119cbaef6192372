/*
 * Follows which receiver port is recording which file, and drives creating, starting, continuing
 * and stopping that recording through the view model. The Ports map, CurrentPort and CurrentName
 * are kept consistent and raise change notifications for binding. IsRecording is derived from them
 * and is raised whenever Ports or CurrentPort changes. UpdateAsync is the polling step. It
 * refreshes the file list, replaces Ports only when the receiver's map differs, reads the epoch
 * count, and then either adopts the recording port's file or resolves or clears the current
 * selection. Each command stores the receiver's error text in Error, and an empty string means
 * success.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Controllers.Receiver;
using NetInterfaces;

namespace Controllers.Rtpk
{
    public class EpochCollector : INotifyPropertyChanged
    {
        /// <summary>
        /// Maps a port letter to the name of the file it is recording.
        /// </summary>
        private Dictionary<char, string> _ports = new Dictionary<char, string>();
        private string _newName;
        private string _currentName;
        /// <summary>
        /// A value of (char)0 means no port is selected.
        /// </summary>
        private char _currentPort;
        private int _epochs;
        private string _error;
        private bool _isContinue;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public string NewName
        {
            get => _newName;
            set
            {
                _newName = value;
                RaisePropertyChanged();
            }
        }

        internal void SetNewName()
        {
            NewName = CurrentName;
        }

        public Dictionary<char, string> Ports
        {
            get => _ports;
            set
            {
                _ports = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsRecording));
            }
        }

        public string CurrentName
        {
            get => _currentName;
            set
            {
                _currentName = value;
                RaisePropertyChanged();
                // When a name is set while no port is selected, the port recording that file is
                // looked up, and the CurrentPort setter raises IsRecording. If no port matches,
                // FirstOrDefault returns (char)0.
                if (!string.IsNullOrEmpty(CurrentName) && CurrentPort == (char) 0)
                {
                    CurrentPort = Ports.Keys.FirstOrDefault(k => Ports[k] == CurrentName);
                }
                else
                {
                    RaisePropertyChanged(nameof(IsRecording));
                }
            }
        }

        public char CurrentPort
        {
            get => _currentPort;
            set
            {
                _currentPort = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsRecording));
            }
        }

        public int Epochs
        {
            get => _epochs;
            set
            {
                _epochs = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only when the selected port appears in the current recording map, so (char)0 gives
        /// false unless that key is present.
        /// </summary>
        public bool IsRecording => Ports.Keys.Contains(CurrentPort);

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                RaisePropertyChanged();
            }
        }

        public bool IsContinue
        {
            get => _isContinue;
            set
            {
                // Setting the same value again does nothing. Turning it on copies CurrentName into
                // NewName, and turning it off clears NewName.
                if (_isContinue == value) return;

                _isContinue = value;
                if (_isContinue)
                    NewName = CurrentName;
                else
                    NewName = string.Empty;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Ports is replaced only when the receiver reports a new port, a different file name for
        /// a port or fewer ports. Replacing it raises IsRecording.
        /// </summary>
        public async Task UpdatePorts(IGnssViewModel model)
        {
            var newPorts = await model.GetRecordingAsync();
            // A different count, a new port or a changed file name for a port each mark the map as
            // different.
            var isDiff = newPorts.Count != Ports.Count;
            foreach (var kvp in newPorts)
            {
                if (!Ports.ContainsKey(kvp.Key) || Ports[kvp.Key] != kvp.Value)
                {
                    isDiff = true;
                    break;
                }
            }
            if (isDiff) Ports = newPorts;
        }

        public async Task InitCurFileAsync(IGnssViewModel model, string curFile)
        {
            // ReSharper disable once PossibleNullReferenceException
            var isOk = string.IsNullOrEmpty(CurrentName);
            if (isOk)
                isOk = await model.CheckFileExists(curFile);

            if (isOk && Ports.Values.Any(c => c == curFile))
            {
                CurrentName = curFile;
            }
        }

        public async Task UpdateAsync(IGnssViewModel model)
        {
            await model.RefreshFileList();
            await UpdatePorts(model);
            // Epochs is read for CurrentPort before the selection is updated below, so it may
            // refer to the previously selected port.
            Epochs = await model.GetCurEpochAsync(CurrentPort); 

            // A port that is actively recording a named file takes priority, and its file becomes
            // the current name.
            if (IsRecording && !string.IsNullOrEmpty(Ports[CurrentPort]))
            {
                CurrentName = Ports[CurrentPort];
                return;
            }
            // ReSharper disable once PossibleNullReferenceException
            var isFile = !string.IsNullOrEmpty(CurrentName);
            if (isFile)
                isFile = await model.CheckFileExists(CurrentName);
            if (isFile)
            {
                // An existing file that no port records leaves CurrentPort at (char)0.
                CurrentPort = Ports.Keys.FirstOrDefault(k => Ports[k] == CurrentName);

            }
            else
            {
                // A missing or empty current file clears the port and both names.
                CurrentPort = (char)0;
                CurrentName = string.Empty;
                NewName = string.Empty;
            }
        }
        public async Task UpdateEpochsAsync(IGnssViewModel model)
        {
            if (CurrentPort != 0)
            {
                Epochs = await model.GetCurEpochAsync(CurrentPort);
            }
        }

        public async Task<OperationResult> CreateFileAsync(IGnssViewModel model, string name, char port)
        {
            // The port is stopped, and any file with the same name is deleted before a new one is
            // created on that port.
            await model.StoptFile(port);

            if (!string.IsNullOrEmpty(name))
            {
                await model.DeleteFile(name);
            }
            Error = await model.CreateFile(name, port);
            if (!string.IsNullOrEmpty(Error))
            {
                return OperationResult.Fail;
            }
            CurrentPort = port;
            return OperationResult.Success;
        }

        public async Task<OperationResult> StartFileAsync(IGnssViewModel model, char port, double interval)
        {
            // RTCM3 output to the file is configured before recording starts, and a failure in
            // that step stops the sequence.
            Error = await model.OutRtcm3ToFile(port);
            if (!string.IsNullOrEmpty(Error))
            {
                return OperationResult.Fail;
            }
            Error = await model.StartFile(port, interval);
            if (!string.IsNullOrEmpty(Error))
            {
                return OperationResult.Fail;
            }
            return OperationResult.Success;
        }

        public async Task<OperationResult> ContinueCollectingAsync(IGnssViewModel model, char port)
        {
            // Clearing IsContinue also clears NewName. The current file is then reused if it
            // exists, or created again under the same name.
            IsContinue = false;
            if (string.IsNullOrEmpty(CurrentName)) return OperationResult.Fail;
            if (await model.CheckFileExists(CurrentName))
            {
                return await SetFileAsync(model, CurrentName, port);
            }
            return await CreateFileAsync(model, CurrentName, port);
        }

        private async Task<OperationResult> SetFileAsync(IGnssViewModel model, string fileName, char port)
        {
            Error = await model.SetCurFile(fileName, port);
            // Port and name are updated even when SetCurFile reported an error.
            CurrentPort = port;
            CurrentName = fileName;
            return string.IsNullOrEmpty(Error)
                ? OperationResult.Success
                : OperationResult.Fail;
        }

        public async Task<OperationResult> StopFileAsync(IGnssViewModel model)
        {
            return await StopFileAsync(model, CurrentPort);
        }

        private async Task<OperationResult> StopFileAsync(IGnssViewModel model, char port)
        {
            Error = await model.StoptFile(port);
            // The selection is cleared even when stopping failed.
            CurrentPort = (char)0;
            return string.IsNullOrEmpty(Error)
                ? OperationResult.Success
                : OperationResult.Fail;
        }
    }
}
