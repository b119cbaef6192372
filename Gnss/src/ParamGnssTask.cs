using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gnss.Greis;

namespace Gnss
{
    /// <summary>
    /// Class ParamGnssTask.
    /// Implements the <see cref="GnssTask" />
    /// Receiver parameters get task, a single request task
    /// </summary>
    public class ParamGnssTask : GnssTask<IGreisReply>
    {

        private readonly IGreisCommand[] _commands;

        public IGreisReply[] Replies { get; private set; }

        public ParamGnssTask(IGreisCommand[] commands): base(Pq.ParamsSingle)
        {
            _commands = commands;
        }

        /// <summary>
        /// All commands go out in one request. Replies keeps the result for reading after the task
        /// finishes.
        /// </summary>
        public override async Task<IEnumerable<IGreisReply>> ApplyConcreteTask()
        {
            Replies = await Session.GetReplyAsync(_commands);
            return Replies;
        }
    }
}
