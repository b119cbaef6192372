/*
 * Contract for turning raw bytes plus a header string into a binary message object.
 */
namespace DorvoTor
{
    public interface IDecoded
    {
        TelnerenMessageBin Decode(byte[] rawData, string header);


    }
}
