/*
 * Extends FileLoadStatus with stage flags and a message; the flags are independent, so several can
 * be true at once.
 */
namespace NetInterfaces
{
    public class FwUploadStatus : FileLoadStatus, IFwUploadStatus
    {
        public bool IsWaiting { get; set; }
        public bool IsUploading { get; set; }
        public bool IsRebooting { get; set; }
        public string ErrorMessage { get; set; }


    }
}
