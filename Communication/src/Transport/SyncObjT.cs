/*
 * Pairs a FileStream with a byte buffer; copies share both references.
 */
namespace Communication.Transport
{
    public struct SyncObjT
    {
        public System.IO.FileStream Fs;
        public byte[] Buf;
    }
}
