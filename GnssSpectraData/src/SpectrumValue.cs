using SpectraInterfaces;

namespace GnssSpectraData
{
    /// <summary>
    /// One point of a full spectrum: its number and one value per band (all antennas back to back).
    /// </summary>
    public class SpectrumValue : ISpectrumValue
    {
        public int Num { get; set; }
        public short[] Spect { get; set; }
        public byte[] MinAgc { get; set; }
        public byte[] MaxAgc { get; set; }
    }

    /// <summary>
    /// One point of a single band ("Sp" message): Spect holds the one value of that band.
    /// </summary>
    public class BandSpectrumValue : SpectrumValue
    {
        public string Band { get; set; }
        public int BandNum { get; set; }
        public int Count { get; set; }
    }
}
