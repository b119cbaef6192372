/*
 * Receiver model reporting RcModel.TrVs that keeps SpecificModelBase behaviour, except that
 * HasModem and HasModemDriver always read false whatever the base would report.
 */
using Gnss.Utils;

namespace Gnss.RcModels
{
    internal class TrVsGnssReceiver : SpecificModelBase
    {

        public TrVsGnssReceiver(RcModelProperties properties) : base(properties)
        {

        }

        #region Properties

        protected override RcModel RcModel
        {
            get { return RcModel.TrVs; }
        }

        public override bool HasModem { get { return false; } }

        public override bool HasModemDriver { get { return false; } }

        #endregion

    }
}
