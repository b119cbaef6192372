/*
 * Base for chunk-to-sequence stages: subclasses implement TransformChunk, and InitTransformBlock
 * must run before TransformBlock is linked, because it stays null until then.
 */
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public abstract class ChunkTransformer<T, T1>: IChunkTransformer<T, T1>
    {
        public TransformBlock<IChunk<T>, IEnumerable<T1>> TransformBlock { get; private set; }

        public abstract IEnumerable<T1> TransformChunk(T[] data);

        public void InitTransformBlock()
        {
            TransformBlock = new TransformBlock<IChunk<T>, IEnumerable<T1>>(x => TransformChunk(x.Data));
        }
    }
}
