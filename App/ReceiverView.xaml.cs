using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AuxControls;
using Controllers.Receiver;
using GnssSpectraControls;
using SpectraControls;

namespace App
{
    /// <summary>
    /// The receiver's screen: its GNSS spectra (with harmonics) and radio spectrum, each view driven
    /// by its spectra view model; a folder of saved spectra is stepped through, the shown plots are
    /// saved as images or copied elsewhere, and a saved spectrum opens in a plots window.
    /// </summary>
    public partial class ReceiverView : UserControl
    {
        private readonly DynSpectraViewModel _gnss = new DynSpectraViewModel();
        private readonly DynRadioSpectraViewModel _radio = new DynRadioSpectraViewModel();
        // The view model whose folder the arrows step through.
        private SpectraViewModel _current;

        public ReceiverView()
        {
            InitializeComponent();
            _gnss.SpecContol = gnssPlots;
            _radio.SpecContol = radioPlot;
            radioToolbar.DataContext = _radio;
            // The arrows read the model's navigation when pressed: nothing to refresh after a delete.
            radioToolbar.NavigateUpdate += (s, e) => { };
            harmonicsHost.Content = new HarmonicsControl(_gnss, _gnss.Harmonics);
            plotSettings.DataContext = _gnss;
            filterMode.ItemsSource = System.Enum.GetValues(typeof(SpectraInterfaces.SpectrumMode));
        }

        private IGnssViewModel Receiver => DataContext as IGnssViewModel;

        private int AntCount => Receiver != null && Receiver.IsMultiAnt ? Receiver.AntCount : 1;

        /// <summary>
        /// The view may be handed another receiver: the spectra shown for the previous one go.
        /// </summary>
        private void ReceiverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _gnss.Status = null;
            _gnss.ClearAll();
            _radio.ClearAll();
            _current = null;
            parameters.Receiver = Receiver;
            if (Receiver == null) return;
            _gnss.Status = Receiver.ActivityStatus;
            gnssPlots.InitAnts(AntCount, Receiver.HasAgc, Receiver.IsNewSpectrum);
        }

        /// <summary>
        /// Collects the receiver's GNSS spectrum into the plots, with the satellites tracked meanwhile, the
        /// band statistics, the receiver's conditions, interfaces and place, then keeps it (JSON) in a folder the user picks.
        /// </summary>
        private async void CollectGnss(object sender, RoutedEventArgs e)
        {
            var receiver = Receiver;
            if (receiver == null) return;
            receiver.CreateSpecProc();
            PropertyChangedEventHandler epoch = (s, a) =>
            {
                var satellites = receiver.EpochStream.Epoch?.Satellites;
                if (satellites != null) Dispatcher.InvokeAsync(() => _gnss.EpochUpdate(satellites.Value));
            };
            receiver.EpochStream.PropertyChanged += epoch;
            try
            {
                await receiver.StartEpoch();
                if (!await receiver.CollectSpectrum(receiver.SpecCollector, _gnss)) return;
            }
            finally
            {
                await receiver.EpochStreamComplete();
                receiver.EpochStream.PropertyChanged -= epoch;
            }
            // The receiver's AGC and noise statistics of the bands go with the spectrum.
            await receiver.SpecCollector.GetStatistic();
            if (receiver.SpecCollector is Gnss.RcSpectrum spec && spec.Statistic != null) _gnss.StatisticUpdate(spec.Statistic);
            var devices = (await receiver.GetDeviceStatesAsync()).Select(d => new Device { _symbol = d.Symbol, _state = d.State }).ToArray();
            _gnss.InitAdditional(await receiver.GetSpectrumCondition() ?? new GnssSpectraData.SpectrumCondition(), devices, System.DateTime.Now);
            await receiver.GetPosition();
            var path = SpectraViewModel.GetPath(receiver.Id);
            if (string.IsNullOrEmpty(path)) return;
            _gnss.SpectrumFolder = path;
            _gnss.CashToFile(System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".json", new ReceiverSpectrumInfo(receiver.StaticInfo), System.DateTime.Now);
        }

