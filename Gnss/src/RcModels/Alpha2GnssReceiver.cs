/*
 * Alpha2 model: it reports Alpha2, has neither a modem nor a modem driver, and its device query is
 * the two requests built by GetBltClientPack and GetBltAddrClientPack.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class Alpha2GnssReceiver : SpecificModelBase
    {
        private readonly GreisCommand[] _devicesSendPack =
            {GreisParamUtilities.GetBltClientPack(),GreisParamUtilities.GetBltAddrClientPack()};
        public Alpha2GnssReceiver(RcModelProperties properties)
            :base(properties)
        {

        }

        protected override RcModel RcModel => RcModel.Alpha2;
        public override GreisCommand[] DevicesSendPack => _devicesSendPack;

        public override bool HasModem => false;

        public override bool HasModemDriver => false;
    }
}
