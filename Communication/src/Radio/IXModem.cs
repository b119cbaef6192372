/*
 * Declares a byte sender with packet queueing, an end-of-file step and a running count of bytes
 * sent.
 */
namespace Communication.Radio
{
    public interface IXModem
    {
        int Send(byte[] dataToSend = null);
        int TotalUserDataBytesSent { get; }
        int AddToOutboundPacket(byte[] bytes);
        int EndFile();
    }
}
