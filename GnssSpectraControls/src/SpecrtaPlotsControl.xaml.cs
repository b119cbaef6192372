using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GnssSpectraData;
using SpectraInterfaces;
using Utilities;

namespace GnssSpectraControls
{
    /// <summary>
    /// Holds one SpectrumC1ChartControl per band of each antenna and shows those of the selected
    /// antenna, one tab per band. Points, ranges and saving may be asked from any thread and run on
    /// the control's own.
    /// </summary>
    public partial class SpecrtaPlotsControl : UserControl, ISpectrumDynBaseControl, ISpectrumControl
    {
        private readonly List<List<SpectrumC1ChartControl>> _plots = new List<List<SpectrumC1ChartControl>>();
        private bool _agc;
        private bool _newSpec;
        private int _nAver = SpectrumInitParams.MinNAver;
        // The last batch of points handed to the charts; Complete waits for it.
        private Task _pending = Task.FromResult<object>(null);

        public SpecrtaPlotsControl()
        {
            InitializeComponent();
            antennas.ItemsSource = Antennas;
            calibTip.Text = LocalResources.Properties.Resources.SpectrumCalibTipString;
        }

        /// <summary>
        /// Collected points go to the AJM curve instead of the spectrum curve.
        /// </summary>
        public bool Filt { get; set; }
        public int NOut { get; set; }
        public ObservableCollection<char> Antennas { get; } = new ObservableCollection<char>();
        public char Antenna => antennas.SelectedItem is char c ? c : Antennas.FirstOrDefault();

        private IEnumerable<SpectrumC1ChartControl> AllPlots => _plots.SelectMany(p => p);

        // A band's plots, one per antenna that has it.
        private List<SpectrumC1ChartControl> PlotsOf(string band) => AllPlots.Where(p => p.Band == band).ToList();

        /// <summary>
        /// Antennas are named A, B, C...; the plots of earlier spectra are dropped.
        /// </summary>
        public void InitAnts(int antCount, bool agcVis, bool isNewSpectrum)
        {
            _agc = agcVis;
            _newSpec = isNewSpectrum;
            Clear();
            Antennas.Clear();
            for (var i = 0; i < antCount; i++) Antennas.Add((char)('A' + i));
            antennas.Visibility = antCount > 1 ? Visibility.Visible : Visibility.Collapsed;
            antennas.SelectedIndex = antCount > 0 ? 0 : -1;
        }

        /// <summary>
        /// A loaded spectrum: the plots are made and scaled to the points they already hold.
        /// </summary>
        public void Init(SpectrumData[] spectrumData, int nAver, int ant = 0)
        {
            InitDyn(spectrumData, nAver, ant);
            foreach (var plot in _plots[ant])
            {
                plot.SetMax();
                plot.PostProcess();
            }
        }

        /// <summary>
        /// Makes the antenna's plots, one per band; a wide band also lists the bands inside it.
        /// </summary>
        public void InitDyn(SpectrumData[] spectrumData, int nAver, int ant = 0)
        {
            _nAver = nAver;
            while (_plots.Count <= ant) _plots.Add(new List<SpectrumC1ChartControl>());
            while (Antennas.Count <= ant) Antennas.Add((char)('A' + Antennas.Count));
            antennas.Visibility = Antennas.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            var plots = spectrumData.Select(data =>
            {
                var plot = new SpectrumC1ChartControl(_newSpec);
                plot.InitAxes();
                plot.Init(data, nAver);
                plot.ShowAGC(_agc);
                return plot;
            }).ToList();
            foreach (var plot in plots)
                plot.InnerBands.AddRange(spectrumData.Where(plot.IsIntersected));
            _plots[ant] = plots;
            if (Antennas[ant] == Antenna) ShowAntenna(ant);
        }

        /// <summary>
        /// Prepares the antennas of a saved spectrum; FileLoaded makes its plots.
        /// </summary>
        public void Init(ReceiverSpectrum receiverSpectrum)
        {
            InitAnts(AntSpectra(receiverSpectrum).Length, _agc, _newSpec);
        }

