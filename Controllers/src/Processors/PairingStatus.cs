using Communication.Radio;

namespace Controllers.Processors
{
    /// <summary>
    /// One step of a pairing run as PairProcessor reports it; a new instance means no run.
    /// </summary>
    public class PairingStatus : IPairingStatus
    {
        public PairingState ModemState { get; set; }
        public bool IsChecking { get; set; }
        public bool Pairing { get; set; }
        public ModemCommands Command { get; set; }
    }
}
