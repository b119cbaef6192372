/*
 * Receiver model for RcModel.Tr2 that extends Triumph1 with a compass, levels and its own part
 * number, but replaces the device query and the reply handling. It queries only Bluetooth and
 * Wi-Fi. ParseDevicesReply, without running the inherited parsing, matches each reply to the
 * devices whose Symbol name equals the reply comment. Daisy-chain packs come from the Tr2-specific
 * builders.
 */
using System.Collections.Generic;
using System.Linq;
using Gnss.Greis;
using Gnss.Utils;
using NetInterfaces;


namespace Gnss.RcModels
{
    internal class Triumph2GnssReceiver : Triumph1GnssReceiver
    {
        /// <summary>
        /// Replaces the Triumph1 pack with Bluetooth and Wi-Fi queries only, so no "state_c" or
        /// "mode_c" replies come back.
        /// </summary>
        public override GreisCommand[] DevicesSendPack => _devicesSendPack;

        private readonly GreisCommand[] _devicesSendPack =
        {
            GreisParamUtilities.GetBltClientPack(),
            GreisParamUtilities.GetWiFiClientPack()
        };

        public Triumph2GnssReceiver(RcModelProperties properties) : base(properties)
        {
        }

        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tr2; }
        }


        public override bool HasCompass
        {
            get { return true; }
        }

        public override bool HasLevels
        {
            get { return true; }
        }

        public override string PartNumber => "01-630100-01";
        #endregion
        #region Protected Methods


        protected override void ParseDevicesReply(IEnumerable<IGreisReply> replies)
        {
            foreach (var reply in replies)
            {
                var text = reply.Reply.Trim();
                // Only devices whose Symbol enum name equals the reply comment are affected; a
                // reply matching no device changes nothing.
                foreach (var rcInerface in Devices.Where(d => d.Symbol.ToString() == reply.Comment))
                {
                    // A failed reply marks the device Unsupported, but the switch below still
                    // overwrites that when the text is one of the four known values.
                    if (!reply.Ok)
                    {
                        rcInerface.State = ComInterfaceState.Unsupported;
                    }
                    // Any other text leaves the state as it was, for example as set just above for
                    // a failed reply, or as left by earlier parsing.
                    switch (text)
                    {
                        case "off":
                        case "error":
                            rcInerface.State = ComInterfaceState.Dropped;
                            break;
                        case "associated":
                        case "on":
                            rcInerface.State = ComInterfaceState.Up;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The modem driver argument is not used for this model; only port and term reach the Tr2
        /// packet builder.
        /// </summary>
        public override GreisCommand[] GetDaisyChainOnPack(string port, string modemDriver, string term)
        {
            return GreisParamUtilities.GetTr2DCOnPacket( port, term);
        }

        public override GreisCommand[] GetDaisyChainOffPack(string port, string modemDriver, string term)
        {
            return GreisParamUtilities.GetTr2DCOffPacket(port, term);
        }
        #endregion
    }
}
