using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers;
using Controllers.Receiver;

namespace App
{
    /// <summary>
    /// Real-time logging of the receiver: the logger program (RealTimeLoggerPath setting) takes a channel
    /// of the receiver and writes its messages into files of the picked length in a picked folder; the
    /// lines it prints are shown as they come.
    /// </summary>
    public partial class RealTimeLogTab : UserControl
    {
        public RealTimeLogTab()
        {
            InitializeComponent();
            messages.ItemsSource = Enum.GetValues(typeof(OutputMessages));
            messages.SelectedItem = OutputMessages.Proprietary;
            period.ItemsSource = Enum.GetValues(typeof(Periods));
            period.SelectedItem = Periods._15min;
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        private void PickFolder(object sender, RoutedEventArgs e)
        {
            var path = UIUtilities.GetNewSaveFolderPath(folder.Text);
            if (!string.IsNullOrEmpty(path)) folder.Text = path;
        }

        private async void Start(object sender, RoutedEventArgs e)
        {
            var session = Receiver?.Sessions.FirstOrDefault();
            if (session == null || string.IsNullOrEmpty(folder.Text) || Receiver.RTLogger != null) return;
            double.TryParse(interval.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds);
            var job = new ScheduleJob
            {
                Path = folder.Text,
                Messages = (OutputMessages)messages.SelectedItem,
                Period = ScheduleJob.PeriodFromPeriodWrap((Periods)period.SelectedItem),
                Interval = seconds
            };
            lines.Clear();
            var logger = await Receiver.LockRealTimeChannel(session, job);
            if (logger == null)
            {
                UIUtilities.ShowErrorMessageBox("No channel of the receiver is free for real-time logging.");
                return;
            }
            logger.Subscribe(new LinesObserver(this));
        }

        private void Stop(object sender, RoutedEventArgs e) => Receiver?.ReleaseRealTimeChannel();

        /// <summary>
        /// Appends the logger's lines to the text box on the view's thread.
        /// </summary>
        private sealed class LinesObserver : IObserver<string>
        {
            private readonly RealTimeLogTab _tab;

            public LinesObserver(RealTimeLogTab tab)
            {
                _tab = tab;
            }

            public void OnNext(string value) => _tab.Dispatcher.BeginInvoke(new Action(() => _tab.lines.AppendText(value)));

            public void OnError(Exception error) => OnNext(error.Message + Environment.NewLine);

            public void OnCompleted()
            {
            }
        }
    }
}
