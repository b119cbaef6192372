/*
 * Declares spectrum parameters carrying one settable integer, LastNum.
 */
namespace SpectraInterfaces
{
    public interface ISpectrumParams
    {
        int LastNum { get; set; }
    }
}
