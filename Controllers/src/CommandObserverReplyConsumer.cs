/*
 * Keeps the latest command received as a string observer and the latest reply built from consumed
 * chunks, in virtual properties that a subclass can hook on each assignment.
 */
using System;
using Utilities;

namespace Controllers
{
    public class CommandObserverReplyConsumer : ChunkConsumer<string>, IObserver<string>
    {
        public virtual string Command { get; set; }
        public virtual string Reply { get; set; }

        public CommandObserverReplyConsumer()
        {
            InitActionBlock();
        }

        public override void ConsumeChunk(string[] data)
        {
            // Chunks are joined with no separator; an empty array gives an empty reply.
            Reply = string.Join(string.Empty, data);
        }

        public virtual void OnNext(string value)
        {
            Command = value;
        }

        public virtual void OnError(Exception error)
        {
        }

        public virtual void OnCompleted()
        {
        }
    }
}
