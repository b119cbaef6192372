/*
 * Turns raw byte arrays into chunks through the injected handler inside one TransformBlock, then
 * fans them out to linked consumers; completing SourceBlock also completes every target linked
 * here.
 */
using System;
using System.Threading.Tasks.Dataflow;

namespace Utilities
{
    public class ChunkProtocol<T>: IChunkProducer<T>
    {
        private readonly IChunkHandler<T> _handler;
        private readonly DataflowLinkOptions _linkOptions = new DataflowLinkOptions { PropagateCompletion = true};

        public TransformBlock<byte[], IChunk<T>> SourceBlock { get; private set; }

        public ChunkProtocol(IChunkHandler<T> handler)
        {
            _handler = handler;
            SourceBlock = new TransformBlock<byte[], IChunk<T>>(x => _handler.ProcessData(x));
        }

        public IDisposable LinkConsumer(ITargetBlock<IChunk<T>> consumer)
        {
            return SourceBlock.LinkTo(consumer, _linkOptions);
        }

        public IDisposable LinkFilteredConsumer(ITargetBlock<IChunk<T>> consumer, Predicate<IChunk<T>> predicate)
        {
            // Chunks that fail the predicate go to other links; if no link accepts a chunk, it
            // waits in the output buffer and holds back the chunks after it.
            return SourceBlock.LinkTo(consumer, _linkOptions, predicate);
        }
    }
}
