using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers;
using Controllers.Receiver;
using Gnss.Calib;

namespace App
{
    /// <summary>
    /// Calibration of the receiver's accelerometer (edge by edge), compass and gyroscope: each runs with
    /// its progress until complete or cancelled, is saved on the receiver, and its result is read back
    /// and, when asked, written as reports (CSV and the report template) under the CalibTestFolder setting.
    /// </summary>
    public partial class CalibrationTab : UserControl
    {
        private CalibAccelProcess _accel;
        // The calibration running, cancelled by the Cancel button.
        private CalibProcess _running;

        public CalibrationTab()
        {
            InitializeComponent();
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        /// <summary>
        /// Calibrates the edge the receiver lies on; after the sixth the calibration is saved.
        /// </summary>
        private async void CalibrateAccel(object sender, RoutedEventArgs e)
        {
            if (Receiver == null || _running != null) return;
            if (_accel?.Receiver != Receiver.RcModel || !_accel.IsInited)
            {
                _accel = new CalibAccelProcess { Receiver = Receiver.RcModel };
                _accel.Init();
            }
            state.Text = "Edge " + _accel.Edge;
            // A failed or cancelled edge cancels the whole calibration on the receiver: the next starts anew.
            if (!await RunAsync(_accel, () => _accel.AccelProgr?.CurrentProgress(_accel.Edge) ?? 0))
            {
                _accel = null;
                return;
            }
            _accel.Complete();
            if (_accel.Completed)
                await SaveAsync(_accel, Receiver.LevelsUpdate, () => Receiver.Levels, Receiver.NeedAccelReoprt, "accel", "Accel");
            else
                state.Text = _accel.IsInited ? "Turn the receiver to edge " + _accel.Edge : LocalResources.Properties.Resources.CalibrationErrorString;
        }

        private async void CalibrateCompass(object sender, RoutedEventArgs e)
        {
            if (Receiver == null || _running != null) return;
            float.TryParse(variation.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var varnB);
            var compass = new CalibCompassProcess { Receiver = Receiver.RcModel, VarnB = varnB };
            compass.Init();
            if (await RunAsync(compass, () => (compass.CalibProgress as CalibCompassProgress)?.Progress ?? 0))
                await SaveAsync(compass, Receiver.CompassUpdate, () => Receiver.Compass, Receiver.NeedCompassReoprt, "compass", "Compass");
        }

        private async void CalibrateGyro(object sender, RoutedEventArgs e)
        {
            if (Receiver == null || _running != null) return;
            var gyro = new CalibGyroProcess { Receiver = Receiver.RcModel, IsActivated = true };
            gyro.Init();
            if (await RunAsync(gyro, () => (gyro.CalibProgress as CalibGyroProgress)?.Progress ?? 0))
                await SaveAsync(gyro, Receiver.GyroUpdate, () => Receiver.Gyro, Receiver.NeedGyroReoprt, "gyro", "Gyro");
        }

        private async void Cancel(object sender, RoutedEventArgs e)
        {
            if (_running == null) return;
            var error = await _running.CancelCalibrate();
            state.Text = error.Length > 0 ? error : "Cancelled";
        }

        /// <summary>
        /// Starts the calibration and reads its progress until it completes (true), fails or is cancelled.
        /// </summary>
        private async Task<bool> RunAsync(CalibProcess process, Func<float> progressOf)
        {
            _running = process;
            progress.Value = 0;
            try
            {
                var error = await process.StartCalibrate();
                if (error.Length > 0)
                {
                    UIUtilities.ShowErrorMessageBox(error);
                    return false;
                }
                while (process.IsStarted && !process.IsCompleted)
                {
                    await Task.Delay(500);
                    await process.UpdateProgressAsync();
                    progress.Value = progressOf();
                    if (!process.IsError) continue;
                    await process.CancelCalibrate();
                    UIUtilities.ShowErrorMessageBox(LocalResources.Properties.Resources.CalibrationErrorString);
                    return false;
                }
                return process.IsStarted && process.IsCompleted;
            }
            catch (Exception ex)
            {
                UIUtilities.ShowErrorMessageBox(ex.Message);
                return false;
            }
            finally
            {
                _running = null;
            }
        }

        /// <summary>
        /// Saves the calibration on the receiver, reads the result back and shows it; the reports go
        /// into the folder under the CalibTestFolder setting.
        /// </summary>
        private async Task SaveAsync(CalibProcess process, Func<Task> update, Func<CalibDevice> result, bool report, string folder, string reportName)
        {
            try
            {
                var error = await process.SaveCalibrate();
                if (error.Length > 0)
                {
                    UIUtilities.ShowErrorMessageBox(error);
                    return;
                }
                await update();
                var reportParams = result().ReportParams;
                state.Text = string.Join(Environment.NewLine, reportParams.Select(p => p.Key + ": " + p.Value));
                if (report) state.Text += Environment.NewLine + "Reports in " + WriteReports(reportParams, folder, reportName);
            }
            catch (Exception ex)
            {
                UIUtilities.ShowErrorMessageBox(ex.Message);
            }
        }

        private string WriteReports(Dictionary<string, string> reportParams, string folder, string reportName)
        {
            var date = DateTime.Now;
            var csv = new ReportGenerator(Receiver.RcModel.SpecificModel, Receiver.StaticInfo, date, reportParams, folder);
            csv.GenerateCalibReport();
            new ReportPdfGenerator(Receiver.RcModel.SpecificModel, Receiver.StaticInfo, date, reportParams, folder, reportName).GenerateCalibReport();
            return csv.ReportFolder;
        }
    }
}
