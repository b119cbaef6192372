/*
 * Base for chunk sinks: a subclass supplies ConsumeChunk, and InitActionBlock must run before
 * TargetBlock is linked, because TargetBlock stays null until then.
 */
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public abstract class ChunkConsumer<T>: IChunkConsumer<T>
    {
        public ITargetBlock<IChunk<T>> TargetBlock { get; protected set; }

        public abstract void ConsumeChunk(T[] data);


        public virtual void InitActionBlock()
        {
            try
            {
                TargetBlock = new ActionBlock<IChunk<T>>(
                    (x) =>
                    {
                        // Null chunks are dropped without reaching ConsumeChunk.
                        if (x != null)
                        {
                            ConsumeChunk(x.Data);
                        }
                    });
            }
            catch
            {
            }
        }
    }
}
