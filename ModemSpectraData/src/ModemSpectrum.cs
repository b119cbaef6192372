/*
 * Holds one spectrum point as an integer frequency and an integer amplitude.
 */
using SpectraInterfaces;

namespace ModemSpectraData
{
    public class ModemSpectrum: ISpectrumValue
    {
        public int CurFrq { get; set; }
        public int CurAmp { get; set; }
    }
}
