/*
 * Dual-antenna OEM variant: the constructor sets the multi-antenna and Duo flags, which
 * SpecificModelBase reads to choose the epoch, spectrum and statistics packs.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class DuoGnssReceiver : OemGnssReceiver
    {
        public DuoGnssReceiver(RcModelProperties properties)
            :base(properties)
        {
            IsMultiAnt = true;
            IsDuo = true;
        }

        public override GreisCommand[] EpochMessages() => GreisParamUtilities.MultiDuoEpoch;
        
    }
}
