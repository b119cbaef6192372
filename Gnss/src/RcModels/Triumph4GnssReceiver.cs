/*
 * Receiver model for RcModel.Tr4 that keeps Triumph1's device queries and parsing, reports
 * multiple antennas and requests the MultiEpoch message list.
 */
using Gnss.Greis;
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Triumph4GnssReceiver : Triumph1GnssReceiver
    {

        public Triumph4GnssReceiver(RcModelProperties properties) : base(properties)
        {
        }
        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tr4; }
        }

        public override bool IsMultiAnt
        {
            get { return true; }
        }


        public override GreisCommand[] EpochMessages()
        {
            return GreisParamUtilities.MultiEpoch;
        }
        #endregion
    }
}
