/*
 * Writes a file received over a communication session to disk and reports how the transfer ended.
 * FileDownload stores the target path and expected size, then runs the base class's StartLoading,
 * which calls TransferFile with the protocol object. TransferFile streams the received data into
 * the file, notifies FileMonitor of completion or error, and sets Speed from the timing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Communication;
using Communication.Gnss;
using Communication.Radio;
using NetInterfaces;
using Utilities;

namespace Controllers.Receiver
{
    public class FileDownloader : FileTransferProcessor, IFileTransferProcess
    {
        private string _path;
        public FileDownloader(ICommunicationSession session, int blockSize, bool stream) 
            : base(session, blockSize, stream)
        {
        }
        
        /// <summary>
        /// The default size of 0 is passed straight to Length.
        /// </summary>
        public async Task<bool> FileDownload(string path, int size = 0)
        {
            _path = path;
            Length = size;
            var ok = await StartLoading();
            return ok;
        }

        protected override bool TransferFile(DTP dtp)
        {
            FileStream fs = null;
            var started = new DateTime();
            var stopped = new DateTime();

            try
            {
                // FileMode.Create overwrites any existing file at the path.
                fs = new FileStream(_path, FileMode.Create, FileAccess.Write);
                started = DateTime.UtcNow;
                var term = ((XmodemFullDotNet) dtp).Receive(fs);
                stopped = DateTime.UtcNow;
                // A user cancel counts as a correct ending, so it is reported to FileMonitor as
                // completed.
                var isCorrect = term== XmodemFullDotNet.TerminationReasonEnum.Complete
                    || term == XmodemFullDotNet.TerminationReasonEnum.UserCancel;
                if (isCorrect)
                {
                    FileMonitor.NotifyCompleted();
                }
                else
                {
                    FileMonitor.NotifyError(new DravirixNetException(term.GetLocalizedDescription()));
                }
                return isCorrect;
            }
            catch (Exception e)
            {
                //Exception is thrown if file is locked
                FileMonitor.NotifyError(e);
                return false;
            }
            finally
            {
                // Both timestamps are set only when Receive returned, so an exception during
                // Receive leaves Speed unchanged.
                if (started != new DateTime() && stopped != new DateTime())
                {
                    // Bytes per second, for example 2048 bytes received in 0.5 s gives 4096.
                    Speed = dtp.TotalDataBytesReceived / (stopped - started).TotalSeconds;
                }
                fs?.Close();
            }
        }
    }
}
