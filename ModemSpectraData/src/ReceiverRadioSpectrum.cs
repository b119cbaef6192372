/*
 * Bundles a receiver's spectrum point arrays (all, last, mean and max) with the
 * ModemSpectrumParams they belong to.
 */
using SpectraInterfaces;

namespace ModemSpectraData
{
    public class ReceiverRadioSpectrum:SpectrumInfoBase
    {
        public ModemSpectrum[] Spectrums { get; set; }
        public ModemSpectrum[] LastSpectrum { get; set; }
        public ModemSpectrum[] MeanSpectrum { get; set; }
        public ModemSpectrum[] MaxSpectrum { get; set; }
        public ModemSpectrumParams Settings { get; set; }

        /// <summary>
        /// Starts every array empty and Settings at its defaults, so a new instance holds no null
        /// arrays or settings.
        /// </summary>
        public ReceiverRadioSpectrum():base()
        {
            Spectrums=new ModemSpectrum[0];
            LastSpectrum=new ModemSpectrum[0];
            MeanSpectrum=new ModemSpectrum[0];
            MaxSpectrum=new ModemSpectrum[0];
            Settings=new ModemSpectrumParams();
        }


    }
}
