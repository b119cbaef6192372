/*
 * Holds download progress for data binding: Progress, ProgressInfo and ActionError raise
 * PropertyChanged with their own name on every set, even when the value is unchanged.
 * UpdateProgress is the feed, turning byte counts into a readable ProgressInfo line. Events are
 * raised on whichever thread calls the setter.
 */
using System;
using Utilities;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Threading;

namespace NetInterfaces
{
    public class DownloadingProgressState : IProgressState, INotifyPropertyChanged
    {
        private string _progressInfo = string.Empty;
        private string _actionError = string.Empty;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IProgressState impl

        private int _progress;
        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string ProgressInfo
        {
            get => _progressInfo;
            set
            {
                _progressInfo = value;
                RaisePropertyChanged("ProgressInfo");
            }
        }

        public string ActionError
        {
            get => _actionError;
            set
            {
                _actionError = value;
                RaisePropertyChanged("ActionError");
            }
        }

        private ConvertUtils.BytesConv _tot;

        public void UpdateProgress(long bytesReceived, long totalBytesToReceive, int progressPercentage)
        {
            var cur = ConvertUtils.ConvertBytes(bytesReceived);
            // The total is converted on the first call only and then cached, so
            // totalBytesToReceive from later calls is ignored and one instance tracks one
            // download.
            if (_tot == null) _tot = ConvertUtils.ConvertBytes(totalBytesToReceive);
            Progress = progressPercentage;
            // The text starts with the percentage, for example "42 (", followed by the current and
            // total sizes, each with two decimals and its unit; the decimal separator follows the
            // current culture.
            ProgressInfo = string.Format(CultureInfo.CurrentCulture, "{0} ({1:0.00} {2} / {3:0.00} {4})", progressPercentage, cur.Digit, cur.Unit, _tot.Digit, _tot.Unit);
        }
        #endregion

        /// <summary>
        /// A plain flag that, unlike the properties above, raises no PropertyChanged.
        /// </summary>
        public bool IsDownloadingCanceled { get; set; }
    }
}
