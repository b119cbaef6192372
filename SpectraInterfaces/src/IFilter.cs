/*
 * Declares a contract for applying a filter by spectrum mode and resolution, and for clearing
 * filters.
 */
namespace SpectraInterfaces
{
    public interface IFilter
    {
        void ApplyFilter(SpectrumMode mode, int resolution);
        void ClearFilters();
    }
}
