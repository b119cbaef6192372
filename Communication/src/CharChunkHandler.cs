/*
 * Turns received bytes into text chunks that end on a terminator character. Each call decodes the
 * bytes as UTF-8 and appends them to the text left over from earlier calls. Everything up to and
 * including the last terminator is emitted, and the remainder is kept for the next call. A lock
 * guards that leftover text across concurrent calls.
 */
using System;
using System.Text;

using Utilities;

namespace Communication
{
	public class CharChunkHandler : IChunkHandler<string>
	{
		private static Byte ACK = 0x06;
		private static Byte NAK = 0x15;

        private string buffer = string.Empty;
        private object _locker = new object();

        public bool Datamode { get; set; }

        public char[] SplitSymbols { get; set; }

        public char[] TerminateSymbols { get; set; } = { '\n', (char)NAK, ':', '#', '.' };

        public IChunk<string> ProcessData(byte[] data)
        {
            // In data mode, and for a lone ACK byte, no chunk is produced and the buffer is left
            // untouched.
            if (Datamode)
            {
                return null;
            }

            if (data.Length == 1 && data[0] == ACK)
            {
                return null;
            }

            string newbuffer = string.Empty;

            string chunk = string.Empty;

            lock (_locker)
            {
                newbuffer = buffer + Encoding.UTF8.GetString(data);

                int index = newbuffer.Length - 1;
                // With no terminator n is -1, so Substring(0) keeps all the text and the chunk
                // stays empty; e.g. leftover "ab" plus "c\nde" gives n 3, chunk "abc\n" and
                // leftover "de".
                var n = newbuffer.LastIndexOfAny(TerminateSymbols, index);

                if(n >= 0)
                {
                    chunk = newbuffer.Substring(0, n + 1);
                }

                buffer = newbuffer.Substring(n + 1);
            }

                Chunk<string> dataChunk = new Chunk<string>();

                // Without split symbols the whole chunk becomes a single element, even when it is
                // empty.
                dataChunk.Data = SplitSymbols == null ? new[] { chunk } : chunk.Split(SplitSymbols);
                return dataChunk;
        }
    }
}
