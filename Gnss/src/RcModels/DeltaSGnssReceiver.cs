/*
 * DeltaS model: it behaves exactly as the OEM receiver, modem flags included, and only reports
 * DeltaS as its model.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class DeltaSGnssReceiver : OemGnssReceiver
    {
        public DeltaSGnssReceiver(RcModelProperties properties)
            :base(properties)
        {

        }
        protected override RcModel RcModel => RcModel.DeltaS;
    }
}
