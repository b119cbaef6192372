/*
 * Holds a block of items as a settable array behind IChunk<T>.
 */
namespace Utilities
{
    public class Chunk<T> : IChunk<T>
    {
        #region Implementation of IChunk<T>

        public T[] Data {get; set;}

        #endregion
    }
}
