/*
 * Holds a port name and its current address; Paired is true unless the address contains "unknown".
 */
namespace Controllers.GnssModem
{
    public struct BltPortState
    {
        public string Port { get; set; }
        public string CurAddr { get; set; }
        public bool Paired => !CurAddr.Contains("unknown");
    }
}
