/*
 * Turns a raw byte array into a chunk of typed items.
 */
namespace Utilities
{
    public interface IChunkHandler<T>
    {
        IChunk<T> ProcessData(byte[] data);
    }
}
