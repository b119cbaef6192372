/*
 * Receiver model reporting RcModel.Tre3L that otherwise keeps OemLinuxGnssReceiver behaviour;
 * Tre3_SReceiver derives from it.
 */
using Gnss.Utils;


namespace Gnss.RcModels
{
    internal class Tre3_LReceiver : OemLinuxGnssReceiver
    {

        public Tre3_LReceiver(RcModelProperties properties) : base(properties)
        {
        }
        #region Properties


        protected override RcModel RcModel
        {
            get { return RcModel.Tre3L; }
        }
        #endregion
    }
}
