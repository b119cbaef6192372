/*
 * Lists spectrum reduction modes; mean, as the zero value, is the default.
 */
namespace SpectraInterfaces
{
    public enum SpectrumMode
    {
        mean,
        max,
        min
    }
}
