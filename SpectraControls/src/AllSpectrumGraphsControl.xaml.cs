/*
 * Acts as one front for a spectrum page. Plot, filter, band, antenna and save calls go straight to
 * the embedded plot control. Title, date, device status and statistics go to the additional-info
 * control. Full receiver files pass through Init, which pulls out the device list and feeds both
 * halves; dynamic runs use InitDyn, which hides the status panel instead. The async members await
 * the plot control's task, so their completion and exceptions are the plot control's.
 */
namespace SpectraControls
{
    using C1.WPF.C1Chart;
    using GnssSpectraControls;
    using GnssSpectraData;
    using SpectraInterfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AllSpectrumGraphsControl.xaml
    /// </summary>
    public partial class AllSpectrumGraphsControl : UserControl, ISpectrumDynControl
    {
        /// <summary>
        /// Filt and NOut are read and written straight through to the plot control, so this class
        /// keeps no copy that could drift.
        /// </summary>
        public bool Filt
        {
            get
            {
                return plotControl.Filt;
            }
            set
            {
                plotControl.Filt = value;
            }
        }

        public int NOut
        {
            get
            {
                return plotControl.NOut;
            }
            set
            {
                plotControl.NOut = value;
            }
        }

        /// <summary>
        /// Getter-only pass-through to the plot control's antenna list and current antenna.
        /// </summary>
        public ObservableCollection<char> Antennas
        {
            get
            {
                return plotControl.Antennas;
            }
        }

        public char Antenna
        {
            get
            {
                return plotControl.Antenna;
            }
        }


        public AllSpectrumGraphsControl()
        {
            InitializeComponent();
            // With a null local DataContext, children inherit null; the info control's sub-panels
            // get their contexts explicitly through SetStatus and InitStat.
            this.DataContext = null;
        }

        public void SetTitle(string title)
        {
            addControl.SetTitle(title);
        }

        public void SetDate(DateTime date)
        {
            addControl.SetDate(date);
        }

        public void SetStatus(SpectrumCondition spectrumConditions, Device[] devices)
        {
            addControl.SetStatus(spectrumConditions, devices);
        }

        public void ClearStatus()
        {
            addControl.ClearStatus();
        }

        public void InitStat(SpectrumData[] spectrumData)
        {
            addControl.InitStat(spectrumData);
        }

        /// <summary>
        /// Plots the averaged data for antenna index ant (default 0) and rebinds the statistics
        /// panel, but leaves title, date and status untouched.
        /// </summary>
        public void Init(SpectrumData[] spectrumData, int nAver, int ant = 0)
        {
            plotControl.Init(spectrumData, nAver, ant);
            InitStat(spectrumData);
        }

        /// <summary>
        /// Same as the array Init plus ClearStatus, so a status panel shown by an earlier Init or
        /// FileLoaded is hidden.
        /// </summary>
        public void InitDyn(SpectrumData[] spectrumData, int nAver, int ant = 0)
        {
            plotControl.InitDyn(spectrumData, nAver, ant);
            ClearStatus();
            InitStat(spectrumData);
        }

        /// <summary>
        /// A null argument throws. If receiver_info is not a ReceiverSpectrumInfo, the devices stay
        /// an empty array rather than null, so the devices panel binds to zero entries. The header
        /// is filled before the plots are built.
        /// </summary>
        public void Init(ReceiverSpectrumFull receiverSpectrum)
        {
            if (receiverSpectrum == null)
            {
                throw new ArgumentNullException();
            }
            Device[] devices = new Device[0];
            var info = receiverSpectrum.receiver_info as ReceiverSpectrumInfo;
            if (info != null)
            {
                devices = info.devices;
            }
            InitAdditional(receiverSpectrum.conditions, devices, receiverSpectrum.date, receiverSpectrum.title);
            plotControl.Init(receiverSpectrum);
        }

