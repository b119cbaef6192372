/*
 * Single-item counterpart of ChunkConsumer: call InitActionBlock before linking, since TargetBlock
 * is null until then.
 */
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public abstract class Consumer<T>: IConsumer<T>
    {
        public ITargetBlock<T> TargetBlock { get; protected set; }

        public abstract void ConsumeChunk(T data);

        public virtual void InitActionBlock()
        {
            TargetBlock = new ActionBlock<T>(x => ConsumeChunk(x));
        }
    }
}
