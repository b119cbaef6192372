/*
 * Runs the pairing sequence as a state machine: None leads to Configuring, then BltProgramm, Ready
 * and Completed, and any Error symbol leads to Error. The session's commander decides the command
 * order. GetNextCommand advances LastCommand through the commander and attaches
 * destination-address arguments where the command needs them. GetSymbol then turns each reply into
 * Next, which keeps the current state while intermediate commands run, or Ok, which advances it.
 * BltPin and DestAddr must be set before the address commands come up in the sequence.
 */
using Communication.Radio;
using System;
using System.Linq;
using Utilities;
using Controllers.Processors;
using LocalResources;

namespace Controllers.Modem
{
    public class PairProcess : ModemStateProcessor<PairingState, PairingSymbol>
    {
        private static PairingState[] _q = Enum.GetValues(typeof(PairingState)).Cast<PairingState>().ToArray();
        private static PairingSymbol[] _sigma = Enum.GetValues(typeof(PairingSymbol)).Cast<PairingSymbol>().ToArray();
        private static Transition<PairingState,PairingSymbol>[] _delta =  
        {
            new Transition<PairingState, PairingSymbol>(PairingState.None,PairingSymbol.Ok,PairingState.Configuring),
            new Transition<PairingState, PairingSymbol>(PairingState.None,PairingSymbol.Next,PairingState.Configuring),
            new Transition<PairingState, PairingSymbol>(PairingState.None,PairingSymbol.Error,PairingState.Error),
            new Transition<PairingState, PairingSymbol>(PairingState.Configuring,PairingSymbol.Next,PairingState.Configuring),
            new Transition<PairingState, PairingSymbol>(PairingState.Configuring,PairingSymbol.Ok,PairingState.BltProgramm),
            new Transition<PairingState, PairingSymbol>(PairingState.Configuring,PairingSymbol.Error,PairingState.Error),
            new Transition<PairingState, PairingSymbol>(PairingState.BltProgramm,PairingSymbol.Next, PairingState.BltProgramm),
            new Transition<PairingState, PairingSymbol>(PairingState.BltProgramm,PairingSymbol.Ok,PairingState.Ready),
            new Transition<PairingState, PairingSymbol>(PairingState.BltProgramm,PairingSymbol.Error,PairingState.Error),
            new Transition<PairingState, PairingSymbol>(PairingState.Ready, PairingSymbol.Ok, PairingState.Completed),
            new Transition<PairingState, PairingSymbol>(PairingState.Ready, PairingSymbol.Next, PairingState.Completed),
            new Transition<PairingState, PairingSymbol>(PairingState.Ready, PairingSymbol.Error, PairingState.Error)
        };
        private static PairingState[] _f = { PairingState.Completed, PairingState.Timeout, PairingState.Error};
        /// <summary>
        /// Read from the session on each use. The commander passed to the constructor is not used
        /// for it.
        /// </summary>
        private IModemCommander Commander { get { return Session.Commander; } }
        private string[] DestAddrArgs
        {
            get
            {
                // Other models get one argument: the address trimmed and stripped of quotes and
                // colons, so "\"00:11:22\"" becomes "001122". JRADIO5 and JRADIO2 get the PIN
                // followed by the raw address.
                if (Session.Model != ModemType.JRADIO5 && Session.Model != ModemType.JRADIO2)
                    return new string[] { DestAddr.Trim().Trim('"').Replace(":", string.Empty) };
                return new string[] { BltPin, DestAddr };
            }
        }
        private string[] DestAddrPair
        {
            get {
                return new string[] { DestAddr, BltPin };
            }
        }
        /// <summary>
        /// Starts at CmdOn, so the first request asks the commander for the step that follows
        /// CmdOn.
        /// </summary>
        protected ModemCommands LastCommand = ModemCommands.CmdOn;
        protected bool Pairing = true;
        protected String BltPin;
        protected string DestAddr;
        public PairProcess(IModemSession session, IModemCommander commander = null) : base(
            new DeterministicFSM<PairingState, PairingSymbol>(_q, _sigma, _delta, PairingState.None, _f), session)
        {}
        public override ModemCommand GetNextCommand(PairingState state)
        {
            // The terminal is cleared only after a ClearTerminal command has been sent and
            // answered, just before the next command is chosen.
            if ( LastCommand == ModemCommands.ClearTerminal ) Session.ClearTerminal();
            LastCommand = Commander.PairingNextCommand(LastCommand, Pairing);
            ModemCommand cmd = null;
            if (LastCommand == ModemCommands.AerialList)
                cmd = Commander.GetCommand(LastCommand, DestAddrArgs);
            else if (LastCommand == ModemCommands.PairLbtPairCmd)
                cmd = Commander.GetCommand(LastCommand, DestAddrPair);
            else
                cmd = Commander.GetCommand(LastCommand);
            return cmd;
        }
        protected override PairingSymbol GetSymbol(ModemAnswer result)
        {
            // OkCmd, and None that ends every commander's sequence (it sends nothing), count as
            // success whatever the reply, even a null one.
            if ( LastCommand == ModemCommands.OkCmd || LastCommand == ModemCommands.None ) return PairingSymbol.Ok;
            if( result == null || !result.Valid || result.NotSupported || result.IsExit ) return PairingSymbol.Error;
            // An intermediate command yields Next, which keeps the machine in its current state so
            // the sequence can continue.
            if( Commander.IsPairIntermediate(LastCommand) ) return PairingSymbol.Next;
            return PairingSymbol.Ok;
        }
    }

}
