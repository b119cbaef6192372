/*
 * Omega model: a Triumph3 variant without compass or levels that reports Linux, AGC and the new
 * spectrum layout, with a calibration check of 1.0.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class OmegaGnssReceiver : Triumph3GnssReceiver
    {
        public OmegaGnssReceiver(RcModelProperties properties)
            :base(properties)
        {

        }

        protected override RcModel RcModel => RcModel.Omega;
        public override bool HasCompass => false;
        public override bool HasLevels => false;

        public override bool IsNewSpectrum { get; set; } = true;
        public override bool HasAgc { get; } = true;
        public override bool IsLinux => true;
        public override float CalibMatrixCheck { get; } = 1.0f;
        /// <summary>
        /// This replaces the empty list that SpecificModel.IsInternalRadio checks, so drivers 'a'
        /// and 'b' count as internal radios there.
        /// </summary>
        public override char[] InternalRadios { get; } = { 'a', 'b' };
    }
}
