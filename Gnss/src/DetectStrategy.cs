/*
 * Detects a receiver by sending the init command and checking the reply, and stops message output
 * when restoring the port.
 */
using System.Threading.Tasks;
using Gnss.Greis;

namespace Gnss
{
    public class DetectStrategy : IDetectStrategy
    {
        protected IGnssSession Session;

        public DetectStrategy(IGnssSession session)
        {
            Session = session;
        }

        public virtual async Task<bool> DetectDevice()
        {
            Session.Send(Constants.InitCommand);
            // With no reply, the init is resent once; success needs a non-empty reply whose first
            // entry is ready.
            var reply = await
                Session.GetReplyAsync(Constants.ReCommand, "RE", 1000, false);
            if (reply == null)
            {
                Session.Send(Constants.InitCommand);
                reply = await Session.GetReplyAsync(Constants.ReCommand,
                    "RE", 1000, false);
            }
            return reply != null && reply.Length != 0 && reply[0].IsReady;
        }

        public virtual Task RestorePort()
        {
            Session.Send(Constants.StopMessagesCommand);
            // Returns an already completed task after the send.
            return Task.FromResult(default(object));
        }
    }
}
