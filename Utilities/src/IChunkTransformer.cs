/*
 * Maps chunks of T to sequences of T1 through a transform block that InitTransformBlock sets up.
 */
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public interface IChunkTransformer<T, T1>
    {
        TransformBlock<IChunk<T>, IEnumerable<T1>> TransformBlock { get; }

        IEnumerable<T1> TransformChunk(T[] data);

        void InitTransformBlock();
    }
}
