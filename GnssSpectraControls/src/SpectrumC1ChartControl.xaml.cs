/*
 * Plots one SpectrumData spectrum on a C1 chart and lets the user zoom, read cursor values,
 * filter, mark harmonics and overlay other bands. A caller chooses the older or newer scaling
 * through the constructor or SetSpecNew, calls InitAxes, then Init with the data, SetMax once the
 * points are known, and PostProcess to label values above the plot top. X values are point indices
 * that the dependent axes turn into frequencies or seconds, and Y values are raw amplitudes that
 * ampAxis divides by 10 or 100. Filtered series and inner-band overlays are extra chart children
 * found again by their Tag. Larger chart changes are wrapped in BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.WPF.C1Chart;
using GnssSpectraControls.Converters;
using GnssSpectraData;
using Utilities;

namespace GnssSpectraControls
{
    /// <summary>
    ///     Логика взаимодействия для SpectrumC1ChartControl.xaml
    /// </summary>
    public partial class SpectrumC1ChartControl
    {
        /// <summary>
        /// Set once the cursor markers exist, so repeated Init calls add them only once.
        /// </summary>
        private bool _cursor;
        private SpectrumData _spectrumData = new SpectrumData();
        /// <summary>
        /// Labels for points above the plot top, built by AddLargeValues; Init removes it from the
        /// chart and FloatScale reads its points.
        /// </summary>
        private XYDataSeries _dsLarge;
        private ChartPanelObject _vmarker;
        private ChartPanelObject _hmarker;

        /// <summary>
        /// LastNum is the index of the last point, so the count is one more: LastNum 2999 gives
        /// 3000.
        /// </summary>
        public int PointsCount => _spectrumData.LastNum + 1;
        public int SpecPoints => _spectrumData.SpectrumPoints.Count;
        public double MinFreq => _spectrumData.MinFreq;
        public double MinFreqRaw => _spectrumData.MinFreqRaw;
        public double FreqStep => _spectrumData.FreqStep;
        public double FreqStepRaw => _spectrumData.FreqStepRaw;
        public SpectrumData SpectrumData => _spectrumData;
        public double LastFreq => _spectrumData.LastFreqRaw;
        public double NAver => _nAver;
        /// <summary>
        /// Bands listed for overlay; ClearInnerBand removes each one's series using its Band as the
        /// tag.
        /// </summary>
        public SmartCollection<SpectrumData> InnerBands { get; } = new SmartCollection<SpectrumData>();
        public string Band => _spectrumData.Band;
        public bool IsWideBand => _spectrumData.IsWideBand;
        public bool IsComplexBand => _spectrumData.IsComplexBand;

        /// <summary>
        /// True while FloatScale has stretched the Y axis; only the fit-to-view button handler
        /// clears it, so FloatScale acts once until then.
        /// </summary>
        private bool _floatScale;
        private bool _agcVisibility;
        private bool _harmVisibility;
        private bool _midVisibility;
        private int _nAver;
        /// <summary>
        /// Selects the newer setup: amplitudes divided by 100 instead of 10, AGC, time and harmonic
        /// axes hidden, and the tick rule in SetMaxNew.
        /// </summary>
        private bool _newSpec;
        private bool _ajmVisibility;
        private bool _filtVisibility;

        /// <summary>
        /// Backing list for harmonic lines; a plain List raises no change events, so
        /// AddHarmonic(DoubleOption) rebinds it to harmAxis after each edit.
        /// </summary>
        private readonly List<Harmonic> _harmSource = new List<Harmonic>();

        public SpectrumC1ChartControl(bool newSpec = false)
        {
            InitializeComponent();
            _newSpec = newSpec;
            // Starts harmAxis empty; InitAxes binds it to _harmSource only in the older mode,
            // while AddHarmonic(DoubleOption) binds it in either mode.
            harmAxis.ItemsSource = new List<Harmonic>();
        }

        /// <summary>
        /// One multiple of a harmonic frequency; ToString gives the base and the multiplier, so
        /// Freq 10 with MultiplyFreq 1570 gives "10 * 157".
        /// </summary>
        private class Harmonic
        {
            public double Freq { get; set; }
            public double MultiplyFreq { private get; set; }
            public override string ToString() => $"{Freq} * {MultiplyFreq / Freq}";
        }

        internal void SetSpecNew(bool newSpec)
        {
            _newSpec = newSpec;
        }

        /// <summary>
        /// Newer setup: the plot Y top is 500 and ampAxis shows raw/100, so 500 reads as 5; the
        /// AGC, time and harmonic axes are hidden and the X maximum is left to SetMax.
        /// </summary>
        public void InitAxesNew()
        {
            chart.View.AxisY.Max = 500;
            chart.View.AxisX.Min = 0;
            chart.View.AxisY.Visible = false;
            chart.View.AxisX.Visible = false;

            ampAxis.DependentAxisConverter = val => val / 100;

            agcAxis.Visible = false;
            timeAxis.Visible = false;

            midAxis.AxisLine = new System.Windows.Shapes.Line() { StrokeThickness = 0 };
            harmAxis.AxisLine = new System.Windows.Shapes.Line() { StrokeThickness = 0 };
            harmAxis.Visible = false;
        }

        /// <summary>
        /// Must run before Init, since Init builds on these axis settings. In the older mode a raw
        /// Y of 0..500 reads 0..50 on ampAxis, and agcAxis runs the other way: raw 0 reads 100, raw
        /// 250 reads 50, raw 500 reads 0. Zero-thickness lines hide the axis lines of the time, mid
        /// and harmonic axes.
        /// </summary>
        public void InitAxes()
        {
            if (_newSpec)
            {
                InitAxesNew();
                return;
            }
            chart.View.AxisX.Min = 0;
            chart.View.AxisX.Max = 3000;
            chart.View.AxisY.Min = 0;
            chart.View.AxisY.Max = 500;
            chart.View.AxisY.Visible = false;
            chart.View.AxisX.Visible = false;

            ampAxis.DependentAxisConverter = val => val / 10;
            agcAxis.DependentAxisConverter = val => (500 - val) / 10 * 2;
            timeAxis.AxisLine = new System.Windows.Shapes.Line { StrokeThickness = 0 };
            midAxis.AxisLine = new System.Windows.Shapes.Line { StrokeThickness = 0 };
            harmAxis.AxisLine = new System.Windows.Shapes.Line { StrokeThickness = 0 };
            harmAxis.ItemsSource = _harmSource;
        }

        /// <summary>
        /// Swaps in new data and rebinds every plot to it. Filters and inner-band overlays are
        /// cleared first so nothing from the previous spectrum stays drawn. nAver is stored for
        /// SetMax and is also captured by the time axis converter for this call.
        /// </summary>
        public void Init(SpectrumData spectrumData, int nAver)
        {
            _nAver = nAver;
            ClearFilters();
            ClearInnerBand();
            _spectrumData = spectrumData;
            DataContext = _spectrumData;
            BeginUpdate();
            freqAxis.IsDependent = true;
            // X is a point index: MinFreq 1560, FreqStep 0.01 and index 1542 label as 1575.42. The
            // lambda reads the field, not a copy, so it follows a later Init.
            freqAxis.DependentAxisConverter = val => _spectrumData.MinFreq + val * _spectrumData.FreqStep;
            // Frequency span of the band, FreqStep times LastNum. For spans under 2 in magnitude
            // the major tick becomes a tenth of the span, rounded to 4 decimals, and the minor
            // tick half that: FreqStep 0.0005 with LastNum 3000 gives 1.5, major 0.15, minor
            // 0.075.
            var mdl = _spectrumData.MinFreq + _spectrumData.FreqStep * _spectrumData.LastNum - _spectrumData.MinFreq;
            if (Math.Abs(mdl) < 2)
            {
                freqAxis.MajorUnit = Math.Round(mdl / 10, 4);
                freqAxis.MinorUnit = freqAxis.MajorUnit / 2;
            }
            harmAxis.IsDependent = true;
            harmAxis.DependentAxisConverter = val => _spectrumData.MinFreq + val * _spectrumData.FreqStep;
            // Reference marks for midAxis: each key is a frequency and each value is the
            // multi-line label text drawn for it.
            midAxis.ItemsSource = new Dictionary<double, string>
            {
                {1575.42,"Gps1 | GalE1 | SBASL1"+Environment.NewLine+"BeiB1 | QZSSL1/L1S"+Environment.NewLine+"1575.42"},
                {1227.6,"Gps2 | QZSSL2"+Environment.NewLine+"1227.6"},
                {1176.45,"Gps5 | GalE5A | BeiB2A"+Environment.NewLine+"SBASL5 | QZSSL5S | IRNSSL5"+Environment.NewLine+"1176.45"},
                {1602.0,"Gln1"+Environment.NewLine+"1602.0"},
                {1246.0,"Gln2"+Environment.NewLine+"1246.0"},
                {1278.75,"GalE6 | QZSS LEX"+Environment.NewLine+"1278.75"},
                {1561.098,"BeiB1"+Environment.NewLine+"1561.098"},
                {1207.14,"GalE5B | BeiB2"+Environment.NewLine+"1207.14"},
                {1268.52,"BeiB3"+Environment.NewLine+"1268.52"},
                {1191.795,"GalE5"+Environment.NewLine+"1191.795"},
                {1202.025,"Gln3"+Environment.NewLine+"1202.025"}
            };
            midAxis.ItemsValueBinding = new System.Windows.Data.Binding("Key");
            midAxis.ItemsLabelBinding = new System.Windows.Data.Binding("Value");
            midAxis.IsDependent = true;
            midAxis.DependentAxisConverter = val => _spectrumData.MinFreq + val * _spectrumData.FreqStep;

            // A negative step means frequency falls as the index rises, so the three frequency
            // axes are drawn reversed.
            if (_spectrumData.FreqStep < 0)
            {
                freqAxis.Reversed = true;
                harmAxis.Reversed = true;
                midAxis.Reversed = true;
            }

            timeAxis.IsDependent = true;
            // Index to seconds: val/1000 times nAver, or val/2000 times nAver for wide bands;
            // index 3000 with nAver 2 gives 6 s, or 3 s when wide.
            timeAxis.DependentAxisConverter = val => IsWideBand ? val/2000*nAver: val/1000*nAver;

            // The three narrow plots share SpectrumPoints and the two wide plots share
            // SpectrumWidePoints; the AGC plots draw against agcAxis.
            freqPlot.ItemsSource = _spectrumData.SpectrumPoints;
            agcPlot.ItemsSource = _spectrumData.SpectrumPoints;
            agcPlot.AxisY = "agcAxis";
            agcMaxPlot.ItemsSource = _spectrumData.SpectrumPoints;
            agcMaxPlot.AxisY = "agcAxis";
            freqWidePlot.ItemsSource = _spectrumData.SpectrumWidePoints;
            agcWidePlot.ItemsSource = _spectrumData.SpectrumWidePoints;
            agcWidePlot.AxisY = "agcAxis";
            filtPlot.ItemsSource = _spectrumData.SpectrumAjmPoints;

            // Reapplies the stored AGC flag, since ClearFilters above made the AGC plots visible.
            SetAgcVisibility();
            // Drops the previous spectrum's over-range labels; PostProcess builds new ones.
            chart.Data.Children.Remove( _dsLarge);
            EndUpdate();
            if (_cursor) return;
            // Add the mouse-over markers (lines run the length of the plot and marker is a textblock that contains the X,Y values
          
            AddCoursorMarkers();
            _cursor = true;
        }

        /// <summary>
        /// Sizes the X axis to the point count once data is loaded; with one point or none nothing
        /// changes.
        /// </summary>
        public void SetMax()
        {
            if (PointsCount <= 1) return;

            chart.View.AxisX.Max = PointsCount;
            if (_newSpec)
            {
                SetMaxNew();
                return;
            }
            BeginUpdate();
            // Integer division: 3500 points with nAver 2 give 3 * 2 = 6 s, or 3 when wide.
            var mdl = PointsCount / 1000 * _nAver;
            timeAxis.Max = _spectrumData != null && _spectrumData.IsWideBand ? mdl / 2:mdl;
            // Above 8000 points the major frequency tick is fixed at 4.
            if (_spectrumData != null && PointsCount > 8000)
                freqAxis.MajorUnit = 4;
            EndUpdate();
            FitToView();
        }

        /// <summary>
        /// Keeps the X maximum SetMax already set and only doubles the major frequency tick beyond
        /// 12000 points; returns with no data or a single point (LastNum 0).
        /// </summary>
        public void SetMaxNew()
        {
            if (_spectrumData == null || _spectrumData.LastNum == 0) return;

            BeginUpdate();
            if (PointsCount > 12000)
                freqAxis.MajorUnit = freqAxis.MajorUnit*2;
            EndUpdate();
            FitToView();
        }

        /// <summary>
        /// Values above 500 lie over the plot top of 500 set in InitAxes, so each is shown as a
        /// label at Y 490, just under the top, at its own index. A point whose value equals the
        /// last kept one is skipped, so 520, 520, 530 adds two labels. Nothing is added when no
        /// value exceeds 500.
        /// </summary>
        private void AddLargeValues()
        {
            var valuesSource = new List<SpectrumPoint>();
            var valuesSourceY = new List<double>();
            foreach (var sp in _spectrumData.SpectrumPoints.Where(sp => sp.Spec > 500))
            {
                if (valuesSource.Count > 0)
                {
                    if (Math.Abs(sp.Spec - valuesSource.Last().Spec) < double.Epsilon) continue;
                }
                valuesSource.Add(sp);
                valuesSourceY.Add(490);
            }
            if (valuesSource.Count == 0) return;
            BeginUpdate();
            _dsLarge = new XYDataSeries
            {
                ChartType = ChartType.XYPlot,
                SymbolSize = new Size(0, 0),
                PointLabelTemplate = (DataTemplate)Resources["lblMax"],
                ItemsSource = valuesSource,
                XValueBinding = new System.Windows.Data.Binding("Number"),
                ValuesSource = valuesSourceY
            };
            chart.Data.Children.Add( _dsLarge);
            EndUpdate();
        }

        // Zoom: Mouse wheel event
        private void ChartMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only a delta of exactly one notch either way scales; other deltas are ignored. Wheel
            // up zooms in.
            switch (e.Delta)
            {
                case -120:
                    Scale(false);
                    break;
                case 120:
                    Scale(true);
                    break;
            }
        }

        #region Coursor

        /// <summary>
        /// Both markers share one panel layer over the plot and follow the mouse; the vertical one
        /// shows X, the horizontal one Y.
        /// </summary>
        private void AddCoursorMarkers()
        {
            var panel = new ChartPanel();
            _vmarker = CreateMarker(false);
            panel.Children.Add(_vmarker);
            _vmarker.Action = ChartPanelAction.MouseMove;
            _hmarker = CreateMarker(true);
            panel.Children.Add(_hmarker);
            _hmarker.Action = ChartPanelAction.MouseMove;
            chart.View.Layers.Add(panel);
        }

        // Create a marker
        private ChartPanelObject CreateMarker(bool isHorizontal)
        {
            var marker = new ChartPanelObject
            {
                AxisX = freqAxis.Name,
                AxisY = ampAxis.Name
            };

            // Marker appearance: A border with a text block that is bound to the location. Formatting is determined by StringFormat.
            var bdr = new Border
            {
                BorderBrush = new SolidColorBrush(Colors.Chocolate),
                Padding = new Thickness(2)
            };
            var tb = new TextBlock
            {
                Foreground = new SolidColorBrush(Colors.DarkRed),
                FontSize = 10,
                FontStyle = FontStyles.Oblique,
                FontWeight = FontWeights.DemiBold
            };
            var bnd = new System.Windows.Data.Binding
            {
                Source = marker
            };

            if (isHorizontal)
            {
                bdr.BorderThickness = new Thickness(0, 0.2, 0, 0);
                bdr.Margin = new Thickness(0, -1, 0, 0);
                marker.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                marker.VerticalAlignment = VerticalAlignment.Top;
                bnd.StringFormat = "{0:#.##}";
                bnd.Path = new PropertyPath("DataPoint.Y");
                marker.DataPoint = new Point(double.NaN, 0.5);
            }
            else
            {
                bdr.BorderThickness = new Thickness(0.2, 0, 0, 0);
                bdr.Margin = new Thickness(-1, 0, 0, 0);
                marker.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                bnd.StringFormat = "{0:#.####}";
                bnd.Path = new PropertyPath("DataPoint.X");
                marker.DataPoint = new Point(0.5, double.NaN);
            }
            tb.SetBinding(TextBlock.TextProperty, bnd);
            bdr.Child = tb;
            // Keeps the border and text from taking mouse hits over the chart.
            bdr.IsHitTestVisible = false;
            marker.Content = bdr;
            return marker;
        }
        #endregion

        #region Scale Control

        private void ChartMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The difference is cut to an int before the test, so any Scale above 0 and below 2,
            // such as 0.6 or 1.4, returns early; only outside that range does the hand cursor
            // show.
            if (Math.Abs((int)(chart.View.AxisX.Scale-1)) < double.Epsilon) return;
            chart.Cursor = Cursors.Hand;
        }

        private void ChartMouseButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chart.Cursor = Cursors.Arrow;
        }

        private void ChartMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chart.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Button handler: also ends a FloatScale stretch so FloatScale can run again.
        /// </summary>
        private void FitToView(object sender, RoutedEventArgs e)
        {
            _floatScale = false;
            FitToView();
        }

        /// <summary>
        /// Resets both axis scales to full view; AxisY.Max stays as FloatScale or FixYAxis last set
        /// it.
        /// </summary>
        private void FitToView()
        {
            BeginUpdate();
            chart.View.AxisX.Scale = 1;
            chart.View.AxisY.Scale = 1;
            EndUpdate();
        }

        /// <summary>
        /// Raises the Y top to the largest over-range value plus 10, so a highest label value of
        /// 730 gives 740 and those points become visible. Needs AddLargeValues to have found some;
        /// acts once until the fit-to-view handler clears the flag.
        /// </summary>
        private void FloatScale(object sender, RoutedEventArgs e)
        {
            if (_floatScale) return;
            if (_dsLarge == null || _dsLarge.ItemsSource == null || _dsLarge.ItemsSource.Cast<SpectrumPoint>().Count() == 0) return;
            BeginUpdate();
            chart.View.AxisY.Max = _dsLarge.ItemsSource.Cast<SpectrumPoint>().Max(sp => sp.Spec) + 10;
            chart.View.AxisY.Scale = 1;
            _floatScale = true;
            EndUpdate();
        }

        /// <summary>
        /// Each notch moves both scales by 0.2: from full view one zoom-in gives 0.8 and one
        /// zoom-out gives 1.2. No bounds are applied here.
        /// </summary>
        private void Scale(bool zoomIn)
        {
            BeginUpdate();
            if (zoomIn)
            {
                chart.View.AxisX.Scale -= 0.2;
                chart.View.AxisY.Scale -= 0.2;
            }
            else
            {
                chart.View.AxisX.Scale += 0.2;
                chart.View.AxisY.Scale += 0.2;
            }

            EndUpdate();
        }
        #endregion

        #region Update methods
        /// <summary>
        /// Pair with EndUpdate. Disables the control and shows a wait cursor while the chart
        /// batches changes.
        /// </summary>
        private void BeginUpdate()
        {
            IsEnabled = false;
            chart.BeginUpdate();
            chart.Cursor = Cursors.Wait;
        }

        /// <summary>
        /// Restores the arrow and re-enables the control whatever the nesting, so in FixYAxis the
        /// inner pair from FitToView re-enables the control before the outer batch ends.
        /// </summary>
        private void EndUpdate()
        {
            chart.Cursor = Cursors.Arrow;
            chart.EndUpdate();
            IsEnabled = true;
        }

        #endregion

        #region Output routines
        /// <summary>
        /// Only flags the data; nothing here redraws.
        /// </summary>
        internal void SetNotAvailable()
        {
            if (_spectrumData != null) _spectrumData.NotAvailable = true;
        }

        /// <summary>
        /// Call after the spectrum's points are filled, since it scans them for over-range values.
        /// </summary>
        public void PostProcess()
        {
            AddLargeValues();
        }

        /// <summary>
        /// min and max are in displayed units and are scaled back to raw Y by the ampAxis factor:
        /// -2 and 5 become -200 and 500 in the newer mode, -20 and 50 otherwise. With fix false the
        /// axis returns to automatic limits and the values are ignored.
        /// </summary>
        internal void FixYAxis(bool fix, int min, int max)
        {
            BeginUpdate();
            chart.View.AxisY.AutoMin = !fix;
            chart.View.AxisY.AutoMax = !fix;

            if (fix)
            {
                chart.View.AxisY.Min = _newSpec ? min*100 : min * 10;
                chart.View.AxisY.Max = _newSpec ? max*100 : max * 10;
            }
            FitToView();
            EndUpdate();
        }

        internal void HideSummary()
        {
            spectrumStatistic.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Writes name.png into folder, replacing any existing file; does nothing without points
        /// and relies on the markers Init creates. Markers and scale buttons are hidden for the
        /// shot, and the chart is laid out at 1180 by 780 and rendered at 96 dpi into a bitmap 20
        /// pixels larger each way. Any failure is swallowed, and the old size and hidden parts are
        /// restored afterwards.
        /// </summary>
        public void SavePlot(string folder, string name)
        {
            if (_spectrumData.SpectrumPoints.Count == 0) return;

            var filePath = Path.Combine(folder, name)+".png";

            _vmarker.Visibility = Visibility.Collapsed;
            _hmarker.Visibility = Visibility.Collapsed;
            scaleButtons.Visibility = Visibility.Collapsed;
            // Captured before the temporary layout so the finally block can put the chart back.
            var oldSize = new Size((int)chart.ActualWidth, (int)chart.ActualHeight);

            try
            {
                var size = new Size(1180, 780);
                chart.Measure(size);
                chart.Arrange(new Rect(size));
                var rtb = new RenderTargetBitmap((int)chart.ActualWidth + 20, (int)chart.ActualHeight + 20, 96, 96, PixelFormats.Default);

                rtb.Render(chart);

                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                using (var ms = new FileStream(filePath, FileMode.Create))
                {
                    pngEncoder.Save(ms);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                chart.Measure(oldSize);
                chart.Arrange(new Rect(oldSize));
            }
            _vmarker.Visibility = Visibility.Visible;
            _hmarker.Visibility = Visibility.Visible;
            scaleButtons.Visibility = Visibility.Visible;
        }
        #endregion

        #region Harmonics
        /// <summary>
        /// Adds one line for each multiple of harm from the band's lower edge up to, but not
        /// including, its upper edge; a negative step swaps the edges first. MinFreq 1560, step
        /// 0.01 and 3001 points give an upper edge of 1590.01; harm 10 starts at m 156 and adds
        /// 1560, 1570, 1580 and 1590. Only the list changes; the DoubleOption overload refreshes
        /// the axis.
        /// </summary>
        public void AddHarmonic(double harm, string description)
        {
            // A harmonic of 0 or less adds no lines: its multiples never pass the band's top.
            if (_spectrumData == null || harm <= 0) return;
            double min = _spectrumData.MinFreq;
            double max = _spectrumData.MinFreq + PointsCount * _spectrumData.FreqStep;
            if (_spectrumData.FreqStep < 0)
            {
                min = max;
                max = _spectrumData.MinFreq;
            }

            // First multiple that is not below the lower edge.
            var m = (int)Math.Ceiling(min / harm);
            var multiplyFreq = harm * m;
            while (multiplyFreq < max)
            {
                _harmSource.Add(new Harmonic
                {
                    Freq = harm,
                    MultiplyFreq = multiplyFreq
                });
                multiplyFreq = harm * ++m;
            }
        }

        /// <summary>
        /// Checked adds the harmonic unless one with the same frequency is already listed;
        /// unchecked removes every line with that frequency. The source is set to null and back so
        /// the axis rereads the plain list.
        /// </summary>
        public void AddHarmonic(DoubleOption harm)
        {
            if (harm.Checked)
            {
                if (!_harmSource.Any(f => Math.Abs(f.Freq - harm.Value) < double.Epsilon))
                {
                    AddHarmonic(harm.Value, harm.Description);
                }
            }
            else
            {
                foreach (var h in _harmSource.Where(f => Math.Abs(f.Freq - harm.Value) < double.Epsilon).ToList())
                {
                    _harmSource.Remove(h);
                }
            }
            BeginUpdate();
            harmAxis.ItemsSource = null;
            harmAxis.ItemsSource = _harmSource;
            EndUpdate();
        }
        #endregion

        /// <summary>
        /// Empties the shared point collection, gives freqPlot a new empty list and removes
        /// inner-band overlays; the other plots stay bound to the now empty collection.
        /// </summary>
        public void ClearPlotter()
        {
            BeginUpdate();
            _spectrumData.SpectrumPoints.Clear();
            freqPlot.ItemsSource = new List<SpectrumPoint>();
            ClearInnerBand();
            chart.UpdateLayout();
            EndUpdate();
        }

        #region Visibility
        /// <summary>
        /// Stores the flag so Init can reapply it, then applies it to the three AGC plots.
        /// </summary>
        public void ShowAGC(bool visibility)
        {
            _agcVisibility = visibility;
            SetAgcVisibility();
        }

        public void ShowFilt(bool visibility)
        {
            _filtVisibility = visibility;
            SetFiltVisibility();
        }

        public void ShowAjm(bool visibility)
        {
            _ajmVisibility = visibility;
            SetAjmVisibility();
        }

        public void SetAgcVisibility()
        {
            agcPlot.Visibility = _agcVisibility ? Visibility.Visible : Visibility.Collapsed;
            agcWidePlot.Visibility = _agcVisibility ? Visibility.Visible : Visibility.Collapsed;
            agcMaxPlot.Visibility = _agcVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetFiltVisibility()
        {
            filtPlot.Visibility = _filtVisibility ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// This flag shows or hides freqPlot, the main narrow spectrum plot.
        /// </summary>
        public void SetAjmVisibility()
        {
            freqPlot.Visibility = _ajmVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The flag is stored even when the axis is not created yet.
        /// </summary>
        public void ShowHarm(bool visibility)
        {
            _harmVisibility = visibility;
            if (harmAxis == null) return;
            SetHarmVisibility();
        }

        private void SetHarmVisibility()
        {
            harmAxis.Visible = _harmVisibility;
        }

        public void ShowMid(bool visibility)
        {
            _midVisibility = visibility;
            if (harmAxis == null) return;
            SetMidVisibility();
        }

        private void SetMidVisibility()
        {
            midAxis.Visible = _midVisibility;
        }
        #endregion

        /// <summary>
        /// Replaces any earlier filter with stepped series from ApplayAverage: the spectrum in the
        /// mode colour, the AGC maximum in red (created collapsed) and the AGC minimum in blue,
        /// plus a wide spectrum series for wide bands. Each ApplayAverage call builds a separate
        /// list. All carry the Tag "filered", which ClearFilters matches exactly. The raw spectrum
        /// and AGC plots are hidden while a filter shows.
        /// </summary>
        public void ApplyFilter(SpectraInterfaces.SpectrumMode mode, int resolution)
        {
            ClearFilters();
            var dsFreq = new XYDataSeries
            {
                ChartType = ChartType.Line,
                XValueBinding = new System.Windows.Data.Binding("Number"),
                ValueBinding = new System.Windows.Data.Binding("Spec"),
                ConnectionStrokeThickness = 0.5,
                ConnectionStroke = SetFilteredColor(mode),
                Display = SeriesDisplay.None,
                Tag = "filered",
                ItemsSource = ApplayAverage(mode,resolution,_spectrumData.SpectrumPoints),
                Label = mode + " " + resolution,
            };

           
            var dsMax = new XYDataSeries
            {
                ChartType = ChartType.Line,
                XValueBinding = new System.Windows.Data.Binding("Number"),
                ValueBinding = new System.Windows.Data.Binding("AgcMax"),
                ConnectionStrokeThickness = 0.5,
                ConnectionStroke = Brushes.Red,
                AxisY = "agcAxis",
                Display = SeriesDisplay.None,
                Tag = "filered",
                ItemsSource = ApplayAverage(mode, resolution, _spectrumData.SpectrumPoints),
                Label = mode + " " + resolution,
                Visibility = Visibility.Collapsed
            }; 
            var dsMin = new XYDataSeries
            {
                ChartType = ChartType.Line,
                XValueBinding = new System.Windows.Data.Binding("Number"),
                ValueBinding = new System.Windows.Data.Binding("AgcMin"),
                ConnectionStrokeThickness = 0.5,
                ConnectionStroke = Brushes.Blue,
                AxisY = "agcAxis",
                Display = SeriesDisplay.None,
                Tag = "filered",
                ItemsSource = ApplayAverage(mode, resolution, _spectrumData.SpectrumPoints),
                Label = mode +" "+ resolution,
            };

            BeginUpdate();
            chart.Data.Children.Add(dsFreq);
            chart.Data.Children.Add(dsMax);
            chart.Data.Children.Add( dsMin);

            if (_spectrumData.IsWideBand)
            {
                var dsFreqWide = new XYDataSeries
                {
                    ChartType = ChartType.Line,
                    XValueBinding = new System.Windows.Data.Binding("Number"),
                    ValueBinding = new System.Windows.Data.Binding("Spec"),
                    ConnectionStrokeThickness = 0.5,
                    ConnectionStroke = SetFilteredColor(mode),
                    Display = SeriesDisplay.None,
                    Tag = "filered",
                    ItemsSource = ApplayAverage(mode, resolution, _spectrumData.SpectrumWidePoints),
                    Label = mode + " " + resolution
                };
                chart.Data.Children.Add(dsFreqWide);
            }

            freqPlot.Visibility = Visibility.Hidden;
            freqWidePlot.Visibility = Visibility.Hidden;
            agcPlot.Visibility = Visibility.Hidden;
            agcMaxPlot.Visibility = Visibility.Hidden;
            EndUpdate();
        }

        /// <summary>
        /// max draws in firebrick, min in dark green, and any other mode in sienna.
        /// </summary>
        public static Brush SetFilteredColor(SpectraInterfaces.SpectrumMode mode)
        {
            Brush brush;
            switch (mode)
            {
                case SpectraInterfaces.SpectrumMode.max:
                    brush = new SolidColorBrush(Colors.Firebrick);
                    break;
                case SpectraInterfaces.SpectrumMode.min:
                    brush = new SolidColorBrush(Colors.DarkGreen);
                    break;
                default:
                    brush = new SolidColorBrush(Colors.Sienna);
                    break;
            }
            return brush;
        }

        /// <summary>
        /// Splits the points, in order, into groups of resolution and turns each group into two
        /// points at its first and last Number carrying the group's combined values, so each group
        /// draws as a flat step. Resolution 4 over points 0..7 gives points at 0, 3, 4 and 7. A
        /// group is also closed early when a point's Number reaches PointsCount.
        /// </summary>
        private IEnumerable<SpectrumPoint> ApplayAverage(SpectraInterfaces.SpectrumMode mode, int resolution, IEnumerable<SpectrumPoint> spectrumPoints)
        {
            var res = new List<SpectrumPoint>();
            var buf = new List<SpectrumPoint>();
            foreach (var sp in spectrumPoints)
            {
                buf.Add(sp);
                if (buf.Count == resolution || sp.Number >= PointsCount)
                {
                    var spec = GetSpec(buf, mode);
                    var max = GetAgcMax(buf, mode);
                    var min = GetAgcMin(buf, mode);
                    res.AddRange(new List<SpectrumPoint>
                    {
                        new SpectrumPoint
                        {
                            AgcMax = max,
                            AgcMin = min,
                            Number = buf.First().Number,
                            Spec = spec
                        }, 
                        new SpectrumPoint
                        {
                            AgcMax = max,
                            AgcMin = min,
                            Number = buf.Last().Number,
                            Spec = spec
                        }

                    });
                    buf.Clear();
                }
            }
            return res;
        }

        /// <summary>
        /// Called only with a non-empty group, so Max, Min and Average always have input; NaN
        /// values are not filtered here.
        /// </summary>
        private static double GetSpec(IEnumerable<SpectrumPoint> buf, SpectraInterfaces.SpectrumMode mode)
        {
            switch (mode)
            {
                case SpectraInterfaces.SpectrumMode.max:
                    // max takes the group maximum, min the minimum, and every
                    // other mode the average. This matches the AGC helpers below.
                    return buf.Select(s => s.Spec).Max();
                case SpectraInterfaces.SpectrumMode.min:
                    return buf.Select(s => s.Spec).Min();
                default:
                    return buf.Select(s => s.Spec).Average();
            }
        }

        /// <summary>
        /// NaN readings are dropped before combining; if the whole group is NaN the result is NaN
        /// instead of an exception from an empty sequence.
        /// </summary>
        private static double GetAgcMax(IEnumerable<SpectrumPoint> buf, SpectraInterfaces.SpectrumMode mode)
        {
            switch (mode)
            {
                case SpectraInterfaces.SpectrumMode.max:
                    return buf.Select(s => s.AgcMax).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Max();
                case SpectraInterfaces.SpectrumMode.min:
                    return buf.Select(s => s.AgcMax).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Min();
                default:
                    return buf.Select(s => s.AgcMax).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Average();
            }
        }

        /// <summary>
        /// Same rule as GetAgcMax, applied to AgcMin.
        /// </summary>
        private static double GetAgcMin(IEnumerable<SpectrumPoint> buf, SpectraInterfaces.SpectrumMode mode)
        {
            switch (mode)
            {
                case SpectraInterfaces.SpectrumMode.max:
                    return buf.Select(s => s.AgcMin).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Max();
                case SpectraInterfaces.SpectrumMode.min:
                    return buf.Select(s => s.AgcMin).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Min();
                default:
                    return buf.Select(s => s.AgcMin).Where(s => !double.IsNaN(s)).DefaultIfEmpty(double.NaN).Average();
            }
        }
        /// <summary>
        /// Removes every series tagged "filered", copying the matches to a list first because
        /// removing while enumerating Children would change the collection. Then shows the four raw
        /// plots again, whatever the AGC flag says.
        /// </summary>
        public void ClearFilters()
        {
            foreach (var ds in 
                chart.Data.Children.OfType<FrameworkElement>().Select(frEl => new { frEl, ds = frEl as XYDataSeries }).Where(a => a.ds != null &&(string)a.ds.Tag == "filered").Select(a => a.ds).ToList())
            {
                chart.Data.Children.Remove(ds);
            }
            freqPlot.Visibility = Visibility.Visible;
            freqWidePlot.Visibility = Visibility.Visible;
            agcPlot.Visibility = Visibility.Visible;
            agcMaxPlot.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Labels read as seconds; values past timeAxis.Max, as SetMax sets it, are hidden.
        /// </summary>
        private void TimeAxisAnnoCreated(object sender, AnnoCreatedEventArgs e)
        {
            var tbl = e.Label as TextBlock;
            if (tbl == null) return;
            tbl.Text = $"{e.Value}s. ";
            if (e.Value > timeAxis.Max)
                tbl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Wide-band variant hides negative values instead of values past the maximum.
        /// </summary>
        private void TimeWideAxisAnnoCreated(object sender, AnnoCreatedEventArgs e)
        {
            var tbl = e.Label as TextBlock;
            if (tbl == null) return;
            tbl.Text = $"{e.Value}s. ";
            if (e.Value < 0)
                tbl.Visibility = Visibility.Hidden;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only a complex band can hold other bands; for others this is false.
        /// </summary>
        internal bool IsIntersected(SpectrumData sp)
        {
            return _spectrumData.IsComplexBand && _spectrumData.IsIntersected(sp);
        }

        /// <summary>
        /// Draws another band over this chart by mapping its point numbers onto this chart's index
        /// scale. numOffset is where this chart's MinFreq falls on the other band's grid;
        /// subtracting it and scaling by the step ratio gives this chart's index. With this MinFreq
        /// 1560, step 0.01 and the other at 1570, step 0.02, numOffset is -500, so point 0 becomes
        /// 500, then 1000, which labels as 1570.
        /// </summary>
        public void AddInnerBand(SpectrumData sp, string tag)
        {
            var numOffset = (MinFreq - sp.MinFreq) / sp.FreqStep;
            var nums = sp.SpectrumPoints.Select(p => p.Number - numOffset);
            if (Math.Abs(sp.FreqStep - FreqStep) > double.Epsilon)
            {
                nums = nums.Select(num => num / FreqStep * sp.FreqStep);
            }
            // Select is deferred, so positions and values are read from the other band's points
            // when the chart enumerates them.
            var values = sp.SpectrumPoints.Select(p => p.Spec);
            var ds = new XYDataSeries
            {
                ChartType = ChartType.Line,
                Label = sp.BandToLower,
                XValuesSource = nums,
                ValuesSource = values,
                ConnectionStroke = BandToColorConverter.BandToColor(sp.Band),
                Tag = tag,
            };
            chart.Data.Children.Add(ds);

            // Wide bands get a second series in the same colour tagged with "wide" appended, which
            // RemoveInnerBand also looks for.
            if (!sp.IsWideBand) return;

            var numsWide = sp.SpectrumWidePoints.Select(p => p.Number - numOffset);
            if (Math.Abs(sp.FreqStep - FreqStep) > double.Epsilon)
            {
                numsWide = numsWide.Select(num => num / FreqStep * sp.FreqStep);
            }
            var valuesWide = sp.SpectrumWidePoints.Select(p => p.Spec);
            var dsWid = new XYDataSeries
            {
                ChartType = ChartType.Line,
                Label = sp.BandToLower,
                XValuesSource = numsWide,
                ValuesSource = valuesWide,
                ConnectionStroke = ds.ConnectionStroke,
                Tag = tag+"wide",
            };
            chart.Data.Children.Add(dsWid);
        }

        /// <summary>
        /// Removes the first series with the tag and the first with the tag plus "wide".
        /// </summary>
        public void RemoveInnerBand(string tag)
        {
            var chart1 = chart.Data.Children.FirstOrDefault(ch => ch.Tag!=null && ch.Tag.ToString() == tag);
            chart.Data.Children.Remove(chart1);
            var chart2 = chart.Data.Children.FirstOrDefault(ch => ch.Tag != null && ch.Tag.ToString() == tag+"wide");
            chart.Data.Children.Remove(chart2);
        }

        /// <summary>
        /// Uses each listed band's Band as the tag.
        /// </summary>
        public void ClearInnerBand()
        {
            foreach (var sp in InnerBands)
            {
                RemoveInnerBand(sp.Band);
            }
        }

        /// <summary>
        /// Each band check box carries its SpectrumData as DataContext and the series tag in Tag.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var box = sender as FrameworkElement;
            if (box == null) return;
            var sp = box.DataContext as SpectrumData;
            if (sp == null) return;
            AddInnerBand(sp,box.Tag.ToString());
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var box = sender as FrameworkElement;
            if (box == null) return;
            RemoveInnerBand(box.Tag.ToString());
        }

        /// <summary>
        /// Guards against the handler running during InitializeComponent, before the plots are
        /// assigned.
        /// </summary>
        private void CheckBox_Checked_Self(object sender, RoutedEventArgs e)
        {
            if (freqPlot == null || freqWidePlot == null) return;
            freqPlot.Visibility = Visibility.Visible;
            freqWidePlot.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides this chart's own spectrum so only the overlays remain.
        /// </summary>
        private void CheckBox_Unchecked_Self(object sender, RoutedEventArgs e)
        {
            freqPlot.Visibility = Visibility.Collapsed;
            freqWidePlot.Visibility = Visibility.Collapsed;
        }
    }
}
