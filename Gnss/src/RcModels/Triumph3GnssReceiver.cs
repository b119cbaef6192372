/*
 * Receiver model for RcModel.Tr3 that reports Linux, AGC, compass and levels. It replaces the
 * static info query with the Linux info packet and uses the new spectrum parameter pack. It fixes
 * InternalRadios to 'a' and InternalGsm to 'c'. Tr_SL4Receiver derives from it.
 */
using System.Linq;
using Gnss.Greis;
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Triumph3GnssReceiver : SpecificModelBase
    {
        public override bool IsNewSpectrum { get; set; } = true;

        public override bool HasAgc { get; } = true;

        public override float CalibMatrixCheck { get; } = 1.0f;

        public override char[] InternalRadios { get; } = {'a'};

        public override char InternalGsm { get; } = 'c';

        public Triumph3GnssReceiver(RcModelProperties properties) : base(properties)
        {
        }

        protected override RcModel RcModel
        {
            get { return RcModel.Tr3; }
        }


        public override bool HasCompass { get { return true; } }

        public override bool HasLevels { get { return true; } }

        public override GreisCommand[] StaticInfoPacket
        {
            // ToArray builds a new array on each read, so callers never share the returned array.
            get { return GreisParamUtilities.LinuxInfoPacket.ToArray(); }
        }

        public override GreisCommand[] SpectrumInitPack
        {
            get
            {
                return GreisParamUtilities.GetNewSpectrumParamPack;
            }
        }

        public override bool IsLinux => true;

    }
}
