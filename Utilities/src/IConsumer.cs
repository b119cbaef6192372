/*
 * Consumes single items of T through a dataflow target block set up by InitActionBlock.
 */
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public interface IConsumer<T>
    {
        ITargetBlock<T> TargetBlock { get; }

        void InitActionBlock();

        void ConsumeChunk(T data);
    }
}
