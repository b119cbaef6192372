/*
 * GisMore model: it marks both its UART and TCP interfaces valid at construction and otherwise
 * uses the base behaviour, modem flags included.
 */
using NetInterfaces;
using Gnss.Greis;
using System.Linq;
using Utilities;
namespace Gnss.RcModels
{
    internal class GisMoreGnssReceiver : SpecificModelBase
    {
        public GisMoreGnssReceiver(RcModelProperties properties)
            :base(properties)
        {
            // The other interfaces keep their initial state until replies are parsed.
            foreach (var communInerface in Devices.Where(d => (d.Symbol == CommunInerfaceType.Uart
             || d.Symbol == CommunInerfaceType.Tcp)))
            {
                communInerface.State = ComInterfaceState.Valid;
            }

        }
        protected override RcModel RcModel => RcModel.GisMo;
    }
}
