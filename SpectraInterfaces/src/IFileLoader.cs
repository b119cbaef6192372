/*
 * Declares a contract for loading data from a file given its path.
 */
namespace SpectraInterfaces
{
    public interface IFileLoader
    {
        void LoadFromFile(string filePath);
    }
}
