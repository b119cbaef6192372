/*
 * A closable session that also exposes its UUID, id, model, vendor, serial and whether the user
 * closed it.
 */
using System;
using Communication;
using NetInterfaces;
using Utilities;

namespace Controllers.Receiver
{
    public interface IGnssConnectionModel : IClosableSession
    {
        UUID Uuid { get; }
        String Id { get; }
        String Model { get; }
        Vendor Vendor { get; }
        String Sn { get; }
        Boolean ClosedByUser { get; }
    }
}