        /// <summary>
        /// SetDate and SetStatus each make the status panel visible, so this call always shows it.
        /// The title falls back to the default text when omitted.
        /// </summary>
        public void InitAdditional(SpectrumCondition conditions, Device[] devices, DateTime date, string title = "GNSS spectrum")
        {
            SetDate(date);
            SetStatus(conditions, devices);
            SetTitle(title);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Awaits the plot control's append of live points, so the caller resumes only after that
        /// task completes.
        /// </summary>
        public async Task AddPointsDyn(SpectrumDataWrapper[] spectrumData, List<SpectrumPoint>[] tmpPoints, bool isCompleted = false)
        {
            await plotControl.AddPointsDyn(spectrumData, tmpPoints, isCompleted);
        }

        public void AddWideRanges(SpectrumDataWrapper[] spectrumData, Dictionary<string, List<SpectrumPoint>> tmpPointsToPaste)
        {
            plotControl.AddWideRanges(spectrumData, tmpPointsToPaste);
        }

        public void SetMax()
        {
            plotControl.SetMax();
        }

        public async Task SelectItemAsync(string item, string tag = "")
        {
            await plotControl.SelectItemAsync(item, tag);
        }

        public async Task UpdateBandAsync(string band)
        {
            await plotControl.UpdateBandAsync(band);
        }

        public void SetMax(string band)
        {
            plotControl.SetMax(band);
        }

        public void SelectAjmPlot(int selectedIndex)
        {
            plotControl.SelectAjmPlot(selectedIndex);
        }

        public void SetNotAvailable(string b)
        {
            plotControl.SetNotAvailable(b);
        }

        /// <summary>
        /// For a full receiver spectrum, Init runs first and then the plot control also gets
        /// FileLoaded, so it receives that spectrum twice. Other SpectrumInfoBase types reach only
        /// FileLoaded.
        /// </summary>
        public void FileLoaded(SpectrumInfoBase receiverSpectrum)
        {
            if (receiverSpectrum is ReceiverSpectrumFull)
            {
                Init(receiverSpectrum as ReceiverSpectrumFull);
            }
            plotControl.FileLoaded(receiverSpectrum);
        }

        public void InitAnts(int antCount, bool agcVis, bool isNewSpectrum)
        {
            plotControl.InitAnts(antCount, agcVis, isNewSpectrum);
        }

        public void ShowPlots(SpectrumInfoBase receiverSpectrums)
        {
            plotControl.ShowPlots(receiverSpectrums);
        }

        public void SelectBand(string band)
        {
            plotControl.SelectBand(band);
        }

        public void UpdateBand(string b)
        {
            plotControl.UpdateBand(b);
        }

        public async Task SavePlotsAsync(string path)
        {
            await plotControl.SavePlotsAsync(path);
        }

        public void InitByBands(SpectrumParams spectrumParams)
        {
            plotControl.InitByBands(spectrumParams);
        }

        public async Task Complete()
        {
            await plotControl.Complete();
        }

        public void SavePlots(string path)
        {
            plotControl.SavePlots(path);
        }

        /// <summary>
        /// Clears only the plots; title, date, status and statistics keep their last values.
        /// </summary>
        public void Clear()
        {
            plotControl.Clear();
        }

        public void AddHarmonic(Utilities.DoubleOption harmonic)
        {
            plotControl.AddHarmonic(harmonic);
        }

        public void InitHarmonics(Utilities.DoubleOption[] harmonics)
        {
            plotControl.InitHarmonics(harmonics);
        }

        public void ShowAgc(bool visibility)
        {
            plotControl.ShowAgc(visibility);
        }

        public void ShowFilt(bool visibility)
        {
            plotControl.ShowFilt(visibility);
        }

        public void ShowAjm(bool visibility)
        {
            plotControl.ShowAjm(visibility);
        }

        public void ShowMid(bool visibility)
        {
            plotControl.ShowMid(visibility);
        }

        /// <summary>
        /// Passes the flag and limits on unchanged; nothing here checks that min is below max.
        /// </summary>
        public void FixYAxis(bool fix, int min, int max)
        {
            plotControl.FixYAxis(fix, min, max);
        }

        public void ApplyFilter(SpectrumMode mode, int resolution)
        {
            plotControl.ApplyFilter(mode, resolution);
        }

        public void ClearFilters()
        {
            plotControl.ClearFilters();
        }

        public void ShowCalibTip()
        {
            plotControl.ShowCalibTip();
        }
    }
}
