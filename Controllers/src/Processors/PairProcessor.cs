using System;
using System.Threading.Tasks;
using Communication.Radio;
using Controllers.GnssModem;
using Controllers.Modem;
using LocalResources.Properties;
using Utilities;

namespace Controllers.Processors
{
    /// <summary>
    /// Pairs or unpairs a radio modem with a receiver's Bluetooth port: runs PairProcess on the
    /// modem with the receiver's address and PIN, then gives the receiver's port the modem's own
    /// address, or "unknown" when unpairing. Each step goes to the observers as a PairingStatus;
    /// the run ends with OnCompleted, or OnError when it throws.
    /// </summary>
    public class PairProcessor : PairProcess, IPairProcessor
    {
        private readonly IBltPacker _receiver;
        private readonly char _bltPort;
        private readonly Observable<IPairingStatus> _monitor = new Observable<IPairingStatus>();

        public PairProcessor(IBltPacker receiver, IModemSession session, char bltPort, IModemCommander commander = null)
            : base(session, commander)
        {
            _receiver = receiver;
            _bltPort = bltPort;
        }

        public IDisposable Subscribe(IObserver<IPairingStatus> observer)
        {
            return _monitor.Subscribe(observer);
        }

        public Task<bool> Pair() => Run(true);
        public Task<bool> Unpair() => Run(false);
        // For Sigma receivers CheckDevicesForPairingAsync has already set the pair driver; the
        // modem side runs the same way.
        public Task<bool> PairSigma() => Run(true);
        // A Sigma receiver's paired port (the modem's PairedBlt, "blt_addr") names none of its
        // Bluetooth ports, so unpairing writes nothing to the receiver.
        public Task<bool> UnpairSigma() => Run(false, false);

        private async Task<bool> Run(bool pairing, bool receiverSide = true)
        {
            Pairing = pairing;
            try
            {
                if (pairing)
                {
                    var addrAndPin = await _receiver.GetBltAddrAndPinAsync();
                    if (addrAndPin.Length < 2)
                        throw new DravirixNetException(Resources.ReceiverBltOffString);
                    DestAddr = addrAndPin[0].Trim('"');
                    BltPin = addrAndPin[1].Trim('"');
                }
                // The commanders' sequences start after CmdOn: the modem is put in command mode first.
                await Session.CmdModeOn();
                // The receiver's port gets the modem's address when pairing, and loses it when
                // unpairing, so that neither end stays paired.
                var result = await Process() == PairingState.Completed
                             && (!receiverSide || await _receiver.OwnAddressSendAsync(_bltPort, pairing ? Session.OwnAddress : Communication.Radio.Constants.Unknown));
                _monitor.Notify(new PairingStatus { ModemState = result ? PairingState.Completed : PairingState.Error, Pairing = pairing });
                _monitor.NotifyCompleted();
                return result;
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
                _monitor.NotifyError(e);
                return false;
            }
        }

        public override async Task<PairingSymbol> PermitNextStep(PairingState state)
        {
            _monitor.Notify(new PairingStatus { ModemState = state, Pairing = Pairing, Command = LastCommand });
            return await base.PermitNextStep(state);
        }
    }
}
