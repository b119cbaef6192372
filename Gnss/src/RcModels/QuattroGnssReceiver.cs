/*
 * Four-antenna variant of the Duo receiver: it keeps the multi-antenna flag but swaps the Duo flag
 * for the Quattro flag.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class QuattroGnssReceiver : DuoGnssReceiver
    {
        public QuattroGnssReceiver(RcModelProperties properties)
           : base(properties)
        {
            // IsDuo has to be cleared because SpecificModelBase tests it before IsQuatro.
            IsDuo = false;
            IsQuatro = true;
        }

        protected override RcModel RcModel => RcModel.Quattro;

        public override GreisCommand[] EpochMessages() => GreisParamUtilities.MultiEpoch;
    }
}
