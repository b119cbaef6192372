/*
 * Holds one loaded radio spectrum: the current curve, plus last, mean and max curves and the modem
 * settings. The constructor starts each array empty and creates default settings, so readers like
 * ShowPlots meet no null unless a caller assigns one.
 */
using ModemSpectraData;
using SpectraInterfaces;

namespace SpectraControls {
    public class ReceiverRadioSpectrum : SpectrumInfoBase {
        public ModemSpectrum[] Spectrums { get; set; }
        public ModemSpectrum[] LastSpectrum { get; set; }
        public ModemSpectrum[] MeanSpectrum { get; set; }
        public ModemSpectrum[] MaxSpectrum { get; set; }
        public ModemSpectrumParams Settings { get; set; }

        public ReceiverRadioSpectrum() {
            Spectrums = new ModemSpectrum[0];
            LastSpectrum = new ModemSpectrum[0];
            MeanSpectrum = new ModemSpectrum[0];
            MaxSpectrum = new ModemSpectrum[0];
            Settings = new ModemSpectrumParams();
        }
    }
}
