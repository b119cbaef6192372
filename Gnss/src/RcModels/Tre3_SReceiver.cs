/*
 * Receiver model that keeps Tre3_LReceiver behaviour, reports RcModel.Tre3S and serves as the base
 * of Tr3_SReceiver.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Tre3_SReceiver : Tre3_LReceiver
    {

        public Tre3_SReceiver(RcModelProperties properties) : base(properties)
        {
        }
        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tre3S; }
        }
        #endregion
    }
}
