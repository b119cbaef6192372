/*
 * Draws a radio spectrum as three bound curves (current, max and mean) on a chart. Amplitude is
 * held at MinAmp..MaxAmp dBm, and frequency is kept in kHz but labelled in MHz. Data arrives in
 * one of two ways. In live mode, InitDyn creates the shared collection, which AddSpecPoints and
 * ClearSpectrumPoints then change on the dispatcher thread. For a loaded file, ShowPlots or
 * FileLoaded copy a ReceiverRadioSpectrum's arrays into new collections. SavePlot relies on the
 * cursor markers that Init creates on its first call, so Init must run first; chart changes are
 * wrapped in BeginUpdate/EndUpdate pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AuxControls;
using C1.WPF.C1Chart;
using GnssSpectraControls;
using ModemSpectraData;
using SpectraInterfaces;
using Utilities;

namespace SpectraControls {
    public partial class RadioSpectrumPlot : IRadioSpectrumDynControl, ISpectrumControl, ISpectrumPlotControl, IFilter {
        /// <summary>
        /// The live collection made by InitDyn. It is null until then, so SpectrumData,
        /// AddSpecPoints and ClearSpectrumPoints need InitDyn first. ShowPlots does not replace it.
        /// </summary>
        private SmartCollection<ModemSpectrum> _spectrumData;
        /// <summary>
        /// Set once the cursor markers exist, so repeated Init calls don't add another marker
        /// layer.
        /// </summary>
        private bool _cursor;
        /// <summary>
        /// Marker following the mouse that labels the X value; _hmarker labels Y.
        /// </summary>
        private ChartPanelObject _vmarker;
        private ChartPanelObject _hmarker;

        /// <summary>
        /// The amplitude window, dBm, and the frequency units in a MHz: the receiver's "ms" messages
        /// and its scan range give whole dBm and kHz.
        /// </summary>
        public const int MinAmp = -140, MaxAmp = -40;
        public const double FreqPerMHz = 1e3;

        /// <summary>
        /// The view's own X and Y axes are hidden; freqAxis carries the MHz title and the tilted
        /// labels.
        /// </summary>
        public RadioSpectrumPlot() {
            InitializeComponent();
            freqAxis.Title = "MHz";
            freqAxis.AnnoAngle = -20;
            freqAxis.FontSize = 10;
            chart.View.AxisY.Visible = false;
            chart.View.AxisX.Visible = false;
        }

        /// <summary>
        /// Returns a snapshot array, so callers can enumerate it while points keep arriving; it
        /// throws if InitDyn hasn't run.
        /// </summary>
        public IEnumerable<ModemSpectrum> SpectrumData {
            get { return _spectrumData.ToArray(); }
        }

        public bool Filt { get; set; }

        public int NOut { get; set; }

        public bool IsCompleted { get; set; }

        /// <summary>
        /// Binds the three curves and fixes the amplitude window, MinAmp..MaxAmp dBm.
        /// </summary>
        public void Init(SmartCollection<ModemSpectrum> spectrumData,
            SmartCollection<ModemSpectrum> lastsSpectrum, SmartCollection<ModemSpectrum> meanSpectrum,
            ModemSpectrumParams modemParams)
        {
            BeginUpdate();
            // The amplitude window is reset on every call, which undoes any widening done by
            // SetMaxY.
            chart.View.AxisY.Min = MinAmp;
            chart.View.AxisY.Max = MaxAmp;

            freqPlot.ItemsSource = spectrumData;
            maxPlot.ItemsSource = lastsSpectrum;
            meanPlot.ItemsSource = meanSpectrum;
            
            EndUpdate();
            if (!_cursor) {
                AddCoursorMarkers();
                _cursor = true;
            }
            // Live mode passes null here, so the frequency axis and the status panel keep their
            // current settings.
            if (modemParams != null) {
                InitParam(modemParams);
            }
        }

        /// <summary>
        /// Frequency values are shown in MHz, e.g. 403000 kHz shows as 403. A zero MinFreq or MaxFreq
        /// skips the axis change. The control is hidden while the range changes and shown again
        /// even if it fails.
        /// </summary>
        public void InitParam(ModemSpectrumParams radioParams) {
            try {
                Visibility = Visibility.Hidden;
                BeginUpdate();
                if (radioParams.MinFreq != 0 && radioParams.MaxFreq != 0) {
                    freqAxis.DependentAxisConverter = val => val / FreqPerMHz;
                    // This order keeps Min at or below Max at each step. Moving up, e.g. from
                    // 0..100 to 403000..406000, sets Max first. Moving down, e.g. from
                    // 403000..406000 to 100..200, sets Min first.
                    if (chart.View.AxisX.Max < radioParams.MinFreq) {
                        chart.View.AxisX.Max = radioParams.MaxFreq;
                        chart.View.AxisX.Min = radioParams.MinFreq;
                    } else {
                        chart.View.AxisX.Min = radioParams.MinFreq;
                        chart.View.AxisX.Max = radioParams.MaxFreq;
                    }
                }
            }
            catch (Exception) {
            }
            finally {
                // Runs even after an exception, so the control is not left disabled or hidden, and
                // the settings still reach the status panel.
                EndUpdate();
                Visibility = Visibility.Visible;
                SetStatus(radioParams);
            }
        }

        public void InitDyn() {
            // Empty max and mean collections stay bound until UpdateMaxMeanPlots supplies real
            // ones. StartDate is in UTC to match the DateTime.UtcNow later passed to SetDate.
            _spectrumData = new SmartCollection<ModemSpectrum>();
            Init(_spectrumData, new SmartCollection<ModemSpectrum>(), new SmartCollection<ModemSpectrum>(), null);
            StartDate = DateTime.UtcNow;
        }

        public void ClearSpectrumPoints() {
            // Invoke blocks the caller until the UI thread has cleared the collection the chart is
            // bound to.
            Dispatcher.Invoke(new Action(() => _spectrumData.Clear()));
        }

        public void AddSpecPoints(ModemSpectrum[] values) {
            // Adds the points on the UI thread and blocks the caller until that is done.
            Dispatcher.Invoke(new Action(() => _spectrumData.AddRange(values)));
        }

        public DateTime StartDate { get; private set; }

        /// <summary>
        /// Shows StartDate and, unless date is default(DateTime), the elapsed time as whole hours
        /// and two-digit minutes. A 25 h 7 min span gives 25:07: hours don't wrap at 24 because
        /// Math.Floor(TotalHours) is used, while Minutes is only the 0–59 part.
        /// </summary>
        public void SetDate(DateTime date) {
            statusControl.start.Text = string.Format("{0}:{1}", StartDate.ToShortDateString(),
                                                     StartDate.ToShortTimeString());
            if (date != new DateTime()) {
                var span = date - StartDate;
                statusControl.time.Text = string.Format("{0}:{1:D2} ({2}.{3}.)", Math.Floor(span.TotalHours),
                                             span.Minutes, LocalResources.Properties.Resources.HourShort,
                                            LocalResources.Properties.Resources.MinShortString);
            }
            else {
                statusControl.time.Text = "-";
            }
            statusControl.Visibility= Visibility.Visible;
        }

        public void SetStatus(ModemSpectrumParams spectrumConditions) {
            try {
                // A null argument just clears the conditions panel's data context.
                statusControl.conditions.DataContext = spectrumConditions;
                statusControl.Visibility = Visibility.Visible;
            }
            catch(Exception) {
                // ignored
            }
        }

        protected bool Cashed { get; set; }

        void FitToView(object sender, RoutedEventArgs e) {
            FitToView();
        }

        void FitToView() {
            BeginUpdate();
            // A scale of 1 shows the full range on both axes.
            chart.View.AxisX.Scale = 1;
            chart.View.AxisY.Scale = 1;
            EndUpdate();
        }

        /// <summary>
        /// Each step changes both axes by 0.2, clamped to 0.2..1. Starting from 1, four zoom-ins
        /// reach the 0.2 floor, and further ones stay there.
        /// </summary>
        void Scale(bool zoomIn) {
            BeginUpdate();
            if (zoomIn) {
                chart.View.AxisX.Scale = Math.Max(0.2, chart.View.AxisX.Scale - 0.2);
                chart.View.AxisY.Scale = Math.Max(0.2, chart.View.AxisY.Scale - 0.2);
            }
            else {
                chart.View.AxisX.Scale = Math.Min(1, chart.View.AxisX.Scale + 0.2);
                chart.View.AxisY.Scale = Math.Min(1, chart.View.AxisY.Scale + 0.2);
            }
            EndUpdate();
        }

        /// <summary>
        /// Must be paired with EndUpdate. Between the two calls the chart defers redraws and the
        /// whole control is disabled.
        /// </summary>
        void BeginUpdate() {
            IsEnabled = false;
            chart.BeginUpdate();
            chart.Cursor = Cursors.Wait;
        }

        void EndUpdate() {
            chart.Cursor = Cursors.Arrow;
            chart.EndUpdate();
            IsEnabled = true;
        }

        void ChartMouseWheel(object sender, MouseWheelEventArgs e) {
            // Only deltas of exactly ±120 act: -120 zooms out and 120 zooms in. Any other delta is
            // ignored.
            switch (e.Delta) {
            case -120:
                Scale(false);
                break;
            case 120:
                Scale(true);
                break;
            }
        }

        /// <summary>
        /// Both markers share one panel layer and follow the mouse through
        /// ChartPanelAction.MouseMove.
        /// </summary>
        void AddCoursorMarkers() {
            var panel = new ChartPanel();
            _vmarker = CreateMarker(false);
            panel.Children.Add(_vmarker);
            _vmarker.Action = ChartPanelAction.MouseMove;
            _hmarker = CreateMarker(true);
            panel.Children.Add(_hmarker);
            _hmarker.Action = ChartPanelAction.MouseMove;
            chart.View.Layers.Add(panel);
        }

        /// <summary>
        /// A horizontal marker has a NaN X, so it spans the width and labels its Y value. A
        /// vertical marker has a NaN Y and labels X. The label binds to the marker's own DataPoint
        /// with up to two decimals, so -87.456 shows as -87.46.
        /// </summary>
        private ChartPanelObject CreateMarker(bool isHorizontal) {
            var cMarker = new ChartPanelObject {AxisX = chart.View.AxisX.Name, AxisY = ampAxis.Name};
            var border = new Border {
                BorderBrush = new SolidColorBrush(Colors.Chocolate),
                Padding = new Thickness(2)
            };
            var txt = new TextBlock {
                Foreground = new SolidColorBrush(Colors.DarkRed),
                FontSize = 10,
                FontStyle = FontStyles.Oblique,
                FontWeight = FontWeights.DemiBold
            };
            var binding = new Binding {
                Source = cMarker
            };

            if (isHorizontal) {
                border.BorderThickness = new Thickness(0, 0.2, 0, 0);
                border.Margin = new Thickness(0, -1, 0, 0);
                cMarker.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                binding.StringFormat = "{0:#.##}";
                binding.Path = new PropertyPath("DataPoint.Y");
                cMarker.DataPoint = new Point(double.NaN, 0.5);
            }
            else {
                border.BorderThickness = new Thickness(0.2, 0, 0, 0);
                border.Margin = new Thickness(-1, 0, 0, 0);
                cMarker.VerticalContentAlignment = VerticalAlignment.Stretch;
                binding.StringFormat = "{0:#.##}";
                binding.Path = new PropertyPath("DataPoint.X");
                cMarker.DataPoint = new Point(0.5, double.NaN);
            }

            txt.SetBinding(TextBlock.TextProperty, binding);
            border.Child = txt;
            // The marker visuals ignore hit testing, so mouse events reach the chart beneath them.
            border.IsHitTestVisible = false;
            cMarker.Content = border;
            return cMarker;
        }

        void ChartMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // When the plot is not zoomed (scale 1), the cursor is left as it is. Otherwise a hand
            // cursor shows until the button is released.
            if (Math.Abs(chart.View.AxisX.Scale - 1) < double.Epsilon) {
                return;
            }
            chart.Cursor = Cursors.Hand;
        }

        void ChartMouseButtonUp(object sender, MouseButtonEventArgs e) {
            chart.Cursor = Cursors.Arrow;
        }

        void ChartMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            chart.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Accepts only a ReceiverRadioSpectrum; any other type leaves the plot untouched. The max
        /// curve comes from MaxSpectrum, and LastSpectrum is not drawn. The dates are set before
        /// Init, so the status panel shows the file's time range.
        /// </summary>
        public void ShowPlots(SpectrumInfoBase receiverSpectrums)
        {
            var radioSpec = receiverSpectrums as ReceiverRadioSpectrum;
            if (radioSpec == null)
            {
                return;
            }
            var spectrumData = new SmartCollection<ModemSpectrum>();
            spectrumData.AddRange(radioSpec.Spectrums);
            var lastData = new SmartCollection<ModemSpectrum>();
            lastData.AddRange(radioSpec.MaxSpectrum);
            var meanSpectrum = new SmartCollection<ModemSpectrum>();
            meanSpectrum.AddRange(radioSpec.MeanSpectrum);
            StartDate = receiverSpectrums.date;
            SetDate(receiverSpectrums.EndDate);
            Init(spectrumData, lastData, meanSpectrum, radioSpec.Settings);
        } 

        public void ShowMax(bool check) {
            BeginUpdate();
            // Hidden, unlike Collapsed, keeps the element's place in layout.
            maxPlot.Visibility = check?Visibility.Visible:Visibility.Hidden;
            EndUpdate();
        }

        public void ShowMean(bool check) {
            BeginUpdate();
            meanPlot.Visibility =  check ? Visibility.Visible : Visibility.Hidden;
            EndUpdate();
        }

        public void SavePlots(string path) {
            // Nothing is written when neither the current curve nor the max curve has a source.
            // Otherwise the image goes to Radio.png in the given folder.
            if (freqPlot.ItemsSource == null && maxPlot.ItemsSource == null) {
                return;
            }
            SavePlot(path, "Radio");
        }

        /// <summary>
        /// SavePlots on the control's thread, so it may be awaited from any thread.
        /// </summary>
        public async System.Threading.Tasks.Task SavePlotsAsync(string path) {
            // The returned task completes once the save has run on the UI thread.
            await Dispatcher.InvokeAsync(() => SavePlots(path));
        }

        /// <summary>
        /// Markers and zoom buttons are hidden so the PNG shows only the plot, then shown again.
        /// Because every exception inside the try is caught, they are restored even when rendering
        /// or writing fails. An existing file of the same name is overwritten.
        /// </summary>
        public void SavePlot(string folder, string name) {
            var filename = System.IO.Path.Combine(folder, name) + ".png";
            _vmarker.Visibility = Visibility.Collapsed;
            _hmarker.Visibility = Visibility.Collapsed;
            scaleButtons.Visibility = Visibility.Collapsed;
            try {
                // At 96 dpi one pixel equals one device-independent unit. The image is 20 px
                // taller than the chart.
                var rtb = new RenderTargetBitmap((int)chart.ActualWidth, (int)chart.ActualHeight + 20, 96, 96, PixelFormats.Default);
                rtb.Render(chart);
                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                using (var file = new System.IO.FileStream(filename, System.IO.FileMode.Create)) {
                    pngEncoder.Save(file);
                }
            }
            catch(Exception) {
            }
            _vmarker.Visibility = Visibility.Visible;
            _hmarker.Visibility = Visibility.Visible;
            scaleButtons.Visibility = Visibility.Visible;
        }

        public void Clear() {
            try {
                // Empty collections replace the bound ones; the live _spectrumData is left as it
                // is.
                freqPlot.ItemsSource = new SmartCollection<ISpectrumValue>();
                maxPlot.ItemsSource = new SmartCollection<ISpectrumValue>();
                meanPlot.ItemsSource = new SmartCollection<ISpectrumValue>();
                ClearStatus();
                DataContext = null;
            }
            catch(Exception) {
            }
        }

        public void ClearStatus() {
            try {
                statusControl.Visibility = Visibility.Hidden;
            }
            catch(Exception) {
            }
        }

        /// <summary>
        /// Only widens the amplitude window to fit the current curve. With -140..-40 and data from
        /// -150 to -45, Min becomes -150 and Max stays -40. An empty curve changes nothing, and an
        /// exception from a null source or from non-ModemSpectrum items is caught.
        /// </summary>
        public void SetMaxY() {
            try {
                var spectrums = freqPlot.ItemsSource.Cast<ModemSpectrum>().ToList();
                if (spectrums.Count == 0) return;
                double maxValue = spectrums.Max(m => m.CurAmp);
                double minValue = spectrums.Min(m => m.CurAmp); 
                BeginUpdate();
                if(minValue < chart.View.AxisY.Min)
                    chart.View.AxisY.Min = minValue;
                if(maxValue > chart.View.AxisY.Max)
                    chart.View.AxisY.Max = maxValue;
                EndUpdate();
            }
            catch(Exception){}
        }

        /// <summary>
        /// Empty: this and the other bodiless members below have no effect on the radio plot.
        /// </summary>
        public void ApplyFilter(SpectrumMode mode, int resolution) {}

        public void ClearFilters() {}

        public void FileLoaded(SpectrumInfoBase receiverSpectrum) {
            // Runs ShowPlots on the UI thread; a spectrum of any other type becomes null there and
            // is ignored.
            Dispatcher.Invoke(new Action(() => ShowPlots(receiverSpectrum as ReceiverRadioSpectrum)));
        }

        public void AddHarmonic(DoubleOption harmonic) {}

        public void InitHarmonics(DoubleOption[] harmonics) {}

        public void ShowAgc(bool visibility) {}

        public void ShowFilt(bool visibility) {}

        public void ShowAjm(bool visibility) {}

        public void ShowMid(bool visibility) {}

        public void ShowPlots(ReceiverSpectrumFull receiverSpectrums)
        {
        }

        public void InitAdditional(GnssSpectraData.SpectrumCondition conditions, Device[] devices, DateTime date,
            string title = "GNSS spectrum") {
        }

        public void UpdateMaxMeanPlots(IEnumerable<ModemSpectrum> maxSpectrum,
                                       IEnumerable<ModemSpectrum> meanSpectrum) {
            // Replaces the max and mean sources on the UI thread, then updates the elapsed time to
            // now, in UTC like the StartDate set by InitDyn.
            Dispatcher.Invoke(new Action(() => {
                BeginUpdate();
                maxPlot.ItemsSource = maxSpectrum;
                meanPlot.ItemsSource = meanSpectrum;
                EndUpdate();
                SetDate(DateTime.UtcNow);
            }));
        }

        /// <summary>
        /// Pair with FastRenderPlotFinish. In between, the chart is hidden, input is disabled and
        /// the progress indicator runs.
        /// </summary>
        public void FastRenderPlotStart() {
            chart.Visibility = Visibility.Hidden;
            IsEnabled = false;
            progress.IsProgress = true;
        }

        public void FastRenderPlotFinish() {
            chart.Visibility = Visibility.Visible;
            IsEnabled = true;
            progress.IsProgress = false;
        }

        public void SelectBand(string band) {
        }

        public void UpdateBand(string b) {
        }

        public System.Threading.Tasks.Task Complete() {
            // Returns an already completed task, so awaiting it continues at once.
            return System.Threading.Tasks.Task.FromResult<object>(null);
        }

        public void FixYAxis(bool fix, int min, int max) {
        }
    }
}
