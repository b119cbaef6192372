namespace GnssSpectraData
{
    /// <summary>
    /// One plotted point; NaN marks a gap.
    /// </summary>
    public class SpectrumPoint
    {
        public int Number { get; set; }
        public double Spec { get; set; }
        public double AgcMin { get; set; }
        public double AgcMax { get; set; }
    }
}
