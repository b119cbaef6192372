/*
 * Extends IBltPacker with a modem's four drivers. Each driver is identified by a char and reported
 * with a ModemDriverState, and only InternalDriver can be set. The other members cover Blt mode
 * and ports, pairing checks, per-driver mode store and restore, spectrum parameters, and Refresh
 * calls for driver ports and states.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ModemSpectraData;

namespace Controllers.GnssModem
{
    public interface IGnssModem: IBltPacker
    {
        char PairDriver { get; }
        char DcDriver { get; }
        char SpecDriver { get; }
        char InternalDriver { get; set; }
        ModemDriverState PairDriverState { get; }
        ModemDriverState DcDriverState { get; }
        ModemDriverState SpecDriverState { get; }
        ModemDriverState InternalDriverState { get; }

        bool BltMode { get; }
        bool IsPaired { get; }
        IEnumerable<BltPortState> BltPorts { get; set; }

        string Out { get; set; }
        bool IsInternalModemReady { get; }
        bool IsInternalModemOff { get; }

        /// <summary>
        /// Store and Off each take a driver char, and Store also takes a port string. Restore takes
        /// no arguments.
        /// </summary>
        Task<bool> ModemModeStoreAsync(char driver, string port);
        Task<bool> ModemModeOffAsync(char driver);
        Task ModemModeRestoreAsync();
        Task<string[]> GetModemPortModeStateAsync(char driver);
        Task<bool> RefreshPairPortAndStateAsync();
        Task<bool> RefreshInternalPortAndStateAsync();
        Task<bool> RefreshDcPortAndStateAsync();
        Task<bool> RefreshSpecPortAndStateAsync();
        Task RefreshBltPortsAsync();
        Task<bool> CheckBltModeAsync();
        Task<string> CheckDevicesForPairingAsync();

        Task<string> PrepareSpectrum();
        Task<string> SetModeScan();

        ModemSpectrumParams SpecParams { get; }
        
        Task<string> CheckDevicesForUnpairingAsync(string pairedBlt);

        Task<string> GetSpectrumParams();
        Task<string> GetChanAddrAsync(char bltPort);
        Task<string> GetModemInternalIdAsync();
        Task RefreshAllDriverPortAndStateAsync();
        /// <summary>
        /// PairingWaiting is settable and goes together with CheckPairingWaiting.
        /// </summary>
        PairingWaiting PairingWaiting { get; set; }
        Task CheckPairingWaiting();
    }
}
