using System.Linq;
using Gnss.Greis;
using Gnss.Utils;
using NetInterfaces;


namespace Gnss.RcModels
{
    internal class Triumph1MGnssReceiver : Triumph1GnssReceiver
    {

        public Triumph1MGnssReceiver(RcModelProperties properties) : base(properties)
        {
        }
        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tr1M; }
        }


        public override GreisCommand[] StaticInfoPacket
        {
            // ToArray gives each caller its own array, but the command objects in it are shared.
            get { return GreisParamUtilities.ExtStaticInfoPacket.ToArray(); }
        }

        /// <summary>
        /// The info parameters with CurmemParam added for this model alone, so the shared
        /// ParamInfoElements that every model reads stays as it is.
        /// </summary>
        public override GreisCommand[] ParamInfoDataPacket =>
            GreisParamUtilities.ParamInfoElementsWithCount.Concat(new[] { GreisParamUtilities.CurmemParam }).ToArray();

        public override bool HasCompass
        {
            get { return true; }
        }

        public override bool HasLevels
        {
            get { return true; }
        }

        public override string PartNumber => "01-570101-XX";
        #endregion
    }
}