        /// <summary>
        /// Deletes the saved GNSS spectrum shown (after the user confirms), as the radio toolbar does its own.
        /// </summary>
        private void DeleteGnss(object sender, RoutedEventArgs e) => radioToolbar.Delete(_gnss);

        /// <summary>
        /// Starts the radio scan through the receiver's modem; pressed while it runs, stops it.
        /// </summary>
        private async void RadioScan(object sender, RoutedEventArgs e)
        {
            if (Receiver == null) return;
            if (Receiver.RadioSpecCollector?.IsCollecting == true)
            {
                Receiver.RadioSpecCollector.Cancel();
                return;
            }
            Receiver.CreateRadioSpecProc();
            await Receiver.CollectSpectrum(Receiver.RadioSpecCollector, _radio);
        }

        private void Open(SpectraViewModel model)
        {
            var folder = UIUtilities.GetNewSaveFolderPath(SpectraViewModel.LastPathFolder);
            if (string.IsNullOrEmpty(folder)) return;
            model.SpectrumFolder = folder;
            model.SetNewCashNavigation(folder, 0);
            _current = model.Count() > 0 ? model : null;
        }

        private void OpenGnss(object sender, RoutedEventArgs e) => Open(_gnss);

        private void OpenRadio(object sender, RoutedEventArgs e) => Open(_radio);

        private void Previous(object sender, RoutedEventArgs e) => _current?.LoadPrevious();

        private void Next(object sender, RoutedEventArgs e) => _current?.LoadNext();

        private void First(object sender, RoutedEventArgs e) => _current?.LoadFirst();

        private void Last(object sender, RoutedEventArgs e) => _current?.LoadLast();

        /// <summary>
        /// Copies the spectrum shown to a file the user picks.
        /// </summary>
        private void SaveSpectrum(object sender, RoutedEventArgs e) => _current?.SaveToFile();

        /// <summary>
        /// Copies the spectra of the folder stepped through to a folder the user picks.
        /// </summary>
        private void CopyFolder(object sender, RoutedEventArgs e) => _current?.SaveToAll();

        private void ApplyFilter(object sender, RoutedEventArgs e) => _gnss.ApplyFilter(_gnss.FilterMode, _gnss.FilterResolution);

        private void ClearFilters(object sender, RoutedEventArgs e) => _gnss.ClearFilters();

        private void SelectAjmPlot(object sender, SelectionChangedEventArgs e) => _gnss.SelectAjmPlot(((ComboBox)sender).SelectedIndex);

        private async void SaveImages(object sender, RoutedEventArgs e)
        {
            if (_current == null) return;
            var path = SpectraViewModel.GetPath(_current.GetSaveToName());
            if (!string.IsNullOrEmpty(path)) await _current.SavePlotsAsync(path);
        }

        /// <summary>
        /// Shows a saved GNSS spectrum with the harmonics in a window of its own, then saves its
        /// images into a folder the user picks (none when cancelled).
        /// </summary>
        private async void OpenPlotsWindow(object sender, RoutedEventArgs e)
        {
            var file = UIUtilities.OpenFile(SpectraViewModel.LastPathFolder, LocalResources.Properties.Resources.SpectrumsString);
            if (string.IsNullOrEmpty(file)) return;
            var window = new SpectrumPlotsWindow { Owner = Window.GetWindow(this) };
            window.InitAnts(AntCount, Receiver?.HasAgc ?? true, Receiver?.IsNewSpectrum ?? false);
            try
            {
                window.LoadSpectrum(file, _gnss.Harmonics);
            }
            catch (System.Exception ex)
            {
                UIUtilities.ShowErrorMessageBox(ex.Message);
                window.Close();
                return;
            }
            window.Show();
            var path = SpectraViewModel.GetPath(Path.GetFileNameWithoutExtension(file));
            if (!string.IsNullOrEmpty(path)) await window.SaveImagesAsync(path);
        }
    }
}
