/*
 * TR_2S model: it inherits everything from the Tre3_S receiver and only reports Tr2S as its model.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class Tr2_SReceiver : Tre3_SReceiver
    {
        public Tr2_SReceiver(RcModelProperties properties)
            : base(properties)
        {
            
        }
        protected override RcModel RcModel => RcModel.Tr2S;

       
    }
}