        /// <summary>
        /// Empty plots for the bands of every antenna, before the band-by-band collection fills them.
        /// </summary>
        public void InitByBands(SpectrumParams spectrumParams)
        {
            var ant = 0;
            foreach (var f in spectrumParams.BandsFreqs)
            {
                InitDyn(f.Bands.Distinct().Select((b, i) => (SpectrumData)new SpectrumDataWrapper(b)
                {
                    MinFreqRaw = f.MinFreq[i],
                    FreqStepRaw = f.FreqSteps != null && f.FreqSteps.Length > i ? f.FreqSteps[i] : 0
                }).ToArray(), _nAver, ant++);
            }
        }

        private static SpectrumDataWrapper[][] AntSpectra(ReceiverSpectrum spectrum)
        {
            return spectrum.AntSpectra ?? (spectrum.Spectrums != null ? new[] { spectrum.Spectrums } : new SpectrumDataWrapper[0][]);
        }

        private void ShowAntenna(int ant)
        {
            var selected = (bands.SelectedItem as TabItem)?.Header as string;
            bands.Items.Clear();
            if (ant < 0 || ant >= _plots.Count) return;
            foreach (var plot in _plots[ant])
                bands.Items.Add(new TabItem { Header = plot.Band, Content = plot });
            SelectBand(selected);
            if (bands.SelectedIndex < 0 && bands.Items.Count > 0) bands.SelectedIndex = 0;
        }

        private void AntennaChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowAntenna(antennas.SelectedIndex);
        }

        /// <summary>
        /// The points waiting in tmpPoints are taken at once (so the collector can go on filling
        /// them) and added to the bands on the control's thread.
        /// </summary>
        public async Task AddPointsDyn(SpectrumDataWrapper[] spectrumData, List<SpectrumPoint>[] tmpPoints, bool isCompleted = false)
        {
            var points = Take(tmpPoints);
            var task = Dispatcher.InvokeAsync(() =>
            {
                for (var i = 0; i < spectrumData.Length && i < points.Length; i++)
                    (Filt ? spectrumData[i].SpectrumAjmPoints : spectrumData[i].SpectrumPoints).AddRange(points[i]);
                if (!isCompleted) return;
                foreach (var plot in AllPlots.Where(p => ((IEnumerable<SpectrumData>)spectrumData).Contains(p.SpectrumData)))
                {
                    plot.SetMax();
                    plot.PostProcess();
                }
            }).Task;
            _pending = task;
            await task;
        }

        public void AddWideRanges(SpectrumDataWrapper[] spectrumData, Dictionary<string, List<SpectrumPoint>> tmpPointsToPaste)
        {
            var keys = tmpPointsToPaste.Keys.ToArray();
            var points = Take(keys.Select(k => tmpPointsToPaste[k]).ToArray());
            Dispatcher.InvokeAsync(() =>
            {
                for (var i = 0; i < keys.Length; i++)
                    spectrumData.FirstOrDefault(s => s.Band == keys[i])?.SpectrumWidePoints.AddRange(points[i]);
            });
        }

        private static SpectrumPoint[][] Take(List<SpectrumPoint>[] lists)
        {
            return lists.Select(l =>
            {
                var taken = l.ToArray();
                l.Clear();
                return taken;
            }).ToArray();
        }

        public void SetMax()
        {
            Dispatcher.Invoke(() => { foreach (var plot in AllPlots) plot.SetMax(); });
        }

        public void SetMax(string band)
        {
            Dispatcher.Invoke(() => PlotsOf(band).ForEach(p => p.SetMax()));
        }

        public void SetNotAvailable(string b)
        {
            PlotsOf(b).ForEach(p => p.SetNotAvailable());
        }

        public Task Complete()
        {
            return _pending;
        }

        public void SelectBand(string band)
        {
            var tab = bands.Items.OfType<TabItem>().FirstOrDefault(t => (string)t.Header == band);
            if (tab != null) bands.SelectedItem = tab;
        }

