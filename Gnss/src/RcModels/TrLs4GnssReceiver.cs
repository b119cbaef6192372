/*
 * Receiver model built on TrLsGnssReceiver that reports RcModel.TrLs4, starts in the new spectrum
 * mode and supplies the new spectrum parameter pack as its spectrum initialisation.
 */
using Gnss.Greis;
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class TrLs4GnssReceiver : TrLsGnssReceiver
    {
        /// <summary>
        /// Starts true but can still be set at run time.
        /// </summary>
        public override bool IsNewSpectrum { get; set; } = true;

        public TrLs4GnssReceiver(RcModelProperties properties) : base(properties)
        {
            NotHasFs = true;
        }

        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.TrLs4; }
        }

        public override GreisCommand[] SpectrumInitPack
        {
            get
            {
                return GreisParamUtilities.GetNewSpectrumParamPack;
            }
        }
        #endregion
    }
}
