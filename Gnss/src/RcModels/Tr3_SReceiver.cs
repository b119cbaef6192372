/*
 * Receiver model that keeps all Tre3_SReceiver behaviour and only reports RcModel.Tr3S as its
 * model.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Tr3_SReceiver : Tre3_SReceiver
    {

        public Tr3_SReceiver(RcModelProperties properties) : base(properties)
        {
        }
        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tr3S; }
        }
        #endregion
    }
}
