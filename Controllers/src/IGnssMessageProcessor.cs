/*
 * Processes one TelnerenMessage together with a sequence of slot bytes to remove.
 */
using System.Collections.Generic;
using DorvoTor;

namespace Controllers
{
    public interface IGnssMessageProcessor 
    {
        void ProcessMessage(TelnerenMessage message, IEnumerable<byte> slotsToremove);
    }
}
