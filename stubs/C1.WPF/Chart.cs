// Stand-in for the ComponentOne C1Chart control, which no package registry serves.
// It holds the chart's data, axes, series and panel layers as the project sets them, and draws each
// visible series as a line against the main axes; axis annotations are not drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.C1Chart")]

namespace C1.WPF.C1Chart
{
    public enum ChartType { Line, XYPlot }

    public enum SeriesDisplay { None }

    public enum ChartPanelAction { None, MouseMove }

    public enum AxisType { X, Y }

    /// <summary>Near/Far: bottom/top of an X axis, left/right of a Y axis.</summary>
    public enum AxisPosition { Near, Far, Bottom = Near, Top = Far }

    /// <summary>The chart: series lines drawn under its panel layers.</summary>
    public class C1Chart : Grid
    {
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.DarkViolet, Brushes.Goldenrod, Brushes.Teal };
        private ChartData _data;
        private ChartView _view;
        private int _updates;
        // The main axes' drawn ranges, for the mouse markers.
        private double _xLo, _xHi = 1, _yLo, _yHi = 1;

        public C1Chart()
        {
            Background = Brushes.Transparent;
            Data = new ChartData();
            View = new ChartView();
        }

        public ChartType ChartType { get; set; }

        public ChartData Data
        {
            get => _data;
            set { _data = value; value.Changed += Redraw; Redraw(); }
        }

        public ChartView View
        {
            get => _view;
            set
            {
                _view = value;
                foreach (var layer in value.Layers) Children.Add(layer);
                value.Layers.CollectionChanged += (s, e) => { foreach (UIElement layer in e.NewItems ?? new UIElement[0]) Children.Add(layer); };
                Redraw();
            }
        }

        public void BeginUpdate() => _updates++;

        public void EndUpdate()
        {
            if (_updates > 0) _updates--;
            Redraw();
        }

