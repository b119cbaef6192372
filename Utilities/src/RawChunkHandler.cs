/*
 * Passes each byte array on unchanged as the Data of a new Chunk<byte>.
 */
namespace Utilities
{

    public class RawChunkHandler : IChunkHandler<byte>
    {
        public IChunk<byte> ProcessData(byte[] data)
        {
            return new Chunk<byte>
            {
                Data = data
            };
        }
    }
}
