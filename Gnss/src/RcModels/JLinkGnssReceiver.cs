/*
 * JLink model: it inherits all of Sigma's behaviour, including its modem state parsing, and only
 * reports JLink as its model.
 */
using NetInterfaces;
using Gnss.Greis;
using Utilities;
namespace Gnss.RcModels
{
    internal class JLinkGnssReceiver : SigmaGnssReceiver
    {
        public JLinkGnssReceiver(RcModelProperties properties)
            :base(properties)
        {

        }
        protected override RcModel RcModel => RcModel.JLink;
    }
}
