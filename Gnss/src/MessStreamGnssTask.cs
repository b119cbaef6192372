/*
 * When run, links the optional message streamer to the session and returns it as the only result;
 * without a streamer it returns null, not an empty sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gnss
{
    /// <summary>
    /// Class MessStreamGnssTask.
    /// Implements the <see cref="GnssTask" />
    /// </summary>
    public class MessStreamGnssTask : GnssTask<IMessageStreamer>
    {
        private readonly IMessageStreamer _messageStreamer;
        public System.IDisposable Linker { get; private set; }

        public MessStreamGnssTask(IMessageStreamer messageStreamer = null) : base(Pq.MesStream)
        {
            _messageStreamer = messageStreamer;
        }

        public override async Task<IEnumerable<IMessageStreamer>> ApplyConcreteTask()
        {
            if (_messageStreamer == null)
                return null;
            // Awaited first, so the returned streamer is already linked to Session.
            await _messageStreamer.LinkToSession(Session);
            return new[] {_messageStreamer};
        }
    }
}
