/*
 * Holds one batch of items of type T as a settable array.
 */
namespace Utilities
{
    public interface IChunk<T>
    {
        T[] Data { get; set; }
    }
}
