/*
 * Linux-based OEM receiver: it uses the Linux info packet and the new spectrum pack, reports AGC,
 * and reports Linux whatever the board string says.
 */
using NetInterfaces;
using Gnss.Greis;
using System.Linq;
using Utilities;
using Gnss.RcModels;
namespace Gnss.RcModels
{
    internal class OemLinuxGnssReceiver : OemGnssReceiver
    {
        public OemLinuxGnssReceiver(RcModelProperties properties) 
            : base(properties)
        {            
        }

        /// <summary>
        /// Each read copies the shared Linux packet into a new array.
        /// </summary>
        public override GreisCommand[] StaticInfoPacket => GreisParamUtilities.LinuxInfoPacket.ToArray();

        public override GreisCommand[] SpectrumInitPack => GreisParamUtilities.GetNewSpectrumParamPack;

        public override bool IsNewSpectrum { get; set; } = true;
        public override bool HasAgc { get; } = true;
        public override bool IsLinux => true;
    }
}
