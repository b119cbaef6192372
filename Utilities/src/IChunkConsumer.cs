/*
 * Receives chunks through a dataflow target block and handles each chunk's item array.
 */
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public interface IChunkConsumer<T>
    {
        ITargetBlock<IChunk<T>> TargetBlock { get; }

        void ConsumeChunk(T[] data);
    }
}
