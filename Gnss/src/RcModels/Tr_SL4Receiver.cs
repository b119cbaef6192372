/*
 * Receiver model that keeps all Triumph3GnssReceiver behaviour and reports RcModel.Tr_SL4.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Tr_SL4Receiver : Triumph3GnssReceiver
    {
        public Tr_SL4Receiver(RcModelProperties properties) : base(properties)
        {
        }

        protected override RcModel RcModel
        {
            get { return RcModel.Tr_SL4; }
        }
    }
}