        /// <summary>
        /// Selects the band's plot; with a tag, also shows the inner band of that tag on it.
        /// </summary>
        public async Task SelectItemAsync(string item, string tag = "")
        {
            await Dispatcher.InvokeAsync(() =>
            {
                SelectBand(item);
                foreach (var plot in PlotsOf(item))
                {
                    var inner = plot.InnerBands.FirstOrDefault(b => b.Band == tag);
                    if (inner != null) plot.AddInnerBand(inner, tag);
                }
            });
        }

        /// <summary>
        /// A band whose collection has ended is scaled to its points.
        /// </summary>
        public void UpdateBand(string b)
        {
            foreach (var plot in PlotsOf(b))
            {
                plot.SetMax();
                plot.PostProcess();
            }
        }

        public async Task UpdateBandAsync(string band)
        {
            await Dispatcher.InvokeAsync(() => UpdateBand(band));
        }

        public void FileLoaded(SpectrumInfoBase receiverSpectrum)
        {
            ShowPlots(receiverSpectrum);
        }

        /// <summary>
        /// Shows a saved GNSS spectrum (one or several antennas); any other spectrum is ignored.
        /// </summary>
        public void ShowPlots(SpectrumInfoBase receiverSpectrums)
        {
            var spectrum = receiverSpectrums as ReceiverSpectrum;
            if (spectrum == null) return;
            var ants = AntSpectra(spectrum);
            if (Antennas.Count != ants.Length) InitAnts(ants.Length, _agc, _newSpec);
            var nAver = spectrum.conditions?._n_aver ?? _nAver;
            for (var i = 0; i < ants.Length; i++) Init(ants[i], nAver, i);
        }

        /// <summary>
        /// One image per band, named by the band (and the antenna when there are several).
        /// </summary>
        public void SavePlots(string path)
        {
            for (var ant = 0; ant < _plots.Count; ant++)
                foreach (var plot in _plots[ant])
                    plot.SavePlot(path, _plots.Count > 1 ? Antennas[ant] + "_" + plot.Band : plot.Band);
        }

        public async Task SavePlotsAsync(string path)
        {
            await Dispatcher.InvokeAsync(() => SavePlots(path));
        }

        public void Clear()
        {
            bands.Items.Clear();
            _plots.Clear();
        }

        public void SelectAjmPlot(int selectedIndex)
        {
            // 0 only the AJM curve, 1 only the filtered curve, 2 both.
            if (selectedIndex < 0 || selectedIndex > 2) return;
            ShowAjm(selectedIndex != 1);
            ShowFilt(selectedIndex != 0);
        }

        public void ShowCalibTip()
        {
            calibTip.Visibility = Visibility.Visible;
        }

        public void AddHarmonic(DoubleOption harmonic)
        {
            foreach (var plot in AllPlots) plot.AddHarmonic(harmonic);
        }

        public void InitHarmonics(DoubleOption[] harmonics)
        {
            foreach (var harmonic in harmonics) AddHarmonic(harmonic);
        }

        public void ShowAgc(bool visibility)
        {
            _agc = visibility;
            foreach (var plot in AllPlots) plot.ShowAGC(visibility);
        }

        public void ShowFilt(bool visibility)
        {
            foreach (var plot in AllPlots) plot.ShowFilt(visibility);
        }

        public void ShowAjm(bool visibility)
        {
            foreach (var plot in AllPlots) plot.ShowAjm(visibility);
        }

        public void ShowMid(bool visibility)
        {
            foreach (var plot in AllPlots) plot.ShowMid(visibility);
        }

        public void FixYAxis(bool fix, int min, int max)
        {
            foreach (var plot in AllPlots) plot.FixYAxis(fix, min, max);
        }

        public void ApplyFilter(SpectrumMode mode, int resolution)
        {
            foreach (var plot in AllPlots) plot.ApplyFilter(mode, resolution);
        }

        public void ClearFilters()
        {
            foreach (var plot in AllPlots) plot.ClearFilters();
        }
    }
}
