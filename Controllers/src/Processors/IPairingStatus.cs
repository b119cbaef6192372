/*
 * Describes the pairing status a modem reports: its current pairing state, whether a check is
 * running, and a pairing flag and modem command that can both be set.
 */
using System;
using Communication.Radio;
using Utilities;

namespace Controllers.Processors
{
    public interface IPairingStatus
    {
        PairingState ModemState { get; }
        Boolean IsChecking  { get; }
        Boolean Pairing { get; set; }
        ModemCommands Command { get; set; }

    }

    public enum PairingState
    {
        [LocalizedEnum("")]
        None,
        [LocalizedEnum("ConfiguredString",   NameResourceType = typeof(LocalResources.Properties.Resources))]
        Completed,
        Error,
        Timeout,
        [LocalizedEnum("ConfiguringString",  NameResourceType = typeof(LocalResources.Properties.Resources))]
        Configuring,
        [LocalizedEnum("BluetoothProgrammingString",  NameResourceType = typeof(LocalResources.Properties.Resources))]
        BltProgramm,
        /// <summary>
        /// Ready carries the same resource key as Completed, so both show the same localized text.
        /// </summary>
        [LocalizedEnum("ConfiguredString",  NameResourceType = typeof(LocalResources.Properties.Resources))]
        Ready,
    } 
}
