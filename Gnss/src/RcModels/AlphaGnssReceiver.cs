/*
 * Alpha model: it uses the same two-request device query as Alpha2, keeps the inherited modem
 * flags, and marks its UART interface valid as soon as it is built.
 */
using NetInterfaces;
using Gnss.Greis;
using System.Linq;
using Utilities;
namespace Gnss.RcModels
{
    internal class AlphaGnssReceiver : SpecificModelBase
    {
        private readonly GreisCommand[] _devicesSendPack =
            { GreisParamUtilities.GetBltClientPack(), GreisParamUtilities.GetBltAddrClientPack() };

        public AlphaGnssReceiver(RcModelProperties properties)
            :base(properties)
        {
            // This runs before any reply is parsed, so a later device reply whose Comment is Uart
            // can still overwrite this state.
            foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart)))
            {
                communInerface.State = ComInterfaceState.Valid;
            }
            
        }
        protected override RcModel RcModel => RcModel.Alpha;

        public override GreisCommand[] DevicesSendPack => _devicesSendPack;
    }
}
