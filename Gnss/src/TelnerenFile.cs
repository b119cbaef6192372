using System;

namespace Gnss
{
    public enum TelnerenFileState
    {
        None,
        Selected
    }

    /// <summary>
    /// A log file on the receiver (/log/name) with its attributes; Port is the log letter
    /// recording it, '\0' when none.
    /// </summary>
    public class TelnerenFile
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public string Info { get; set; }
        public bool IsRecording { get; set; }
        public char Port { get; set; }
        public TelnerenFileState State { get; set; }
    }
}
