/*
 * Exposes a dataflow broadcast block of chunks; linking a consumer returns a disposable link.
 */
using System;
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public interface IChunkBroadcaster<T>
    {
        BroadcastBlock<IChunk<T>> BroadcastBlock { get; }

        IDisposable LinkToBroadcast(ITargetBlock<IChunk<T>> consumer);
    }
}
