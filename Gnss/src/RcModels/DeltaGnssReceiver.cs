/*
 * Delta model: it reports Delta, has no modem but does have a modem driver, and takes all other
 * behaviour from SpecificModelBase.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class DeltaGnssReceiver : SpecificModelBase
    {
        public DeltaGnssReceiver(RcModelProperties properties)
            : base(properties)
        {

        }
        protected override RcModel RcModel => RcModel.Delta;
        public override bool HasModem => false;
        public override bool HasModemDriver => true;
    }
}
