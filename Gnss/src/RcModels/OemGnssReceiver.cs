/*
 * OEM model, and the base of the DeltaS, Duo and Linux OEM variants: it reports OEM and disables
 * both the modem and the modem driver.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class OemGnssReceiver : SpecificModelBase
    {
        public OemGnssReceiver(RcModelProperties properties)
             :base(properties)
        {

        }
        protected override RcModel RcModel => RcModel.Oem;

        public override bool HasModem => false;
        public override bool HasModemDriver => false;
    }
}
