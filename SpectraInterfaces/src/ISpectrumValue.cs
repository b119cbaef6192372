namespace SpectraInterfaces
{
    /// <summary>
    /// Marks one value of a spectrum stream, GNSS or radio.
    /// </summary>
    public interface ISpectrumValue
    {
    }
}
