using System.Collections.Generic;

namespace Gnss
{
    /// <summary>
    /// Receiver state read by GetInfoParamsAsync: RecFiles maps each log letter (a..e) to the
    /// file it records.
    /// </summary>
    public class ReceiverInfoParams
    {
        public Dictionary<char, string> RecFiles { get; } = new Dictionary<char, string>();
        public long Uptime { get; set; }
        public long MemFree { get; set; }
        public long MemSize { get; set; }
        public int FileCount { get; set; }
    }
}
