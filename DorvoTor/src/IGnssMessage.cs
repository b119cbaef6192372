/*
 * Read-only view of a message's header, type, length and body, plus conversion to a GnssMessage.
 */
namespace DorvoTor
{
    public interface IGnssMessage
    {
        string Header { get; }
        string MessType { get; }
        int Lenght { get; }
        byte[] Body { get; }
        GnssMessage GetWrappedMessage();
    }
}
