namespace Gnss
{
    /// <summary>
    /// Creates the spectrum collector that fits a receiver (NewRcSpectrumCreator for the "Sp" stream).
    /// </summary>
    public abstract class GnssSpectrumFactory
    {
        public abstract SpectrumBase FactoryMethod(IRcModel model);
    }
}
