/*
 * Load status with counts; the Kb properties divide by 1024 as a double, so 1536 gives 1.5 rather
 * than the 1 that integer division would give.
 */
namespace NetInterfaces
{
    public class FileLoadStatus : IFileLoadStatus
    {
        public bool IsError { get; set; }
        public bool IsAborted { get; set; }
        public int FileLoaded { get; set; }
        public int FileLength { get; set; }

        public double FileLoadedKb => FileLoaded / (double)1024;
        public double FileLengthKb => FileLength / (double)1024;
    }
}
