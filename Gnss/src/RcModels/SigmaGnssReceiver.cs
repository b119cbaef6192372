/*
 * Sigma model: on top of the Triumph1 behaviour it queries the Bluetooth state and the state and
 * mode of modem drivers c and b, then turns those replies into UART and Um_980 states. Driver c
 * governs UART and driver b governs Um_980. A mode of off on either driver puts both interfaces on
 * an invalid channel.
 */
using NetInterfaces;
using Gnss.Greis;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
namespace Gnss.RcModels
{

    internal class SigmaGnssReceiver : Triumph1GnssReceiver
    {
        /// <summary>
        /// The tags passed as the second argument (state_c, mode_c, state_b, mode_b) are the
        /// strings ParseDevicesReply compares with each reply's Comment.
        /// </summary>
        private readonly GreisCommand[] _devicesSendPack =
        {GreisParamUtilities.GetBltClientPack(), GreisParamUtilities.GetModemStateClientPack("c", "state_c"),
                                   GreisParamUtilities.GetModemModeClientPack("c", "mode_c"),
                                    GreisParamUtilities.GetModemStateClientPack("b", "state_b"),
                                     GreisParamUtilities.GetModemModeClientPack("b", "mode_b") };

        public SigmaGnssReceiver(RcModelProperties properties)
            :base(properties)
        {

        }

        protected override RcModel RcModel => RcModel.Sigma;
        public override GreisCommand[] DevicesSendPack => _devicesSendPack;

        protected override void ParseDevicesReply(IEnumerable<IGreisReply> replies)
        {
            // The inherited parsing runs first, so the rules below override whatever it set for
            // UART and Um_980.
            base.ParseDevicesReply(replies);
            // States default to on and modes to empty. With no usable c replies, UART ends valid;
            // with no usable b replies, the b rules leave Um_980 untouched.
            bool statec = true;
            string modec = string.Empty;

            bool stateb = true;
            string modeb = string.Empty;
            foreach (var reply in replies)
            {
                if (reply.Ok)
                {
                    var element = reply;
                    string value = element.Reply.Trim();
                    if (element.Comment== "state_c" && value== "off")
                    {
                        statec = false;
                        // Nothing else applies to this reply, so move on; later mode_b or state_b
                        // replies are still read.
                        continue;
                    }
                    else if (element.Comment == "mode_c" )
                    {
                        modec = value;
                    }
                    if (element.Comment == "state_b" && value == "off")
                    {
                        stateb = false;
                        // This leaves the loop, so any reply after a state_b of off, such as the
                        // following mode_b, is not read.
                        break;
                    }
                    else if (element.Comment == "mode_b")
                    {
                        modeb = value;
                    }
                    
                }
            }
            // For UART: a state_c of off gives Error. Otherwise a mode_c of off, fh or uhf gives
            // Error_InvalidChannel to both UART and Um_980. Any other mode_c, empty included,
            // makes UART valid.
            if(statec==false)
            {
                foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart)))
                {
                    communInerface.State = ComInterfaceState.Error;
                }
            }
            else if (modec == "off"|| modec== "fh"|| modec=="uhf")
            {
                foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart
                || d.Symbol == CommunInerfaceType.Um_980)))
                {
                    communInerface.State = ComInterfaceState.Error_InvalidChannel;
                }
            }
            else
            {
                foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart)))
                {
                    communInerface.State = ComInterfaceState.Valid;
                }
            }
            // This runs after the driver c rules, so it can overwrite what they set, including
            // UART when mode_b is off.
            if (stateb == false)
            {
                foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Um_980)))
                {
                    communInerface.State = ComInterfaceState.Error;
                }
            }
            else
            {
                // A mode_b other than off, fh or uhf changes nothing here.
                if (modeb == "off")
                {
                    foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart    
                    || d.Symbol == CommunInerfaceType.Um_980)))
                    {
                        communInerface.State = ComInterfaceState.Error_InvalidChannel;
                    }
                }
                else if (modeb == "fh" || modeb == "uhf")
                {
                    // Example: with mode_c uhf and mode_b fh, both interfaces are first marked
                    // Error_InvalidChannel, then this makes Um_980 valid again while UART stays on
                    // the invalid channel.
                    foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Um_980)))
                    {
                        communInerface.State = ComInterfaceState.Valid;
                    }
                }
            }
        }
        public override bool IsSigmaPair => true;
    }
}
