/*
 * Sends an in-memory byte array over a communication session. FileUpload stores the bytes and
 * their length, and the base class's StartLoading then calls TransferFile.
 */
using System.Threading.Tasks;
using Communication;
using Communication.Gnss;
using Communication.Radio;

namespace Controllers.Receiver
{
    public class FileUploader : FileTransferProcessor, IFileTransferProcess
    {
        private byte[] _bytes = new byte[0];
        public FileUploader(ICommunicationSession session, int blockSize, bool stream) 
            : base (session, blockSize, stream)
        {
            
        }

        public async Task<bool> FileUpload(byte[] bytes)
        {
            _bytes = bytes;
            Length = bytes.Length;
            var ok = await StartLoading();
            return ok;
        }

        protected override bool TransferFile(DTP dtp)
        {
            var left = ((XmodemFullDotNet) dtp).Send(_bytes);
            Canceled = ((XmodemFullDotNet) dtp).TerminationReason 
                       == XmodemFullDotNet.TerminationReasonEnum.UserCancel;
            // Succeeds when the count returned by Send equals the array length, or when the user
            // cancelled, which also sets Canceled.
            return (left == _bytes.Length) || Canceled;
        }
    }
}
