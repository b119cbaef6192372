using Utilities;

namespace Gnss
{
    /// <summary>
    /// Snapshot of one session for observers of the session manager: the channel it runs on and
    /// the priority of the task it serves (Pq.None when free).
    /// </summary>
    public class SessionInfo
    {
        public SessionInfo(UUID uuid, string channelInfo, string curTerm, int baudRate, Pq priority)
        {
            Uuid = uuid;
            ChannelInfo = channelInfo;
            CurTerm = curTerm;
            BaudRate = baudRate;
            Priority = priority;
        }

        public UUID Uuid { get; }
        public string ChannelInfo { get; }
        public string CurTerm { get; }
        public int BaudRate { get; }
        public Pq Priority { get; }
    }
}
