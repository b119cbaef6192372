/*
 * Sends GREIS commands by hand, as a raw string or a pack of commands, and returns the replies
 * asynchronously.
 */
using System.Threading.Tasks;
using Gnss.Greis;

namespace Controllers.Receiver
{
    public interface IManualController
    {
        void DispachedOut(string s);
        Task<IGreisReply[]> SendScriptPackAsync(IGreisCommand[] packet);
        Task<IGreisReply> SendCommandAsync(string s);
    }
}
