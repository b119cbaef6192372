/*
 * A window around a spectrum control named Spectrums, to which it passes antenna setup, file
 * loading and image saving. LoadSpectrum reads a JSON file as a ReceiverSpectrumFull and throws if
 * that yields null. It then uses the file's title as the window title and calls FileLoaded before
 * setting any given harmonics. A double-click anywhere on the window closes it.
 */
using System.Threading.Tasks;
using System.Windows;
using GnssSpectraControls;
using GnssSpectraData;
using Utilities;

namespace SpectraControls {
    public partial class SpectrumPlotsWindow {
        public SpectrumPlotsWindow() {
            InitializeComponent();
        }

        public void InitAnts(int ant, bool agc, bool isNew) {
            Spectrums.InitAnts(ant, agc, isNew);
        }

        public void LoadSpectrum(string filePath, DoubleOption[] harmonics) {
            ReceiverSpectrumFull spectrum = ConvertUtils.JsonDeserializeFromFile(typeof (ReceiverSpectrumFull), filePath) as ReceiverSpectrumFull;
            if (spectrum == null) throw new System.Exception("Impossible to deserialize file");
            Title = spectrum.title;
            Spectrums.FileLoaded(spectrum);
            if (harmonics != null) {
                Spectrums.InitHarmonics(harmonics);
            }
        }

        public ISpectrumControl SpectrumControl
        {
            get { return Spectrums; }
        }

        public async Task SaveImagesAsync(string path)
        {
            await Spectrums.SavePlotsAsync(path);
        }

        private void WindowMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
