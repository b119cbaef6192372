/*
 * Value holder for pairing, waiting and rebooting flags, a modem model name and a time.
 */
using System;

namespace Controllers.Receiver
{
    public struct PairingWaiting
    {
        public bool IsWaiting { get; set; }
        public bool IsPairing { get; set; }

        public bool IsRebooting { get; set; }
        public string ModemModel { get; set; }
        public DateTime LastTime { get; set; }
    }
}
