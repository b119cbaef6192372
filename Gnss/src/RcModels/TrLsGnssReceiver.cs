/*
 * Receiver model reporting RcModel.TrLs that sets NotHasFs at construction and otherwise keeps
 * SpecificModelBase behaviour.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class TrLsGnssReceiver : SpecificModelBase
    {
        public TrLsGnssReceiver(RcModelProperties properties) : base(properties)
        {
            NotHasFs = true;
        }

        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.TrLs; }
        }
        #endregion
    }
}
