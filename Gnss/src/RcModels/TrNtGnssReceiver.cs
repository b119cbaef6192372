/*
 * Receiver model reporting RcModel.TrNt that sets NotHasFs at construction and otherwise keeps
 * SpecificModelBase behaviour.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class TrNtGnssReceiver : SpecificModelBase
    {

        public TrNtGnssReceiver(RcModelProperties properties) : base(properties)
        {
            NotHasFs = true;
        }

        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.TrNt; }
        }
        #endregion
    }
}
