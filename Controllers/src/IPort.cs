/*
 * The common shape of the COM, TCP and USB ports. It is comparable, and the GNSS connect strategy
 * sets GnssId and GnssModel once a session opens.
 */
using System;
using Communication;

namespace Controllers
{
    public interface IPort : IComparable
    {
        string Name { get; }
        string Description { get; }
        string GnssId { get; set; }
        string GnssModel { get; set; }
        string Manufacturer { get; }
        string BltAddress { get; }
        string BltName {  get; }
        ConnectionSet ConnectionSet { get; }
        bool ValidatePort();
        ConnectionChannelType Type { get; }
    }
}
