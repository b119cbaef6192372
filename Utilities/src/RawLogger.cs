/*
 * Consumer that appends every byte chunk it receives to a file opened by StartLog and flushes
 * after each chunk. Chunks that arrive before StartLog or after StopLog are dropped, because the
 * write error is swallowed.
 */
using System;
using System.IO;

namespace Utilities
{
    public class RawLogger : ChunkConsumer<byte>, IDisposable
    {
        private FileStream _logFile;
        private bool _disposed;

        public RawLogger()
        {
            InitActionBlock();
        }

        public void StartLog(string fileName)
        {
            if (_logFile != null)
                StopLog();
            // FileMode.Create truncates an existing file with the same name.
            _logFile = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        }

        public void StopLog()
        {
            // The field keeps the closed stream, so a later StartLog closes it again before
            // replacing it.
            _logFile?.Close();
        }

        public void WriteFile(byte[] data)
        {
            try
            {
                _logFile.Write(data, 0, data.Length);
                _logFile.Flush();
            }
            catch (Exception)
            {
            }
        }

        public override void ConsumeChunk(byte[] data)
        {
            WriteFile(data);
        }
        public void OnCompleted()
        {
            StopLog();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the stream is left alone on that path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing && _logFile != null)
                _logFile.Dispose();
            _disposed = true;
        }

        ~RawLogger()
        {
            Dispose(false);
        }

    }
}
