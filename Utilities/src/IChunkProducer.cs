/*
 * Turns byte arrays into chunks in a dataflow transform block and links consumers, optionally
 * filtered by a predicate.
 */
using System;
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public interface IChunkProducer<T>
    {
        TransformBlock<byte[], IChunk<T>> SourceBlock { get; }

        IDisposable LinkConsumer(ITargetBlock<IChunk<T>> consumer);
          
        IDisposable LinkFilteredConsumer(ITargetBlock<IChunk<T>> consumer, Predicate<IChunk<T>> predicate);
    }
}