        // Series collections may change on another thread: the redraw is queued on the chart's own.
        private void Redraw()
        {
            if (!CheckAccess()) Dispatcher.BeginInvoke(new Action(Redraw));
            else if (_updates == 0) InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            double w = ActualWidth, h = ActualHeight;
            // This stub leaves series whose ChartType is XYPlot undrawn, while C1Chart plots them
            // as scatter points.
            var series = Data.Children.Where(s => s.Visibility == Visibility.Visible && s.ChartType != ChartType.XYPlot)
                .Select(s => new { s, pts = s.Points().ToList() }).ToList();
            var all = series.SelectMany(x => x.pts).Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
            View.AxisX.Range(all.Select(p => p.X), out _xLo, out _xHi);
            View.AxisY.Range(all.Select(p => p.Y), out _yLo, out _yHi);
            if (w <= 0 || h <= 0) return;
            int n = 0;
            foreach (var x in series)
            {
                var pen = new Pen(x.s.ConnectionStroke ?? Palette[n++ % Palette.Length], x.s.ConnectionStrokeThickness);
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    bool open = false;
                    foreach (var p in x.pts)
                    {
                        if (double.IsNaN(p.X) || double.IsNaN(p.Y)) { open = false; continue; }
                        var px = new Point(View.AxisX.ToFraction(p.X, _xLo, _xHi) * w, (1 - View.AxisY.ToFraction(p.Y, _yLo, _yHi)) * h);
                        if (open) ctx.LineTo(px, true, false); else ctx.BeginFigure(px, false, false);
                        open = true;
                    }
                }
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
                dc.DrawGeometry(null, pen, geometry);
                dc.Pop();
            }
        }

        /// <summary>Moves the MouseMove panel objects: a coordinate given as NaN spans its axis, the other follows the mouse.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var pos = e.GetPosition(this);
            foreach (var o in View.Layers.SelectMany(l => l.Children.OfType<ChartPanelObject>()).Where(o => o.Action == ChartPanelAction.MouseMove))
            {
                bool fx = !double.IsNaN(o.DataPoint.X), fy = !double.IsNaN(o.DataPoint.Y);
                o.DataPoint = new Point(fx ? AxisValue(o.AxisX, View.AxisX, pos.X / ActualWidth, _xLo, _xHi) : double.NaN,
                                        fy ? AxisValue(o.AxisY, View.AxisY, 1 - pos.Y / ActualHeight, _yLo, _yHi) : double.NaN);
                Canvas.SetLeft(o, fx ? pos.X : 0);
                Canvas.SetTop(o, fy ? pos.Y : 0);
                if (!fx) o.Width = ActualWidth;
                if (!fy) o.Height = ActualHeight;
            }
        }

        // The value at a fraction of the main axis, shown in the units of the named axis.
        private double AxisValue(string name, Axis main, double fraction, double lo, double hi)
        {
            double v = main.FromFraction(fraction, lo, hi);
            var axis = View.Axes.FirstOrDefault(a => a.Name == name);
            return axis?.DependentAxisConverter != null ? axis.DependentAxisConverter(v) : v;
        }
    }

    /// <summary>The chart's series.</summary>
    [ContentProperty("Children")]
    public class ChartData
    {
        internal event Action Changed;

        public ChartData()
        {
            Children.CollectionChanged += (s, e) =>
            {
                foreach (var ds in Children) ds.Owner = this;
                Touch();
            };
        }

        public ObservableCollection<XYDataSeries> Children { get; } = new ObservableCollection<XYDataSeries>();

        internal void Touch() => Changed?.Invoke();
    }

    /// <summary>One series: points from ItemsSource through the bindings' property paths, or from the value lists.</summary>
    public class XYDataSeries : FrameworkElement
    {
        internal ChartData Owner;
        private IEnumerable _items;

        public ChartType ChartType { get; set; }
        public SeriesDisplay Display { get; set; }
        public string Label { get; set; }
        public Brush ConnectionStroke { get; set; }
        public double ConnectionStrokeThickness { get; set; } = 1;
        /// <summary>
        /// SymbolSize and PointLabelTemplate are held but never drawn in this stub; C1Chart draws
        /// point symbols and labels from them.
        /// </summary>
        public Size SymbolSize { get; set; }
        public DataTemplate PointLabelTemplate { get; set; }
        public string AxisY { get; set; }
        public Binding XValueBinding { get; set; }
        public Binding ValueBinding { get; set; }
        public IEnumerable XValuesSource { get; set; }
        public IEnumerable ValuesSource { get; set; }

        public IEnumerable ItemsSource
        {
            get => _items;
            set
            {
                if (_items is INotifyCollectionChanged old) old.CollectionChanged -= ItemsChanged;
                _items = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += ItemsChanged;
                Owner?.Touch();
            }
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Owner?.Touch();

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            Owner?.Touch();
        }

        internal IEnumerable<Point> Points()
        {
            var xs = Values(XValuesSource, XValueBinding);
            var ys = Values(ValuesSource, ValueBinding);
            if (ys == null) return Enumerable.Empty<Point>();
            return (xs ?? ys.Select((y, i) => (double)i)).Zip(ys, (x, y) => new Point(x, y));
        }

        private IEnumerable<double> Values(IEnumerable values, Binding binding)
        {
            if (values != null) return values.Cast<object>().Select(v => Convert.ToDouble(v)).ToList();
            if (_items == null || binding?.Path == null) return null;
            return _items.Cast<object>().Select(i => Convert.ToDouble(i?.GetType().GetProperty(binding.Path.Path)?.GetValue(i) ?? double.NaN)).ToList();
        }
    }

    /// <summary>The chart's axes and panel layers.</summary>
    public class ChartView
    {
        public Axis AxisX { get; } = new Axis { AxisType = AxisType.X };
        public Axis AxisY { get; } = new Axis { AxisType = AxisType.Y };
        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();
        public ObservableCollection<ChartPanel> Layers { get; } = new ObservableCollection<ChartPanel>();
    }

    /// <summary>An axis. Min/Max fix its range; unset (or AutoMin/AutoMax) they follow the data. Scale is the shown fraction of the range, about its middle.</summary>
    public class Axis : FrameworkElement
    {
        private double _min = double.NaN, _max = double.NaN;

        /// <summary>
        /// Never raised in this stub; C1Chart raises it as it creates each axis label.
        /// </summary>
        public event EventHandler<AnnoCreatedEventArgs> AnnoCreated;

        public AxisType AxisType { get; set; }
        public AxisPosition Position { get; set; }
        public bool Visible { get; set; } = true;
        public bool IsDependent { get; set; }
        public Func<double, double> DependentAxisConverter { get; set; }
        public bool Reversed { get; set; }
        public double Scale { get; set; } = 1;
        public double MajorUnit { get; set; } = double.NaN;
        public double MinorUnit { get; set; } = double.NaN;
        public object Title { get; set; }
        public double AnnoAngle { get; set; }
        public double FontSize { get; set; } = 12;
        public Line AxisLine { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public Binding ItemsValueBinding { get; set; }
        public Binding ItemsLabelBinding { get; set; }
        public bool AutoMin { get; set; } = true;
        public bool AutoMax { get; set; } = true;

        public double Min
        {
            get => _min;
            set { _min = value; AutoMin = double.IsNaN(value); }
        }

        public double Max
        {
            get => _max;
            set { _max = value; AutoMax = double.IsNaN(value); }
        }

        // The shown range for the given data values.
        internal void Range(IEnumerable<double> data, out double lo, out double hi)
        {
            var list = data.ToList();
            lo = !AutoMin ? _min : list.Count > 0 ? list.Min() : 0;
            hi = !AutoMax ? _max : list.Count > 0 ? list.Max() : 1;
            if (hi <= lo) hi = lo + 1;
            double mid = (lo + hi) / 2, half = (hi - lo) / 2 * Math.Max(Scale, 0.05);
            lo = mid - half;
            hi = mid + half;
        }

        internal double ToFraction(double v, double lo, double hi) => Reversed ? (hi - v) / (hi - lo) : (v - lo) / (hi - lo);

        internal double FromFraction(double f, double lo, double hi) => Reversed ? hi - f * (hi - lo) : lo + f * (hi - lo);
    }

    /// <summary>An axis label being made: Label is its element, Value its axis value.</summary>
    public class AnnoCreatedEventArgs : EventArgs
    {
        public AnnoCreatedEventArgs(object label, double value)
        {
            Label = label;
            Value = value;
        }

        public object Label { get; }
        public double Value { get; }
    }

    /// <summary>A layer over the plot holding ChartPanelObjects.</summary>
    public class ChartPanel : Canvas
    {
    }

    /// <summary>An element placed at a data point of the named axes.</summary>
    public class ChartPanelObject : ContentControl
    {
        public static readonly DependencyProperty DataPointProperty =
            DependencyProperty.Register(nameof(DataPoint), typeof(Point), typeof(ChartPanelObject));

        public Point DataPoint
        {
            get => (Point)GetValue(DataPointProperty);
            set => SetValue(DataPointProperty, value);
        }

        public string AxisX { get; set; }
        public string AxisY { get; set; }
        public ChartPanelAction Action { get; set; }
    }
}
