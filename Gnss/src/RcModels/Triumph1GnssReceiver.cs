/*
 * Receiver model for RcModel.Tr1 that queries Bluetooth, Wi-Fi and modem state and mode, then sets
 * device states from the replies. DevicesSendPack supplies the queries. ParseDevicesReply first
 * runs the base parsing, then overwrites the Bluetooth and Wi-Fi states using the replies tagged
 * "state_c" and "mode_c". Triumph2 and Triumph4 derive from it; Triumph2 replaces both the pack
 * and the parser.
 */
using System.Collections.Generic;
using System.Linq;
using Gnss.Greis;
using Gnss.Utils;
using NetInterfaces;


namespace Gnss.RcModels
{
    internal class Triumph1GnssReceiver : SpecificModelBase
    {
        /// <summary>
        /// The comments "state_c" and "mode_c" given to the modem queries are the tags
        /// ParseDevicesReply matches on, so they must change together.
        /// </summary>
        private readonly GreisCommand[] _devicesSendPack =
        {
            GreisParamUtilities.GetBltClientPack(),
            GreisParamUtilities.GetWiFiClientPack(),
            GreisParamUtilities.GetModemStateClientPack("c", "state_c"),
            GreisParamUtilities.GetModemModeClientPack("c", "mode_c")
        };

        public Triumph1GnssReceiver(RcModelProperties properties) : base(properties)
        {
        }

        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tr1; }
        }

        public override GreisCommand[] DevicesSendPack
        {
            get { return _devicesSendPack; }
        }
        #endregion
        #region Protected Methods


        protected override void ParseDevicesReply(IEnumerable<IGreisReply> replies)
        {
            // Base parsing runs first, so the modem-based states below overwrite whatever it set
            // for Bluetooth and Wi-Fi.
            base.ParseDevicesReply(replies);
            // valueExist becomes false only on a modem state of "off"; modemMode stays empty when
            // no successful "mode_c" reply arrives.
            var valueExist = true;
            var modemMode = string.Empty;
            foreach (var reply in replies)
            {
                // Failed replies are skipped, so a failed state query is treated as a modem that
                // is not off.
                if (!reply.Ok)
                {
                    continue;
                }

                var msg = reply;
                var text = msg.Reply.Trim();
                if (msg.Comment == "state_c")
                {
                    if (text == "off")
                    {
                        valueExist = false;
                        // Scanning stops here, and an "off" state wins even if a mode reply
                        // arrived earlier.
                        break;
                    }
                }

                if (msg.Comment != "mode_c")
                {
                    continue;
                }
                modemMode = text;
            }

            // With the modem off, Bluetooth and Wi-Fi both become Dropped and the mode is never
            // examined.
            if (!valueExist)
            {
                foreach (var rcInerface in Devices.Where(d => d.Symbol == CommunInerfaceType.Bluetooth || d.Symbol == CommunInerfaceType.WiFi))
                {
                    rcInerface.State = ComInterfaceState.Dropped;
                }
                return;
            }
            switch (modemMode)
            {
                // Mode "off" with the modem present marks both links Unsupported.
                case "off":
                    foreach (var rcInerface in Devices.Where(d => d.Symbol == CommunInerfaceType.Bluetooth || d.Symbol == CommunInerfaceType.WiFi))
                    {
                        rcInerface.State = ComInterfaceState.Unsupported;
                    }
                    break;
                // Modes "fh" and "uhf" bring only Wi-Fi Up and leave Bluetooth as the base set it.
                case "fh":
                case "uhf":
                    foreach (var rcInerface in Devices.Where(d => d.Symbol == CommunInerfaceType.WiFi))
                    {
                        rcInerface.State = ComInterfaceState.Up;
                    }
                    break;
                // Any other mode, including an empty one when no mode reply arrived, brings only
                // Bluetooth Up.
                default:
                    foreach (var rcInerface in Devices.Where(d => d.Symbol == CommunInerfaceType.Bluetooth))
                    {
                        rcInerface.State = ComInterfaceState.Up;
                    }
                    break;
            }
        }
        #endregion
    }
}
